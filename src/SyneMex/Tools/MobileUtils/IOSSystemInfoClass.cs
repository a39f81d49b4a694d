using System;
using System.Globalization;

namespace SyneMex.Tools.MobileUtils
{
	/// <summary>
	/// The iOS device's information. What the device does not tell (mobile carrier, processor speed) is empty or 0.
	/// </summary>
	public class IOSSystemInfoClass
	{
		public string CarrierName
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// "tablet" on an iPad, else "phone".
		/// </summary>
		public string MobileType
		{
			get { return UnityEngine.SystemInfo.deviceModel.StartsWith("iPad", StringComparison.Ordinal) ? "tablet" : "phone"; }
		}

		public string LocaleDescription
		{
			get { return CultureInfo.CurrentCulture.Name; }
		}

		public bool InLowPowerMode
		{
			get { return false; }
		}

		/// <summary>
		/// The hardware name of a device model (the model identifier as the device gives it, e.g. "iPhone10,3").
		/// </summary>
		public string DeviceName(string deviceModel)
		{
			return deviceModel;
		}

		/// <summary>
		/// The processor speed in MHz of a device model; 0 when it is not known.
		/// </summary>
		public int ProcessorFrequency(string deviceModel)
		{
			return 0;
		}
	}
}
