/*
 * A star-rating popup. It shows a coin amount, lets the player pick one to five stars and sends
 * each choice to the server. Animation events then lead to an OS-review prompt or a thank-you. The
 * close path sends zero stars and skips the coin effect. The OK and rate paths play a coin-collect
 * effect, and after the hide animation the rate path may ask for a platform review. The IsShowing
 * and rateUsPopupUp flags are set while it is open and cleared on close.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Models;

using CYNOVIA.Models;
using CYNOVIA.Stats;
using CYNOVIA.UI.Utils;
using CYNOVIA.Utils;
using SyneMex.Events;

using CYNOVIA.UI.Dashboard;
using CYNOVIA.PopupManagement;
using System;
using UnityEngine.UI;
using MC.IAP;

public class RateUsPopup : Popup
{
    /// <summary>
    /// Set when resources load and cleared in DoCloseStuff, before the hide animation ends.
    /// </summary>
    static public bool IsShowing = false;

    public const string RATINGS_PARAM = "nStars";
    public const string THANKS_PARAM = "tThanks";
    public const string ANDROID_PARAM = "tAndroid";
    public const string RATE_US_OPENED = "rateUsOpened";
    public const string RATE_US_CLOSED = "rateUsClosed";

    [Space(10f)]
    [Header("Rate Us Section")]
    [SerializeField] protected Animator _anim;
    [SerializeField] protected Image _coinImage;
    [SerializeField] protected TMP_Text _amountText;
    AnimatorManager _animManager;

    /// <summary>
    /// 0 means no choice, which the close button also sends. Each star handler sets 1 to 5.
    /// </summary>
    int _starSelected;
    bool _closedFromCloseButton;
    bool _askForRating;

    public static void LaunchRatingsPopup()
    {
        PopupManager.AddPopup("RateUsPopupData");
    }

    public static void LaunchPleaseRateUsPopup()
    {
        PopupManager.AddPopup("RateUsPleasePopupData");
    }

    protected override void PopupAwake()
    {
        base.PopupAwake();

        _animManager = new AnimatorManager(_anim);

        if (RatingModel.Instance != null)
        {
            RatingModel.Instance.rateUsPopupUp = true;
        }
    }

    protected override void OnResourcesLoaded()
    {
        base.OnResourcesLoaded();

        IsShowing = true;

        // populate coin amounbt
        var rMod = RatingModel.Instance;
        // Shows the minimum of the first possible reward only; without reward data the text is
        // emptied.
        if (rMod != null && rMod.possibleReward != null && rMod.possibleReward.Length > 0)
        {
            var amount = rMod.possibleReward[0].min;
            _amountText.SetText(StringFormatter.CoinFormat(amount));
        }
        else
        {
            _amountText.SetText(string.Empty);
        }

        EventManager.TriggerEvent(RATE_US_OPENED);
        _animManager.SetParameter("bShow", true);

        Stat.RateUsImpression();
    }

    #region star click handlers
    public void OnOneStarClicked()
    {
        _starSelected = 1;
        // nStars drives the star animation; when it ends, OnStarAnimationComplete picks the next
        // step.
        _animManager.SetParameter(RATINGS_PARAM, 1);
        Stat.RateUsRating(_starSelected);
        SendRatingToServer();
    }

    public void OnTwoStarClicked()
    {
        _starSelected = 2;
        _animManager.SetParameter(RATINGS_PARAM, 2);
        Stat.RateUsRating(_starSelected);
        SendRatingToServer();
    }

    public void OnThreeStarClicked()
    {
        _starSelected = 3;
        _animManager.SetParameter(RATINGS_PARAM, 3);
        Stat.RateUsRating(_starSelected);
        SendRatingToServer();
    }

    public void OnFourStarClicked()
    {
        _starSelected = 4;
        _animManager.SetParameter(RATINGS_PARAM, 4);
        Stat.RateUsRating(_starSelected);
        SendRatingToServer();
    }

    public void OnFiveStarClicked()
    {
        _starSelected = 5;
        _animManager.SetParameter(RATINGS_PARAM, 5);
        Stat.RateUsRating(_starSelected);
        SendRatingToServer();
    }
    #endregion

    void SendRatingToServer()
    {
        var requestParams = new Dictionary<string, string>()
        {
            {"playerId", PlayerModel.Instance.id.ToString()},
            {"stars", _starSelected.ToString()},
        };
        // Sends the player id and the star count as strings; every star click sends a request, so
        // changing the choice sends again.
        ServerRequestUtil.Send("gaveFeedback", requestParams);
    }

    public void OnStarAnimationComplete()
    {
        var rMod = RatingModel.Instance;

        // callOSRate chooses the Android trigger instead of the thank-you trigger.
        if (rMod != null && rMod.callOSRate)
        {
            _animManager.SetTrigger(ANDROID_PARAM);
        }
        else
        {
            _animManager.SetTrigger(THANKS_PARAM);
        }
    }

    public void OnRateUsButtonClicked()
    {
        Stat.RateUsClickedRateUsNow();
        // hit OK button instead of close
        _askForRating = true;
        OnOkButtonClicked();
    }

    protected override void OnPopupCloseButtonClicked()
    {
        // Resets the choice so the server is sent 0 stars even if a star was picked earlier.
        _starSelected = 0;

        Stat.RateUsClickedClose();
        SendRatingToServer();

        _animManager.SetParameter("bShow", false);
        _closedFromCloseButton = true;
        DoCloseStuff();
    }

    public void OnPleaseRateIsCloseButtonClicked()
    {
        Stat.RateUsClickedClose();
        SendRatingToServer();

        _animManager.SetParameter("bShow", false);
        _closedFromCloseButton = true;
        DoCloseStuff();
    }

    public void OnOkButtonClicked()
    {
        _animManager.SetParameter("bShow", false);
        _closedFromCloseButton = false;
        DoCloseStuff();
    }

    void DoCloseStuff()
    {
        IsShowing = false;

        EventManager.TriggerEvent(RATE_US_CLOSED);

        // The coin effect plays only on the OK and rate paths, never after a close button.
        if (!_closedFromCloseButton)
        {
            UnityEngine.Object coinEffect = _resourceManager.GetAsset("fx_coincollect");
            GameObject coinEffectObj = Instantiate(coinEffect) as GameObject;

            if (coinEffectObj != null)
            {
                var collectionEffect = coinEffectObj.GetComponent<CYNOVIA.UI.CoinCollectEffect>();
                collectionEffect.UseInputPosition = true;

                collectionEffect.SetDestinationPosition(CYNOVIA.UI.Dashboard.BaseDashboardView.Instance.FindEffectDestination(collectionEffect.RewardType).position);
                collectionEffect.OnCompleteEvent = "updatecoins";

                collectionEffect.CurvePointIndex = 0;
                collectionEffect.ShowEffect();
            }
        }
    }

    /// <summary>
    /// Left empty so this popup runs nothing when the show animation completes.
    /// </summary>
    public override void OnPopupShowComplete()
    {
    }

    public void StartBouncyText()
    {
        _animManager.SetParameter("bBouncyOn", true);
    }

    public void OnCloseAnimationComplete()
    {
        // The review request needs both the rate button and callOSRate. RatingModel.Instance is
        // read here only when _askForRating is true.
        if (_askForRating && RatingModel.Instance.callOSRate)
        {
            Purchasing.AskForReview();
        }

        if (RatingModel.Instance != null)
        {
            RatingModel.Instance.rateUsPopupUp = false;
        }

        Destroy(gameObject);
    }
}
