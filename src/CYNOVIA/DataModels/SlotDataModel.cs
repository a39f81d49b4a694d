using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using SyneMex.ServerComs;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using CYNOVIA.Models;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class SlotDataModel
    {
        const int ONE_DAY = 86400;
        private static Dictionary<int, SlotGameData> _slotDataMap;
        /// <summary>   
        /// Coming Soon = you can select it but you can't play, showing a trailer
        /// Preview Active = you can select and play, and everything is good
        /// Preview Expiring = the preview ends within a day.
        /// Not Preview = you play the normal game and never see previews again
        /// </summary>
        public enum PreviewStates
        {
            NOT_PREVIEW,
            COMING_SOON,
            ACTIVE,
            EXPIRING
        }

        public int id;
        public int level;
        public bool unlocked;
        public double comingSoonStartTime;
        public double previewStartTime;
        public double previewEndTime;

        public string SlotID
        {
            get
            {
                return id.ToString();
            }
        }

        public string ModifiedSlotName
        {
            get
            {
                return SlotGameData.SlotName.Replace(' ', '_');
            }
        }

        public string Name
        {
            get { return SlotGameData.SlotName; }
        }

        public string IconName
        {
            get { return SlotGameData.IconName; }
        }

        public string PreviewIcon
        {
            get { return SlotGameData.PreviewIcon; }
        }

        public string PreviewIconBackground
        {
            get { return SlotGameData.PreviewIconBackground; }
        }

        public string TaskIcon
        {
            get { return SlotGameData.TaskIcon; }
        }

        public string FlairAsset
        {
            get { return SlotGameData.FlairAsset; }
        }

        public string FlairBundle
        {
            get { return SlotGameData.FlairBundle; }
        }

        public string SlotGameInfo
        {
            get { return SlotGameData.SlotGameInfo; }
        }

        public string Brand
        {
            get { return SlotGameData.Brand; }
        }

        public string FeatureText
        {
            get { return SlotGameData.FeatureText.Replace("\\n", "\n"); }
        }

        public string[] BigWinText
        {
            get { return SlotGameData.BigWinText; }
        }

        public int[] BigWinThreshold
        {
            get { return SlotGameData.BigWinThreshold; }
        }

        public bool InternalBigWin
        {
            get { return SlotGameData.InternalBigWin; }
        }

        public int JackpotThreshold
        {
            get { return SlotGameData.JackpotThreshold; }
        }

        public string GetBigWinUrl(int index)
        {
            return Path.Combine(BaseModel<ConfigModel>.Instance.feedPostIconsUri, string.Format("{0}Win.png", BigWinText[index]));
        }

        public string GetStatName(int index)
        {
            return string.Format("{0}_win", BigWinText[index].ToLower());
        }

        private SlotGameData SlotGameData
        {
            get
            {
                if (_slotDataMap == null)
                {
                    InitializeSlotGameDataMap();
                }

                SlotGameData sgd;
                _slotDataMap.TryGetValue(id, out sgd);
                return sgd;
            }
        }

        private static void InitializeSlotGameDataMap()
        {
            _slotDataMap = new Dictionary<int, SlotGameData>();
            SlotGameData[] allPortals = Resources.LoadAll<SlotGameData>("Slots");
            foreach (SlotGameData sgd in allPortals)
            {
                _slotDataMap.Add(sgd.Id, sgd);
            }
        }

        public PreviewStates GetPreviewState()
        {
            //if the comingsoon doesn't exist 
            if (!IsPreviewSlot())
            {
                return PreviewStates.NOT_PREVIEW;
            }
            //if it's coming soon but you haven't started building the preview yet
            else if (IsComingSoonPreviewMode())
            {
                return PreviewStates.COMING_SOON;
            }
            //if the time is past the end date, we handle it like a normal slot
            else if (PreviewSlotExpired())
            {
                return PreviewStates.NOT_PREVIEW;
            }
            //it's active
            else if (IsPreviewActive())
            {
                return PreviewStates.ACTIVE;
            }
            //unlocked but about to expire
            else
            {
                return PreviewStates.EXPIRING;
            }
        }

        public bool IsComingSoonPreviewMode()
        {
            //if the slot is currently happening, check if the current time is before it's start time
            double serverTime = ServerTimeUtil.serverTimeNow();
            return IsPreviewSlot() && serverTime < previewStartTime;
        }

        #region Time check functions
        //returns false if the slot doesn't have a preview time attached, true if it can be considered a preview
        private bool IsPreviewSlot()
        {
            return comingSoonStartTime > 0 && ServerTimeUtil.serverTimeNow() > comingSoonStartTime;
        }
        //returns true, ohh nooo. if the timestamp has expired
        private bool PreviewSlotExpired()
        {
            return ServerTimeUtil.serverTimeNow() > previewEndTime;
        }
        //returns true while the preview has started and its end is more than a day away
        private bool IsPreviewActive()
        {
            double now = ServerTimeUtil.serverTimeNow();
            return now > previewStartTime && now < previewEndTime - ONE_DAY;
        }

        public float SecondsUntilPreviewTime()
        {
            float secondsUntilPreview = 0f;
            double serverTime = ServerTimeUtil.serverTimeNow();
            double timeLeft = previewStartTime - serverTime;
            if (timeLeft > 0)
            {
                secondsUntilPreview = (float)timeLeft;
            }
            return secondsUntilPreview;
        }
        #endregion

        public int GetBigWinIndex(int celebrationLevel)
        {
            return SlotGameData.GetBigWinIndex(celebrationLevel);
        }
    }
}
