/*
 * Holds two friend lists from the server; PostConstruct gives both empty instances, so they are
 * non-null right after construction.
 */
using SyneMex.ServerComs.Models;
using CYNOVIA.DataModels;

namespace CYNOVIA.Models
{
    public class FacebookFriendsModel : BaseModel<FacebookFriendsModel>
    {
        public FacebookFriendsDataModel gameFriends;
        public FacebookFriendsDataModel invitableFriends;

        public override void PostConstruct()
        {
            gameFriends = new FacebookFriendsDataModel();
            invitableFriends = new FacebookFriendsDataModel();
        }
    }
}
