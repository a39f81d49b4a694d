using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// A reward the server may give: its reward type (id as RewardDataModel.RewardType, internalName as the
	/// RewardDataModel.REWARD_TYPE_* names) and the least amount.
	/// </summary>
	[Serializable]
	public class PossibleRewardDataModel
	{
		public int id;
		public string internalName;
		public int min;
	}
}
