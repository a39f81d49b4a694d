/*
 * Runs a loading step that compares the app version against the server's minimum and recommended
 * versions, shows an update popup when the app is behind, and reports completion through isDone
 * and progress. StartLoad must run first. It records the version stats, then takes one of three
 * paths. Below the minimum, it shows a popup with no close callback, so nothing in this class
 * completes the step. Below the recommended version, it shows a dismissible popup whose close
 * callback, OnCloseUpdateDialog, completes it. Otherwise it marks the step done at once.
 */
using System;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.UI.Utils;
using CYNOVIA.Utils;
using SyneMex.ServerComs.Models;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
    public class VersionCheckTrackable : SyneMex.LoadingManagement.ILoadingTrackable
    {
        /// <summary>
        /// Set true only when no update is needed or the recommended popup is closed; isDone and
        /// progress both read it.
        /// </summary>
        private bool _checkedVersion;

        public VersionCheckTrackable()
        {

        }

        /// <summary>
        /// Write-only: records "required" or "recommended" in the stats fields. StartLoad writes
        /// false first, so the field has a value even when no popup appears.
        /// </summary>
        private bool Required { set { Stats.StatsManager.SetField("required", value ? "required" : "recommended"); } }

        public bool isDone
        {
            get
            {
                // Reading isDone has a side effect: once the step is done, every read logs the
                // close stat.
                if( _checkedVersion )
                    Stats.Stat.VersionCheckClose();

                return _checkedVersion;
            }
        }

        /// <summary>
        /// All-or-nothing progress: 0 until the check completes, then 1.
        /// </summary>
        public float progress { get { return _checkedVersion ? 1f : 0f; } }

        public uint weight { get; set; }

        public void StartLoad()
        {
            Stats.Stat.VersionCheckShow();
            Required = false;
            Stats.StatsManager.SetField("current", VersionUtil.Version);
            Stats.StatsManager.SetField("new", ConfigModel.Instance.minAppVersion);

            //Set this to false so the popup starts in the LowLevelOverlay layer
            PopupManager.UseIgnoreDepthFilter = false;

            // The minimum is tested before the recommended version, so an app below both gets only
            // the required popup. Example: current 1.2, minimum 1.3, recommended 1.5 gives the
            // required popup.
            if( VersionUtil.CompareVersion(ConfigModel.Instance.minAppVersion) > 0 )
            {
                //Current version is less than min app version. This is required update
                Required = true;
                Stats.Stat.UpgradePopupImpression();
                GenericPopupUtil.AddGenericOneButtonPopup("UpdatePopupData", "UPDATE", "App Update Required.", "App Store", OpenAppStore, false, false);
            }
            else if( VersionUtil.CompareVersion(ConfigModel.Instance.recommendedAppVersion) > 0 )
            {
                Stats.Stat.UpgradePopupImpression();
                GenericPopupUtil.AddGenericOneButtonPopup("UpdatePopupData", "UPDATE", "App Update Recommended.", "App Store", OpenAppStore, OnCloseUpdateDialog);
            }
            else
            {
                //If the user doesn't have to update, immediately mark this as done
                _checkedVersion = true;
            }

            //Go back to default.
            PopupManager.UseIgnoreDepthFilter = true;
        }

        private void OpenAppStore()
        {
            Stats.Stat.UpgradePopupClickedUpdate();
            string url = null;
            // Any platform other than android or iOS leaves url null, so nothing is opened.
            switch( PlatformUtil.GetPlatform() )
            {
                case Platform.android:
                    if( PlatformUtil.IsKindleDevice() )
                        url = "amzn://apps/android?p=com.nordavo.monopolyslots";
                    else
                        url = "market://details?id=com.nordavo.monopolyslots";
                    break;
                case Platform.iOS:
                    url = "itms-apps:itunes.apple.com/us/app/monopoly-slots-real-casino-slots/id1215145992";
                    break;
            }

            if( !string.IsNullOrEmpty( url ) )
                Application.OpenURL( url );
        }

        private void OnCloseUpdateDialog()
        {
            Stats.Stat.UpgradePopupClickedClose();
            // Besides the immediate path in StartLoad, this is the only place that finishes the
            // step.
            _checkedVersion = true;
        }
    }
}
