/*
 * Collects device, OS, memory and screen details for display and logging, reading some live from
 * Unity and caching others in fields. Initialize caches memory size and a full-screen safe area,
 * then calls the virtual LoadPlatformSpecificData so subclasses can fill or replace the protected
 * fields. The base version of that method is what marks the object initialized, so overrides must
 * call it. Repeat or re-entrant Initialize calls do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;

namespace SyneMex.Tools.SystemInfoPlus
{
    public class BaseSystemInfo
    {
        protected string _deviceOS;
        protected string _deviceOSVersion;
        protected string _locale;
        protected Rect _safeArea;
        protected bool _initialized;

        private int _deviceMemory;
        private bool _initializing;

        /// <summary>
        /// False while Initialize is still running, even if an override has already set the flag.
        /// </summary>
        public bool Initialized {
            get { return !_initializing && _initialized == true; }
        }

        public string DeviceType {
            get { return SystemInfo.deviceType.ToString(); }
        }

        public string DeviceModel {
            get { return SystemInfo.deviceModel; }
        }

        public string OperatingSystem {
            get { return _deviceOS; }
        }

        public string OSVersion {
            get { return _deviceOSVersion; }
        }

        public string SystemLanguage {
            get { return Application.systemLanguage.ToString(); }
        }

        public int Memory {
            get { return _deviceMemory; }
        }

        public string MemoryString {
            get {
                // Memory is in megabytes, so 2048 prints "2.0 GB" and 1023 prints "1,023.0 MB"
                // under a culture that uses commas for thousands.
                return _deviceMemory > 1023 ? string.Format("{0:n1} GB", _deviceMemory / 1024.0) : string.Format("{0:n1} MB", _deviceMemory);
            }
        }

        public long MemoryUsed {
            // Debug builds report the profiler's total allocation, while other builds report only
            // the managed heap, so the two figures are not comparable.
            get { return Debug.isDebugBuild ? Profiler.GetTotalAllocatedMemoryLong() : GC.GetTotalMemory(false); }
        }

        public string MemoryUsedString {
            get {
                long allocatedMemory = Debug.isDebugBuild ? Profiler.GetTotalAllocatedMemoryLong() : GC.GetTotalMemory(false);
                // Values of at least 1 GiB are shown in GB and anything smaller in MB.
                var value = allocatedMemory > 1024 * 1024 * 1024 - 1 ?
                    string.Format("{0:n1} GB", allocatedMemory / (1024.0 * 1024 * 1024)) :
                    string.Format("{0:n1} MB", allocatedMemory / (1024.0 * 1024));
                return value;
            }
        }

        public int ScreenHeight {
            get { return Screen.height; }
        }

        public int ScreenWidth {
            get { return Screen.width; }
        }

        public string Locale {
            get { return _locale; }
        }

        public Rect SafeArea {
            get { return _safeArea; }
        }

        public string AspectRatio {
            get { return CalcRatio(ScreenWidth, ScreenHeight); }
        }

        public void Initialize()
        {
            if (_initializing || _initialized) {
                return;
            }
            // The flag blocks nested Initialize calls and keeps Initialized false until loading
            // returns.
            _initializing = true;
            _deviceMemory = SystemInfo.systemMemorySize;
            // The safe area defaults to the whole screen, and a subclass may narrow it during the
            // load step.
            _safeArea = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
            LoadPlatformSpecificData();
            _initializing = false;
        }

        public virtual void DebugLogAllValues()
        {
            Debug.Log("Device Type: " + DeviceType);
            Debug.Log("Device Model: " + DeviceModel);
            Debug.Log("Operating System: " + OperatingSystem);
            Debug.Log("Operating System Version: " + OSVersion);
            Debug.Log("Language: " + SystemLanguage);
            Debug.Log("Locale: " + Locale);
            Debug.Log("Memory Size: " + MemoryString);
            Debug.LogFormat("Screen Size: {0:n0} x {1:n0} ({2})", ScreenWidth, ScreenHeight, CalcRatio(ScreenWidth, ScreenHeight));
            Debug.LogFormat("Safe Area: ({0}, {1}, {2}, {3})", _safeArea.x, _safeArea.y, _safeArea.width, _safeArea.height);
        }

        /// <summary>
        /// Runs last in Initialize, and setting the flag here is the only place the object becomes
        /// initialized.
        /// </summary>
        protected virtual void LoadPlatformSpecificData()
        {
            Debug.Log("SystemInfo Initialized...");
            _initialized = true;
        }

        /// <summary>
        /// Euclid's algorithm: for 1920 and 1080 the remainders are 840, 240, 120 and 0, giving
        /// 120.
        /// </summary>
        private int GreatestCommonDivisor(int a, int b)
        {
            int r;
            while (b != 0) {
                r = a % b;
                a = b;
                b = r;
            }

            return a;
        }

        private string CalcRatio(int x, int y)
        {
            // Divides both sides by their common divisor, so 1920 by 1080 becomes "16:9".
            return string.Format("{0}:{1}", x / GreatestCommonDivisor(x, y), y / GreatestCommonDivisor(x, y));
        }
    }
}
