using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	public class TycoonModeLeaderboardModel : BaseModel<TycoonModeLeaderboardModel>
	{
		public TycoonLeaderboardRewardsDataModel[] rankRewards;
		public TycoonModeTopPlayerDataModel[] topPlayers;

		/// <summary>
		/// Gets the reward amount at index
		/// </summary>
		/// <returns>The reward amount at index.</returns>
		/// <param name="index">Index.</param>
		public int GetRewardAmount( int index )
		{
			return rankRewards != null && rankRewards.Length > 0 && index < rankRewards.Length ? rankRewards[ index ].possibleRewards[ 0 ].min : 0;
		}

		/// <summary>
		/// Gets the icon for a reward at index.
		/// </summary>
		/// <returns>The reward icon at index.</returns>
		/// <param name="index">Index.</param>
		public string GetRewardIcon( int index )
		{
			switch( GetRewardTypeAtIndex( index ) )
			{
				case "CHIPS":
					return "iconCoin";
				case "MONOPOLY_BUCKS":
					return "iconBucks";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Gets a single player from the top players list
		/// </summary>
		/// <returns>The player on leaderboard.</returns>
		public TycoonModeTopPlayerDataModel GetPlayerOnLeaderboard()
		{
			TycoonModeTopPlayerDataModel topPlayer = null;
			if( topPlayers != null )
			{
				foreach( TycoonModeTopPlayerDataModel player in topPlayers )
				{
					if( player.playerId == BaseModel<PlayerModel>.Instance.id )
					{
						topPlayer = player;
					}
				}
			}

			return topPlayer;
		}

		private string GetRewardTypeAtIndex( int index )
		{
			return rankRewards != null && rankRewards.Length > 0 && index < rankRewards.Length ? rankRewards[ index ].possibleRewards[ 0 ].internalName : string.Empty;
		}
	}
}
