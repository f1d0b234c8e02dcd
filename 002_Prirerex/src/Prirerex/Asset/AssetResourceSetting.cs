/*
 * Holds one platform's mapping configuration and exposes its values with ${CurrentDir},
 * ${DataPath} and ${Platform} placeholders expanded. An instance is built either straight from a
 * MappingParam or by parsing a JSON resource into a LoadSetting and keeping its android entry.
 * Every accessor reads mappingParam when called, so one of the two Load methods must run before
 * any property is read. The mapping string picks a MappingType, and mappingPath turns that into a
 * root directory prefix such as /AssetBundle/.
 */
using System.Collections.Generic;
using System;
using System.IO;

// インスペクタの値で調整可能な物を定義する。

namespace Prirerex.Asset
{
	public class AssetResourceSetting
	{
		// インスペクタで調整するために定義
		// 例
		// マッピング 	    AssetBundle
		// アセットハンドルURL	file:///${CurrentDir}/AssetBundle/${Platform}
		// アセットキャッシングを	する
		//
		public class MappingParam
		{
			/// <summary>
			/// Matched case-insensitively by mappingType; any name other than the four known ones
			/// falls back to AssetBundle with an error log.
			/// </summary>
			public string mapping = "AssetBundle";
			public string assetBundleDirectoryURL = "file:///${CurrentDir}/AssetBundle/${Platform}";
			public bool assetBundleUseCaching = true;
			public string unityFileDirectory = "${CurrentDir}/Assets/ExportResources";
			/// <summary>
			/// Read through unityFileLoadDelaySecond, which clamps negative values to 0.
			/// </summary>
			public float unityFileLoadDelaySecond;
			public string httpFileDirectoryURL = "file:///${CurrentDir}/HttpFile/";
		}

		/// <summary>
		/// One MappingParam per platform as parsed from JSON; GetCurrentPlatformMapping reads the
		/// android entry alone.
		/// </summary>
		public class LoadSetting
		{
			public MappingParam unityEditor = new MappingParam();
			public MappingParam android = new MappingParam();
			public MappingParam iOS = new MappingParam();
			public MappingParam standaloneWindows = new MappingParam();
			public MappingParam webPlayer = new MappingParam();
		}

		/// <summary>
		/// Null until LoadMappingParam or LoadResourceFile runs; the properties below dereference
		/// it.
		/// </summary>
		private MappingParam mappingParam;


		public AssetResourceSetting()
		{

		}

		public void LoadMappingParam(MappingParam param)
		{
			this.mappingParam = param;
		}

		public void LoadResourceFile(string filepath) {
			string jsonTxt = Prirerex.Util.ResourceLoadString(filepath);
			LoadSetting totalSetting = JSONUtil.ToObject<LoadSetting>(jsonTxt, true /*perseSpacialNumber*/);
			// If parsing yields null, GetCurrentPlatformMapping passes the null through to
			// mappingParam.
			this.mappingParam = GetCurrentPlatformMapping(totalSetting);
		}

		public string assetBundleDirectoryURL {
			get {
				string str = mappingParam.assetBundleDirectoryURL;
				// Placeholders are expanded by ReplaceVariable first, then the result goes through
				// RemoveSlashTail, so callers add their own separator.
				return Prirerex.Util.RemoveSlashTail(ReplaceVariable(str));
			}
		}

		public bool assetBundleUseCaching {
			get { return mappingParam.assetBundleUseCaching; }
		}

		public string unityFileDirectory {
			get {
				string str = mappingParam.unityFileDirectory;
				return Prirerex.Util.RemoveSlashTail(ReplaceVariable(str));
			}
		}

		public float unityFileLoadDelaySecond {
			// A configured -1.5 reads as 0; positive values pass through unchanged.
			get { return UnityEngine.Mathf.Max(0f,mappingParam.unityFileLoadDelaySecond); }
		}
		
		public string httpFileDirectoryURL {
			get {
				string str = mappingParam.httpFileDirectoryURL;
				return Prirerex.Util.RemoveSlashTail(ReplaceVariable(str));
			}
		}
		

		public MappingType mappingType {
			get {
				// ToLower makes "Resources" and "RESOURCES" both give MappingType.Resources.
				switch(mappingParam.mapping.ToLower())
				{
				case "assetbundle": return MappingType.AssetBundle;
				case "resources": return MappingType.Resources;
				case "unityfile": return MappingType.UnityFile;
				case "httpfile": return MappingType.HttpFile;
				default:
					Prirerex.Log.Error("UnknownType \"mapping\"指定が異常 {0}", mappingParam.mapping);
					return MappingType.AssetBundle;
				}
			}
		}

		public string mappingPath {
			get {
				// Each of the four types yields its root prefix; the code after the switch logs
				// and returns an empty string for any other value.
				switch (mappingType) {
				case MappingType.AssetBundle: return "/AssetBundle/";
				case MappingType.Resources: return "/Resources/";
				case MappingType.UnityFile: return "/UnityFile/";
				case MappingType.HttpFile: return "/HttpFile/";
				}
				Prirerex.Log.Error("UnknownType type:{0}", mappingType);
				return string.Empty;
			}
		}

		// ${***}を置き換える
		private string ReplaceVariable(string str)
		{
			// Built afresh on each call, so the current directory is read every time a property is
			// accessed.
			Dictionary<string,string> dic = new Dictionary<string,string>();
			dic["CurrentDir"] = GetCurrentDirectory();
			dic["DataPath"] = UnityEngine.Application.dataPath;
			dic["Platform"] = GetTargetPlatformName();
			return Prirerex.Util.ReplaceMapString(str, dic, false);
		}

		// 現在プラットフォームに有効な情報を得る
		private MappingParam GetCurrentPlatformMapping(LoadSetting setting)
		{
			if ( setting == null ) return null;
			// The android entry is returned whatever the running platform; the other four entries
			// are parsed but not read here.
			return setting.android;
		}

		public string GetTargetPlatformName(){
			// Value substituted for ${Platform} by ReplaceVariable.
			return "Android";
		}

		private string GetCurrentDirectory()
		{
			return Directory.GetCurrentDirectory().Replace('\\', '/');
		}


		/// <summary>
		/// ファイルから読み込む
		/// </summary>
		public static AssetResourceSetting MakeFromResourceFile(string path) {
			AssetResourceSetting setting = new AssetResourceSetting();
			setting.LoadResourceFile(path);
			return setting;
		}

		/// <summary>
		/// 設定値から読み込む
		/// </summary>
		public static AssetResourceSetting MakeFromMappingParam(MappingParam param) {
			AssetResourceSetting setting = new AssetResourceSetting();
			setting.LoadMappingParam(param);
			return setting;
		}

	}
}
