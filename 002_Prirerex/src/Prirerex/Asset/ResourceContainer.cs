/*
 * Represents a folder under Unity's Resources. LoadStart reads nothing; it starts a timer for the
 * factory's debugLoadWaitSecond and reports success when it fires. Objects are fetched on demand
 * with Resources.Load from the asset path, minus its root, plus the requested name. nowLoading
 * guards against a second LoadStart before completion or LoadCancel.
 */
using UnityEngine;
using System;

namespace Prirerex.Asset
{
public class ResourceContainer : Container
{
	public ResourceContainer(ResourceContainerFactory factory) 
	{
		resourceContainerFactory = factory;
		assetPath = string.Empty;
		waitTimerSecond = new WaitTimerSecond();
	}
	
	public override void Destruct()
	{
		waitTimerSecond.Clear();
		endAction = null;
		assetPath = string.Empty;
		nowLoading = false;
	}
	
	public override void LoadStart(string assetpath, Action<bool,string>endaction)
	{
		Prirerex.Log.Assert(!nowLoading, "ロード中");
		nowLoading = true;
		assetPath = assetpath; 
		endAction = endaction;
		// The delay is read from the factory at each start, so changing debugLoadWaitSecond
		// affects later loads.
		waitTimerSecond.Start( resourceContainerFactory.debugLoadWaitSecond, (int _n)=>{LoadEnd();});
	}
	
	public override void LoadCancel()
	{
		assetPath = string.Empty; 
		endAction = null;
		nowLoading = false;
		waitTimerSecond.Clear();
	}
	
	public override int GetLoadedSize()
	{
		return 100;
	}
	
	private void LoadEnd() 
	{
		nowLoading = false;
		if ( endAction != null ) {
			// Cleared before the call so completion is reported once.
			var tmp = endAction;
			endAction = null;
			tmp( true, string.Empty );
		}
	}

	/// <summary>
	/// アセットのオブジェクトを得ます。
	/// </summary>
	/// <returns>The load object.</returns>
	public override UnityEngine.Object LoadObject(string name, Type type)
	{
		// The name is appended with no separator, so the path left after removing the root must
		// end with one.
		string filepath = AssetPathUtil.RemoveRootDirectory(assetPath) + name;
		UnityEngine.Object obj = Resources.Load(filepath, type); 
		if (obj == null ) {
			Prirerex.Log.Warning("type:{0} path:{1} はロードできません。",type, filepath);
		}
		return obj;
	}

	public override string GetString(string name)
	{
		TextAsset text = LoadObject(name, typeof( TextAsset )) as TextAsset;
		if ( text == null ) return null;
		// TextAsset.ToString returns the asset's text.
		return text.ToString();
	}
	
	public override byte[] GetBytes(string name)
	{
		TextAsset text = LoadObject(name, typeof( TextAsset )) as TextAsset;
		if ( text == null ) return null;
		return text.bytes;
	}

	public override AsyncOperation LoadSceneAsync(string name, bool additive)
	{
		Prirerex.Log.Error();
		return null;
	}

	ResourceContainerFactory resourceContainerFactory;
	
	WaitTimerSecond waitTimerSecond;

	string assetPath;
	Action<bool, string>endAction;

	bool nowLoading;
}

}
