/*
 * Supplies an HttpFileContainer for /HttpFile/ paths, with a fixed size estimate of 100, no
 * dependencies and readiness reported at once. Initialize copies the directory URL from the
 * current setting, and containers read it to build file URLs.
 */
namespace Prirerex.Asset
{
public class HttpFileContainerFactory : IAnyContainerFactory
{
	public HttpFileContainerFactory(ContainerFactory f)
	{
		debugLoadWaitSecond = 0;
	}
	
	public void Initialize()
	{
		httpFileDirectoryURL = AssetResource.setting.httpFileDirectoryURL;
	}

	public void Clear() {}

	public void Ready(System.Action<bool>action)
	{
		if ( action != null ) action(true);
	}


	public Container MakeContainer(string path) {
		return new HttpFileContainer(this);
	}
	
	public int ContainerSize(string path)
	{
		return 100;
	}
	
	public string[] GetDependencyAssetPaths(string path)
	{
		return null;
	}
	
	public string httpFileDirectoryURL {get;set;}
	
	public float debugLoadWaitSecond{get;set;}
}
}
