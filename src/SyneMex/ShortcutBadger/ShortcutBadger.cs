/*
 * Reads and sets the app icon badge count by calling static methods of a Java class through
 * Unity's Android bridge. Each call opens the class and disposes it afterwards. Java exceptions
 * are logged rather than rethrown, and GetBadge then reports 0.
 */
using UnityEngine;

namespace SyneMex.ShortcutBadger
{
    public static class ShortcutBadger
    {
        public static int GetBadge()
        {
            try
            {
                using (AndroidJavaClass shortcutBadgerManager = new AndroidJavaClass("com.nordavo.shortcutbadgermanager.ShortcutBadgerManager"))
                {
                    return shortcutBadgerManager.CallStatic<int>("getBadge");
                }
            }
            catch (AndroidJavaException javaException)
            {
                Debug.LogException(javaException);
                return 0;
            }
        }

        /// <summary>
        /// No value signals failure here; callers only see the logged exception.
        /// </summary>
        public static void SetBadge(int badgeNumber)
        {
            try
            {
                using (AndroidJavaClass shortcutBadgerManager = new AndroidJavaClass("com.nordavo.shortcutbadgermanager.ShortcutBadgerManager"))
                {
                    shortcutBadgerManager.CallStatic("setBadge", badgeNumber);
                }
            }
            catch (AndroidJavaException javaException)
            {
                Debug.LogException(javaException);
            }
        }
    }
}
