/*
 * ScriptableObject describing one first-time-user-experience step: its flag and stat, popup
 * position and id, dialog and voice lines, and modal, arrow and event options. The Callback,
 * CallbackWithParams and ParamList fields hold delegates and object arrays, which Unity does not
 * serialize, so they only carry values set at runtime.
 */
using System;
using UnityEngine;
using CYNOVIA.UI;

namespace CYNOVIA.FTUE 
{
    [Serializable]
    [CreateAssetMenu(menuName = "FTUE/FTUEAsset", fileName = "FTUEAsset")]
    public class FTUEAsset : ScriptableObject
    {
        public enum FTUEScreenPosition
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            /// <summary>
            /// None is available for steps that use no screen corner.
            /// </summary>
            None,
        }

        public FTUEFlag ftueFlag;
        public FTUEStat ftueStat;

        public FTUEScreenPosition screenPosition;
        public string popupId;
        public string[] dialogLines;
        public AudioClip[] voiceLines;

        public bool canPlayIntroMusic;
        public bool useContinueButton;
        public bool hasClickThroughHole;

        public bool isQueuable;
        public bool isModal;
        public bool useModalFadeIn;
        public bool useModalFadeOut;

        public bool useArrow;
        public bool adjustArrowForScreenSize;
        public ArrowData[] arrowData;
        public FTUEEvent ftueEvent;

        public Action Callback;
        public Action<object[]> CallbackWithParams;
        public object[] ParamList;

        public static string FtueFlagToString(FTUEFlag flag)
        {
            // Enum.GetName returns null when flag has no named member.
            return Enum.GetName(typeof(FTUEFlag), flag);
        }
    }
}
