using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// What a store item gives: the reward type, the amount, the token ids for a token, and the sprite to show.
	/// </summary>
	[Serializable]
	public class PackagePossibilitiesDataModel
	{
		public string internalName;
		public int min;
		public int[] ids;
		public string bundle;
		public string asset;
	}
}
