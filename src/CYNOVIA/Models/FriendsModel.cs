/*
 * Holds the friend list from the server with a total count, plus a lookup by id.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;
using System;

namespace CYNOVIA.Models
{
    public class FriendsModel : BaseModel<FriendsModel>
    {
        public FriendDataModel[] friendList;
        public int totalFriends;

        /// <summary>
        /// Scans friendList in order and returns the first entry whose id equals fbId. It returns
        /// null when the list is null or has no match.
        /// </summary>
        public FriendDataModel getFriend( String fbId )
        {
            FriendDataModel friend = null;

            if( this.friendList != null )
            {
                int friendListLength = this.friendList.Length;

                for( int i = 0; i < friendListLength; i++ )
                {
                    friend = this.friendList[i];

                    if( friend.id == fbId )
                        return friend;
                }
            }

            return null;
        }
    }
}
