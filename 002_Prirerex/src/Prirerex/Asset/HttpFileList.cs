/*
 * Lists the names of the regular files directly inside a local directory given as a file URL, then
 * reports completion synchronously. A listing error is logged and leaves the list empty, and the
 * callback still receives true.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Prirerex.Asset
{
	// ファイル名のリストを取得する
	public class HttpFileList
	{
		public HttpFileList()
		{
			fileNameList = new List<string>();
		}

		// URLを解析して使用されてるファイルリストを収集する
		// ローカルファイルの場合を想定しています
		public void CollectFileList(string url, Action<bool>endaction)
		{
			// The Uri constructor throws on a malformed string; that is not caught here.
			Uri uri = new Uri(url);

			CollectLocalDirectoryFiles(uri);

			if ( endaction != null ) endaction(true);
		}

		public List<string> fileNameList {get;private set;}


		// ローカルファイルのディレクトリの最上階から、ファイルのリストを得る
		private void CollectLocalDirectoryFiles(Uri uri)
		{
			fileNameList.Clear();
			string[] files = new string[]{};
			try {
			 	// LocalPath turns the file URL into a local path, and GetFiles lists only that
			 	// directory's top level.
			 	files = System.IO.Directory.GetFiles( uri.LocalPath );
			} catch(Exception e) {
				Prirerex.Log.Warning("e:{0}", e);
			}

			foreach ( string file in files ) {
				// ファイルではないとき
				if ( ( File.GetAttributes(file) & FileAttributes.Directory ) != 0 ) continue;

				// ファイル名を登録
				string name = Path.GetFileName( file );
				fileNameList.Add( name );
			}
		}

		
		
	}

}
