/*
 * Shows one income gift entry in a virtual list and lets the player claim it. SetMessage stores
 * the gift model, and UpdateDisplay fills the texts and picks the claimable or expired state.
 * UpdateDisplay also loads sprites, which are held back until OnResourcesLoaded if resources
 * aren't ready yet. While the gift isn't available yet, a one-second timer updates the countdown
 * and calls GiftCenter.RequestGifts when it reaches zero. A claim notifies listeners with the coin
 * position, moves availableTimestamp forward by periodInterval and redraws. An event-driven
 * simulated press and a delayed FTUE trigger can also drive the claim button.
 */
using System;

using CYNOVIA.Audio;
using CYNOVIA.DataModels;
using CYNOVIA.FTUE;
using CYNOVIA.Mail;
using CYNOVIA.ProcessManagement;
using CYNOVIA.UI;
using CYNOVIA.UI.Utils;

using SyneMex.AnimationManagement;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using CYNOVIA.Utils;

public class GiftCenterIncomeView : ManagedMonoBehaviour, IVirtualContentItem
{        
    public delegate void CollectButtonClicked(GiftDataModel data, Vector3 pos);
    public delegate void ElementInvisible(Transform t);

    [Header("Icons")]
    [SerializeField]
    protected Image _imageIcon;

    [SerializeField]
    protected Image _rewardIcon;

    [SerializeField]
    protected Image _amountIcon;

    [Space(10)]
    [Header("Text Fields")]
    [SerializeField]
    protected TMP_Text _descText;

    [SerializeField]
    protected TMP_Text _rewardText;

    [SerializeField]
    protected TMP_Text _amountText;

    [SerializeField]
    protected TMP_Text _expiredItemNameText;

    [SerializeField]
    protected TMP_Text _timerText;

    [Space(10)]
    [Header("Panels and Buttons")]
    [SerializeField]
    protected GameObject _mainPanel;

    [SerializeField]
    protected GameObject _expiredPanel;

    [SerializeField]
    protected Button _claimButton;

    [SerializeField]
    protected Transform coinT;

    [Space(10)]
    [Header("Animators")]
    [SerializeField]
    protected Animator _animator;
    /// <summary>
    /// Wrappers built in ManagedAwake; the animator fields must be assigned before then.
    /// </summary>
    AnimatorManager _animManager;

    [SerializeField]
    protected Animator _claimAnimator;
    AnimatorManager _claimAnimManager;

    public CollectButtonClicked     onCollectButtonClicked;
    public ElementInvisible         OnElementInvisible;

    public const string SIMULATE_INCOME_CLAIM_BUTTON_PRESS = "simulateIncomeClaimButtonPress";

    const string REVENUE_TIMER_UPDATE_ID = "mailCenterRevenueViewTimerUpdateId";

    /// <summary>
    /// Set true after a claim and reset to false by every SetMessage/UpdateDisplay.
    /// </summary>
    private bool                _isMarked;
    private bool                _isClaimed;

    private GiftDataModel       _revCollect;

    string            _bundleName;
    string            _spriteName;
    string            _rewardSpriteName;
    /// <summary>
    /// Set when a sprite is requested before resources are loaded, so OnResourcesLoaded can apply
    /// the stored names later.
    /// </summary>
    bool              _loadSprite;
    bool              _resourcesLoaded;
    /// <summary>
    /// SetMessage returns early while this is true; it is true only while the collect callback
    /// runs, so a SetMessage on this view from inside that callback is ignored.
    /// </summary>
    bool              _isAnimating;
    /// <summary>
    /// True for internal updates or the same gift id; it keeps SetMessage from resetting the
    /// claim/expired animator flags.
    /// </summary>
    bool              _isSame;

    /// <summary>
    /// Time.time of the last claim; 0 means never claimed.
    /// </summary>
    private float     _recentlyClaimedTime;

    protected override void ManagedAwake()
    {
        base.ManagedAwake();

        _animManager = new AnimatorManager(_animator);

        _claimAnimManager = new AnimatorManager(_claimAnimator);
    }

    protected override void OnResourcesLoaded()
    {
        _resourcesLoaded = true;

        if (_loadSprite)
        {
            _imageIcon.sprite = _resourceManager.LoadSprite(_bundleName, _spriteName);

            Sprite sprite = _resourceManager.GetSprite("CommonSpriteBook", _rewardSpriteName);
            _rewardIcon.sprite = sprite;
            _amountIcon.sprite = sprite;
        }

        // The FTUE event is fired 0.35 s later through DelayedFtueEventTrigger, which hands over
        // OnClaimButtonClicked.
        if(FTUEManager.IsCurrentStage(FTUEFlag.FTUE_GoToIncome))
        {
            AddDelayCall("delayFtueTrigger", 0.35f, DelayedFtueEventTrigger);
        }
    }

