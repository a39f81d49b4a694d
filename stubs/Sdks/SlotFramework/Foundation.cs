// Stand-in for the slot-game framework's RENNOTIA.Foundation (PhantomAssetBundle, PhantomMovieTexture): the paths the client hands to the slots.
using System;

namespace RENNOTIA.Foundation
{
	/// <summary>Where the slots find their asset bundles; set by the client (Game, PreloaderController).</summary>
	public class PhantomAssetBundle
	{
		public static Func<string, string> GetAssetBundlePath;
		public static Func<string, bool> IsAssetBundleCachedFunc;
		public static string PersistentDataRelativePath;
	}

	/// <summary>Where the slots find their loose movie files; set by the client (Game).</summary>
	public static class PhantomMovieTexture
	{
		public static Func<string, string> GetAssetBundlePath;
	}
}

namespace SG.Foundation
{
	/// <summary>The same class under the framework's other namespace (PreloaderController imports SG.Foundation); one set of values.</summary>
	public class PhantomAssetBundle : RENNOTIA.Foundation.PhantomAssetBundle
	{
	}
}
