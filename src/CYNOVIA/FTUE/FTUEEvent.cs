/*
 * Base ScriptableObject for every tutorial step. Each subclass uses TestRequirements to decide
 * when it applies. The active step's lobby, quest-log and quest hooks let it react to the UI.
 * Steps raise events that carry a callback and optional parameters. FTUEEventHandler stores these
 * on the step's FTUEAsset and then starts that asset's stage through FTUEManager. InitializeEvent
 * must run first because it sets _asset, which the handler reads.
 */
using System.Linq;
using CYNOVIA.DataModels;
using CYNOVIA.UI;
using SyneMex;
using SyneMex.Events;
using SyneMex.ProcessManagement;
using SyneMex.ServerComs.Models;

namespace CYNOVIA.FTUE
{
    using CYNOVIA.Models;
    using CYNOVIA.UI.Dashboard;
    using CYNOVIA.UI.Lobby;
    using UnityEngine;

    [System.Serializable]
    public abstract class FTUEEvent : ScriptableObject
    {
        #region Variables
            /// <summary>
            /// Steps use this key to schedule their delayed quest-log call and to remove it by name
            /// after it fires.
            /// </summary>
            protected const string DELAYED_QUEST_LOG_EVENT = "delayedQuestLogEvent";
            protected const float QUEST_LOG_DELAY_TIME = 0.25f;

            protected FTUEAsset _asset = null;
            /// <summary>
            /// This stays empty unless a subclass sets it, and it is exposed as
            /// SimulatedButtonPressId.
            /// </summary>
            protected string _simulateButtonPressId = string.Empty;
            protected bool _canPlayOverrideMusic = false;
            
            /// <summary>
            /// This is ORed with FTUEManager.IsCurrentStageFinished, so a step that sets it to
            /// false hides the tab only until its stage finishes.
            /// </summary>
            protected bool _canShowTaskManagerTab = true;
            protected bool _canOverrideBlockTaskSelection = false;
        #endregion

        #region Properties
            public string SimulatedButtonPressId
            {
                get { return _simulateButtonPressId; }
            }

            public bool CanPlayOverrideMusic
            {
                get { return _canPlayOverrideMusic; }
            }

            public bool CanShowTaskManagerTab
            {
                get { return _canShowTaskManagerTab || FTUEManager.IsCurrentStageFinished; }
            }

            public bool CanOverrideBlockTaskSelection
            {
                get { return _canOverrideBlockTaskSelection; }
            }
        #endregion

        #region Abstract/Virtual Methods
            public abstract bool TestRequirements();
            public virtual void InitializeEvent(FTUEAsset ftueAsset)
            {
                _asset = ftueAsset;

                // Every entry in arrowData is registered under the same key, which is the string
                // form of the asset's flag.
                if (_asset.useArrow)
                {
                    foreach (UI.ArrowData arrowData in _asset.arrowData)
                    {
                        UIBobbingArrowData.AddArrowData(FTUEAsset.FtueFlagToString(_asset.ftueFlag), arrowData);
                    }
                }
            }

            /// <summary>
            /// By default, input is blocked when the lobby loads and released when it is shown. A
            /// subclass whose OnLobbyShown skips the base leaves input blocked.
            /// </summary>
            public virtual void OnLobbyLoaded()
            {
                ToggleLobbyControl(false);
            }

            public virtual void OnLobbyShown()
            {
                ToggleLobbyControl(true);
            }

            public virtual void OnEventStarted()
            {

            }

            public virtual void OnEventFinished()
            {

            }

            /// <summary>
            /// These hooks are empty so that a step overrides only the quest-log and quest
            /// callbacks it needs.
            /// </summary>
            public virtual void OnTriggerQuestlogEvent(QuestLogPopup questLog, bool onQuestLogStart, bool taskComplete)
            {

            }

            public virtual void OnTriggerQuestEvent(QuestLogPopup questLog, bool refreshData, bool displayCompletion, System.Action OnQuestButton)
            {

            }
        #endregion

        #region Public Methods
            /// <summary>
            /// The object list of params is used to determine what to do with the parameters. If there are more than 1, then the first
            /// parameter is a callback with params, and the rest are the parameters in the array. If there is only one, then it should
            /// only be a callback.
            /// </summary>
            /// <param name="paramList"></param>
            public void FTUEEventHandler(object[] paramList)
            {
                // Examples: {ShowTab, 1} sets CallbackWithParams to ShowTab and ParamList to {1}.
                // {LoadFirstSlot} sets Callback. An empty array sets neither. If the first element
                // is not the expected delegate type, the cast throws.
                if (paramList.Length > 1)
                {
                    _asset.CallbackWithParams = (System.Action<object[]>)paramList[0];
                    _asset.ParamList = paramList.Skip(1).ToArray();
                }  
                else if (paramList.Length > 0)
                {
                    _asset.Callback = (System.Action)paramList[0];
                }

                // The stage starts for any array length, including zero.
                FTUEManager.StartStage(_asset);
            }
        #endregion

        #region Private/Protected Methods
            protected bool CheckActiveTaskProgress()
            {
                // This returns true only when there is an active challenge, its definition is
                // found by id, and its progress has reached the goal. For example, progress 3
                // against goal 3 passes, but 2 against 3 does not.
                ChallengeStatusDataModel activeChallenge = BaseModel<ChallengeModel>.Instance.GetActiveChallenge();

                if (activeChallenge != null)
                {
                    ChallengeDataModel challengeData = BaseModel<ChallengeInfoModel>.Instance.GetChallengeData(activeChallenge.id);

                    if (challengeData != null && activeChallenge.progress >= challengeData.goal)
                    {
                        return true;
                    }
                }

                return false;
            }

            protected void ToggleLobbyControl(bool toggle)
            {
                // The dashboard event takes a block flag, which is the inverse of toggle, so true
                // unblocks input. The lobby view is skipped when no instance exists.
                EventManager.TriggerEvent("dashboardBlockInput", !toggle);

                if (LobbyView.Instance != null)
                {
                    LobbyView.Instance.BlockInput(!toggle);
                }
            }
        #endregion
    }
}
