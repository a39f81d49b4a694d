/*
 * Gathers mobile device details on top of BaseSystemInfo. Some properties read Unity's SystemInfo,
 * Screen or Application on every access, while others return fields that LoadPlatformSpecificData
 * or a subclass fills in. Loading stores the processor frequency and then takes one of two paths.
 * Amazon Android devices read the advertiser ID and tracking limit from AndroidUtils and are
 * marked initialized at once. Every other device asks Unity for the advertising identifier
 * asynchronously, and only the callback sets _initialized, which can happen after loading has
 * returned.
 */
using SyneMex.Tools.MobileUtils;

using UnityEngine;

namespace SyneMex.Tools.SystemInfoPlus
{
    public class BaseMobileSystemInfo : BaseSystemInfo
    {
        protected string _deviceName;
        protected string _deviceCarrier;
        protected string _deviceHardware;
        protected string _deviceManufacturer;
        protected int _deviceProcessorFrequency;
        protected string _mobileType;
        /// <summary>
        /// Starts empty so that reads made before any advertising data arrives return an empty
        /// string rather than null.
        /// </summary>
        protected string _advertiserId = string.Empty;
        /// <summary>
        /// Holds the opposite of Unity's trackingEnabled flag and is set only by the Kindle branch
        /// or the advertising callback.
        /// </summary>
        private bool _limitAdTracking;

        public float ScreenDPI {
            get { return Screen.dpi; }
        }

        public string DeviceName {
            get { return _deviceName; }
        }

        public string UniqueIdentifier {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        public string DeviceProcessor {
            get { return SystemInfo.processorType; }
        }

        public int ProcessorCount {
            get { return SystemInfo.processorCount; }
        }

        public string DeviceCarrier {
            get { return _deviceCarrier; }
        }

        public string DeviceHardware {
            get { return _deviceHardware; }
        }

        public string DeviceManufacturer {
            get { return _deviceManufacturer; }
        }

        public int ProcessorFrequency {
            get { return _deviceProcessorFrequency; }
        }

        /// <summary>
        /// The threshold and divisor are 1024, not 1000: 2400 gives 2400 / 1024.0 = 2.34375, shown
        /// as "2.34 GHz", and 800 gives "800.00 MHz".
        /// </summary>
        public string ProcessorFrequencyString {
            get {
                string r = _deviceProcessorFrequency > 1023 ? string.Format("{0:n2} GHz", _deviceProcessorFrequency / 1024.0) : string.Format("{0:n2} MHz", _deviceProcessorFrequency);
                return r;
            }
        }

        public string MobileType {
            get { return _mobileType; }
        }

        public bool Jailbroken {
            // Unity reports SandboxBroken when the app runs outside its normal sandbox; every
            // other sandbox type reads as false.
            get { return Application.sandboxType == ApplicationSandboxType.SandboxBroken; }
        }

        public string AdvertiserId {
            get { return _advertiserId; }
        }

        public bool LimitAdTracking {
            get { return _limitAdTracking; }
        }

        /// <summary>
        /// Returns false here; a platform subclass may override it with a real reading.
        /// </summary>
        public virtual bool LowPowerMode {
            get { return false; }
        }

        public override void DebugLogAllValues()
        {
            base.DebugLogAllValues();

            Debug.LogFormat("Screen DPI: {0:n0}", ScreenDPI);
            Debug.Log("Device Carrier: " + DeviceCarrier);
            Debug.Log("Device Name: " + DeviceName);
            Debug.Log("Device Hardware: " + DeviceHardware);
            Debug.Log("DeviceManufacturer: " + DeviceManufacturer);
            Debug.Log("Device Unique Identifier: " + UniqueIdentifier);
            Debug.Log("Processor: " + DeviceProcessor);
            Debug.Log("Processor Count: " + ProcessorCount);
            Debug.Log("Processor Frequency: " + ProcessorFrequencyString);
            Debug.Log("Type: " + MobileType);
            Debug.Log("Jailbroken: " + Jailbroken);
            Debug.Log("Advertiser ID: " + AdvertiserId);
            Debug.Log("Limit AdTracking: " + LimitAdTracking);
            Debug.Log("Low Power Mode: " + LowPowerMode);
        }

        /// <summary>
        /// Subclasses that call this first get _deviceProcessorFrequency from Unity before they
        /// read it, and the advertising request is already under way when they continue.
        /// </summary>
        protected override void LoadPlatformSpecificData()
        {
            _deviceProcessorFrequency = SystemInfo.processorFrequency;

            // The Amazon path is synchronous, so initialization completes inside this call.
            if (IsKindle) {
                _advertiserId = AndroidUtils.Instance.SystemInfo.AmazonAdvertiserId;
                _limitAdTracking = AndroidUtils.Instance.SystemInfo.AmazonLimitAdTracking;
                SetInitialized();
            } else {
                RequestAdvertisingInfo();
            }
        }

        private bool IsKindle {
            get {
                if (Application.platform == RuntimePlatform.Android) {
                    // The model is lower-cased first so that "Amazon" and "AMAZON" both match;
                    // non-Android platforms never take this path.
                    return SystemInfo.deviceModel.ToLower().Contains("amazon");
                }

                return false;
            }
        }

        private void RequestAdvertisingInfo()
        {
            Application.RequestAdvertisingIdentifierAsync(AdvertisingInfoCallback);
        }

        /// <summary>
        /// errorMsg is not checked, so initialization is still marked on failure, with whatever ID
        /// and flag Unity passed in.
        /// </summary>
        private void AdvertisingInfoCallback(string advertisingId, bool trackingEnabled, string errorMsg)
        {
            _advertiserId = advertisingId;
            _limitAdTracking = !trackingEnabled;
            SetInitialized();
        }

        /// <summary>
        /// Both loading paths end here, which makes this the single place where _initialized
        /// becomes true in this class.
        /// </summary>
        private void SetInitialized()
        {
            Debug.Log("SystemInfo Initialized...");
            _initialized = true;
        }
    }
}
