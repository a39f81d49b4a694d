using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// One day of the daily bonus (DailyBonusModel.lootPerDay): a chance card day, or the rewards the day may give.
	/// </summary>
	[Serializable]
	public class DailyBonusCardDataModel
	{
		public int day;
		public bool chanceCard;
		public PossibleRewardDataModel[] possibilities;
	}
}
