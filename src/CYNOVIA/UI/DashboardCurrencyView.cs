/*
 * Relays coin and buck added notifications from this currency display to the dashboard view in
 * _parentView, which must be assigned before either method is called.
 */
using CYNOVIA.ProcessManagement;
using UnityEngine;
using CYNOVIA.Utils;
using SyneMex.Events;
using CYNOVIA.DataModels;
using SyneMex.AnimationManagement;
using CYNOVIA.Models;
using SyneMex.ServerComs.Models;
using CYNOVIA.UI.Dashboard;
namespace CYNOVIA.UI {
    public class DashboardCurrencyView : ManagedMonoBehaviour {
        public BaseDashboardView _parentView;

        public void OnCoinsAdded() {
            _parentView.OnCoinsAdded();
        }

        public void OnBucksAdded() {
            _parentView.OnBucksAdded();
        }
    }
}
