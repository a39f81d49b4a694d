/*
 * Displays one challenge task in the quest log and drives its animator from model data, reporting
 * each stage back to the owning QuestLogPopup. DisplayData stores the task id and parent, then
 * RefreshData either runs at once or waits for OnResourcesLoaded, because the animator wrapper
 * only exists after resources load. RefreshData reads the task definition and status, then sets
 * progress, description, reward, slot icon and featured state, and signals completion to the
 * parent. Animation-event callbacks hand control back to the popup for spawn, completion, hiding
 * and sliding. UpdateTimerText ticks once per second under TIMED_CALL_ID until a featured task
 * expires.
 */
using CYNOVIA.Audio;
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Stats;
using CYNOVIA.UI.Utils;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Image = UnityEngine.UI.Image;

namespace CYNOVIA.UI
{
    public class ChallengeView : ManagedMonoBehaviour
    {

        #region Constants

        /// <summary>
        /// Key under which the one-second featured countdown is registered, so every path that
        /// stops the timer removes it by the same name.
        /// </summary>
        protected const string TIMED_CALL_ID = "featuredTaskTimerUpdate";
        /// <summary>
        /// Animator bool parameter that switches the item to its featured look.
        /// </summary>
        protected const string AP_FEATURE = "bFeature";

        #endregion

        #region Enum



        public enum TaskItemState
        {
            IDLE,
            SELECTED,
            DESELECTED,
        }

        #endregion

        #region Public
        /// <summary>
        /// Owning quest log, set in DisplayData; every callback below reports through it, so it
        /// must be set before resources finish loading or any animation event fires.
        /// </summary>
        protected QuestLogPopup _parentPopup;
        #endregion

        #region Private
        [SerializeField]
        private Animator _challengeAnimator;
        /// <summary>
        /// Created in OnResourcesLoaded; RefreshData writes all its animator parameters through
        /// this, which is why data display waits for resources.
        /// </summary>
        protected AnimatorManager _challengeAnimatorManager;
        [SerializeField]
        private RectTransform _mainRectTransform;
        [SerializeField]
        private TmpTextFormatter _progressText;
        [SerializeField]
        private GameObject _progressObject;

        [SerializeField]
        private TmpTextFormatter _rewardText;
        [SerializeField]
        private StringFormatter _taskStringFormat;
        [SerializeField]
        private TextMeshProUGUI _taskText;
        [SerializeField]
        private TextMeshProUGUI _featuredText;
        [SerializeField]
        private TextMeshProUGUI _timerText;
        [SerializeField]
        private Image _slotImage;
        [SerializeField]
        private Button _elementButton;
        [SerializeField]
        private Button _itemButton;
        [SerializeField]
        private Transform _bucksStartPoint;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private AudioClip _checkMarkSound;

        /// <summary>
        /// World position and target slot index captured by RecordPreSlideData before the parent
        /// moves the list.
        /// </summary>
        private Vector3 _startingPosition;
        private int _slideToIndex;
        private string _taskId;
        private bool _resourcesLoaded;
        /// <summary>
        /// Set when DisplayData arrives before resources load, so OnResourcesLoaded knows to run
        /// RefreshData then.
        /// </summary>
        private bool _pendingDataDisplay;
        private bool _complete;
        private bool _playSpawnAnimation;
        /// <summary>
        /// Server-time moment the featured task ends, compared against converted server time on
        /// each timer tick.
        /// </summary>
        private DateTime _expireTime;
        private bool _showFeatured;
        /// <summary>
        /// Result of the "checkSpecialAward" query, forwarded with every selection; it is only
        /// updated in the slot game state and otherwise keeps its previous value, false at first.
        /// </summary>
        private bool _taskGoToBlocked;
        #endregion

        #region Getters
        public Vector3 StartPosition
        {
            get { return _startingPosition; }
        }

        public string TaskID
        {
            get { return _taskId; }
        }

