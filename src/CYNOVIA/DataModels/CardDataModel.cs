using System;

namespace CYNOVIA.DataModels
{
	/// <summary>
	/// The chance card of a daily bonus reward: its sprite and its text (DailyBonusRewardModel.chanceCardInfo).
	/// </summary>
	[Serializable]
	public class CardDataModel
	{
		public string asset;
		public string copy;
	}
}
