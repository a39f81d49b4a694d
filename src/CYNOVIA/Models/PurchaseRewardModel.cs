/*
 * Carries a purchase result and its rewards, and reports the coin amount.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	public class PurchaseRewardModel : BaseModel<PurchaseRewardModel>
	{
		public int status;
		public string platformSpecificId;
		public long costPennies;
		public string transactionId;
		public RewardDataModel[] rewards;

		public int GetCoinRewardAmount()
		{
			// Returns only the first coin reward's quantity, not a sum; returns 0 when no reward
			// is coins.
			foreach( RewardDataModel reward in rewards )
			{
				if( reward.IsCoins() )
				{
					return reward.quantity;
				}
			}
			return 0;
		}
	}
}