    protected override void OnManagedEnable()
    {
        // Pairs with StopListening in OnManagedDisable so a disabled view doesn't react to
        // simulated presses.
        EventManager.StartListening(SIMULATE_INCOME_CLAIM_BUTTON_PRESS,OnSimulateIncomeClaimButtonPress);
    }

    protected override void OnManagedDisable()
    {
        base.OnManagedDisable();

        EventManager.StopListening(SIMULATE_INCOME_CLAIM_BUTTON_PRESS, OnSimulateIncomeClaimButtonPress);

        // Stops the countdown so no timer runs while the view is disabled.
        RemoveProcess(REVENUE_TIMER_UPDATE_ID);
    }

    public bool IsMarked 
    {
        set
        {
            _isMarked = value;
        }

        get
        {
            return _isMarked;
        }
    }

    public void PlayStartAnim()
    {
        if (_mainPanel != null && _mainPanel.activeSelf)
        {
            // Only the first refresh (count of 1 or less) plays the appear trigger; later
            // refreshes jump straight to the shown state.
            if(GiftCenterPopup.revenueRefreshCount <= 1)
            {
                _animManager.SetTrigger("tAppear");
            }
            else
            {
                _animManager.SetParameter("bShow", true);
            }
        }
    }

    public void OnStartAnimComplete()
    {
        _animManager.SetParameter("bShow", true);
    }

    private bool RecentlyClaimed()
    {
        // Example: claimed at Time.time 100, it is still recent at 105, but not at 110, because
        // 110 - 100 = 10 is not below 10.
        if (_recentlyClaimedTime > 0 && Time.time - _recentlyClaimedTime < 10)
        {
            return true;
        }

        return false;
    }

    public void SetMessage(GiftDataModel rev, bool internalUpdate = false)
    {
        if (_isAnimating == true)
        {
            return;
        }

        _isSame = internalUpdate;

        // Re-setting the same gift id counts as the same item, so its animator state survives a
        // list refresh.
        if(rev != null && _revCollect != null && rev.id == _revCollect.id)
        {
            _isSame = true;
        }

        IsMarked    = false;
        _isClaimed  = false;

        _revCollect = rev;

        // Animator flags are cleared only for a different gift on an active object.
        if (gameObject.activeInHierarchy && !_isSame)
        {
            _animManager.SetParameter("bClaim", false);                
            _animManager.SetParameter("bExpired", false);
        }

        UpdateDisplay();
    }

    void UpdateDisplay()
    {
        _isMarked   = false;
        _isClaimed  = false;

        // Any running countdown is removed before it may be re-added below, so at most one timer
        // exists per view.
        RemoveProcess(REVENUE_TIMER_UPDATE_ID);

        if (_revCollect != null)
        {
            SetItemVisible(true);

            if(!string.IsNullOrEmpty(_revCollect.message))
            {
                _descText.SetText(_revCollect.message);
            }
            else
            {
                _descText.SetText(string.Empty);
            }

            if (!string.IsNullOrEmpty(_revCollect.unavailableMessage))
            {
                _expiredItemNameText.SetText(_revCollect.unavailableMessage);
            }
            else
            {
                _expiredItemNameText.SetText(string.Empty);
            }

            // The gift is claimable only when it wasn't claimed in the last 10 s and the model
            // reports it available; otherwise the expired panel and bExpired are shown.
            if (!RecentlyClaimed() && _revCollect.AvailableToClaim)
            {
                _claimButton.interactable = true;

                _descText.gameObject.SetActive(true);
                _expiredPanel.SetActive(false);

                _animManager.SetParameter("bExpired", false);
            }
            else
            {
                _claimButton.interactable = false;

                _descText.gameObject.SetActive(false);
                _expiredPanel.SetActive(true);

                _animManager.SetParameter("bExpired", true);
            }

            // The cast to long drops any fraction before formatting; the same text goes to both
            // reward labels.
            string rewardTxt = "+" + StringFormatter.CoinFormat((long)_revCollect.RewardAmount);
            _amountText.SetText(rewardTxt);
            _rewardText.SetText(rewardTxt);

            LoadIconSprite(_revCollect.bundle, _revCollect.asset);
            LoadRewardSprite(_revCollect.RewardIconName);

            if(_revCollect.TimeTilAvailable.TotalSeconds > 0)
            {
                // The direct call below fills the timer text at once instead of waiting one second
                // for the first tick.
                AddTimedCall(REVENUE_TIMER_UPDATE_ID, 1.0f, UpdateTimeToNextCollect);
                UpdateTimeToNextCollect();
            }
        }
        else
        {
            SetItemVisible(false);
            _claimButton.interactable = false;
        }            
    }

