/*
 * Holds the result of a level-up from the server. After each deserialization it totals the coin
 * and MonopolyBucks rewards, records stats and tracking events, and starts a tycoon season. The
 * season starts when the new level equals TycoonModeModel's unlock level and a season is active.
 */
using CYNOVIA.DataModels;
using CYNOVIA.Stats;
using SyneMex.ServerComs.Models;
using SyneMex.Utils;
using RewardType = CYNOVIA.DataModels.RewardDataModel.RewardType;
using CYNOVIA.Utils;
using UnityEngine;

namespace CYNOVIA.Models
{
    public class LevelUpModel : BaseModel<LevelUpModel>
    {
        private const string TYCOON_START = "tycoonStart";

        public RewardDataModel[] rewards;
        public int levelsGained;
        public int[] slotsUnlocked;
        public bool denomsChanged;
        public long[] betsPerLine;
        public int newLevel;

        /// <summary>
        /// Derived totals, recomputed by CalcRewards on every deserialization.
        /// </summary>
        long _coinReward;
        long _mbReward;

        public long CoinReward { get { return _coinReward; } }
        public long MonopolyBucksReward { get { return _mbReward; } }

        public override void ResetToDefaults()
        {
            // Clears only the arrays; numeric fields and the totals keep their values.
            rewards = null;
            slotsUnlocked = null;
            betsPerLine = null;
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            CalcRewards();

            if( newLevel == TycoonModeModel.Instance.unlockLevel && TycoonModeModel.Instance.SeasonActive )
            {
	            // Stores the season id under TYCOON_START in local settings.
	            Settings.SetString( TYCOON_START, TycoonModeModel.Instance.season.id );

	            // A null name or bucket is passed to the stat as an empty string.
	            var seasonName = TycoonModeModel.Instance.season.name ?? string.Empty;
	            var bucket = TycoonModeModel.Instance.bucket ?? string.Empty;
	            Stat.TycoonModeSeasonStart( seasonName, bucket );
            }
        }

        void CalcRewards()
        {
            // Reset first, so totals from an earlier payload don't accumulate.
            _coinReward = 0;
            _mbReward = 0;

            if( rewards != null && rewards.Length > 0 )
            {
                foreach( RewardDataModel reward in rewards )
                {
	                // Entries are summed by id. Example: CHIPS 500, CHIPS 250 and MONOPOLY_BUCKS 3
	                // give coins 750 and bucks 3.
	                if( reward.id == (long)RewardType.CHIPS )
		                _coinReward += reward.quantity;

	                if( reward.id == (long)RewardType.MONOPOLY_BUCKS )
		                _mbReward += reward.quantity;
                }

                // These stats fields are set only when the rewards are non-empty.
                StatsManager.SetField( "levels_gained", levelsGained );
                StatsManager.SetField( "max_bet_changed", denomsChanged );

	            if( _coinReward > 0 )
		            Stat.LevelUpCoins( _coinReward );

	            if( _mbReward > 0 )
		            Stat.LevelUpMonopolyBucks( _mbReward );
            }

	        // Fires for any payload with newLevel 5, even one with no rewards.
	        if( newLevel == 5 )
		        AdjustService.TrackEvent( AdjustService.Events.reachedLevel5 );

	        if( slotsUnlocked != null && slotsUnlocked.Length > 0 )
	        {
		        // Each unlocked slot id logs two separate stats.
		        for( var i = 0; i < slotsUnlocked.Length; i++ )
		        {
			        var id = slotsUnlocked[i];
			        Stat.SlotUnlocked( id );
			        Stat.LevelUpUnlockedSlot( id );
		        }
	        }
        }
    }
}
