/*
 * Shows or hides the Tycoon Mode icon and, when it is clicked, chooses which popup opens.
 * AppearOccupied and AppearNormal toggle only the icon's GameObject, not this component. If the
 * season is inactive or the player cannot yet enter, OnClicked opens a generic tutorial popup with
 * "tycoonMode" and the unlock level. Otherwise it opens the intro popup with no extra parameters.
 */
using CYNOVIA.DataModels;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;

using SyneMex.ServerComs.Models;
using UnityEngine;
using UnityEngine.UI;
using CYNOVIA.Models;
using SyneMex.Events;

namespace CYNOVIA.UI.TycoonMode {
    /// <summary>
    /// Handles displaying the various display options for the Tycoon Mode Icon.
    /// </summary>
    public class TycoonModeIndicatorView : ManagedMonoBehaviour {

        [SerializeField]
        protected Image _icon;

        #region Overrides
        public void AppearOccupied() {
            _icon.gameObject.SetActive(false);
        }

        public void AppearNormal() {
            _icon.gameObject.SetActive(true);
        }
        #endregion
        
        #region Events
        /// <summary>
        /// Event receiver for when the icon is clicked.
        /// </summary>
        public void OnClicked() {

            // Either condition alone is enough to show the tutorial instead of the intro.
            if (!BaseModel<TycoonModeModel>.Instance.SeasonActive || !BaseModel<TycoonModeModel>.Instance.CanEnterTycoonMode) {
                PopupManager.AddPopup("GenericTutorialPopupData", false, true, false, true, 0, "tycoonMode", BaseModel<TycoonModeModel>.Instance.unlockLevel);
            } else {
                PopupManager.AddPopup(TycoonIntroPopup.TYCOON_INTRO_POPUP);
            }
        }
        #endregion
    }
}
