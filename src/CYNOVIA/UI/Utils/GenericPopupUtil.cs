/*
 * Convenience overloads for opening popups through PopupManager.AddPopup. Every overload goes
 * through AddGenericPopup, which passes its thirteen arguments on unchanged and in the same order:
 * data name, title and body, scroll flag, then the text, callback and enabled flag for the no
 * button and then for the yes button, then close callback, close-enabled flag, and whether
 * pressing a button closes the popup. The wrappers only fix some of these: labels such as YES, NO
 * or OK, which buttons are enabled, and close behavior.
 */
using System;
using SyneMex.Events;
using UnityEngine;

namespace CYNOVIA.UI.Utils
{
    public static class GenericPopupUtil
    {
        /// <summary>
        /// The parameter order matches AddPopup exactly, so swapping two arguments of the same type
        /// here would still compile but would mislabel or misroute a button.
        /// </summary>
        public static void AddGenericPopup(
            string popupDataName, 
            string titleText, 
            string bodyText, 
            bool bodyTextScrollable,
            string noButtonText, 
            Action noButtonCallback,
            bool noButtonEnabled,
            string yesButtonText, 
            Action yesButtonCallback,
            bool yesButtonEnabled,
            Action closeButtonCallback,
            bool closeButtonEnabled,
            bool closeOnButtonClick)
        {
            PopupManagement.PopupManager.AddPopup(
                popupDataName,
                titleText,
                bodyText,
                bodyTextScrollable,
                noButtonText,
                noButtonCallback,
                noButtonEnabled,
                yesButtonText,
                yesButtonCallback,
                yesButtonEnabled,
                closeButtonCallback,
                closeButtonEnabled,
                closeOnButtonClick
            );
        }
        
        /// <summary>
        /// Both buttons are enabled with the caller's labels and callbacks; the close button is
        /// enabled with no callback, the body does not scroll, and a button press closes the popup.
        /// </summary>
        public static void AddGenericTwoButtonPopup(
            string popupDataName, 
            string titleText, 
            string bodyText, 
            string noButtonText, 
            Action noButtonCallback, 
            string yesButtonText, 
            Action yesButtonCallback)
        {
            AddGenericPopup(
                popupDataName, 
                titleText, 
                bodyText, 
                false,
                noButtonText, 
                noButtonCallback, 
                true,
                yesButtonText, 
                yesButtonCallback,
                true,
                null,
                true,
                true
            );
        }

        /// <summary>
        /// Same as the overload above, except the no button is given a null callback.
        /// </summary>
        public static void AddGenericTwoButtonPopup(
            string popupDataName,
            string titleText,
            string bodyText,
            string noButtonText,
            string yesButtonText,
            Action yesButtonCallback)
        {
            AddGenericPopup(
                popupDataName,
                titleText,
                bodyText,
                false,
                noButtonText,
                null,
                true,
                yesButtonText,
                yesButtonCallback,
                true,
                null,
                true,
                true
            );
        }
        
        /// <summary>
        /// Labels are fixed to NO and YES; otherwise set up like the two-button overloads.
        /// </summary>
        public static void AddGenericYesNoPopup(
            string popupDataName, 
            string titleText, 
            string bodyText, 
            Action noButtonCallback, 
            Action yesButtonCallback)
        {
            AddGenericPopup(
                popupDataName, 
                titleText, 
                bodyText, 
                false,
                "NO", 
                noButtonCallback, 
                true,
                "YES", 
                yesButtonCallback,
                true,
                null,
                true,
                true
            );
        }

        /// <summary>
        /// A yes/no popup where only the yes button carries a callback.
        /// </summary>
        public static void AddGenericYesNoPopup(
            string popupDataName,
            string titleText,
            string bodyText,
            Action yesButtonCallback)
        {
            AddGenericPopup(
                popupDataName,
                titleText,
                bodyText,
                false,
                "NO",
                null,
                true,
                "YES",
                yesButtonCallback,
                true,
                null,
                true,
                true
            );
        }
        
        /// <summary>
        /// A single yes button: the no button gets empty text and no callback and is disabled. The
        /// caller chooses whether the close button is enabled and whether a button press closes the
        /// popup.
        /// </summary>
        public static void AddGenericOneButtonPopup(
            string popupDataName, 
            string titleText, 
            string bodyText, 
            string yesButtonText, 
            Action yesButtonCallback, 
            bool closeButtonEnabled,
            bool closeOnButtonClick)
        {
            AddGenericPopup(
                popupDataName, 
                titleText, 
                bodyText, 
                false,
                string.Empty, 
               null, 
                false,
                yesButtonText, 
                yesButtonCallback,
                true,
                null,
                closeButtonEnabled,
                closeOnButtonClick
            );
        }

