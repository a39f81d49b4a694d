/*
 * Switches screen sleep on or off through Unity's Screen.sleepTimeout, where -1 is NeverSleep.
 */
using UnityEngine;

namespace SyneMex.Utils
{
    public class DeviceUtil
    {
        public static bool SleepDisabled {
            get { return Screen.sleepTimeout == -1; }
            set { Screen.sleepTimeout = value ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting; }
        }
    }
}
