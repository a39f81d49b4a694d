/*
 * Server model holding a base reward list, a chance card, and that card's reward list.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
    public class DailyBonusRewardModel : BaseModel<DailyBonusRewardModel>
    {
        public RewardDataModel[] baseReward;
        public CardDataModel chanceCardInfo;
        public RewardDataModel[] chanceCardReward;
    }
}
