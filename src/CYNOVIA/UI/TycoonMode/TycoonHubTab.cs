/*
 * Two tabs, Rewards (0) and Leaderboard (1); Rewards is the default.
 */
namespace CYNOVIA.UI.TycoonMode
{
    public enum TycoonHubTab
    {
        Rewards,
        Leaderboard
    }
}
