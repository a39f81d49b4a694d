/*
 * Confirms rerolling the quest log's tasks. Replace sends a "challengeReroll" request with the
 * player id, and only when the request completes does OnReplaceComplete flag the replacement and
 * start hiding; Close cancels and hides at once. Both paths check and set _popupClosing, so only
 * the first press acts. When the hide animation ends, the quest log found in the scene either
 * takes the replaced tasks or has its selection unblocked, coins are shown again and the popup
 * destroys itself.
 */
using System;
using System.Collections.Generic;
using CYNOVIA.PopupManagement;
using CYNOVIA.Utils;
using CYNOVIA.Stats;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using UnityEngine;
using UnityEngine.UI;
using CYNOVIA.Models;

namespace CYNOVIA.UI
{
    public class QuestLogGetTasksPopup : Popup
    {
        #region Protected
        [SerializeField]
        protected Animator _animator;

        protected bool _popupClosing;
        protected bool _replaceTasks;
        #endregion

        #region Private
        private AnimatorManager _animatorManager;
        #endregion

        #region Unity Functions

        protected override void OnResourcesLoaded()
        {

            Stat.ChallengeGetNewPopup();
            _animatorManager = new AnimatorManager(_animator);
            _animatorManager.SetParameter("bShow", true);
        }

        protected override void OnPopupEnable()
        {
            EventManager.StartListening("backButtonPressed", OnCloseButton);
        }

        protected override void OnPopupDisable()
        {
            EventManager.StopListening("backButtonPressed", OnCloseButton);
        }

        #endregion

        #region UI Events

        public void OnReplaceButton()
        {
            // The flag is set before the request goes out, so further presses are ignored while
            // waiting for the server.
            if(_popupClosing)
            {
                return;
            }
            PlayButtonClickSound();

            _popupClosing = true;

            Stat.ChallengeGetNewReplacePopup();
            // Records the purchase at the current reroll cost.
            Stat.ChallengeGetNewPurchase(ChallengeInfoModel.Instance.rerollCost);

            Dictionary<string, string> requestData = new Dictionary<string, string>();
            requestData.Add("playerId", PlayerModel.Instance.id.ToString());

            CYNOVIA.Utils.ServerRequestUtil.Send(
                "challengeReroll",
                requestData,
                OnReplaceComplete);
        }

        public void OnReplaceComplete()
        {
            _replaceTasks = true;
            // OnCloseAnimationComplete reads _replaceTasks to choose what the quest log does.
            _animatorManager.SetParameter("bShow", false);
        }


        public void OnCloseButton()
        {
            if(_popupClosing)
            {
                return;
            }

            Stat.ChallengeGetNewReplaceCancel();
            PlayButtonClickSound();

            _replaceTasks = false;
            _popupClosing = true;

            // Unlike the replace path, cancel fades the modal immediately.
            PopupManager.FadeModal();
            _animatorManager.SetParameter("bShow", false);
        }
        #endregion

        #region Animation Events

        public void OnCloseAnimationComplete()
        {
            // If no quest log is present, only the coin event and destruction take place.
            QuestLogPopup questLog = GameObject.FindObjectOfType<QuestLogPopup>();

            if (_replaceTasks)
            {
                if (questLog != null)
                {
                    questLog.OnTasksReplaced(true);
                }


            }
            else
            {
                if (questLog != null)
                {
                    questLog.BlockTaskSelection = false;
                }
            }

            EventManager.TriggerEvent("instantShowCoins");

            UnityEngine.Object.Destroy(gameObject);
        }

        #endregion 
    }
}
