/*
 * Holds gifting and invite limits and rewards from the server, plus derived counts and reward
 * totals.
 */
using UnityEngine;
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
    public class GiftingModel : BaseModel<GiftingModel>
    {
        /// <summary>
        /// A single static request object, built once and shared by all instances.
        /// </summary>
        public static GiftDataModel FacebookLoginRequest = new GiftDataModel( "facebook_login_button" );
        public int giftsAcceptedToday;
        public int giftsMaxDaily;
        public int facebookFirstConnectFlag;
        public PossibleRewardDataModel[] possibleFacebookConnectReward;
        public PossibleRewardDataModel[] possibleInviteAcceptedReward;
        public RecentFacebookFriendDataModel giftsGivenToday;
        public InvitedFriendsDataModel invitesSentToday;

        //Defaults
        public string inviteTitle;
        public string inviteMessage;

        /// <summary>
        /// These defaults stay in place unless deserialization supplies other values.
        /// </summary>
        public string sendGiftTitle = "Sending Gift";
        public string sendGiftMessage = "# has sent you a gift!";

        /// <summary>
        /// Clamped at zero: with a maximum of 10 and 12 already accepted, this gives 0, not -2.
        /// </summary>
        public int giftsThatCanBeAccepted { get { return Mathf.Max( 0, giftsMaxDaily - giftsAcceptedToday ); } }

        /// <summary>
        /// Requires giftsGivenToday to be non-null.
        /// </summary>
        public string[] recentGiftRecipients { get { return giftsGivenToday.facebookIds; } }

        /// <summary>
        /// Sums min over every entry whose internalName is "CHIPS" and ignores other types.
        /// Example: CHIPS entries with 100 and 50 give 150.
        /// </summary>
        public int GetInviteRewardAmount()
        {
            int reward = 0;

            if( possibleInviteAcceptedReward != null && possibleInviteAcceptedReward.Length > 0 )
            {
                foreach( PossibleRewardDataModel reW in possibleInviteAcceptedReward )
                {
                    if( reW.internalName == "CHIPS" )
                        reward += reW.min;
                }
            }
            return reward;
        }

        public int GetFacebookLoginRewardAmount()
        {
            // Only the first entry's min counts; a null or empty array gives 0.
            return possibleFacebookConnectReward != null && possibleFacebookConnectReward.Length > 0 ? possibleFacebookConnectReward[0].min : 0;
        }
    }
}
