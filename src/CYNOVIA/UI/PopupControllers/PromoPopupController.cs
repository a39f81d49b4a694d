/*
 * Runs a queue of promotional popups for named triggers such as entering the game or returning to
 * the lobby. ShowPromoPopup picks the popups that the PopupManagerModel data ties to the trigger,
 * keeps those whose available time has passed, and sorts them by that trigger's priority.
 * ShowNextPopup then shows them one at a time, each time the "allPopupsClosed" event fires. The
 * queue is a static list shared by all callers, so a second trigger adds to the popups still
 * waiting from an earlier one. PROMO_POPUP_QUEUE_EMPTY is raised with true when nothing gets
 * queued, and with false once a queue that held popups has been drained.
 */
using System;
using System.Collections.Generic;

using CYNOVIA.DataModels;
using CYNOVIA.Facebook;
using CYNOVIA.FTUE;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.Utils;
using CYNOVIA.Stores;

using SyneMex.Events;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using CYNOVIA.Audio;

using UnityEngine;

namespace CYNOVIA.UI.PopupControllers
{
    public static class PromoPopupController
    {
        /// <summary>
        /// Pending popups in display order. ShowPromoPopup appends to it and sorts it, and
        /// ShowNextPopup removes from the front.
        /// </summary>
        private static List<PopupManagerPopupDataModel> _promoQueue = new List<PopupManagerPopupDataModel>();

        // Triggers
        public const string ENTER_GAME = "enter_game";
        public const string RETURN_TO_LOBBY = "returnToLobby";

        // Events
        public const string PROMO_POPUP_QUEUE_EMPTY = "promoPopupQueueEmpty";

        // Categories
        public const string STORE_CATEGORY = "store";
        public const string NEW_QUEST_CATEGORY = "newQuestsAvailable";
        public const string PREVIEW_SLOT_CATEGORY = "previewSlots";
        public const string TYCOON_SEASON_INTRO = "tycoonSeasonIntro";
        public const string TYCOON_SEASON_END = "tycoonSeasonEnd";
        public const string CUSTSERV_RESPONSE = "custServResponse";



        /// <summary>
        /// Linear scan matching on the popup's type, not its id, so two entries with the same type
        /// count as duplicates.
        /// </summary>
        public static bool QueueContainsPopup(string popupName)
        {
            for (int i = 0; i < _promoQueue.Count; i++)
            {
                if (_promoQueue[i].type == popupName)
                {
                    return true;
                }
            }

            return false;
        }

        public static int GetPopupCount()
        {
            if (_promoQueue != null)
            {
                return _promoQueue.Count;
            }
            return 0;
        }

        public static void ClearPopupQueue()
        {
            _promoQueue.Clear();
        }

