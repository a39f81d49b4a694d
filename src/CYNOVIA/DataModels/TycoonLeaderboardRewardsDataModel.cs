/*
 * Serializable wrapper around the array of possible leaderboard rewards.
 */
using System;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class TycoonLeaderboardRewardsDataModel
    {
        public PossibleRewardDataModel[] possibleRewards;
    }
}
