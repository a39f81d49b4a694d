/*
 * Shows a preview-slot popup for the SlotDataModel passed as its first parameter. Once resources
 * load it fills the feature text and icon and logs an impression. For any state other than ACTIVE
 * it shows an expiry countdown refreshed every second by a timed call, which is removed when the
 * popup is disabled. Close and play share the _dialogClosing guard, so the first click wins. Both
 * clear "bShow", and the close-animation callback loads the slot if play was chosen, then destroys
 * the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using CYNOVIA.PopupManagement;
using CYNOVIA.DataModels;
using CYNOVIA.StateMachine;
using CYNOVIA.UI.PopupControllers;
using CYNOVIA.UI.Utils;
using CYNOVIA.Stats;
using CYNOVIA.Utils;

using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Utils;

namespace CYNOVIA.UI
{
    public class PreviewSlotPopup : Popup
    {
        /// <summary>
        /// Key of the one-second countdown timer, used both to add it and to remove it.
        /// </summary>
        private const string PREVIEW_SLOT_UPDATE_ID = "previewSlotUpdateId";

        [Header("Text Fields"), Space(10)]
        [SerializeField] protected TMP_Text _featureLabel;
        [SerializeField] protected TMP_Text _expiresLabel;

        [Header("Icons"), Space(10)]
        [SerializeField] protected Image _slotImage;
        [SerializeField] protected GameObject _expiring;
        [SerializeField] protected Button _playButton;

        [Header("Animators"), Space(10)]
        [SerializeField] protected Animator _animator;

        private AnimatorManager _animManager;
        private SlotDataModel _slot;
        private bool _playSlot;
        private bool _dialogClosing;

        protected override void PopupAwake()
        {
            base.PopupAwake();
            _animManager = new AnimatorManager(_animator);
        }

        protected override void SetPopupParams(object[] paramList)
        {
            // The first parameter must be a SlotDataModel, or the cast throws; the slot's id and
            // name are also set as stat fields for the events logged later.
            _slot = (SlotDataModel)paramList[0];
            StatsManager.SetField("slot_id", _slot.id);
            StatsManager.SetField("slot_name", _slot.ModifiedSlotName);
        }

        protected override void OnPopupDisable()
        {
            base.OnPopupDisable();
            // Stops the countdown so UpdateTimeLeft does not keep running while the popup is
            // disabled.
            RemoveProcess(PREVIEW_SLOT_UPDATE_ID);
        }

        private void UpdateDisplay()
        {
            if (_slot != null)
            {
                // COMING_SOON logs the inactive-dialog stat and every other state logs the active
                // one, while only ACTIVE hides the expiry block and skips the countdown.
                SlotDataModel.PreviewStates state = _slot.GetPreviewState();

                // Stats!
                if (state == SlotDataModel.PreviewStates.COMING_SOON)
                {
                    Stat.PreviewSlotInactiveDialogImpression();
                }
                else
                {
                    Stat.PreviewSlotActiveDialogImpression();
                }

                _featureLabel.SetText(_slot.FeatureText);

                if (state == SlotDataModel.PreviewStates.ACTIVE)
                {
                    if (_expiring != null)
                    {
                        _expiring.SetActive(false);
                    }
                }
                else
                {
                    if (_expiring != null)
                    {
                        _expiring.SetActive(true);
                    }
                    // Called once right away so the label is filled before the first timer tick a
                    // second later.
                    UpdateTimeLeft();
                    if (_expiresLabel != null)
                    {
                        // The timer is added only when the label exists, because UpdateTimeLeft
                        // does nothing without it.
                        AddTimedCall(PREVIEW_SLOT_UPDATE_ID, 1f, UpdateTimeLeft);
                    }
                }

                _slotImage.sprite = _resourceManager.LoadSprite("sloticons", _slot.IconName);
            }
        }

        private void UpdateTimeLeft()
        {
            

            if (_expiresLabel != null)
            {
                // Both times are compared on the server clock: an end time 90 seconds after server
                // now shows a formatted 90 seconds, while zero or less shows "Expired" and
                // disables Play.
                DateTime serverUtcTimeNow = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
                DateTime endTime = ServerTimeUtil.FromSecondsSinceUnixEpoch(_slot.previewEndTime);
                TimeSpan difference = endTime - serverUtcTimeNow;
                if (difference.TotalSeconds > 0)
                {
                    _expiresLabel.SetText(TimeFormatUtil.FormatTime(difference));
                }
                else
                {
                    _expiresLabel.SetText("Expired");
                    _playButton.interactable = false;
                }
            }
        }

        protected override void OnResourcesLoaded()
        {
            UpdateDisplay();
            _animManager.SetParameter("bShow", true);
        }

        protected override void OnPopupCloseButtonClicked()
        {
            // Once closing has started, further close or play clicks are ignored.
            if (!_dialogClosing)
            {
                _dialogClosing = true;
                _animManager.SetParameter("bShow", false);

                // Stats!
                SlotDataModel.PreviewStates state = _slot.GetPreviewState();

                if (state == SlotDataModel.PreviewStates.COMING_SOON)
                {
                    Stat.PreviewSlotInactiveDialogClickedClose();
                }
                else
                {
                    Stat.PreviewSlotActiveDialogClickedClose();
                }
            }
        }

        public void OnPlayButtonClicked()
        {
            if (!_dialogClosing)
            {
                PlayButtonClickSound();

                _dialogClosing = true;
                _playSlot = true;
                _animManager.SetParameter("bShow", false);

                // The promo popup queue is cleared before leaving for the slot.
                PromoPopupController.ClearPopupQueue();

                Stat.PreviewSlotActiveDialogClickedPlay();
            }
        }

        public void OnCloseAnimationComplete()
        {
            // A plain close only destroys the popup, while play switches to slot loading with this
            // slot's id and PREVIEW_SLOT as the entry reason.
            if (_playSlot)
            {
                int slotIdToPlay = _slot.id;

                SceneStateMachine.ChangeState(
                    States.SlotLoadingState,
                    new object[]
                    {
                        slotIdToPlay,
                        StateMachine.State.SlotGameState.PREVIEW_SLOT
                    }
                );
            }

            Destroy(gameObject);
        }
    }
}
