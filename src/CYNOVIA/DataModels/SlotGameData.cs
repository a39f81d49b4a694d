/*
 * ScriptableObject holding the editor-set configuration for one slot game, exposed only through
 * read-only properties. Icon names are built by appending fixed suffixes to _slotGameInfo.
 * GetBigWinIndex turns a celebration level into an index into _bigWinText, counted from
 * _jackpotThreshold.
 */
using System;
using UnityEngine;

namespace CYNOVIA.DataModels
{
    [Serializable]
    public class SlotGameData : ScriptableObject
    {
        [SerializeField]
        private int _id;
        [SerializeField]
        private string _brand;
        [SerializeField]
        private string _slotName;
        [SerializeField]
        private string _slotGameInfo;
        [SerializeField]
        private string _featureText;

        [Space(10)]
        [Header("Cabinet Flair")]
        [SerializeField]
        private string _flairAsset;
        [SerializeField]
        private string _flairBundle;
        [SerializeField]
        private bool _internalBigWin;
        /// <summary>
        /// A value of 0 or less makes GetBigWinIndex return -1 for every level.
        /// </summary>
        [SerializeField]
        private int _jackpotThreshold;

        [Space(10)]
        [Header("Big Win Info")]
        [SerializeField]
        private int[] _bigWinThreshold = { 10, 20, 30 };
        [SerializeField]
        private string[] _bigWinText = { "Big", "Super Big", "Mega" };

        public int Id
        {
            get { return _id; }
        }
        public string SlotName
        {
            get { return _slotName; }
        }
        public string Brand
        {
            get { return _brand; }
        }
        public string FlairAsset
        {
            get { return _flairAsset; }
        }
        public string FeatureText
        {
            get { return _featureText; }
        }
        public string FlairBundle
        {
            get { return _flairBundle; }
        }
        public string SlotGameInfo
        {
            get { return _slotGameInfo; }
        }
        public int[] BigWinThreshold
        {
            get { return _bigWinThreshold; }
        }
        public string[] BigWinText
        {
            get { return _bigWinText; }
        }
        public bool InternalBigWin
        {
            get { return _internalBigWin; }
        }
        public int JackpotThreshold
        {
            get { return _jackpotThreshold; }
        }
        ///<summary>
        ///The icon for the flyout menu
        ///</summary>
        public string IconName
        {
            // For example, a _slotGameInfo of "lucky" gives "lucky_icon". TaskIcon and the preview
            // properties follow the same pattern with their own suffixes.
            get { return string.Format("{0}_icon", _slotGameInfo); }
        }

        //The icon that shows up in the task list
        public string TaskIcon
        {
            get { return string.Format("{0}_task", _slotGameInfo); }
        }

        ///<summary>
        /// Name for the slot preview logo
        ///</summary>
        public string PreviewIcon
        {
            get { return string.Format("{0}_preview_logo", _slotGameInfo); }
        }

        ///<summary>
        /// Name for the bg to be drawn behind preview logo
        ///</summary>
        public string PreviewIconBackground
        {
            get { return string.Format("{0}_preview_back", _slotGameInfo); }
        }

        /// <summary>
        /// Uses _jackpotThreshold and the length of _bigWinText only; _bigWinThreshold is not read
        /// here.
        /// </summary>
        public int GetBigWinIndex(int celebrationLevel)
        {
            int bigWinIndex = -1;
            // Returns -1 when no jackpot threshold is set or the level is below it. With threshold
            // 4 and three labels, level 3 gives -1, level 4 gives 0 and level 5 gives 1.
            if (_jackpotThreshold > 0 && celebrationLevel >= _jackpotThreshold)
            {
                bigWinIndex = celebrationLevel - _jackpotThreshold;
                // Clamps to the last label: with threshold 4 and three labels, level 9 gives
                // offset 5, which becomes 2. An empty _bigWinText yields -1.
                if (bigWinIndex >= _bigWinText.Length)
                {
                    bigWinIndex = _bigWinText.Length - 1;
                }
            }
            return bigWinIndex;
        }
    }
}
