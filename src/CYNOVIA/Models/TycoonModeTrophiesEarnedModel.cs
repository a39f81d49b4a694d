using System;
using SyneMex.ServerComs.Models;
using CYNOVIA.Stats;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
	public class TycoonModeTrophiesEarnedModel : BaseModel<TycoonModeTrophiesEarnedModel>
	{
		private const string TROPHY_COLLECT = "trophy_collect";

		public int trophiesEarned;
		public TycoonModeTierDataModel currentTier = new TycoonModeTierDataModel();
		public TycoonModeTierDataModel nextTier = new TycoonModeTierDataModel();
		public string endDate;
		public RewardDataModel[] rewards;
		private long _coinReward;
		private long _buckReward;

		/// <summary>
		/// Gets the award amount for coins found
		/// </summary>
		public long CoinReward
		{
			get{ return _coinReward; }
		}

		/// <summary>
		/// Gets the award amount for monopoly bucks found
		/// </summary>
		public long BucksReward
		{
			get{ return _buckReward; }
		}

		/// <summary>
		/// Calculates the end of the season date on the player's level up 
		/// </summary>
		public DateTime EndDate
		{
			get{ return Convert.ToDateTime( endDate == null ? "1970-01-01 00:00:00" : endDate ); }
		}

		public override void OnAfterDeserialize()
		{
			base.OnAfterDeserialize();
			
			CalculateRewards();
		}
		
		/// <summary>
		/// Put together the total award amount for trophies
		/// </summary>
		private void CalculateRewards()
		{
			_coinReward = 0;
			_buckReward = 0;
			if( rewards != null && rewards.Length > 0 )
			{
				foreach( RewardDataModel award in rewards )
				{
					if( award.id == 1 )
					{
						_coinReward += award.quantity;
					}
					if( award.id == 3 )
					{
						_buckReward += award.quantity;
					}
				}
				if( _coinReward > 0 )
				{
					Stat.TycoonModeCoinReward( TROPHY_COLLECT, _coinReward );
				}
				if( _buckReward > 0 )
				{
					Stat.TycoonModeMonopolyBucksReward( TROPHY_COLLECT, _buckReward );
				}
			}
		}
	}
}
