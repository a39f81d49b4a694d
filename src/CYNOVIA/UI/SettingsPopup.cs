/*
 * Runs the settings popup: on/off controls for music, sound effects and full screen, a Facebook
 * login/logout button, support and policy links, and a player ID display. PopupStart sets the
 * controls from the sound manager, the screen and the player and AB test models. Closing goes
 * through CloseSettingsView, which fades the modal and starts the hide animation; the animation's
 * completion calls OnCloseAnimationComplete, which unhooks the toggle and destroys the popup.
 * Hidden click counters on the legal and header text show build info and open a developer console.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using SyneMex.AnimationManagement;
using CYNOVIA.Audio;
using SyneMex.Events;
using CYNOVIA.ProcessManagement;
using SyneMex.Utils;
using TMPro;
using CYNOVIA.PopupManagement;
using CYNOVIA.Models;
using SyneMex.ServerComs.Models;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using CYNOVIA.Facebook;
using Facebook.Unity;

namespace CYNOVIA.UI
{
	public class SettingsPopup : Popup
	{
		[SerializeField] protected GameObject[] _mobileElements;
		[SerializeField] protected GameObject[] _webElements;
		[SerializeField] protected GameObject[] _spenderElements;
		[SerializeField] protected Slider _musicSlider;
		[SerializeField] protected Slider _soundEffectsSlider;
		[SerializeField] protected OnDownToggle _fullScreenToggle;
		[SerializeField] protected TextMeshProUGUI _versionField;
		[SerializeField] protected TextMeshProUGUI _playerField;
		[SerializeField] protected TextMeshProUGUI facebookLoginText;
		[SerializeField] protected TextMeshProUGUI _legalText;
		[SerializeField] protected Animator _animator;
		[SerializeField] protected string _communityUrl;
		[SerializeField] protected string _termsOfServiceUrl;
		[SerializeField] protected string _privacyPolicyUrl;
		[SerializeField] protected string _supportUrl;
		[SerializeField] protected string _payingSupportUrl;
        protected bool _showFacebookId;
        /// <summary>
        /// True while PopupStart assigns control values, so OnFullScreenToggled ignores any call
        /// made during that setup.
        /// </summary>
        protected bool _initSliders;
		protected bool _fullScreen;
        /// <summary>
        /// Set when closing starts so later close requests are ignored.
        /// </summary>
        private bool _closingView;

		/// <summary>
		/// These counters never reset, so each hidden action fires only at its exact click count,
		/// at most once per popup.
		/// </summary>
		private int _legalClickCount = 0;
		private int _headerClickCount = 0;

        private AnimatorManager _animatorManager;

		/// <summary>
		/// Values of the AB test helpDesk setting that decide which players get the in-game support
		/// popup.
		/// </summary>
		private const string CUSTSERV_NONE = "none";
		private const string CUSTSERV_PAYER = "spenders";
		private const string CUSTSERV_NONPAYER = "non-spenders";
		private const string CUSTSERV_BOTH = "both";

        /// <summary>
        /// Setting true only takes effect while logged in to Facebook; otherwise false is stored.
        /// Every set refreshes the displayed ID.
        /// </summary>
        public bool ShowFacebookId
		{
			get{ return _showFacebookId; }
            set{
			    _showFacebookId = FB.IsLoggedIn ? value : false;
			    ShowId();
			}
		}
        
		/// <summary>
		/// The setter goes through OnFullScreenToggled, so it also applies Screen.fullScreen and
		/// sends a stat.
		/// </summary>
		public bool FullScreen
		{
			get{ return _fullScreen; }
			set{ OnFullScreenToggled(value); }
		}

	    protected override void PopupStart()
		{
            foreach (var webElement in _webElements)
            {
                webElement.SetActive(false);
            }
            // Mobile elements are shown when the AB test entry is missing or not enabled.
            bool showMobileElements = ABTestModel.Instance.disableFacebookConnect == null || !ABTestModel.Instance.disableFacebookConnect.enabled;
            foreach (var webElement in _mobileElements)
            {
                webElement.SetActive(showMobileElements);
            }

            // Removed again in OnCloseAnimationComplete.
            _fullScreenToggle.PointerDown += ToggleFullscreen;

			if(PlayerModel.Instance.isSpender)
			{
				foreach (var e in _spenderElements)
				{
					e.SetActive(true);
				}
			}
			else
			{
				foreach (var e in _spenderElements)
				{
					e.SetActive(false);
				}
			}

			_initSliders = true;
			// Sliders act as on/off switches: 0 means muted, 1 means on.
			_musicSlider.value = SoundManager.MusicMuted ? 0 : 1;
			_soundEffectsSlider.value = SoundManager.SoundMuted ? 0 : 1;

			_fullScreen = Screen.fullScreen;
			_fullScreenToggle.isOn = _fullScreen;

			_initSliders = false;
            _versionField.text = VersionUtil.Version;

            ShowId();
            UpdateFacebookButton();
            
		}

        protected override void PopupAwake() {
            _animatorManager = new AnimatorManager(_animator);
            // bShow true plays the show state; CloseSettingsView sets it false to play the hide.
            _animatorManager.SetParameter("bShow", true);
        }
        protected override void OnPopupEnable() {
            // The back button closes the popup the same way as the close button; CloseSettingsView
            // also stops this listener.
            EventManager.StartListening("backButtonPressed", OnPopupCloseButtonClicked);
        }
        protected override void OnPopupDisable() {
            EventManager.StopListening("backButtonPressed", OnPopupCloseButtonClicked);
        }

        public void ShowId()
        {
            // Logged-in players with the ID toggle on see their Facebook user id; everyone else
            // sees their anonymous name and player id.
            if (FB.IsLoggedIn && _showFacebookId)
            {
                _playerField.text = "Facebook ID: " + AccessToken.CurrentAccessToken.UserId;
            }
            else
            {
                PlayerModel model = PlayerModel.Instance;
                _playerField.text = string.Format("Player: {0} ({1})", model.anonymousName, model.id);
            }
        }

        public void CopyIdToClipboard()
        {
             GUIUtility.systemCopyBuffer = _playerField.text;
        }

        public void OnSupportButtonClicked()
        {
            PlayButtonClickSound();
            Stat.SettingsSupport();

            if (ABTestModel.Instance != null) {
                ABTestModel abTest = ABTestModel.Instance;
                string helpDesk = abTest.customerServiceFlow.helpDesk;
                PlayerModel player = PlayerModel.Instance;

                // In-game support is used when helpDesk is both or matches the player's spender
                // status; none, any other value or a missing AB test model falls through to the
                // support web page.
                if (helpDesk == CUSTSERV_BOTH
                    || (helpDesk == CUSTSERV_PAYER && player.isSpender)
                    || (helpDesk == CUSTSERV_NONPAYER && !player.isSpender)) {

                    CustomerSupportHelpRequest.LaunchCustomerSupportPopup();
                    // Passes true so a close stat is sent on this path, unlike the web path below.
                    CloseSettingsView(true);
                    return;
                }
            }

            //In the event the above does not execute zendesk opens
            Stat.ZenDeskRedirect();
            CloseSettingsView(false);
            OpenWindow.OpenWebURL(_supportUrl);
        }
        private void UpdateFacebookButton()
        {
            facebookLoginText.text = (FB.IsLoggedIn ? "Logout" : "Login");
        }
        public void OnFacebookButtonClicked()
        {
            
            PlayButtonClickSound();
            // Both branches store the login method, reset cached stat attributes and fire the
            // reset event.
            if(FB.IsLoggedIn) {
                Stat.SettingsLogout();
                FB.LogOut();
                Settings.SetInt("LoginMethod", (int)LoginMethodUtil.LoginMethod.Guest);

                StatsManager.ResetCachedAttributes();
                EventManager.TriggerEvent("reset");
            } else {
                Stat.SettingsLogin();
                FacebookLogin.MarkLoginAsIncentivized();
                
                // The connect-click stat is sent only for players with no linked fbid, tagged with
                // the stored incentivized location.
                if(string.IsNullOrEmpty(PlayerModel.Instance.facebook.fbid))
                {
                    Stat.FacebookConnectClickedConnect(Settings.GetString("facebookConnectIncentivizedLocation", string.Empty));
                }
                
                Settings.SetInt("LoginMethod", (int)LoginMethodUtil.LoginMethod.Facebook);
                StatsManager.ResetCachedAttributes();
                EventManager.TriggerEvent("reset");
            }
            
        }

        public void OnFullScreenToggled(bool fullscreen)
        {
            if (_initSliders) { return; }
            _fullScreen = fullscreen;

            Screen.fullScreen = fullscreen;
            Stat.SettingsFullScreen(fullscreen);
		}

		public void OnPrivacyPolicyButtonClicked()
		{
			PlayButtonClickSound();
			OpenWindow.OpenWebURL(_privacyPolicyUrl);
			Stat.SettingsPrivacy();
            CloseSettingsView(false);
		}

		public void OnTermsOfServiceButtonClicked()
		{
			PlayButtonClickSound();
			OpenWindow.OpenWebURL(_termsOfServiceUrl);
			Stat.SettingsTOS();
            CloseSettingsView(false);
		}

		protected override void OnPopupCloseButtonClicked()
		{
            CloseSettingsView(false);
        }

        public void CloseSettingsView(bool sendStat = true) {
            // Only the first call fades the modal, starts the hide animation and may send the
            // close stat.
            if (_closingView) { return; }
            EventManager.StopListening("backButtonPressed", OnPopupCloseButtonClicked);
            PopupManager.FadeModal();
            _animatorManager.SetParameter("bShow", false);
            _closingView = true;
            if (sendStat) { Stat.SettingsClose(); }
        }

		public void ToggleFullscreen()
		{	
			// Flips the stored value rather than reading the screen, then applies it through the
			// setter.
			FullScreen = !FullScreen;
			PlayButtonClickSound();
		}

		public void ToggleMusic()
		{
			// Any value above 0 counts as on, so a click mutes; at 0 it unmutes. The stat receives
			// the new on/off state.
			if(_musicSlider.value > 0)
			{
				_musicSlider.value = 0;
                SoundManager.MusicMuted = true;
			}
			else
			{
				_musicSlider.value = 1;
                SoundManager.MusicMuted = false;
            }
            Stat.SettingsMusic(!SoundManager.MusicMuted);
			PlayButtonClickSound();
		}

		public void ToggleSoundEffects()
		{
			// Same rule as ToggleMusic, applied to sound effects.
			if(_soundEffectsSlider.value > 0)
			{
				_soundEffectsSlider.value = 0;
                SoundManager.SoundMuted = true;
			}
			else
			{
				_soundEffectsSlider.value = 1;
                SoundManager.SoundMuted = false;
            }
            Stat.SettingsSoundEffects(!SoundManager.SoundMuted);
			PlayButtonClickSound();
		}

        public void ToggleFacebookId()
        {
            ShowFacebookId = !_showFacebookId;
        }

		/// <summary>
		/// Runs at the end of the hide animation: fires slotGameResumeAutoSpin and then destroys
		/// the popup object.
		/// </summary>
		public void OnCloseAnimationComplete()
		{
            _fullScreenToggle.PointerDown -= ToggleFullscreen;
            EventManager.TriggerEvent("slotGameResumeAutoSpin");
            Destroy(gameObject);
		}

		public void OnLegalTextClicked()
		{
			_legalClickCount++;

			// Fires only on the fifth click. Build info is read from the runtime config resource;
			// if branch is empty, nothing is shown or copied.
			if(_legalClickCount == 5)
			{
				string branch = INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Build", "branch", string.Empty);
				string commit = INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Build", "commit", string.Empty);
				string user = INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Build", "user", string.Empty);
				string built = INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Build", "buildTime", string.Empty);
				string buildNumber = INIParser.ReadValueFromResources(Global.RUNTIME_CONFIG_RESOURCE_PATH, "Build", "buildNumber", string.Empty);
				if(!string.IsNullOrEmpty(branch))
				{
					// The same text goes to the clipboard and replaces the legal text.
					string buildInfo = string.Format("Branch: {0}\nCommit: {1}\nUser: {2}\nBuilt: {3} ({4})\nEnv: {5}", branch, commit, user, built, buildNumber, ConfigModel.Instance.GetEnvironment());
					GUIUtility.systemCopyBuffer = buildInfo;
					_legalText.SetText(buildInfo);
				}
			}
		}

		public void OnHeaderTextClicked()
		{
			_headerClickCount++;

			// The tenth click queues the developer console popup and closes settings without
			// sending a close stat.
			if(_headerClickCount == 10)
			{
                PopupManager.AddPopup("DevConsolePopupData");
                CloseSettingsView(false);
				return;
			}
		}
	}
}
