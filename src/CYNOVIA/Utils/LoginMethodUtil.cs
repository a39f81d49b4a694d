namespace CYNOVIA.Utils
{
    /// <summary>
    /// Util class to help manage explicit login methods, to understand:
    /// a) what method on the client side has been used 
    /// and
    /// b) what authentication method was sent as the result on the server
    /// 
    /// Be sure that the LoginMethod enum matches the AuthenticationMethod associated
    /// with the items so they can be parsed enum to enum. 
    /// </summary>
    public static class LoginMethodUtil
    {
        /// <summary>
        /// Store the ProfileLogin.Method as a string "enum" representation
        /// so we can parse the values back out as enum.
        /// </summary>
        public const string LOGIN_METHOD_PREF = "LoginMethod";

        /// <summary>
        /// Explicit method indication of logins in CYNOVIA.
        /// </summary>
        public enum LoginMethod
        {
            Invalid  = 0,
            Guest    = 1,
            Facebook = 2
        }
    }
}
