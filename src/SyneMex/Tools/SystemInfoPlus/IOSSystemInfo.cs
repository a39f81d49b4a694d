/*
 * Fills iOS device details after the shared mobile loading. Most values come from IOSUtils or
 * Unity's SystemInfo, and the device vendor is fixed as Apple. IDFA reuses the advertiser ID
 * field, and IDFV reuses Unity's device identifier.
 */
using SyneMex.Tools.MobileUtils;

using UnityEngine;

namespace SyneMex.Tools.SystemInfoPlus
{
    public class IOSSystemInfo : BaseMobileSystemInfo
    {
        private string _idfv;

        public string Idfa {
            get { return _advertiserId; }
        }

        public string Idfv {
            get { return _idfv; }
        }

        public override bool LowPowerMode {
            get { return IOSUtils.Instance.SystemInfo.InLowPowerMode; }
        }

        public override void DebugLogAllValues()
        {
            base.DebugLogAllValues();

            Debug.Log("IDFA: " + Idfa);
            Debug.Log("IDFV: " + Idfv);
        }

        protected override void LoadPlatformSpecificData()
        {
            // The base must run first, because it sets _deviceProcessorFrequency from Unity, and
            // the zero check below relies on that.
            base.LoadPlatformSpecificData();

            _idfv = SystemInfo.deviceUniqueIdentifier;
            _deviceCarrier = IOSUtils.Instance.SystemInfo.CarrierName;

            _deviceName = SystemInfo.deviceName;
            _deviceManufacturer = "Apple";

            var deviceModel = SystemInfo.deviceModel;
            _deviceHardware = IOSUtils.Instance.SystemInfo.DeviceName(deviceModel);
            // Unity can report 0 for the frequency, so a lookup by device model fills the gap in
            // that case.
            if (_deviceProcessorFrequency == 0) {
                _deviceProcessorFrequency = IOSUtils.Instance.SystemInfo.ProcessorFrequency(deviceModel);
            }

            _mobileType = IOSUtils.Instance.SystemInfo.MobileType;

            _deviceOS = "iOS";

            var systemVersion = SystemInfo.operatingSystem.Split(' ');
            // Keeps the last space-separated token as the version, so "iOS 17.2" yields "17.2".
            _deviceOSVersion = systemVersion.Length > 0 ? systemVersion[systemVersion.Length - 1] : SystemInfo.operatingSystem;

            _locale = IOSUtils.Instance.SystemInfo.LocaleDescription;
            _safeArea = IOSUtils.Instance.Screen.SafeArea;
        }
    }
}
