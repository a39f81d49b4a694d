using CYNOVIA.Audio;
using CYNOVIA.AssetBundles;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.StateMachine;
using CYNOVIA.UI.Utils;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.PopupControllers
{
    public static class ErrorDialogController
    {
        public static void AddErrorDialog(string errorMessage)
        {

            if (BaseModel<BundleMapperModel>.Instance.bundleMap != null && AssetBundleManager.HasClientAssetBundle("popupdata") && AssetBundleManager.HasClientAssetBundle("common"))
            {
                // normal error model
                GenericPopupUtil.AddGenericNoInputPopup("ErrorPopupData", "ERROR", errorMessage);
            }
            else
            {
                // temp error handler because we want the code to work before the bundles are downloaded.
                ErrorHandlerView.DisplayError("ERROR",errorMessage);
            }
        }

        public static void AddErrorDialogWithScrolling(string errorMessage)
        {
            if (BaseModel<BundleMapperModel>.Instance.bundleMap != null && AssetBundleManager.HasClientAssetBundle("popupdata") && AssetBundleManager.HasClientAssetBundle("common"))
            {
                // normal error model
                GenericPopupUtil.AddGenericNoInputPopup("ErrorPopupData", "ERROR", errorMessage, true);
            }
            else
            {
                // temp error handler because we want the code to work before the bundles are downloaded.
                ErrorHandlerView.DisplayError("ERROR",errorMessage);
            }
        }
    }
}
