/*
 * Lobby tile for one slot game. Initialize stores its SlotDataModel, icon and flair, then
 * UpdateDisplay picks an animator trigger from the unlock flag, the preview state and the player's
 * level against the minimum preview level. Pressing play either enters the slot loading state or,
 * for a locked non-preview slot, records a stat and shows a locked popup. Initialize relies on the
 * animator wrapper created in OnManagedEnable.
 */
using CYNOVIA.Audio;
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.Stats;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.Lobby
{
    public class SlotMachineView : ManagedMonoBehaviour
    {
        [SerializeField]
        private Image _slotIcon;
        [SerializeField]
        private Transform _flairAnchor;
        [SerializeField]
        private Canvas _uiCanvas;
        [SerializeField]
        Animator _animator;
        [SerializeField]
        private Button _slotButton;
        [SerializeField]
        private TMP_Text _unlockLevel;

        public const string AP_LOCKED = "tLocked";
        public const string AP_UNLOCKED = "tUnlocked";
        public const string AP_COMING_SOON = "tComingSoon";
        public const string AP_PREVIEW = "tPreview";
        /// <summary>
        /// Display-time value passed to the locked-slot popup.
        /// </summary>
        private const int LOCKED_MESSAGE_SHOW_TIME = 3;

        private AnimatorManager _animatorManager;
        private SlotDataModel _slotData;

        /// <summary>
        /// Reading this before Initialize throws, because _slotData is still null.
        /// </summary>
        public int SlotId
        {
            get
            {
                return _slotData.id;
            }
        }

        public bool ButtonInteractable
        {
            set { _slotButton.interactable = value; }
            get { return _slotButton.interactable; }
        }

        public Camera WorldCamera
        {
            get
            {
                return _uiCanvas.worldCamera;
            }
            set
            {
                _uiCanvas.worldCamera = value;
            }
        }

        public Image SlotIcon
        {
            get
            {
                return _slotIcon;
            }
        }

        protected override void OnManagedEnable()
        {
            _animatorManager = new AnimatorManager(_animator);
        }

        public void Initialize(SlotDataModel slotData, Sprite slotIcon, GameObject flairPrefab)
        {
            _slotData = slotData;
            _slotIcon.sprite = slotIcon;
            // Each Initialize call creates a new flair instance, parented under the anchor with
            // its local layout kept.
            GameObject slotFlair = Instantiate(flairPrefab);
            slotFlair.transform.SetParent(_flairAnchor, false);
            UpdateDisplay();
        }

        public void UpdateDisplay()
        {
            int minPreviewLevel = GameListModel.Instance.minPreviewLevel;

            // Unlocked slots skip every preview rule and always get tUnlocked.
            if (_slotData.unlocked)
            {
                SetUnlockState(_slotData.unlocked);
            }
            else
            {
                _unlockLevel.SetText(_slotData.level.ToString());

                // ACTIVE and EXPIRING act alike: with a minimum preview level of 10, a level-12
                // player sees tPreview, while a level-8 player sees tLocked.
                switch (_slotData.GetPreviewState())
                {
                    case SlotDataModel.PreviewStates.ACTIVE:
                        if (PlayerModel.Instance.level >= minPreviewLevel)
                        {
                            _animatorManager.SetTrigger(AP_PREVIEW);
                        }
                        else
                        {
                            SetUnlockState(_slotData.unlocked);
                        }
                        break;
                    case SlotDataModel.PreviewStates.COMING_SOON:
                        // Coming-soon is shown whatever the player's level.
                        _animatorManager.SetTrigger(AP_COMING_SOON);
                        break;
                    case SlotDataModel.PreviewStates.EXPIRING:
                        if (PlayerModel.Instance.level >= minPreviewLevel)
                        {
                            _animatorManager.SetTrigger(AP_PREVIEW);
                        }
                        else
                        {
                            SetUnlockState(_slotData.unlocked);
                        }
                        break;
                    // Any other preview state shows the slot as locked.
                    default:
                        SetUnlockState(_slotData.unlocked);
                        break;
                }
            }
        }

        public void OnSlotPlayButtonPressed()
        {
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            SlotDataModel.PreviewStates state = _slotData.GetPreviewState();
            bool preview = (state == SlotDataModel.PreviewStates.ACTIVE || state == SlotDataModel.PreviewStates.EXPIRING);
            int minPreviewLevel = GameListModel.Instance.minPreviewLevel;

            // A slot that is unlocked and also in a preview state still launches as PREVIEW_SLOT,
            // because the mode depends only on the preview flag.
            if ((preview && PlayerModel.Instance.level >= minPreviewLevel) || _slotData.unlocked)
            {
                //Notify of a slot launch
                EventManager.TriggerEvent("launchSlotEvent");
                SceneStateMachine.ChangeState(States.SlotLoadingState, _slotData.id, preview ? StateMachine.State.SlotGameState.PREVIEW_SLOT : StateMachine.State.SlotGameState.SLOT_TRACK);
            }
            else if (state == SlotDataModel.PreviewStates.NOT_PREVIEW && !_slotData.unlocked)
            {

                // Only locked NOT_PREVIEW slots reach here; coming-soon slots, and preview slots
                // below the minimum level, ignore the press.
                StatsManager.SetField("slot_name", _slotData.ModifiedSlotName);
                Stat.LockedSlotImpression();

                SoundManager.PlayFromSoundBank("locked");
                // Passes the tutorial key "lockedSlot" and the slot's unlock level to the popup.
                PopupManager.AddPopup("GenericTutorialPopupData", false, true, false, true, 0, LOCKED_MESSAGE_SHOW_TIME, "lockedSlot", _slotData.level);
            }
        }

        private void SetUnlockState(bool unlocked)
        {
            if (unlocked)
            {
                _animatorManager.SetTrigger(AP_UNLOCKED);
            }
            else
            {
                _animatorManager.SetTrigger(AP_LOCKED);
            }
        }
    }
}
