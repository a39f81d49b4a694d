using System;
using System.Text;
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using CYNOVIA.UI.Utils;

namespace CYNOVIA.Models
{
	public class TycoonModeModel : BaseModel<TycoonModeModel>
	{
		public const string SEASON_ENDS_TEXT = "Season ends in ";
		
		public long tycoonXP;
		public long xpRequired;
		public int unlockLevel;
		public int trophyCount;
		public int allTimeTrophyCount;
		public string baseTierIcon;
		public bool canPopIntro = false;
		public string bucket;

		public TycoonModeSeasonDataModel season = new TycoonModeSeasonDataModel();
		public TycoonModeTierDataModel currentTier = new TycoonModeTierDataModel();
		public TycoonModeTierDataModel nextTier = new TycoonModeTierDataModel();

		/// <summary>
		/// Gets a value indicating whether this instance is a season active.
		/// </summary>
		public bool SeasonActive
		{
			get {
				if( season != null &&
				    season.endDate != null &&
				    season.startDate != null &&
				    season.RemainingTimeInSeconds > 0 )
				{
					return true;
				}
				return false;
			}
		}
		
		/// <summary>
		/// Tells if the player can enter Tycoon Mode. This does not verify that the Season is active
		/// </summary>
		/// <value><c>true</c> if this player can enter tycoon mode; otherwise, <c>false</c>.</value>
		public bool CanEnterTycoonMode
		{
			get
			{
				return BaseModel<PlayerModel>.Instance.level >= unlockLevel;
			}
		}

		/// <summary>
		/// Gets a value specifying the player's progress towards reaching the next Trophy Tier
		/// </summary>
		public float TrophyProgress
		{
			get
			{
				return ( float )tycoonXP / ( float )xpRequired;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether the player has yet to collect any trophies
		/// </summary>
		public bool FirstTimeInTycoonMode
		{
			get
			{
				return allTimeTrophyCount <= 0;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this player is at the top tier.
		/// </summary>
		public bool IsAtTopTier
		{
			get
			{
				return season.TopTierName == currentTier.name;
			}
		}

		/// <summary>
		/// Gets the season remaining time.
		/// </summary>
		/// <returns>The season remaining time.</returns>
		public string GetRemainingSeasonTime()
		{
			StringBuilder time = new StringBuilder( SEASON_ENDS_TEXT );
			TimeSpan timeSpan = season.TimeTilSeasonEnd;
			time.Append( TimeFormatUtil.FormatTime( timeSpan ) );
			time.Append( "!" );
			return time.ToString();
		}

		/// <summary>
		/// Gets the current Player's Tycoon Mode rank.
		/// </summary>
		/// <returns>The player rank.</returns>
		/// <param name="topPlayers">Top players.</param>
		public int GetPlayerRank( TycoonModeTopPlayerDataModel[] topPlayers )
		{
			int playerId = BaseModel<PlayerModel>.Instance.id;
			int count = 0;

			if( topPlayers == null )
			{
				return -1;
			}

			foreach( TycoonModeTopPlayerDataModel top in topPlayers )
			{
				count++;
				if( playerId == top.playerId )
				{
					return count;
				}
			}
			return -1;
		}
	}
}