        /// <summary>
        /// As above, but a button press always closes the popup.
        /// </summary>
        public static void AddGenericOneButtonPopup(
            string popupDataName,
            string titleText,
            string bodyText,
            string yesButtonText,
            Action yesButtonCallback,
            bool closeButtonEnabled)
        {
            AddGenericPopup(
                popupDataName,
                titleText,
                bodyText,
                false,
                string.Empty,
                null,
                false,
                yesButtonText,
                yesButtonCallback,
                true,
                null,
                closeButtonEnabled,
                true
            );
        }
        
        /// <summary>
        /// The close button is always enabled and runs closeButtonCallback; a button press closes
        /// the popup.
        /// </summary>
        public static void AddGenericOneButtonPopup(
            string popupDataName,
            string titleText,
            string bodyText,
            string yesButtonText,
            Action yesButtonCallback,
            Action closeButtonCallback)
        {
            AddGenericPopup(
                popupDataName,
                titleText,
                bodyText,
                false,
                string.Empty,
                null,
                false,
                yesButtonText,
                yesButtonCallback,
                true,
                closeButtonCallback,
                true,
                true
            );
        }

        /// <summary>
        /// The simplest one-button form: the close button is enabled with no callback.
        /// </summary>
        public static void AddGenericOneButtonPopup(
            string popupDataName,
            string titleText,
            string bodyText,
            string yesButtonText,
            Action yesButtonCallback)
        {
            AddGenericPopup(
                popupDataName,
                titleText,
                bodyText,
                false,
                string.Empty,
                null,
                false,
                yesButtonText,
                yesButtonCallback,
                true,
                null,
                true,
                true
            );
        }
        
        /// <summary>
        /// A single button labelled OK, with a scroll flag and close-button state chosen by the
        /// caller.
        /// </summary>
        public static void AddGenericOkButtonPopup(
            string popupDataName, 
            string titleText, 
            string bodyText, 
            bool bodyTextScrollable,
            Action yesButtonCallback, 
            bool closeButtonEnabled)
        {
            AddGenericPopup(
                popupDataName, 
                titleText, 
                bodyText, 
                bodyTextScrollable,
                string.Empty, 
                null, 
                false,
                "OK", 
                yesButtonCallback,
                true,
                null,
                closeButtonEnabled,
                true
            );
        }
        
        /// <summary>
        /// As above, with a body that does not scroll.
        /// </summary>
        public static void AddGenericOkButtonPopup(
            string popupDataName, 
            string titleText, 
            string bodyText, 
            Action yesButtonCallback, 
            bool closeButtonEnabled)
        {
            AddGenericPopup(
                popupDataName, 
                titleText, 
                bodyText, 
                false,
                string.Empty, 
                null, 
                false,
                "OK", 
                yesButtonCallback,
                true,
                null,
                closeButtonEnabled,
                true
            );
        }
        
        /// <summary>
        /// An OK popup with the close button enabled.
        /// </summary>
        public static void AddGenericOkButtonPopup(
            string popupDataName, 
            string titleText, 
            string bodyText, 
            Action yesButtonCallback)
        {
            AddGenericPopup(
                popupDataName, 
                titleText, 
                bodyText,
                false,
                string.Empty, 
                null, 
                false,
                "OK", 
                yesButtonCallback,
                true,
                null,
                true,
                true
            );
        }
        
        /// <summary>
        /// The no, yes and close buttons are all disabled, and closeOnButtonClick is false.
        /// </summary>
        public static void AddGenericNoInputPopup(
            string popupDataName, 
            string titleText, 
            string bodyText)
        {
            AddGenericPopup(
                popupDataName, 
                titleText, 
                bodyText, 
                false,
                string.Empty, 
                null, 
                false,
                string.Empty, 
                null,
                false,
                null,
                false,
                false
            );
        }
        
        /// <summary>
        /// Same as above but takes a scroll flag; the yes label is OK, but that button stays
        /// disabled.
        /// </summary>
        public static void AddGenericNoInputPopup(
            string popupDataName, 
            string titleText, 
            string bodyText, 
            bool bodyTextScrollable)
        {
            AddGenericPopup(
                popupDataName, 
                titleText, 
                bodyText, 
                bodyTextScrollable,
                string.Empty, 
                null, 
                false,
                "OK", 
                null,
                false,
                null,
                false,
                false
            );
        }
    }
}