        public int SlideToIndex
        {
            get { return _slideToIndex; }
        }

        public bool Featured
        {
            get { return _showFeatured; }
        }

        #endregion

        #region Unity Functions

        protected override void OnResourcesLoaded()
        {
            // Must exist before RefreshData runs, since every parameter write there goes through
            // it.
            _challengeAnimatorManager = new AnimatorManager(_challengeAnimator);

            _parentPopup.OnResourceLoadCompleted();
            _resourcesLoaded = true;

            if (_pendingDataDisplay)
            {
                RefreshData();
            }
        }

        public void DisplayData(string taskId, QuestLogPopup parent, bool playSpawnAnimation)
        {
            // Kept invisible until the ShowCanvas animation event raises alpha, so a half-filled
            // item never shows.
            _canvasGroup.alpha = 0f;
            
            _parentPopup = parent;
            _taskId = taskId;
            _playSpawnAnimation = playSpawnAnimation;

            // Flattens z to 0 so the item sits on the canvas plane whatever z it had.
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);

            if (_resourcesLoaded)
            {
                RefreshData();
            }
            else
            {
                _pendingDataDisplay = true;
            }

            if (CYNOVIA.StateMachine.SceneStateMachine.GetCurrentState() == CYNOVIA.StateMachine.States.SlotGameState)
            {
                // The first handler's first returned value is read as a bool; if no handler
                // answers, the flag is left unchanged.
                List<object[]> result = EventManager.TriggerEventWithResult("checkSpecialAward");
                if (result.Count > 0)
                {
                    _taskGoToBlocked = (bool)result[0][0];
                }
            }
        }

        public void RefreshData()
        {
            // Stops any countdown from an earlier refresh so repeated refreshes never run two
            // timers.
            RemoveProcess(TIMED_CALL_ID);

            ChallengeDataModel data = ChallengeInfoModel.Instance.GetChallengeData(_taskId);
            
            //incase this function happens after starting to leave the quest log
            if (data == null)
            {
                Debug.LogWarning("ChallengeView::RefreshData - GetChallengeData returned NULL");
                return;
            }

            ChallengeStatusDataModel status = ChallengeModel.Instance.GetStatus(_taskId);

            //incase this function happens after starting to leave the quest log
            if (status == null)
            {
                Debug.LogWarning("ChallengeView::RefreshData - GetStatus returned NULL");
                return;
            }

            _showFeatured = !string.IsNullOrEmpty(data.featured);
            // Shown as selected only when some challenge is active and this task's status is the
            // active one.
            _challengeAnimatorManager.SetParameter("bSelected", ChallengeModel.Instance.HasActiveChallenge() && status.active);
            _challengeAnimatorManager.SetParameter(AP_FEATURE, _showFeatured);
           

            if (_showFeatured)
            {
                // Both sides are in server time; an end 90 seconds ahead starts the ticker, while
                // an end already passed skips it.
                DateTime currentTime = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
                _expireTime = ServerTimeUtil.FromSecondsSinceUnixEpoch(data.end);
                
                if ((_expireTime - currentTime).TotalSeconds > 0)
                {
                    AddTimedCall(TIMED_CALL_ID, 1f, UpdateTimerText);
                }

                // Called once now so the label is filled, or marked expired, immediately instead
                // of a second later.
                UpdateTimerText();
            }

            float progressBlend;
            // Progress at or past the goal counts as complete; progress 7 of goal 5 clamps the bar
            // to 1, while 3 of 5 gives 0.6.
            if (status.progress >= data.goal)
            {
                progressBlend = 1f;
                _complete = true;
                _parentPopup.OnTaskNotifyComplete();
            }
            else
            {
                progressBlend = (float)status.progress / (float)data.goal;
                _complete = false;
            }

            // Single-step goals hide the bar and counter; a goal of 1 shows neither, a goal of 5
            // shows progress 3 against 5.
            if (data.goal > 1)
            {
                _progressObject.SetActive(true);
                _challengeAnimatorManager.SetParameter("fBlend", progressBlend);
                _progressText.SetText(status.progress, data.goal);
            }
            else
            {
                _progressObject.SetActive(false);
            }

            // Every "#" in the template is replaced by the formatted goal, so a template holding
            // "#" twice gets the goal in both places.
            string taskParameter = _taskStringFormat.Format(data.goal);
            string placeHolderReplace = data.descriptionTemplate.Replace("#", taskParameter);
            _taskText.SetText(placeHolderReplace);

            // Only the first reward's minimum is shown: the formatter writes it, then the text is
            // read back and prefixed, so a formatted "250" becomes "+250". With no rewards the
            // label keeps its earlier text.
            if (data.possibleRewards.Length > 0)
            {
                StringBuilder sb = new StringBuilder("+");
                _rewardText.SetText(data.possibleRewards[0].min);
                sb.Append(_rewardText.Text.text);
                _rewardText.Text.text = sb.ToString();
            }

            // A missing slot only logs a warning and leaves the previous icon in place.
            SlotDataModel slotData = GameListModel.Instance.GetSlotById(data.slotId);
            if (slotData != null)
            {                
                _slotImage.sprite = _resourceManager.GetSprite("SlotIconsSpriteBook", slotData.TaskIcon);
            }
            else
            {
                Debug.LogWarning("NO SLOT DATA FOUND FOR SLOT " + data.slotId);
            }

            // Starts the completion animation and blocks selection on the parent so no other task
            // can be picked while it plays.
            if (_complete)
            {
                _challengeAnimatorManager.SetTrigger("tComplete");
                _parentPopup.BlockTaskSelection = true;
            }

            // Hands spawn sequencing to the parent, which receives this view.
            if (_playSpawnAnimation)
            {
                _parentPopup.DisplayTaskSpawn(this);
            }

        }

