namespace CYNOVIA.UI
{
    using System;

    using UnityEngine;
    /**
    * A ScriptableObject which contains all of the data necessary to instantiate an instance of the GenericTutorialPopup.
    **/
    [Serializable]
    [CreateAssetMenu(menuName="Popup/GenericTutorial")]
    public class GenericTutorialPopupData : ScriptableObject
    {
        /**
         * The screen position that the tutorial dialog will appear in.
         **/
        public ScreenPosition screenPosition;

        /**
         * An identifier for this popup instance. Especially useful when the same popup is instantiated multiple times, 
         * should there ever be such a case.
        **/
        public string popupId;

        /**
         * The text content presented in the popup.
        **/
        public string[] dialog;

        /**
         * Determines whether or not the popup will have a spotlight effect set in place. If the background dimming of 
         * the popup is enabled, this effect will cut-away the given transform from the dimming overlay.
         **/
        public bool useSpotlight;

        /**
        * Determines whether or not the popup will make use of an arrow pointed toward a given transform.
        **/
        public bool useArrow;

        /**
        * Whether or not the arrow should adjust its visual placement to compensate for the size of the game window. 
        * Setting this to true makes the arrow respect the generous padding given to the screen borders on mobile devices.
        **/
        public bool adjustArrowForScreenSize = false;

        /**
         * Data representing the arrow's pointing direction, rotaton, and position.
        **/
        public ArrowData arrowData;

        /**
        * The position on screen that the popup will be presented in
        **/
        public enum ScreenPosition
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            Center,
        }
    }
}
