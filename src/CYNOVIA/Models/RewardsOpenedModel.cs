/*
 * Holds one rewards array, null until assigned, reachable through
 * BaseModel<RewardsOpenedModel>.Instance.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	public class RewardsOpenedModel : BaseModel<RewardsOpenedModel>
	{
		public RewardDataModel[] rewards;
	}
}
