/*
 * Server model whose only data is an array of reward entries.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI.Utils;


namespace CYNOVIA.Models
{
    public class ChallengeRewardModel : BaseModel<ChallengeRewardModel>
    {
        public RewardDataModel[] rewards;
    }
}
