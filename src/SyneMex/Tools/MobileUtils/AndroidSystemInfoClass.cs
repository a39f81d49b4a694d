/*
 * Reads the Android device's details once in Load and keeps them in string fields, so the string
 * properties return empty text rather than null until Load has run. Load takes the OS version,
 * Unity's device identifier and device name, the runtime OS description and the current culture
 * name, then sorts the screen into tablet or phone by its diagonal. The carrier, advertiser id,
 * low-power and ad-tracking properties return fixed empty or false values.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using UnityEngine;

namespace SyneMex.Tools.MobileUtils
{
	/// <summary>
	/// The Android device's information, read by AndroidUtils.Initialize. What the device does not tell
	/// (mobile carrier, Amazon advertising id) is empty.
	/// </summary>
	public class AndroidSystemInfoClass
	{
		/// <summary>
		/// Screen diagonal, in inches, at or above which the device counts as a tablet.
		/// </summary>
		private const float TABLET_MIN_DIAGONAL_INCHES = 7f;

		/// <summary>
		/// Each field starts as string.Empty, so a read before Load gives empty text instead of
		/// null.
		/// </summary>
		private string _versionString = string.Empty;
		private string _androidId = string.Empty;
		private string _androidDeviceName = string.Empty;
		private string _osCodeName = string.Empty;
		private string _localeDescription = string.Empty;
		private string _mobileType = string.Empty;

		public string VersionString
		{
			get { return _versionString; }
		}

		public string AndroidID
		{
			get { return _androidId; }
		}

		public string AndroidDeviceName
		{
			get { return _androidDeviceName; }
		}

		public string CarrierName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// "tablet" for a screen of 7 inches or more across, else "phone".
		/// </summary>
		public string MobileType
		{
			get { return _mobileType; }
		}

		public string OSCodeName
		{
			get { return _osCodeName; }
		}

		public string LocaleDescription
		{
			get { return _localeDescription; }
		}

		public bool InLowPowerMode
		{
			get { return false; }
		}

		public string AmazonAdvertiserId
		{
			get { return string.Empty; }
		}

		public bool AmazonLimitAdTracking
		{
			get { return false; }
		}

		internal void Load()
		{
			_versionString = Environment.OSVersion.VersionString;
			_androidId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
			_androidDeviceName = UnityEngine.SystemInfo.deviceName;
			_osCodeName = RuntimeInformation.OSDescription;
			_localeDescription = CultureInfo.CurrentCulture.Name;
			_mobileType = IsTabletScreen() ? "tablet" : "phone";
		}

		private static bool IsTabletScreen()
		{
			// Unity reports a dpi of 0 when it cannot tell; the device then counts as a phone, and
			// the divisions below never divide by zero.
			if (Screen.dpi <= 0)
			{
				return false;
			}
			// Example: 1080 by 1920 pixels at 300 dpi is 3.6 by 6.4 inches, a diagonal of about
			// 7.34, so "tablet".
			float widthInches = Screen.width / Screen.dpi;
			float heightInches = Screen.height / Screen.dpi;
			return Mathf.Sqrt(widthInches * widthInches + heightInches * heightInches) >= TABLET_MIN_DIAGONAL_INCHES;
		}
	}
}