        /// <summary>
        /// Example with an empty queue, a limit of 2 and eligible popups A (priority 3), B (1) and
        /// C (2): A and B are added, the limit stops the loop before C, and the sort leaves the
        /// queue as B, A.
        /// </summary>
        public static void ShowPromoPopup(string popupEvent)
        {
            int popupAmount = 0;
            // The limit counts only popups newly added by this call. A popup skipped as already
            // queued does not use up the limit, and a limit of 0 adds nothing.
            int popupLimit = BaseModel<PopupManagerModel>.Instance.GetPopupLimit(popupEvent);

            if (BaseModel<PopupManagerModel>.Instance.popups == null)
            {
                // if there are no popups in the data, tell the caller the queue is empty
                EventManager.TriggerEvent(PROMO_POPUP_QUEUE_EMPTY, true);
                return;
            }

            if (!BaseModel<PopupManagerModel>.Instance.popupsByTrigger.ContainsKey(popupEvent))
            {
                // this popup event does not exist in the data, don't try to show it
                EventManager.TriggerEvent(PROMO_POPUP_QUEUE_EMPTY, true);
                return;
            }

            List<PopupManagerPopupDataModel> popups = BaseModel<PopupManagerModel>.Instance.popupsByTrigger[popupEvent];
            for (int i = 0; i < popups.Count; i++)
            {
                PopupManagerPopupDataModel currentPopupData = popups[i];

                if (popupAmount >= popupLimit)
                {
                    break;

                }

                long timeNow = (long)ServerTimeUtil.serverTimeNow();
                // A popup is skipped until server time reaches its availableTime.
                if (timeNow < currentPopupData.availableTime)
                {
                    continue;
                }


                // search for PopupTriggers in the popups data so we can set the priority of the popup for the incoming event
                // NOTE: popups that are referenced in an event from js are not always the same for all events
                bool isValidTrigger = false;
                for (int t = 0; t < currentPopupData.triggers.Length; t++)
                {
                    if (currentPopupData.triggers[t].type == popupEvent)
                    {
                        isValidTrigger = true;
                        // Writes the trigger's priority onto the shared data model. Sorting and
                        // later AddPopup calls read it, so the value always reflects the last
                        // trigger that queued this popup.
                        currentPopupData.activeEventPriority = currentPopupData.triggers[t].priority;
                        // Setting t to the length ends the loop at the first matching trigger.
                        t = currentPopupData.triggers.Length;
                    }
                }

                if (!isValidTrigger)
                {
                    // if the popup data does not contain a reference to the incoming event, don't display it
                    // NOTE: popups that are referenced in an event from js are not always the same for all events
                    continue;
                }


                if (!QueueContainsPopup(currentPopupData.type))
                {
                    _promoQueue.Add(currentPopupData);
                    popupAmount++;
                }
            }

            if (_promoQueue.Count > 0)
            {
                // Sorts ascending, so a lower priority value is shown earlier. List.Sort is not
                // stable, so popups with equal priority may come out in any order.
                _promoQueue.Sort(delegate (PopupManagerPopupDataModel popup1, PopupManagerPopupDataModel popup2) {
                    return popup1.activeEventPriority.CompareTo(popup2.activeEventPriority);
                });


                // added dashboard popups should show here automatically as it was added to the popup manager
                EventManager.StartListening("allPopupsClosed", ShowNextPopup);

                // If other popups are already open, the first promo waits for the
                // "allPopupsClosed" event subscribed just above.
                if (PopupManager.GetPopupCount() == 0)
                {                    
                    ShowNextPopup();
                }
            }
            else
            {
                // if everyone else was null...
                EventManager.TriggerEvent(PROMO_POPUP_QUEUE_EMPTY, true);
            }
        }

