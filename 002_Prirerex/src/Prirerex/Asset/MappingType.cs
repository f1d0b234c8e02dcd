namespace Prirerex.Asset
{
	/// <summary>
	/// The storage that "/Archive/" is mapped to (AssetResourceSetting.mappingType).
	/// </summary>
	public enum MappingType
	{
		AssetBundle,
		Resources,
		UnityFile,
		HttpFile,
	}
}
