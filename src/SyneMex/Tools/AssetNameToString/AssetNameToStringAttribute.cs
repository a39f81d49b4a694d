using System;
using UnityEngine;

namespace SyneMex.Tools.AssetNameToString
{
	/// <summary>
	/// This attribute is to be used with a string variable.
	/// The custom drawer displays an asset selector, making it easy to locate and select the desired asset in project folders.
	/// Once selected, the assets name(s) will be saved to the string variable.
	/// Optionally, you can set the variables type to be chosen from an asset selector i.e. the prefab asset selector.
	/// </summary>
	public class AssetNameToStringAttribute : PropertyAttribute
	{
		public Type AssetType;

		public AssetNameToStringAttribute()
		{
			AssetType = typeof(UnityEngine.Object);
		}

		public AssetNameToStringAttribute(Type a_assetType)
		{
			AssetType = a_assetType;
		}
	}
}
