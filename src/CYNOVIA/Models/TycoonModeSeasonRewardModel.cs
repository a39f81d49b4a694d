using System.Text;
using SyneMex.ServerComs.Models;
using CYNOVIA.Stats;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	public class TycoonModeSeasonRewardModel : BaseModel<TycoonModeSeasonRewardModel>
	{
		private const string FIRST_PLACE = "1st Place!";
		private const string SECOND_PLACE = "2nd Place!";
		private const string THIRD_PLACE = "3rd Place!";
		private const string STAT_FIRST_PLACE = "first_place";
		private const string STAT_SECOND_PLACE = "second_place";
		private const string STAT_THIRD_PLACE = "third_place";

		public int trophyCount;
		public TycoonModeTierDataModel currentTier = new TycoonModeTierDataModel();
		public RewardDataModel[] tierERewards;
		public RewardDataModel[] leaderboardRewards;
		public TycoonModeTopPlayerDataModel[] topPlayers;
		public bool seasonEnded = false;

		// Custom models start here
		public string leaderboardPlacement;
		private long _leaderboardCoinReward = 0;
		private long _leaderboardMbReward = 0;
		private long _tierCoinReward = 0;
		private long _tierMbReward = 0;
		private bool _tokenRewarded = false;
		private string _tokenName = string.Empty;

		/// <summary>
		/// Gets a value indicating whether this player made a tier
		/// </summary>
		public bool PlayerMadeTier
		{
			get
			{
				return currentTier != null && currentTier.name != null;
			}
		}

		/// <summary>
		/// Gets the leaderboard coin reward.
		/// </summary>
		public long LeaderboardCoinReward
		{
			get{ return _leaderboardCoinReward; }
		}

		/// <summary>
		/// Gets the leaderboard monopoly buck reward.
		/// </summary>
		public long LeaderboardMbReward
		{
			get { return _leaderboardMbReward; }
		}

		/// <summary>
		/// Gets the tier coin reward.
		/// </summary>
		public long TierCoinReward
		{
			get { return _tierCoinReward; }
		}

		/// <summary>
		/// Gets the tier monopoly buck reward.
		/// </summary>
		public long TierMBReward
		{
			get { return _tierMbReward; }
		}

		/// <summary>
		/// Gets the total coin reward.
		/// </summary>
		public long TotalCoinReward
		{
			get { return _leaderboardCoinReward + TierCoinReward; }
		}

		/// <summary>
		/// Gets the total monopoly buck reward.
		/// </summary>
		public long TotalMbReward
		{
			get { return _leaderboardMbReward + _tierMbReward; }
		}
		
		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
			
			seasonEnded = true;
			
			GetPlayerPlacement();
			CalculateTierRewards();
			CalculateLeaderboardRewards();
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

		public string GetPlayerPlacement()
		{
			int place = BaseModel<TycoonModeModel>.Instance.GetPlayerRank( topPlayers );
			string placement = string.Empty;

			switch( place )
			{
				case 1:
					leaderboardPlacement = STAT_FIRST_PLACE;
					placement = FIRST_PLACE;
					break;
				case 2:
					leaderboardPlacement = STAT_SECOND_PLACE;
					placement = SECOND_PLACE;
					break;
				case 3:
					leaderboardPlacement = STAT_THIRD_PLACE;
					placement = THIRD_PLACE;
					break;
				default:
					break;
			}

			return placement;
		}
		
		/// <summary>
		/// Put together the total award amounts for leaderboard placements
		/// </summary>
		private void CalculateLeaderboardRewards()
		{
			_leaderboardCoinReward = 0;
			_leaderboardMbReward = 0;
			if( leaderboardRewards != null && leaderboardRewards.Length > 0 )
			{
				foreach( RewardDataModel award in leaderboardRewards )
				{
					if( award.id == 1 )
					{
						_leaderboardCoinReward += award.quantity;
					}
					if( award.id == 3 )
					{
						_leaderboardMbReward += award.quantity;
					}
					if( award.id == 4 )
					{
						_tokenRewarded = true;
						_tokenName = award.internalName.ToLower().Replace( ' ', '_' );
					}
				}
			}
		}
		
		/// <summary>
		/// Put together the total award amounts for tier placements
		/// </summary>
		private void CalculateTierRewards()
		{
			_tierCoinReward = 0;
			_tierMbReward = 0;
			if( tierERewards != null && tierERewards.Length > 0 )
			{
				foreach( RewardDataModel award in tierERewards )
				{
					if( award.id == 1 )
					{
						_tierCoinReward += award.quantity;
					}
					if( award.id == 3 )
					{
						_tierMbReward += award.quantity;
					}
				}
			}
		}

		/// <summary>
		/// Sends the server comms and Stat when winners are found for the current season
		/// </summary>
		public void DetermineWinners()
		{
			StringBuilder winners = new StringBuilder();
			int count = 0;
			
			if( topPlayers != null )
			{
				foreach( TycoonModeTopPlayerDataModel player in topPlayers )
				{
					if( count < 3 )
					{
						winners.Append( player.playerId );
						winners.Append( "." );
						winners.Append( player.trophyCount );
						if( count < 2 )
						{
							winners.Append( "," );
						}
					}
					else
					{
						break;
					}
					count++;
				}
			}
			else
			{
				winners.Append( "no_winners" );
			}

			string season = string.Empty;

			if( BaseModel<TycoonModeModel>.Instance.season != null )
			{
				season = BaseModel<TycoonModeModel>.Instance.season.name == null ? string.Empty :
					BaseModel<TycoonModeModel>.Instance.season.name;
			}

			string bucket = BaseModel<TycoonModeModel>.Instance.bucket == null ?
				string.Empty : BaseModel<TycoonModeModel>.Instance.bucket;

			Stat.TycoonModeSeasonEnd( winners.ToString(), season, bucket );
		}
		
		/// <summary>
		/// Attempts to send all the stats relevant to the season rewards
		/// </summary>
		public void SendEndOfSeasonStats()
		{
			if( !seasonEnded )
			{
				return;
			}
			
			DetermineWinners();
			
			if( string.IsNullOrEmpty( leaderboardPlacement ) )
			{
				GetPlayerPlacement();
			}
			string tierName = "unranked";
			if( currentTier.name != null )
			{
				tierName = currentTier.GetStatFriendlyTierName();
			}
			if( _tierCoinReward > 0 )
			{
				Stat.TycoonModeCoinReward( tierName, _tierCoinReward );
			}
			if( _tierMbReward > 0 )
			{
				Stat.TycoonModeMonopolyBucksReward( tierName, _tierMbReward );
			}
			if( _leaderboardCoinReward > 0 )
			{
				Stat.TycoonModeCoinReward( leaderboardPlacement, _leaderboardCoinReward );
			}
			if( _leaderboardMbReward > 0 )
			{
				Stat.TycoonModeMonopolyBucksReward( leaderboardPlacement, _leaderboardMbReward );
			}
			if( _tokenRewarded )
			{
				StatsManager.SetField( "token_name", _tokenName );
				Stat.TokenUnlock( leaderboardPlacement );
			}
		}
	}
}