        /// <summary>
        /// Either shows the front popup or, when nothing can be shown for it, calls itself again to
        /// try the next one, until the queue empties.
        /// </summary>
        private static void ShowNextPopup()
        {
            if (_promoQueue.Count == 0)
            {
                // no more popups! close up shop
                EventManager.StopListening("allPopupsClosed", ShowNextPopup);

                EventManager.TriggerEvent(PROMO_POPUP_QUEUE_EMPTY, false);
                return;
            }

            PopupManagerPopupDataModel popupData = _promoQueue[0];                      // first, take the first popup in the queue
            _promoQueue.RemoveAt(0);                                     // then remove it!

            Dictionary<string, string> eventParams = new Dictionary<string, string>();
            eventParams.Add("playerId", BaseModel<PlayerModel>.Instance.id.ToString());
            eventParams.Add("type", popupData.type);
            eventParams.Add("id", popupData.id);
            // The view is reported to the server before the category is checked. It is therefore
            // sent even for popups that are then skipped.
            ServerRequestUtil.Send("viewPopup", eventParams);


            // Every category that cannot show anything calls ShowNextPopup directly. A category
            // that shows something waits for "allPopupsClosed" instead. An unlisted category shows
            // nothing and does not advance the queue from here.
            switch (popupData.category)
            {
                case CUSTSERV_RESPONSE:
                    CustomerSupportResponse.LaunchTicketResponse();
                    break;
                case NEW_QUEST_CATEGORY:
                    // other events use this field to build dynamic dialogs
                    // this event just uses it as the popup prefab name for simplicity
                    if (BaseModel<QuestModel>.Instance.newQuestsAvailable != null && BaseModel<QuestModel>.Instance.newQuestsAvailable.Length > 0)
                    {
                        string newQuestAsset = null;
                        string blockDisplayName = string.Empty;
                        int worldId = -1;
                        foreach (NewQuestAvailableDataModel quest in BaseModel<QuestModel>.Instance.newQuestsAvailable)
                        {
                            // The first quest seen is taken as a fallback, and any later quest in
                            // the player's current world replaces it. With worlds [2, 5, 5] and
                            // current world 5, the result is the last world-5 quest. If no quest
                            // is in world 5, the world-2 quest stays.
                            if (newQuestAsset == null || quest.worldId == BaseModel<PlayerModel>.Instance.CurrentWorld)
                            {
                                worldId = quest.worldId;
                                newQuestAsset = quest.newQuestAsset;
                                blockDisplayName = quest.blockDisplayName;
                            }
                        }

                        if (newQuestAsset != null)
                        {
                            PopupManager.AddPopup(newQuestAsset, true, true, false, true, popupData.activeEventPriority, 0, worldId, blockDisplayName);
                        }
                        else
                        {
                            ShowNextPopup();
                        }
                    }
                    else
                    {
                        ShowNextPopup();
                    }
                    break;

                case STORE_CATEGORY:

                    // The store popup opens only when a store of the popup's type exists in the
                    // store list.
                    StoreDataModel storeDataModel = BaseModel<StoreListModel>.Instance.GetStoreByType(popupData.type);
                    if (storeDataModel != null)
                    {
                        StoresManager.DisplayStoreByType(popupData.type, popupData.activeEventPriority);
                    }
                    else
                    {
                        ShowNextPopup();
                    }

                    break;

                case PREVIEW_SLOT_CATEGORY:
                    SlotDataModel previewSlot = BaseModel<GameListModel>.Instance.GetPreviewSlot();
                    // Both a preview slot and a player level of at least minPreviewLevel are
                    // needed. The popup type then chooses between the "arriving" and "available"
                    // dialogs.
                    if ((previewSlot != null) && (BaseModel<PlayerModel>.Instance.level >= BaseModel<GameListModel>.Instance.minPreviewLevel))
                    {
                        if (popupData.type == "comingSoon")
                        {
                            PopupManager.AddPopup("PreviewSlotArrivingPopupData", previewSlot);
                        }
                        else if (popupData.type == PREVIEW_SLOT_CATEGORY)
                        {
                            PopupManager.AddPopup("PreviewSlotAvailablePopupData", previewSlot);
                        }
                        else
                        {
                            Debug.Log("Invalid Preview Slot Popup Type: " + popupData.type);
                        }
                    }
                    else
                    {
                        ShowNextPopup();
                    }
                    break;

                case TYCOON_SEASON_INTRO:
                    if (BaseModel<TycoonModeModel>.Instance.canPopIntro)
                    {
                        PopupManager.AddPopup("TycoonIntroPopupData", true);
                    }
                    else
                    {
                        ShowNextPopup();
                    }
                    break;

                case TYCOON_SEASON_END:
                    // End-of-season stats are sent whether or not the dialog is shown.
                    BaseModel<TycoonModeSeasonRewardModel>.Instance.SendEndOfSeasonStats();
                    if (BaseModel<TycoonModeSeasonRewardModel>.Instance.PlayerMadeTier)
                    {
                        PopupManager.AddPopup("SeasonFinishPopupData");
                    }
                    else
                    {
                        // With no tier reached, seasonEnded is reset here, because the dialog that
                        // is skipped is not shown.
                        BaseModel<TycoonModeSeasonRewardModel>.Instance.seasonEnded = false;
                        Debug.Log("Player didn't achieve a tier this season. Don't show Season End dialog.");
                        ShowNextPopup();
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
