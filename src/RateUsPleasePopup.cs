/*
 * A simple rating prompt that slides in with bShow once resources load. Both the rate button and
 * the close button record a stat and slide it out; the rate button also asks the platform for a
 * review. The hide animation's end event destroys it.
 */
using UnityEngine;
using SyneMex.AnimationManagement;
using CYNOVIA.Stats;

using CYNOVIA.PopupManagement;
using MC.IAP;

public class RateUsPleasePopup : Popup
{
    [Space(10f)]
    [SerializeField] protected Animator _anim;
    AnimatorManager _animManager;

    protected override void PopupAwake()
    {
        base.PopupAwake();
        _animManager = new AnimatorManager(_anim);
    }

    protected override void OnResourcesLoaded()
    {
        _animManager.SetParameter("bShow", true);
    }

    public void OnRateUsButtonClicked()
    {
        Stat.RateUsClickedRateUsNow();
        Purchasing.AskForReview();
        _animManager.SetParameter("bShow", false);
    }

    protected override void OnPopupCloseButtonClicked()
    {
        Stat.RateUsClickedClose();
        _animManager.SetParameter("bShow", false);
    }

    public void OnCloseAnimationComplete()
    {
        Destroy(gameObject);
    }
}
