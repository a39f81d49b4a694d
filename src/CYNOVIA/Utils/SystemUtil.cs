using SyneMex.Tools.SystemInfoPlus;
using CYNOVIA.Stats;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// System utility methods.
	/// </summary>
	public static class SystemUtil
	{
		/// <summary>
		/// Checks for low power mode. Logs a stat and impression if enabled.
		/// </summary>
		public static void CheckForLowPowerMode()
		{
			if (MC.IAP.Purchasing.Pending)
			{
				return;
			}

			if (SystemInfoService.Instance.Info.LowPowerMode)
			{
				ToasterManagement.ToasterManager.AddToaster("LowPowerToasterData", OnShowLowPowerMode, OnCloseLowPowerMode);
			}
			StatsManager.SetField("low_power_mode", SystemInfoService.Instance.Info.LowPowerMode);
            Stat.LowPowerMode();
		}

		private static void OnShowLowPowerMode(string toasterName)
		{
            Stat.LowPowerImpression();
		}

		private static void OnCloseLowPowerMode(string toasterName)
		{
            Stat.LowPowerClickedClose();
		}
	}
}
