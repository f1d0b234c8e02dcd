/*
 * String helpers for slash-separated asset paths. Paths starting with "/" count as absolute, and
 * paths ending with "/" count as directories. They split, join and normalize such paths without
 * touching the file system.
 */
namespace Prirerex.Asset
{
	using System;
	using System.Collections.Generic;

	using Prirerex;

	/// <summary>
	/// アセットパスユーティリティ。
	/// </summary>
	public static class AssetPathUtil
	{
		/// <summary>
		/// ディレクトリパスか判断する。
		/// </summary>
		public static bool IsDirectory(string path)
		{
			if (path == String.Empty)
			{
				return false; 
			}
			// A path counts as a directory only because of its trailing slash.
			if (path[path.Length - 1] == '/')
			{
				return true;
			}
		
			return false; 
		}
	
		/// <summary>
		/// 拡張子を削除する。ディレクトリパスならそのまま。
		/// </summary>
		public static string RemoveExtention(string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return string.Empty;
			}
		
			int index1 = path.LastIndexOf('/');
			int index2 = path.LastIndexOf('.');
		
			// A dot counts as an extension only after the last slash. "/a/b.png" becomes "/a/b",
			// while "/a.v1/b" is returned unchanged.
			if (index2 >= 0)
			{
				if (index1 < 0 || index1 < index2)
				{
					//	拡張子ありならば削除
					return path.Substring(0, index2);		
				}
			}
		
			return path;
		}
	
		/// <summary>
		/// 結合する。後方のパスは100%使用する。
		/// </summary>
		public static string Combine(params string[] paths)
		{
			string result = string.Empty;
			foreach (var path in paths)
			{
				// Null and empty parts are skipped, and the first non-empty part is taken as it
				// is.
				if (string.IsNullOrEmpty(path))
				{
					continue;
				}
			
				if (string.IsNullOrEmpty(result))
				{
					result = path;
					continue;
				}
			
				// Each later part is joined with exactly one slash between it and the result. The
				// join relies on the Util helpers to trim the slash from the end of the result and
				// add one to the front of the part.
				result = Util.RemoveSlashTail(result) + Util.AddSlashHead(path);
			}
			return result;
		}
	
		/// <summary>
		/// 先頭が"/"かどうか。(絶対パスならtrue)
		/// </summary>
		public static bool IsAbsolutePath(string path)
		{
			if (path.Length == 0)
			{
				return false;
			}
			if (path[0] == '/')
			{
				return true;
			}
		
			return false;
		}

		/// <summary>
		/// 絶対ディレクトリパスか。/で終わらないならfalseを返す。
		/// </summary>
		public static bool IsAbsoluteDirectory(string path)
		{
			return IsAbsolutePath(path) && IsDirectory(path);
		}
		
		/// <summary>
		/// 相対ディレクトリパスか。/で終わらないならfalseを返す。
		/// </summary>
		public static bool IsRelativeDirectory(string path)
		{
			// True for any path that ends in "/" but does not start with "/".
			return !IsAbsoluteDirectory(path) && IsDirectory(path);
		}

		/// <summary>
		/// 絶対ファイルパスか。ディレクトリパスならfalseを返す。
		/// </summary>
		public static bool IsAbsoluteFile(string path)
		{
			return IsAbsolutePath(path) && !IsDirectory(path);
		}
	
		/// <summary>
		/// ファイルネームを得る。入力はファイルパスでもディレクトリパスでも可。
		/// </summary>
		public static string GetFileName(string path)
		{
			Log.Assert(path.Length > 0);
			if (IsDirectory(path))
			{
				// Drops the trailing slash, so a directory gives its own name. "/a/b/" gives "b".
				path = path.Substring(0, path.Length - 1);
			}
		
			var index = path.LastIndexOf('/');
			if (index < 0)
			{
				return path;
			}
		
			return path.Substring(index + 1);
		}
	
