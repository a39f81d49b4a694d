/*
 * Shows the max-level popup: on start it logs a stat, writes the player's maximum level into the
 * text and opens the animator. The close button or the hardware back button clears "bShow", and
 * the close-animation callback decides whether to re-enable slot controls, fires
 * MAX_LEVEL_DISPLAY_COMPLETE, then destroys the popup.
 */
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using TMPro;
using UnityEngine;

namespace CYNOVIA.UI
{
    public class MaxLevelPopup : Popup
    {
        public const string MAX_LEVEL_DISPLAY_COMPLETE = "maxLevelDisplayComplete";

        [SerializeField] private Animator _maxLevelPopupAnimator;
        [SerializeField] private TMP_Text _levelText;
        private AnimatorManager _maxLevelPopupAnimManager;

        protected override void PopupStart()
        {
            Stat.MaxLevelPopup();
            
            _maxLevelPopupAnimManager = new AnimatorManager(_maxLevelPopupAnimator);

            // Level up number
            _levelText.SetText(BaseModel<PlayerModel>.Instance.maximumLevel.ToString());

            _maxLevelPopupAnimManager.SetParameter("bShow", true);
        }

        protected override void OnPopupEnable()
        {
            // The listener is added on enable and removed on disable, so the back button closes
            // the popup only while it is active.
            EventManager.StartListening("backButtonPressed", OnCloseButtonClicked);
        }

        protected override void OnPopupDisable()
        {
            EventManager.StopListening("backButtonPressed", OnCloseButtonClicked);
        }

        protected override void OnPopupCloseButtonClicked()
        {
            Stat.MaxLevelClickedClose();
            _maxLevelPopupAnimManager.SetParameter("bShow", false);
        }

        public void OnCloseAnimationComplete()
        {
            // Controls stay disabled only when a season is active and the player's level equals
            // the mode's unlock level; for example, level 50 with unlock level 50 and an active
            // season passes false twice.
            bool enableControls = !(BaseModel<TycoonModeModel>.Instance.SeasonActive
                && BaseModel<PlayerModel>.Instance.level == BaseModel<TycoonModeModel>.Instance.unlockLevel);
            EventManager.TriggerEvent("slotGameEnableControls", enableControls, enableControls);

            EventManager.TriggerEvent(MAX_LEVEL_DISPLAY_COMPLETE);
            DestroyAndCleanup();
        }

        private void DestroyAndCleanup()
        {
            Destroy(gameObject);
        }
    }
}
