/*
 * Creates a new ResourceContainer for every /Resources/ path; it needs no setup, reports readiness
 * at once, estimates each container at 100 and lists no dependencies. Its debugLoadWaitSecond, 0
 * by default, is the delay each ResourceContainer waits before reporting load completion.
 */
namespace Prirerex.Asset
{
	public class ResourceContainerFactory : IAnyContainerFactory
	{
		public ResourceContainerFactory(ContainerFactory f)
		{
			debugLoadWaitSecond = 0;
		}
		
		public void Initialize()
		{
		}

		public void Ready(System.Action<bool>action)
		{
			if ( action != null ) action(true);
		}
		
		public void Clear()
		{
		}

		public Container MakeContainer(string path) {
			return new ResourceContainer(this);
		}
		
		public int ContainerSize(string path)
		{
			return 100;
		}
		
		public string[] GetDependencyAssetPaths(string path)
		{
			return null;
		}
		
		public float debugLoadWaitSecond {get;set;}
		
	}
}
