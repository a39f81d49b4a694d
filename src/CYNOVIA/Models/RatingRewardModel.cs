/*
 * Holds one rewards array, null until assigned, reachable through
 * BaseModel<RatingRewardModel>.Instance.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	public class RatingRewardModel : BaseModel<RatingRewardModel>
	{
		public RewardDataModel[] rewards;
	}
}
