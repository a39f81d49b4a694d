/*
 * Subclasses AssetBundleLoader and makes all four overridden checks return false: the editor
 * checks for loading a manifest, loading a bundle and downloading a bundle, and the local-bundle
 * check.
 */
using UnityEngine;
using System;
using SyneMex.CacheManagement;
using SyneMex.AssetBundles;
using CYNOVIA.Controllers;

namespace CYNOVIA.AssetBundles
{
	public class SlotsAssetBundleLoader : AssetBundleLoader
	{
//-------------------------------------------------------------------------------------------------
// General

		protected override bool EditorCheckLoadManifest(ref string manifestName, Action<AssetBundle> loadedCallback=null)
		{
			return false;
		}

		protected override bool EditorCheckLoadBundle(Action<AssetBundle> onComplete = null)
		{
			return false;
		}

		protected override bool EditorCheckDownloadBundle(Action<AssetBundle> onComplete = null)
		{
			return false;
		}
		
		/// <summary>
		/// Returning false reports local bundles as unusable for this loader.
		/// </summary>
		protected override bool CanUseLocalBundles()
		{
			return false;
		}
	}
}
