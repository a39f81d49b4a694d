/*
 * Lobby controller that, once resources load, queues the daily bonus popup if a bonus is available
 * and neither FTUEManager nor a dialog sequence is active. It answers the show-portraits event by
 * scheduling a hide-portraits event five seconds later under one timed-call id.
 */
using UnityEngine;
using CYNOVIA.UI;
using CYNOVIA.UI.Lobby;
using CYNOVIA.FTUE;
using CYNOVIA.Models;
using SyneMex.Events;
using CYNOVIA.Stats;
using UnityEngine.Analytics;
using CYNOVIA.ProcessManagement;
using CYNOVIA.PopupManagement;

namespace CYNOVIA.Controllers
{
	public class LobbyController : ManagedMonoBehaviour
	{
		private const string HIDE_PORTRAITS_TIMED_CALL_ID = "friendTokenViewHidePortrait";

		protected override void OnResourcesLoaded()
		{
			if(!FTUEManager.IsActive && !DialogManager.DialogSequenceActive)
			{
				CheckDailyBonus();
			}
		}
			
		protected override void OnManagedEnable()
		{
			base.OnManagedEnable();

			EventManager.StartListening("showFaceBookPortraits", OnShowFacebookPortraits);
		}

		protected override void OnManagedDisable()
		{
			base.OnManagedDisable();

			// Cancels a pending hide call so it cannot fire after the lobby has been disabled.
			RemoveProcess(HIDE_PORTRAITS_TIMED_CALL_ID);

			EventManager.StopListening("showFaceBookPortraits", OnShowFacebookPortraits);
		}

		private void OnShowFacebookPortraits()
		{
			AddTimedCall(HIDE_PORTRAITS_TIMED_CALL_ID, 5f, OnHideFacebookPortraits);
		}

		private void OnHideFacebookPortraits()
		{
			RemoveProcess(HIDE_PORTRAITS_TIMED_CALL_ID);
			EventManager.TriggerEvent("hideFaceBookPortraits");
		}

		private bool CheckDailyBonus()
		{
			if(DailyBonusModel.Instance.bonusAvailable)
			{
				PopupManager.AddPopup("DailyBonusPopupData");
				return true;
			}

			return false;
		}
	}
}
