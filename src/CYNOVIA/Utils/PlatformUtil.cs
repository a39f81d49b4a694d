/*
 * Works out the app's platform once and caches it in static fields. WebGL maps to facebook, iPhone
 * to iOS, and Android and every other runtime, the editor included, to android. On Android, a
 * device model containing "amazon" in any case also sets the hardware platform to kindle. The
 * string getters return enum member names, and on such devices GetSubplatformStr returns the
 * hardware name instead of the platform name.
 */
using UnityEngine;

namespace CYNOVIA.Utils
{
    public class PlatformUtil
    {
        public static Platform GetPlatform()
        {
            return InternalCheckSetPlatform();
        }

        public static string GetPlatformStr()
        {
            // The platform is detected on first use, and later calls read the cached value.
            if(_platform == Platform.unknown)
            {
                InternalCheckSetPlatform();
            }
            return _platform.ToString();
        }

        public static string GetSubplatformStr()
        {
            string outputStr;

            if(IsKindleDevice())
            {
                // On such devices the sub-platform string is "kindle" rather than "android".
                outputStr = _hardwarePlatform.ToString();
            }
            else
            {
                outputStr = GetPlatformStr();
            }

            return outputStr;
        }

        public static bool IsKindleDevice()
        {
            if(_platform == Platform.unknown)
            {
                InternalCheckSetPlatform();
            }

            return _hardwarePlatform == HardwarePlatform.kindle;
        }

        private static Platform InternalCheckSetPlatform()
        {
            // This runs only while the platform is unknown, and every case assigns a known value,
            // so detection happens once.
            if(_platform == Platform.unknown)
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.WebGLPlayer:
                        _platform = Platform.facebook;
                        break;
                    case RuntimePlatform.Android:
                        _platform = Platform.android;

                        if (SystemInfo.deviceModel.ToLower().Contains("amazon"))
                        {
                            _hardwarePlatform = HardwarePlatform.kindle;
                        }

                        break;
                    case RuntimePlatform.IPhonePlayer:
                        _platform = Platform.iOS;
                        break;
                    default:
                        _platform = Platform.android;
                        break;
                }
            }
            return _platform;
        }
        private static Platform _platform = Platform.unknown;
        private static HardwarePlatform _hardwarePlatform = HardwarePlatform.unknown;

    }
}
