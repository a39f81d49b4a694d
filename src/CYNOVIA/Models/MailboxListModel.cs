/*
 * Holds the inbox of gift entries from the server. After deserialization the entries are split
 * into revenue entries and claimable gifts, and both lists are rebuilt from inbox each time. Id
 * lookups and the player-gift count scan the full inbox. The timing helpers read only the revenue
 * list.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using SyneMex.ServerComs.Models;
using UnityEngine;
using CYNOVIA.DataModels;
using SyneMex.ServerComs.Utils;

namespace CYNOVIA.Models
{
    public class MailboxListModel : BaseModel<MailboxListModel>
    {
        /// <summary>
        /// Starts empty so the loops run before any data arrives.
        /// </summary>
        public GiftDataModel[] inbox = new GiftDataModel[0];

        List<GiftDataModel> _gifts = new List<GiftDataModel>();
        List<GiftDataModel> _revenues = new List<GiftDataModel>();

        public List<GiftDataModel> Gifts{ get{ return _gifts; } }
        public List<GiftDataModel> Revenues { get { return _revenues; } }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // Both lists are cleared first so repeated deserializations don't duplicate entries.
            _revenues.Clear();
            _gifts.Clear();
            foreach( GiftDataModel gift in inbox )
            {
                if( gift == null )
                    continue;

                // Revenue entries are kept even when not yet claimable. Other gifts are kept only
                // when claimable, and the rest stay only in inbox.
                if( gift.IsRevenue )
                    _revenues.Add( gift );
                else if( gift.AvailableToClaim )
                    _gifts.Add( gift );
            }
        }

        /// <summary>
        /// Requires an existing id. Moves availability to server time plus periodInterval; for
        /// example, 1000 and 3600 give 4600.
        /// </summary>
        public void MarkRevenueCollected( string revId )
        {
            GiftDataModel rev = GetGiftById( revId );
            rev.availableTimestamp = (long)ServerTimeUtil.serverTimeNow() + rev.periodInterval;
        }

        public int PlayerGiftCount()
        {
            int count = 0;
            foreach( GiftDataModel gift in inbox )
            {
                if( gift.IsPlayerGift )
                    count++;
            }
            return count;
        }

        public GiftDataModel GetGiftById( string giftId )
        {
            foreach( GiftDataModel gift in inbox )
            {
                if( gift.id == giftId )
                    return gift;
            }
            return null;
        }

        public bool IsGiftOnFacebook( string giftId )
        {
            foreach( GiftDataModel gift in inbox )
            {
                if( gift.id == giftId && gift.IsPlayerGift )
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Counts only the revenue entries that are claimable now.
        /// </summary>
        public int GetCollectableRevenueCount()
        {
            var count = 0;

            foreach( var revenue in _revenues )
            {
                if( revenue.AvailableToClaim )
                    count++;
            }

            return count;
        }

        public TimeSpan GetShortestNextCollectTimeSpan()
        {
            // With no revenue entries the result stays TimeSpan.MaxValue; callers must treat that
            // as "none".
            var minSpan = TimeSpan.MaxValue;

            foreach( var revenue in _revenues )
            {
                var timeRemaining = revenue.TimeTilAvailable;

                if( timeRemaining < minSpan )
                    minSpan = timeRemaining;
            }

            return minSpan;
        }
    }
}
