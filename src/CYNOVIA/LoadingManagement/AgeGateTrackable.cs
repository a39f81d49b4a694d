using System;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using SyneMex.Tools.IPCountryMapper;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// Shows the age gate (<c>AgeGatePopupData</c>) when the <see cref="AgeGateModel"/> lists the player's country
	/// (from the config's IP address), and is done when the popup has closed; otherwise done at once.
	/// </summary>
	public class AgeGateTrackable : LoadingTrackable
	{
		private const string AGE_GATE_POPUP = "AgeGatePopupData";

		public override void StartLoad()
		{
			string[] countryCodes = AgeGateModel.Instance.countryCodes;
			string countryCode = IPCountryInfo.GetCountryCode(ConfigModel.Instance.ipAddress);

			if(countryCodes != null && Array.Exists(countryCodes, code => string.Equals(code, countryCode, StringComparison.OrdinalIgnoreCase)))
			{
				Stat.AgeGateShow();

				//Set this to false so the popup starts in the LowLevelOverlay layer
				PopupManager.UseIgnoreDepthFilter = false;
				PopupManager.AddPopup(AGE_GATE_POPUP, (Action)OnAgeGateClosed);
				PopupManager.UseIgnoreDepthFilter = true;
			}
			else
			{
				Done();
			}
		}

		private void OnAgeGateClosed()
		{
			Stat.AgeGateClose();
			Done();
		}
	}
}
