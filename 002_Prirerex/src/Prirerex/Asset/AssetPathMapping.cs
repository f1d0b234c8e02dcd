/*
 * Rewrites absolute asset paths by swapping one absolute directory prefix for another, using an
 * ordered list of prefix pairs. Convert applies the first pair whose source prefix starts the
 * path.
 */
namespace Prirerex.Asset
{
	using Prirerex;

	using System;
	using System.Collections.Generic;

	/// <summary>
	/// アセットパスの置き換え設定を管理するクラス。
	/// アセットパスを置き換えることで複数アセットの共存を可能にする。
	/// </summary>
	public class AssetPathMapping
	{
		/// <summary>
		/// One mapping rule: str1 is the source directory prefix, and str2 is the directory that
		/// replaces it.
		/// </summary>
		private class ReplaceEntry
		{
			public string str1;
			public string str2;
		}
	
		private List<ReplaceEntry> replaceList;
	
		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public AssetPathMapping()
		{
			this.replaceList = new List<ReplaceEntry>();
		}
	
		/// <summary>
		/// クリア。
		/// </summary>
		public void Clear()
		{
			this.replaceList.Clear();
		}
	
		/// <summary>
		/// 置き換えを設定する。
		/// </summary>
		public void AddMapping(string absolutedir1, string absolutedir2)
		{
			// Both sides must be absolute directories, meaning they start and end with "/", so
			// prefix replacement keeps path boundaries.
			Log.Assert(AssetPathUtil.IsAbsoluteDirectory(absolutedir1), "rootdir:{0}", absolutedir1);
			Log.Assert(AssetPathUtil.IsAbsoluteDirectory(absolutedir2), "absolutedir:{0}", absolutedir2);
		
			var entry = new ReplaceEntry();
			entry.str1 = absolutedir1;
			entry.str2 = absolutedir2;
			this.replaceList.Add(entry);
		}
	
		/// <summary>
		/// 設定に基づいたアセットパスをコンバートする。
		/// </summary>
		public string Convert(string absolutepath)
		{
			foreach (var entry in this.replaceList)
			{
				// The first rule added wins. For example, the mapping "/a/" to "/b/" turns
				// "/a/x.png" into "/b/x.png", while a path with no matching prefix is returned
				// unchanged.
				if (absolutepath.IndexOf(entry.str1) == 0)
				{
					return entry.str2 + absolutepath.Substring(entry.str1.Length);
				}
			}
		
			return absolutepath;
		}
	}
}