        public void EnableSelectButton(bool enabled)
        {
            _elementButton.interactable = enabled;
        }
        
        public void EnableGoButton(bool enabled)
        {
            _itemButton.interactable = enabled;
        }

        /*
         *  ChallengeAnimator callbacks
         */

        public void DisplaySpawn()
        {
            // Animation callback that raises bShow to start the show state.
            _challengeAnimatorManager.SetParameter("bShow", true);
        }

        public void ShowCanvas()
        {
            _canvasGroup.alpha = 1;
        }

        public void OnShow()
        {
            // The tutorial arrow is added only once the item is shown, since AddArrowData reads
            // its current transform.
            AddArrowData();
            _parentPopup.OnTaskShowComplete();
        }

        public void OnPlayQuestCompleteSound()
        {
            SoundManager.PlaySound(_checkMarkSound);
        }

        public void OnCompleteShown()
        {
            // Reports completion with the world position of _bucksStartPoint, then clears bShow to
            // start hiding.
            _parentPopup.OnTaskCompleted(_taskId, _bucksStartPoint.position);
            _challengeAnimatorManager.SetParameter("bShow", false);
        }

        public void OnHide()
        {
            // Featured tasks report through their own completion path; ordinary tasks make the
            // parent slide the remaining items.
            if (_showFeatured)
            {
                _parentPopup.OnFeaturedTaskComplete();
            }
            else
            {
                _parentPopup.SlideTasks();
            }
        }

        public void ShowNextItem()
        {
            _parentPopup.OnShowNextItem();
        }
        #endregion

        #region UI Events

        public void OnChallangeClicked()
        {
            // Selection is ignored while the parent blocks it, such as during a completion
            // animation, but the click sound plays either way; false marks a click on the item
            // itself.
            if (!_parentPopup.BlockTaskSelection)
            {
                _parentPopup.OnTaskSelected(_taskId, false, _taskGoToBlocked);
            }

            SoundManager.PlayFromSoundBank("buttonclick");
        }