		/// <summary>
		/// ディレクトリ名を得る。
		/// </summary>
		public static string GetDirectory(string path)
		{
			Log.Assert(path.Length > 0);
			if (IsDirectory(path))
			{
				path = path.Substring(0, path.Length - 1);
			}
		
			var index = path.LastIndexOf('/');
			if (index < 0)
			{
				// A path with no slash is returned as it is.
				return path;
			}
		
			// Keeps the trailing slash. "/a/b/c.png" gives "/a/b/", and "/a/b/" gives "/a/".
			return path.Substring(0, index + 1);
		}

		/// <summary>
		/// 親ディレクトリか。
		/// AssetPathUtil.IsParentDirectory("/hoge/", "/hoge/boo/aaa/")	== true
		/// AssetPathUtil.IsParentDirectory("/boo/", "/hoge/boo/aaa/")	== false
		/// AssetPathUtil.IsParentDirectory("/hoge/", "/hoge/boo/aaa")	== true
		/// AssetPathUtil.IsParentDirectory("/hoge/", "/hoge")			== false
		/// AssetPathUtil.IsParentDirectory("/hoge/", "/hoge/")			== false
		/// AssetPathUtil.IsParentDirectory("/hoge/", "/hoge/boo/")		== true
		/// </summary>
		public static bool IsParentDirectory(string parent, string child)
		{
			Log.Assert(IsAbsoluteDirectory(parent), "親ディレクトリであるか判断できない。\ndir:{0} path:{1}", parent, child);
			// This is a plain string-prefix test on the child path.
			var index = child.IndexOf(parent);
			return index == 0;
		}
	
		/// <summary>
		/// ルートディレクトリを取り除いたパスを得る。
		/// </summary>
		public static string RemoveRootDirectory(string path)
		{
			if (path == String.Empty)
			{
				return string.Empty;
			}
		
			Log.Assert(IsAbsolutePath(path), "pathは絶対パスではない。path:{0}", path);
		
			// The search starts at index 1 to skip the leading slash. "/aaa/bbb/c" gives "bbb/c",
			// while "/aaa/" and "/aaa" both give an empty string.
			var index = path.IndexOf('/', 1);
			if (index < 0)
			{
				return string.Empty;
			}
		
			if (index + 1 < path.Length)
			{
				return path.Substring(index + 1);
			}
		
			return string.Empty;
		}
	
		/// <summary>
		/// ルートディレクトリを得る
		/// "/aaa/bbb/ccc/" ⇒ "/aaa/"
		/// "/aaa/" ⇒ "/aaa/" 
		/// </summary>
		public static string GetRootDirectory(string path)
		{
			Log.Assert(IsAbsolutePath(path), "pathは絶対パスではない path:{0}", path);
		
			// "/aaa" has no second slash, so it gives an empty string instead of a root directory.
			var index = path.IndexOf('/', 1);
			if (index < 0)
			{
				return string.Empty;
			}
		
			return path.Substring(0, index + 1);
		}
	
		/// <summary>
		/// パスの正規化。"/abc/.."とか"/abc/."などの組み合わせを解決する。
		/// </summary>
		public static string Normalization(string head)
		{
			// Empty segments come from leading, trailing or doubled slashes and are dropped, and
			// the leading and trailing slashes are added back afterwards.
			var split = head.Split('/');
			var list = new List<string>(split);
		
			bool isDirectory = IsDirectory(head);
			bool isAbsolute = IsAbsolutePath(head);
		
			int i = 0, depth = 0;
			while (i < list.Count) 
			{
				if (list[i] == "." || list[i] == string.Empty)
				{
					list.RemoveAt(i);
				}
				else if (list[i] == "..")
				{
					// depth counts the real segments kept so far. "/a/./b/../c" gives "/a/c",
					// while a leading ".." with nothing to cancel is kept, so "../x" stays "../x".
					if (depth > 0)
					{
						list.RemoveAt(i);
						list.RemoveAt(i - 1);
						i--;
						depth--;
					}
					else
					{
						i++;
					}
				}
				else
				{
					i++;
					depth++;
				}
			}
		
			string result = string.Empty;
			if (isAbsolute)
			{
				result = "/";
			}
			result += string.Join("/", list.ToArray());
			if (isDirectory)
			{
				result += "/";
			}
		
			return result;
		}
	}
}
