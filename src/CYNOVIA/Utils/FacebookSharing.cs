/*
 * Reports whether a Facebook share can go ahead. It is true only when the player is logged in and
 * the current access token's permission list contains "user_friends", and false otherwise.
 */
namespace CYNOVIA.Utils
{
    public class FacebookSharing
    {
        public static bool CanShare()
        {
            if (global::Facebook.Unity.FB.IsLoggedIn)
            {
                string[] permissions = global::Facebook.Unity.AccessToken.CurrentAccessToken.Permissions;
                for (int i = 0; i < permissions.Length; i++)
                {
                    if (permissions[i] == "user_friends")
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }
    }
}