        public void OnButtonPressed()
        {
            if (!_parentPopup.BlockTaskSelection)
            {
                // true marks a press of the go button, versus false from OnChallangeClicked.
                _parentPopup.OnTaskSelected(_taskId, true, _taskGoToBlocked);

            }

            SoundManager.PlayFromSoundBank("buttonclick");
        }
        #endregion

        public void RecordPreSlideData(int slideToIndex)
        {
            // World position is taken now, before any movement, so the slide can start from where
            // the item was.
            _startingPosition = transform.position;
            _slideToIndex = slideToIndex;
        }

        private void UpdateTimerText()
        {
            //could have been destroyed early
            if (this == null)
            {
                RemoveProcess(TIMED_CALL_ID);
                return;
            }

            DateTime currentTime = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
            TimeSpan timeToEnd = _expireTime - currentTime;

            // Still running: show the remaining span, such as 90 seconds, formatted by
            // TimeFormatUtil.
            if (timeToEnd.TotalSeconds > 0)
            {
                _timerText.SetText(TimeFormatUtil.FormatTime(timeToEnd));
            }
            else
            {
                ChallengeDataModel data = ChallengeInfoModel.Instance.GetChallengeData(_taskId);

                //incase timer has not all ready been smothered
                if (data == null)
                {
                    Debug.LogWarning("ChallengeView::RefreshData - GetChallengeData returned NULL");
                    return;
                }

                // An expired task for a different slot than the popup's is disabled with a notice;
                // one for the current slot keeps its buttons and text.
                if (data.slotId != _parentPopup.SlotId)
                {
                    _itemButton.interactable = false;
                    _elementButton.interactable = false;
                    _taskText.SetText("Sorry, this task is no longer available.");
                }

                _featuredText.SetText("Expired");
                _timerText.SetText(string.Empty);
                _timerText.gameObject.SetActive(false);

                // The countdown stops once the expired state is shown.
                RemoveProcess(TIMED_CALL_ID);
            }
        }

        protected override void OnManagedDestroy()
        {
            // Unregisters the countdown before base teardown so no tick targets the destroyed
            // view.
            RemoveProcess(TIMED_CALL_ID);
            base.OnManagedDestroy();
        }

        private void AddArrowData()
        {

            // An arrow is added only during these tutorial stages, placed at the item's right
            // edge.
            if (FTUE.FTUEManager.IsCurrentStage(FTUE.FTUEFlag.FTUE_ReachLevelTwo, FTUE.FTUEFlag.FTUE_SelectFirstTask, FTUE.FTUEFlag.FTUE_GoToTaskManager, FTUE.FTUEFlag.FTUE_EndFTUE))
            {
                ArrowData arrow;
                arrow = new ArrowData();
                // Half the rect width right of centre; a width of 400 puts the arrow 200 units
                // right of the item's position.
                float positionX = this.transform.position.x + (_mainRectTransform.sizeDelta.x / 2);
                float positionY = this.transform.position.y;
                arrow.arrowPosition = new Vector2(positionX, positionY);
                arrow.arrowRotation = new Vector3(0, 0, -90);
                arrow.canvasMatchHeight = true;

                // The two earlier stages key the arrow to the first-task step; the later two key
                // it to the end step.
                if (FTUE.FTUEManager.IsCurrentStage(FTUE.FTUEFlag.FTUE_ReachLevelTwo, FTUE.FTUEFlag.FTUE_SelectFirstTask))
                {
                    UIBobbingArrowData.AddArrowData(FTUE.FTUEAsset.FtueFlagToString(FTUE.FTUEFlag.FTUE_SelectFirstTask), arrow);
                }
                else
                {
                    UIBobbingArrowData.AddArrowData(FTUE.FTUEAsset.FtueFlagToString(FTUE.FTUEFlag.FTUE_EndFTUE), arrow);
                }
            }
        }


    }
}