    private void UpdateTimeToNextCollect()
    {
        if(_revCollect != null)
        {
            var tilTime = _revCollect.TimeTilAvailable;

            if (tilTime.TotalSeconds > 0)
            {
                _timerText.SetText(CYNOVIA.UI.Utils.TimeFormatUtil.FormatTime(tilTime));
            }
            else
            {
                // Once the countdown ends, the timer stops and a fresh gift list is requested from
                // GiftCenter.
                RemoveProcess(REVENUE_TIMER_UPDATE_ID);

                GiftCenter.RequestGifts();
            }
        }
    }

    public GiftDataModel GetMessage()
    {
        return _revCollect;
    }
    
    public void SetItemVisible(bool isVisible)
    {
        if (_mainPanel != null)
        {
            if (isVisible)
            {
                _mainPanel.SetActive(true);
            }
            else
            {
                _mainPanel.SetActive(false);
            }
        }
    }

    public void OnClaimButtonClicked()
    {
        if (_revCollect == null)
        {
            return;
        }
        // Blocks repeated clicks until SetMessage clears the flag.
        if (_isClaimed)
        {
            return;
        }

        _isClaimed = true;

        _recentlyClaimedTime = Time.time;

        CYNOVIA.Audio.SoundManager.PlayFromSoundBank("buttonclick");
        
        _isAnimating = true;

        _animManager.SetParameter("bExpired", false);
        _claimButton.interactable = false;

        if (onCollectButtonClicked != null)
        {
            // coinT's world position tells the listener where the collected coins start.
            onCollectButtonClicked(_revCollect, coinT.position);
        }

        _isAnimating = false;
        _isMarked = true;

        if (OnElementInvisible != null)
        {
            OnElementInvisible(transform);
        }

        // Example: with server time 1000 and periodInterval 3600, the gift is next available at
        // 4600. The redraw below passes internalUpdate true so the animator flags aren't reset,
        // and RecentlyClaimed keeps the button disabled.
        _revCollect.availableTimestamp = (long)ServerTimeUtil.serverTimeNow() + _revCollect.periodInterval;

        SetMessage(_revCollect, true);

        if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_CollectIncome))
        {
            // During the collect-income tutorial step, the claim also fires the back-button event.
            EventManager.TriggerEvent("backButtonPressed");
        }
    }

    void LoadRewardSprite(string spriteName)
    {
        _rewardSpriteName = spriteName;

        if (_resourcesLoaded)
        {
            Sprite sprite = _resourceManager.GetSprite("CommonSpriteBook", spriteName);
            _rewardIcon.sprite = sprite;
            _amountIcon.sprite = sprite;
        }
        else
        {
            // Applied later by OnResourcesLoaded using _rewardSpriteName.
            _loadSprite = true;
        }
    }

    void LoadIconSprite(string bundleName, string spriteName)
    {
        // The lowercased name is used only by the deferred load in OnResourcesLoaded; the
        // immediate load below passes _revCollect.bundle and asset as given.
        _bundleName = bundleName.ToLower();
        _spriteName = spriteName;

        if (_resourcesLoaded)
        {
            {
                _imageIcon.sprite = _resourceManager.LoadSprite(_revCollect.bundle, _revCollect.asset);
            }
        }
        else
        {
            _loadSprite = true;
        }
    }

    void OnSimulateIncomeClaimButtonPress(object[] paramList)
    {
        // The first parameter must be a bool: true shows the Pressed state and false the Normal
        // state on the claim button's animator.
        bool val = (bool)paramList[0];

        if (val)
        {
            _claimAnimManager.SetTrigger("Pressed");
        }
        else
        {
            _claimAnimManager.SetTrigger("Normal");
        }
    }

    void DelayedFtueEventTrigger()
    {
        EventManager.TriggerEvent(FTUEAsset.FtueFlagToString(FTUEFlag.FTUE_CollectIncome), new Action(OnClaimButtonClicked)) ;
    }

    public void PlayClaimAnim()
    {
        // bClaim stays set until SetMessage receives a different gift.
        _animManager.SetParameter("bClaim", true);
    }

    public void OnClaimComplete()
    {
    }
}
