/*
 * Loads a directory of text files: LoadStart lists the files under the mapped directory, then
 * LoadFile walks that list by index, fetching each .txt file with WWWLoader and storing its text,
 * with the UTF-8 BOM removed, under its name minus the extension. Each fetch's callback moves to
 * the next index, so files load one after another, and endAction reports success after the last
 * one. GetString serves the stored text; object, byte and scene access return null.
 */
using System.Collections.Generic;
using System;

namespace Prirerex.Asset
{
public class HttpFileContainer : Container
{
	public HttpFileContainer(HttpFileContainerFactory factory) 
	{
		httpFileContainerFactory = factory;
		fileDataMap = new Dictionary<string, object>();
		httpFileList = new HttpFileList();
		wwwLoader = new WWWLoader();
		assetPath = string.Empty;
	}
	
	public override void Destruct()
	{
		assetPath = string.Empty;
		fileDataMap.Clear();
	}
	
	public override void LoadStart(string assetpath, Action<bool,string>endaction)
	{
		fileDataMap.Clear();
		assetPath = assetpath; 
		endAction = endaction;
		// The URL is httpFileDirectoryURL plus a slash plus the asset path with its root directory
		// removed.
		httpFileList.CollectFileList(AssetPathURL(), OnEndCollectFileList);
	}

	private void OnEndCollectFileList(bool success)
	{
		if (success == false && endAction != null) {
			endAction(success, "error");
			return;
		}
		// httpFileList.fileNameList.Count==0の場合も、含めLoadFil()で吸収
		LoadFile(0);
	}

	private void LoadFile(int index)
	{
		// Also covers an empty list: index 0 is already past the end, so loading finishes with
		// success.
		if ( index >= httpFileList.fileNameList.Count ) {
			wwwLoader.Clear();
			if ( endAction != null ) {
				endAction(true, string.Empty);
			}
			return;
		}
			
		string filename = httpFileList.fileNameList[index];
		string ext = GetFilenameExtention(filename);
		// The comparison is exact, so ".TXT" does not match; other files are skipped by recursing
		// to the next index.
		if ( ext == ".txt" ) {
			string urlpath = GetFileURL(httpFileList.fileNameList[index]);
			wwwLoader.Load(urlpath, (www)=> {
				OnEndFileList(index, www);
			});
		} else {
			// 次へ
			LoadFile(index+1);
		}
	}

	
	private void OnEndFileList(int index, UnityEngine.WWW www)
	{
		if ( www == null && endAction != null ) {
			endAction(false, string.Format("Load Failure {0}", httpFileList.fileNameList[index] ));
			return;
		}

		string keyname = GetFilenameNonExtention(httpFileList.fileNameList[index]);
		// "config.txt" is stored under the key "config".
		fileDataMap[keyname] = Util.RemoveUTF8BOM(www.text);
		// 次へ
		LoadFile(index+1);
	}
	
	public override void LoadCancel()
	{
		wwwLoader.Clear();
		fileDataMap.Clear();
	}
	
	public override int GetLoadedSize()
	{
		// Fixed estimate, the same 100 that HttpFileContainerFactory.ContainerSize reports.
		return 100;
	}

	/// <summary>
	/// アセットのオブジェクトを得ます。
	/// </summary>
	/// <returns>The load object.</returns>
	public override UnityEngine.Object LoadObject(string name, Type type)
	{
		return null;
	}

	public override string GetString(string name)
	{
		object val;
		// A missing name gives an empty string rather than null.
		if ( fileDataMap.TryGetValue(name, out val) == false ) {
			return string.Empty;
		}
		string str = val as string;
		Prirerex.Log.Assert(str != null, "ファイル {0} は文字列データではありません。", name);
		return str;
	}
	
	public override byte[] GetBytes(string name)
	{
		return null;
	}

	public override UnityEngine.AsyncOperation LoadSceneAsync(string name, bool additive)
	{
		return null;
	}

	// アセットパス＋httpFileContainerFactory.httpFileDirectoryURLの URL表現
	private string AssetPathURL() {
		return Util.AddSlashTail(httpFileContainerFactory.httpFileDirectoryURL) + AssetPathUtil.RemoveRootDirectory(assetPath);
	}

	// URLパス表現を返す
	private string GetFileURL(string filename) {
		string combine = AssetPathUtil.Combine(assetPath, filename);
		// Joins the asset path and file name, strips the root directory, and places the result
		// under httpFileDirectoryURL.
		return AssetPathUtil.Combine(httpFileContainerFactory.httpFileDirectoryURL, AssetPathUtil.RemoveRootDirectory(combine));
	}

	// ファイル名から、拡張子なしのファイル名を返す
	private string GetFilenameNonExtention(string filename)
	{
		return filename.Substring(0, filename.Length - GetFilenameExtention(filename).Length);
	}

	// ファイル名から、拡張子を返す　ない場合はstring.Empty
	private string GetFilenameExtention(string filename)
	{
		int index = filename.LastIndexOf('.');
		// Index 0 or -1 means a leading dot or no dot, so ".hidden" has no extension, while
		// "a.b.txt" gives ".txt".
		if ( index <= 0 ) return string.Empty;
		return filename.Substring(index);
	}

	
	
	HttpFileContainerFactory httpFileContainerFactory;
	
	Dictionary<string,object> fileDataMap;
	Action<bool, string>endAction;
	string assetPath;
	HttpFileList httpFileList;
	WWWLoader wwwLoader;
}

}
