/*
 * Routes asset paths to one of four type-specific factories by their root directory:
 * /AssetBundle/, /Resources/, /UnityFile/ or /HttpFile/. Initialize registers a mapping from the
 * virtual /Archive/ root to the current setting's mappingPath, so PathConvert can turn
 * /Archive/... into a path under a concrete root, and then initializes each sub-factory. Clear
 * resets to the pre-initialize state and the constructor calls it, so Initialize must run before
 * PathConvert or Ready.
 */
namespace Prirerex.Asset
{
	public class ContainerFactory {
		
		public ContainerFactory()
		{
			// The sub-factories are created before Clear runs, because Clear calls Clear on each
			// of them.
			pathMapping = new AssetPathMapping();
			assetBundleContainerFactory = new AssetBundleContainerFactory(this);
			resourceContainerFactory = new ResourceContainerFactory(this);
			unityFileContainerFactory = new UnityFileContainerFactory(this);
			httpFileContainerFactory = new HttpFileContainerFactory(this);
			Clear();
		}

		public void Initialize()
		{
			isInitialized = true;
			// With mapping "Resources", for example, this registers /Archive/ against /Resources/.
			pathMapping.AddMapping("/Archive/", AssetResource.setting.mappingPath);
			resourceContainerFactory.Initialize();
			assetBundleContainerFactory.Initialize();
			unityFileContainerFactory.Initialize();
			httpFileContainerFactory.Initialize();
		}

		// 準備済みかどうかを得る
		public void Ready(System.Action<bool>action)
		{
			// /Archive/ is converted to find which type is active, and readiness is delegated to
			// that factory; the Resources and HttpFile factories answer true at once.
			string path = PathConvert("/Archive/");
			IAnyContainerFactory acf = GetAnyContainerFactoryFromPath(path);
			acf.Ready(action);
		}

		// 初期化前の状態にする
		public void Clear()
		{
			isInitialized = false;
			resourceContainerFactory.Clear();
			pathMapping.Clear();
			assetBundleContainerFactory.Clear();
			unityFileContainerFactory.Clear();
			httpFileContainerFactory.Clear();
		}
		
		public ResourceContainerFactory resourceContainerFactory{get;private set;}

		public AssetBundleContainerFactory assetBundleContainerFactory{get;private set;}
		
		public UnityFileContainerFactory unityFileContainerFactory{get;private set;}
		public HttpFileContainerFactory httpFileContainerFactory{get;private set;}

		/// <summary>
		/// 絶対URLパス表現を受け取り、アセットのマッピングからデータの場所に変換して返します。
		/// </summary>
		public string PathConvert(string path)
		{
			// Only an assertion; the conversion still runs when uninitialized.
			Prirerex.Log.Assert( isInitialized, "ContainerFactoryの初期化がされていません");
			path = pathMapping.Convert(path);
			return path;
		}
		
		/// <summary>
		/// 対象のファイルのおおよそのサイズをバイト単位で得る。
		/// </summary>
		public int ContainerSize(string path)
		{
			return GetAnyContainerFactoryFromPath(path).ContainerSize(path);
		}
		
		/// <summary>
		/// パスを受け取り、領域に格納しているコンテナを作る
		/// </summary>
		public Container MakeContainer(string path)
		{
			return GetAnyContainerFactoryFromPath(path).MakeContainer(path);
		}

		/// <summary>
		/// 絶対パス表現で指定されたアセットが、他アセットに依存していた場合、絶対URLパス表現のリストを返します。
		/// </summary>
		public string[] GetDependencyAssetPaths(string path)
		{
			return GetAnyContainerFactoryFromPath(path).GetDependencyAssetPaths(path);
		}

		// パスから適切なAnyContainerFactoryを返す
		private IAnyContainerFactory GetAnyContainerFactoryFromPath(string path)
		{
			// Roots are tested in this order; a path under none of them logs an error and yields
			// null, which the public methods above use directly.
			if ( AssetPathUtil.IsParentDirectory("/AssetBundle/", path) ) {
				return assetBundleContainerFactory;
			} else if ( AssetPathUtil.IsParentDirectory("/Resources/", path) ) {
				return resourceContainerFactory;
			} else if ( AssetPathUtil.IsParentDirectory("/UnityFile/", path) ) {
				return unityFileContainerFactory;
			} else if ( AssetPathUtil.IsParentDirectory("/HttpFile/", path) ) {
				return httpFileContainerFactory;
			} else {
				Prirerex.Log.Error("アセットのタイプを特定できません。AssetResource.Initialize()が実行されていない可能性があります。 path:{0}", path);
			}
			return null;
		}

		private AssetPathMapping pathMapping;
		private bool isInitialized;

	}
}
