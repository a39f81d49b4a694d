/*
 * Serializable challenge record whose reward accessors read only the first possible reward,
 * falling back to 0 or an empty string when the array is null or empty.
 */
using System;

namespace CYNOVIA.DataModels
{
	[Serializable]
	public class ChallengeDataModel 
	{
		public string id;
		public string title;
		public string descriptionTemplate;
		public string asset;
		public string type;
		public int goal;
		public int slotId;
		public string icon;
		public string featured;
		public long end;
		public PossibleRewardDataModel[] possibleRewards;

		public int RewardAmount
		{
			get { return possibleRewards != null && possibleRewards.Length > 0 ? possibleRewards[0].min : 0; }
		}
		
		public string RewardType
		{
			get { return possibleRewards != null && possibleRewards.Length > 0 ? possibleRewards[0].internalName : string.Empty; }
		}

		public int FeaturedLevel
		{
			get { return string.IsNullOrEmpty(featured) ? 1 : 0; }
		}
	}
}
