namespace Prirerex.Asset
{
	/// <summary>
	/// One kind of storage (AssetBundle, Resources, UnityFile, HttpFile) that ContainerFactory routes
	/// asset paths to.
	/// </summary>
	public interface IAnyContainerFactory
	{
		void Ready(System.Action<bool> action);

		Container MakeContainer(string path);

		int ContainerSize(string path);

		string[] GetDependencyAssetPaths(string path);
	}
}
