/*
 * Fills editor-time system info with fixed or host-derived values. It takes the OS name and
 * version from the host, a hard-coded locale and an inset safe area, and it logs the processor
 * frequency using decimal units.
 */
using UnityEngine;

namespace SyneMex.Tools.SystemInfoPlus
{
    public class EditorInfoService : BaseSystemInfo
    {
        protected override void LoadPlatformSpecificData()
        {
            _deviceOS = SystemInfo.operatingSystem;
            _deviceOSVersion = GetOSVersion();
            _locale = "en_US";
            // The rectangle is inset 132 on both sides and starts 63 from the top: on a 1920x1080
            // screen it is (132, 63, 1656, 1017).
            _safeArea = new Rect(132, 63, Screen.width - 264, Screen.height - 63);
            // The base runs only after these fields are set.
            base.LoadPlatformSpecificData();
        }

        private string GetOSVersion()
        {
            var systemVersion = SystemInfo.operatingSystem;
            var tokens = systemVersion.Split(' ');

            // Mac strings keep only the last space-separated token.
            if (systemVersion.Contains("Mac OS") && tokens.Length > 0) {
                return tokens[tokens.Length - 1];
            }
            if (systemVersion.Contains("Windows")) {
                // Windows strings drop everything up to the first space, so "Windows 10 (10.0.0)
                // 64bit" becomes "10 (10.0.0) 64bit".
                return systemVersion.Substring(systemVersion.IndexOf(' ') + 1);
            }

            return systemVersion;
        }

        private string ProcessorFrequencyString()
        {
            var deviceProcessorFrequency = SystemInfo.processorFrequency;
            // This uses a decimal divisor, unlike the base's 1024: 2400 gives "2.40 GHz".
            return deviceProcessorFrequency > 1000 ? string.Format("{0:n2} GHz", deviceProcessorFrequency / 1000.0) : string.Format("{0} MHz", deviceProcessorFrequency);
        }

        public override void DebugLogAllValues()
        {
            base.DebugLogAllValues();

            Debug.Log("Processor Frequency: " + ProcessorFrequencyString());
        }
    }
}
