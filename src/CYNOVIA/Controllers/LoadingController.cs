/*
 * Shows a loading screen that survives scene loads and mutes sound while it is up. It follows
 * whichever load tracker it finds first: the lobby loader or the slot game loader. Each managed
 * update polls for a tracker; once one exists, polling stops and the screen subscribes to its
 * progress, stage-text and completion callbacks. When a slot id is set, the slot's icon and
 * feature text replace the logo once resources load. Completion or a reset event restores sound
 * and destroys the screen, and the static flag reports whether a screen is up.
 */
using CYNOVIA.ProcessManagement;
using UnityEngine;
using SyneMex.Events;
using TMPro;
using SyneMex.LoadingManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.Models;
using CYNOVIA.DataModels;
using UnityEngine.UI;
using CYNOVIA.AssetBundles;
using CYNOVIA.UI.PopupControllers;
using SyneMex.ProcessManagement;
using CYNOVIA.Audio;
using CYNOVIA.UI;

namespace CYNOVIA.Controllers
{
	public class LoadingController : ManagedMonoBehaviour
	{
		public const string LOADING_LOBBY = "loadingLobby";
		public const string LOADING_SLOT = "loadingSlot";

		/// <summary>
		/// Static so other code can ask through IsLoading whether a loading screen is up; it is set
		/// in ManagedAwake and cleared only in UnloadLoadingScreen.
		/// </summary>
		private static bool _isLoading = false;
		public static bool IsLoading()
		{
			return _isLoading;
		}

		private Animator _progressBar = null;
		private SlotDataModel _slotData;

		[SerializeField]
		private Image _slotIcon = null;
		[SerializeField]
		private TMP_Text _progressBarText = null;
		[SerializeField]
		private GameObject _slotIconContainer = null;
		[SerializeField]
		private GameObject _logoContainer = null;
		[SerializeField]
		protected TMP_Text _featureText = null;

		[HideInInspector]
		public int slotGameId;

		public override void ManagedUpdate()
		{
			// The lobby loader is checked first, so when both trackers exist the slot game tracker
			// is never used; DisableUpdate stops the polling so the listeners are attached only
			// once.
			LoadingTracker tracker = LoadingManager.GetTracker("LobbyState_loader");

			if(tracker != null)
			{
				DisableUpdate();
				tracker.AddOnProgressListener(UpdateProgressBar);
				tracker.AddOnStageTextChangeListener(UpdateProgressBarText);
				tracker.AddOnCompleteListener(UnloadLoadingScreen);
				// Shows the tracker's current stage text right away instead of waiting for the
				// next stage-text change.
				UpdateProgressBarText(tracker.GetCurrentStageText());
			}
			else
			{
				tracker = LoadingManager.GetTracker(StateMachine.State.SlotGameState.SLOT_GAME_STATE_LOADER_ID);
				if(tracker != null)
				{
					DisableUpdate();
					tracker.AddOnProgressListener(UpdateProgressBar);
					tracker.AddOnStageTextChangeListener(UpdateProgressBarText);
					tracker.AddOnCompleteListener(UnloadLoadingScreen);
					UpdateProgressBarText(tracker.GetCurrentStageText());
				}
			}
		}

		protected override void ManagedAwake()
		{
			_isLoading = true;
			SoundManager.MuteAllSoundForLevelLoad();
			DontDestroyOnLoad(base.gameObject);
			// The icon stays hidden until OnResourcesLoaded has a slot to show.
			_slotIconContainer.SetActive(false);
			_progressBar = base.gameObject.GetComponent<Animator>();
		}

		protected override void ManagedStart()
		{
			// A slotGameId of zero or less means a lobby load, so the logo is shown instead of a
			// slot icon.
			if(slotGameId <= 0)
			{
				_logoContainer.SetActive(true);
			}
		}

		protected override void OnManagedEnable()
		{
			EventManager.StartListening("reset", UnloadLoadingScreen);
		}

		protected override void OnManagedDisable()
		{
			EventManager.StopListening("reset", UnloadLoadingScreen);
		}

		protected override void OnResourcesLoaded()
		{
			// Slot loads swap the logo for the slot's icon, taken from the slot icon sprite book
			// by the slot's icon name, and show its feature text.
			if(slotGameId > 0)
			{
				_slotData = GameListModel.Instance.GetSlotById(slotGameId);
				_slotIcon.sprite = _resourceManager.GetSprite("SlotIconsSpriteBook", _slotData.IconName);
				_slotIconContainer.SetActive(true);
				_logoContainer.SetActive(false);
				_featureText.SetText(_slotData.FeatureText);
			}
		}

		protected override void OnManagedDestroy()
		{
			base.OnManagedDestroy();
		}

		private void UpdateProgressBar(float progress)
		{
			_progressBar.SetFloat("Blend", progress);
		}

		private void UpdateProgressBarText(string text)
		{
			if(!string.IsNullOrEmpty(text))
			{
				_progressBarText.text = text;
			}
		}

		private void UnloadLoadingScreen()
		{
			SoundManager.RestoreSoundSettings();

			// Only lobby loads restart music, after a 0.5 second delay, and offer the
			// return-to-lobby promo, which is skipped while a dialog sequence is running.
			if(slotGameId <= 0)
			{
				ProcessManager.AddProcess(new DelayCall(0.5f, SoundManager.PlayMusic));
				if(!DialogManager.DialogSequenceActive)
				{
					PromoPopupController.ShowPromoPopup("returnToLobby");
				}
			}

			base.gameObject.SetActive(false);
			Destroy(base.gameObject);

			// This still runs after Destroy because Unity defers the actual destruction until the
			// end of the frame.
			_isLoading = false;
		}
	}
}
