/*
 * Hands out a new UnityFileContainer for any path, with a fixed size of 10000 and no dependency
 * list. Ready reports success at once. The directory and load delay stay empty and zero from the
 * constructor until Initialize copies them from AssetResource.setting.
 */
using UnityEngine;

namespace Prirerex.Asset
{
	public class UnityFileContainerFactory : IAnyContainerFactory
	{
		public UnityFileContainerFactory(ContainerFactory f)
		{
			unityFileDirectory = string.Empty;
			loadDelaySecond = 0f;
			containerSize = 10000;
		}

		public void Initialize()
		{
			unityFileDirectory = AssetResource.setting.unityFileDirectory;
			loadDelaySecond = AssetResource.setting.unityFileLoadDelaySecond;
		}

		public void Clear()
		{
		}

		/// <summary>
		/// Calls back synchronously with true; a null callback is skipped.
		/// </summary>
		public void Ready(System.Action<bool> action)
		{
			if(action != null)
			{
				action(true);
			}
		}

		public Container MakeContainer(string path)
		{
			return new UnityFileContainer(this);
		}

		public int ContainerSize(string path)
		{
			return containerSize;
		}

		public string unityFileDirectory
		{
			get;
			private set;
		}

		public string[] GetDependencyAssetPaths(string path)
		{
			// Callers get null rather than an empty array.
			return null;
		}

		public float loadDelaySecond
		{
			get;
			private set;
		}
			
		public int containerSize
		{
			get;
			private set;
		}
	}
}
