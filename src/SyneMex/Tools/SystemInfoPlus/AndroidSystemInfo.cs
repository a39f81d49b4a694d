/*
 * Fills the shared device fields with Android values when initialization runs
 * LoadPlatformSpecificData, drawing on AndroidUtils and on Unity's model and OS strings. The
 * Android ID is added to the debug log output, and low-power mode is read live on each access
 * rather than stored.
 */
using SyneMex.Tools.MobileUtils;

using UnityEngine;

namespace SyneMex.Tools.SystemInfoPlus
{
    public class AndroidSystemInfo : BaseMobileSystemInfo
    {
        private string _androidId;

        public string AndroidID {
            get { return _androidId; }
        }

        public override bool LowPowerMode {
            get { return AndroidUtils.Instance.SystemInfo.InLowPowerMode; }
        }

        public override void DebugLogAllValues()
        {
            base.DebugLogAllValues();
            Debug.Log("Android ID: " + _androidId);
        }

        protected override void LoadPlatformSpecificData()
        {
            base.LoadPlatformSpecificData();

            _androidId = AndroidUtils.Instance.SystemInfo.AndroidID;
            _deviceName = AndroidUtils.Instance.SystemInfo.AndroidDeviceName;
            _deviceCarrier = AndroidUtils.Instance.SystemInfo.CarrierName;

            var tokens = SystemInfo.deviceModel;
            // Splits the model string at its first space: "Acme X1 Pro" gives manufacturer "Acme"
            // and hardware " X1 Pro", which keeps the leading space.
            _deviceManufacturer = tokens.Split(' ')[0];
            _deviceHardware = tokens.Substring(tokens.IndexOf(' '));  

            _mobileType = AndroidUtils.Instance.SystemInfo.MobileType;

            _deviceOS = string.Format("Android ({0})", AndroidUtils.Instance.SystemInfo.OSCodeName);

            var osTokens = SystemInfo.operatingSystem.Split(' ');
            // Picks space-separated tokens by position: "Android OS 10 / API-29 ..." gives "10
            // API-29", and a string with fewer than five tokens keeps only the third.
            _deviceOSVersion = osTokens.Length >= 5 ? string.Format("{0} {1}", osTokens[2], osTokens[4]) : osTokens[2];

            _locale = AndroidUtils.Instance.SystemInfo.LocaleDescription;
        }
    }
}
