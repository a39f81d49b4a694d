/*
 * A popup listing slot games as toggles in a scroll content area. Selecting an unlocked slot
 * enables the play button and records the slot; a locked one disables the button. Closing plays
 * the "bShow" hide animation, and when it completes the recorded slot, if any, is loaded through
 * the scene state machine before the popup is destroyed.
 */
using CYNOVIA.StateMachine;
using CYNOVIA.DataModels;
using UnityEngine;
using UnityEngine.UI;
using CYNOVIA.PopupManagement;

namespace CYNOVIA.UI
{
    public class WorldViewPopup : Popup
    {
        public RectTransform content;
        public GameObject worldViewSlotPrefab;
        public ToggleGroup toggleGroup;
        public Button playButton;

        /// <summary>
        /// Optional. Without an Animator, closing finishes at once instead of animating.
        /// </summary>
        private Animator _anim;

        /// <summary>
        /// Holds only unlocked slots. Null means the popup closes without starting a game.
        /// </summary>
        private SlotDataModel _slotToPlay;

        protected override void PopupAwake()
        {
            _anim = GetComponent<Animator>();
            if (_anim != null)
            {
                _anim.SetBool("bShow", true);
            }
        }
        protected override void PopupStart()
        {
        }
        public void OnCloseClicked()
        {
            // Clearing the selection first makes the close button dismiss the popup without
            // loading a slot. The OK button keeps it.
            _slotToPlay = null;
            PlayCloseAnim();
        }

        public void CloseWindow()
        {
            PlayCloseAnim();
        }

        public void OnCloseAnimationComplete()
        {
            if (_slotToPlay != null)
            {
                // Starts slot loading with the slot id and WORLD_VIEW as the entry source.
                SceneStateMachine.ChangeState(
                    States.SlotLoadingState,
                    new object[]
                    {
                        _slotToPlay.id,
                        StateMachine.State.SlotGameState.WORLD_VIEW
                    }
                );
            }
            _slotToPlay = null;
            Destroy(gameObject);
        }

        public void OnOkButtonClicked()
        {
            PlayButtonClickSound();
            CloseWindow();
        }

        private void AddSlotToView(SlotDataModel slot, bool isOn)
        {
            GameObject slotToView = Instantiate(worldViewSlotPrefab);
            WorldViewSlotView viewToView = slotToView.GetComponent<WorldViewSlotView>();
            viewToView.SetSlotGame(slot);
            viewToView.OnWorldViewSlotSelected += OnSlotSelected;
            slotToView.transform.SetParent(content.transform, false);
            Toggle t = slotToView.GetComponent<Toggle>();
            // The toggle group comes from the content object, not from the toggleGroup field, so
            // only one slot can be on at a time.
            t.group = content.GetComponent<ToggleGroup>();
            t.isOn = isOn;
        }

        private void OnSlotSelected(SlotDataModel sdm)
        {
            playButton.interactable = sdm.unlocked;
            // A locked slot clears any earlier choice, so play can never start a locked game.
            _slotToPlay = sdm.unlocked ? sdm : null;
            PlayButtonClickSound();
        }

        private void PlayCloseAnim()
        {
            if (_anim != null)
            {
                _anim.SetBool("bShow", false);
            }
            else
            {
                OnCloseAnimationComplete();
            }
        }
    }
}
