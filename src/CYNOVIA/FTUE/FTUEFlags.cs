using System.Text;
using System.Collections.Generic;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;

namespace CYNOVIA.FTUE
{
    public static class FTUEFlags
    {
        #region Enums
            private enum PreviousVersionFlags
            {
                FTUE_Intro,
                FTUE_TokenSelect,
                FTUE_EnterSlot,
                FTUE_FirstSpin,
                FTUE_ReachLevelTwo,
                FTUE_GoToTask_One = FTUE_ReachLevelTwo,
                FTUE_SelectFirstTask,
                FTUE_CompleteFirstTask,
                FTUE_GoToQuest_One,
                FTUE_CompleteFirstQuest,
                FTUE_GoToIncome,
                FTUE_CollectIncome,
                FTUE_GoToTaskManager,
                FTUE_EndFTUE
            }
        #endregion
        #region Structs
            private struct FlagData
            {
                public string flag;
                public bool hasSeen;
            }
        #endregion

        #region Variables
            private static readonly System.Type[] flagEnums = new System.Type[] { typeof(PreviousVersionFlags), typeof(FTUEFlag) };
            private static Dictionary<int, List<FlagData>> _ftueFlagMap;
            private static List<int> _notSeenFlags;
        #endregion

        #region Methods
            public static void Initialize()
            {
                _ftueFlagMap = new Dictionary<int, List<FlagData>>();
                _notSeenFlags = new List<int>();

                BuildFTUEFlagMap();
            }

            /// <summary>
            /// Returns whether a flag has been seen. A flag counts as seen if any of the flag names
            /// mapped to its value, old or new, has been seen.
            /// </summary>
            /// <param name="flag">Flag.</param>
            public static bool HasSeenFlag(FTUEFlag flag)
            {
                int flagValue = (int)flag;

                if (_ftueFlagMap.ContainsKey(flagValue))
                {
                    List<FlagData> flags = _ftueFlagMap[flagValue];

                    foreach (FlagData flagData in flags)
                    {
                        if (flagData.hasSeen)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }

            public static void Reset()
            {
                if (_ftueFlagMap != null) _ftueFlagMap.Clear();
            }

            public static string MapToString()
            {
                if(_ftueFlagMap != null)
                {
                    StringBuilder stringBuilder = new StringBuilder();

                    foreach (KeyValuePair<int, List<FlagData>> kVP in _ftueFlagMap)
                    {
                        stringBuilder.Append(kVP.Key);
                        stringBuilder.Append(": ");

                        foreach (FlagData flagData in kVP.Value)
                        {
                            stringBuilder.Append("\n\t" + flagData.flag + ", HasSeen: " + flagData.hasSeen);
                        }

                        stringBuilder.Append("\n\n");
                    }

                    return stringBuilder.ToString();
                }

                return string.Empty;
            }

            /// <summary>
            /// Builds a map from flag value to every old and new flag name with that value. The previous
            /// version flags are added first, then the current ones. Flags that have not been seen are
            /// tracked by value; once a later flag is found that has been seen, every flag below its value
            /// is considered seen as well.
            /// </summary>
            private static void BuildFTUEFlagMap()
            {
                int flagValue = 0;

                foreach (var enumType in flagEnums)
                {
                    foreach (string enumName in System.Enum.GetNames(enumType))
                    {
                        FlagData flagData;
                        flagData.flag = enumName;
                        flagData.hasSeen = BaseModel<HasSeenFlagsModel>.Instance.HasSeenFlag(enumName);

                        /// Because our custom enums don't account for a match in the other enums, we're explicitly setting the value just in case it doesnt match.
                        flagValue = (int)System.Enum.Parse(enumType, enumName);

                        if (!flagData.hasSeen)
                        {
                            if (!_notSeenFlags.Contains(flagValue))
                            {
                                _notSeenFlags.Add(flagValue);
                            }
                        }
                        else if (_notSeenFlags.Count > 0)
                        {
                            for (int i = 0; i < flagValue; i++)
                            {
                                for (int j = 0; j < _ftueFlagMap[i].Count; j++)
                                {
                                    FlagData flag = _ftueFlagMap[i][j];
                                    flag.hasSeen = true;
                                    _ftueFlagMap[i][j] = flag;
                                }
                            }
                        }


                        if (!_ftueFlagMap.ContainsKey(flagValue))
                        {
                            _ftueFlagMap.Add(flagValue, new List<FlagData>());
                        }

                        _ftueFlagMap[flagValue].Add(flagData);
                    }
                }
            }
        #endregion
    }
}
