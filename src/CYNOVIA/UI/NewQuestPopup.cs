/*
 * Shows the new-block dialog for a world and reports its impression and click statistics.
 * SetPopupParams expects a world id (int) then a block name (string); it stores the id as a stats
 * field and shows the name. The dialog waits for resources before raising bShow. The close and
 * play buttons both go through CloseWindow, whose flag stops repeated closes, and the close
 * animation's completion callback destroys the object.
 */
using System;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using CYNOVIA.Models;
using UnityEngine;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.Utils;
using CYNOVIA.Stats;
using CYNOVIA.UI.PopupControllers;

namespace CYNOVIA.UI
{
    public class NewQuestPopup : Popup
    {
        #region Private

        [SerializeField]
        private Animator _animator;
        [SerializeField]
        private TmpTextFormatter _flavorText;

        private AnimatorManager _animatorManager;
        private bool _closing;
        private string _blockName;

        #endregion

        #region Unity Functions

        protected override void OnPopupEnable()
        {
            _animatorManager = new AnimatorManager(_animator);
            // Registered on enable and removed on disable, so the back button reaches this popup
            // only while it is enabled.
            EventManager.StartListening("backButtonPressed", OnCloseButtonClicked);
        }

        protected override void OnPopupDisable()
        {
            EventManager.StopListening("backButtonPressed", OnCloseButtonClicked);
        }

        protected override void OnResourcesLoaded()
        {
            _animatorManager.SetParameter("bShow", true);
            StatsManager.Send(StatsId.feature_new_block_dialog_world_impression);
        }

        protected override void SetPopupParams(object[] paramList)
        {
            // The cast throws if the first parameter is not an int, and the next line's cast
            // throws if the second is not a string.
            StatsManager.SetField("world_id", (int)paramList[0]);
            _blockName = (string)paramList[1];
            _flavorText.SetText(_blockName);

        }

        protected override void OnPopupCloseButtonClicked()
        {
            StatsManager.Send(StatsId.feature_new_block_dialog_world_clicked_close);

            CloseWindow();
        }

        public void OnCloseAnimationComplete()
        {
            DestroyAndCleanUp();
        }

        #endregion
        #region Helpers

        private void DestroyAndCleanUp()
        {
            UnityEngine.Object.Destroy(gameObject);

        }

        #endregion

        #region UI Events

        public void OnQuestButtonPressed()
        {
            // Clears queued promo popups and turns dialog events back on before the shared close
            // path runs.
            PromoPopupController.ClearPopupQueue();

            StatsManager.Send(StatsId.feature_new_block_dialog_world_clicked_play);

            DialogManager.ActivateDialogEvents(true);
            CloseWindow();
        }

        private void CloseWindow()
        {
            // Guard so double clicks or back presses run the hide animation and modal fade only
            // once.
            if (!_closing)
            {
                _closing = true;
                _animatorManager.SetParameter("bShow", false );
                PopupManager.FadeModal();
            }
        }

        #endregion
    }
}
