/*
 * Feeds a virtual scroller from one of two friend arrays, either game friends or Facebook friends
 * to invite. Each SetFriends overload stores its array, clears the other one and asks the base
 * class to refresh. GetDataLength and UpdateElementAtIndex then read whichever array is non-null.
 * Each row is bound through a GiftCenterInviteView, which gets the friend and the invite reward
 * amount.
 */
using CYNOVIA.DataModels;
using CYNOVIA.Models;

using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
    public class FriendsVirtualScroller : VirtualContentScroller
    {
        private FriendDataModel[] _friends;
        private FacebookFriendDataModel[] _inviteFriends;

        /// <summary>
        /// Read from GiftingModel only when an invite list is set; every row gets this same value.
        /// </summary>
        private int _inviteRewardAmount;

        public void SetFriends(FacebookFriendDataModel[] inviteFriends)
        {
            // Clearing the other array keeps the two sources exclusive, so GetDataLength and
            // UpdateElementAtIndex never mix them.
            _friends = null;
            _inviteFriends = inviteFriends;
            _inviteRewardAmount = GiftingModel.Instance.GetInviteRewardAmount();
            UpdateDataElements();
        }

        public void SetFriends(FriendDataModel[] friends)
        {
            _inviteFriends = null;
            _friends = friends;
            // _inviteRewardAmount keeps the value stored by the last invite-list call, or 0 if
            // there was none.
            UpdateDataElements();
        }

        public override int GetDataLength()
        {
            if (_friends != null)
            {
                return _friends.Length;
            }
            else if (_inviteFriends != null)
            {
                return _inviteFriends.Length;
            }
            else
            {
                return 0;
            }
        }

        public override void ManagedUpdate()
        {
            // Unity's overloaded equality makes this true once the component is destroyed, so the
            // base update is skipped for a dead scroller.
            if (this == null) return;

            base.ManagedUpdate();
        }

        protected override void UpdateElementAtIndex(RectTransform rt, int index)
        {
            GiftCenterInviteView giftCenterInviteView = rt.GetComponent<GiftCenterInviteView>();
            if (_friends != null)
            {
                FriendDataModel friend = GetFriendByIndex(index);
                giftCenterInviteView.SetFriend(friend, _inviteRewardAmount);
            }

            if (_inviteFriends != null)
            {
                FacebookFriendDataModel friend = GetFacebookFriendByIndex(index);
                giftCenterInviteView.SetFriend(friend, _inviteRewardAmount);
            }
        }

        private FriendDataModel GetFriendByIndex(int index)
        {
            FriendDataModel friend = null;
            // An index outside the array yields null, and UpdateElementAtIndex passes that null to
            // the view.
            if (index >= 0 && index < _friends.Length)
            {
                friend = _friends[index];
            }
            return friend;
        }

        private FacebookFriendDataModel GetFacebookFriendByIndex(int index)
        {
            FacebookFriendDataModel friend = null;
            if (index >= 0 && index < _inviteFriends.Length)
            {
                friend = _inviteFriends[index];
            }
            return friend;
        }
    }
}
