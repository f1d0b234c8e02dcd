/*
 * Container for the UnityFile mapping that does no work: the constructor and every override log a
 * "NotAvailable" error and return null, an empty string or 0 where a value is needed. LoadStart
 * does not call endaction, so it never reports a load result to its caller.
 */
using UnityEngine;
using System;

namespace Prirerex.Asset
{
	// unityfileファイルを読み込みます。unity4, unity3(--compress-not-possible)で使用できます。
	// 現在は使用できません。
	public class UnityFileContainer : Container
	{
		public UnityFileContainer(UnityFileContainerFactory factory) 	
		{
			Prirerex.Log.Error("NotAvailable");
		}
		
		public override void Destruct() { Prirerex.Log.Error("NotAvailable");}
		
		public override void LoadStart(string assetpath, Action<bool,string> endaction)
		{ Prirerex.Log.Error("NotAvailable");
		}
		
		public override void LoadCancel() 
		{ Prirerex.Log.Error("NotAvailable");}
		
		public override UnityEngine.Object LoadObject(string name, Type type)
		{
			Prirerex.Log.Error("NotAvailable");
			return null;
		}
		
		public override string GetString(string name)
		{ Prirerex.Log.Error("NotAvailable");
			return string.Empty;
		}

		public override int GetLoadedSize()
		{ Prirerex.Log.Error("NotAvailable");
			// Reporting 0 means a ContainerLoader subtracts nothing from the remaining size while
			// this container is current.
			return 0;
		}

		public override byte[] GetBytes(string name)
		{ Prirerex.Log.Error("NotAvailable");
			return null;
		}
		
		public override AsyncOperation LoadSceneAsync(string name, bool additive)
		{ Prirerex.Log.Error("NotAvailable");
			return null;
		}
	}
}
