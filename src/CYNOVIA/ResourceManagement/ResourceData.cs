/*
 * Serializable records naming the asset bundles to load and each asset's id, bundle, name and
 * type, kept in a ScriptableObject.
 */
using UnityEngine;

namespace CYNOVIA.ResourceManagement
{
	[System.Serializable]
	public class AssetData
	{
		public string id;
		public string bundleName;
		public string assetName;
		public string assetType;
	}

	[System.Serializable]
	[CreateAssetMenu(menuName = "Resources/Data", fileName = "ResourceData")]
	public class ResourceData : ScriptableObject
	{
		public string[] assetBundles = null;
		public AssetData[] assets = null;
	}
}
