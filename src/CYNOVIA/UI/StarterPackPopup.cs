/*
 * Shows a single starter pack offer, the first item of the store. Two, three or four cards are
 * shown, one per display possibility, each with its own prebuilt layout. Populate sets up the
 * cards and price, starts a countdown against server time and reports the view to the server. When
 * the offer expires, either before opening or while open, every card is marked expired and the
 * claim and close buttons are replaced by an OK button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SyneMex.ServerComs.Models;
using SyneMex.ServerComs.Utils;
using CYNOVIA.Models;
using CYNOVIA.Stats;
using CYNOVIA.DataModels;
using CYNOVIA.Utils;
using CYNOVIA.UI.Utils;
using CYNOVIA.PopupManagement;

namespace CYNOVIA.UI
{
	public class StarterPackPopup : BaseStorePopup
  {
    /// <summary>
    /// Id under which the timer callback is registered, so TimerUpdateTick can remove it on expiry.
    /// </summary>
    const string TIMED_CALL_ID = "timerUpdate";
    const string commonSpriteBook = "CommonSpriteBook";
    const string spriteBookAsset = "Stores_Store_CommonSpriteBook";
    const string tokenSpriteBook = "TokensSpriteBook";

    [Space(10)]
    [Header("Text Section")]
		[SerializeField] protected TMP_Text _titleText;
    [SerializeField] protected TMP_Text _subTitleText;
    [SerializeField] protected TMP_Text _timerText;
    [SerializeField] protected TMP_Text _priceText;
    [SerializeField] protected TMP_Text _expiresText;
    [SerializeField] protected GameObject _pack2;
    [SerializeField] protected GameObject _pack3;
    [SerializeField] protected GameObject _pack4;
    [SerializeField] protected GameObject _timer;

    [Space(10)]
    [Header("Button Section")]
    [SerializeField] protected Button _claimButton;
    [SerializeField] protected Button _closeButton;
    [SerializeField] protected Button _OkButton;
    [SerializeField] protected TMP_Text _claimButtonText;
    [SerializeField] protected TMP_Text _closeButtonText;
    [SerializeField] protected TMP_Text _OkButtonText;

    [Space(10)]
    [Header("Two Items")]
    [SerializeField] protected GameObject _pack2card1Bkg;
    [SerializeField] protected GameObject _pack2card1BkgLimited;
    [SerializeField] protected Image _pack2card1Image;
    [SerializeField] protected TMP_Text _pack2card1Text;
    [SerializeField] protected GameObject _pack2card1Expired;
    [SerializeField] protected GameObject _pack2card2Bkg;
    [SerializeField] protected GameObject _pack2card2BkgLimited;
    [SerializeField] protected Image _pack2card2Image;
    [SerializeField] protected TMP_Text _pack2card2Text;
    [SerializeField] protected GameObject _pack2card2Expired;

    [Space(10)]
    [Header("Three Items")]
    [SerializeField] protected GameObject _pack3card1Bkg;
    [SerializeField] protected GameObject _pack3card1BkgLimited;
    [SerializeField] protected Image _pack3card1Image;
    [SerializeField] protected TMP_Text _pack3card1Text;
    [SerializeField] protected GameObject _pack3card1Expired;
    [SerializeField] protected GameObject _pack3card2Bkg;
    [SerializeField] protected GameObject _pack3card2BkgLimited;
    [SerializeField] protected Image _pack3card2Image;
    [SerializeField] protected TMP_Text _pack3card2Text;
    [SerializeField] protected GameObject _pack3card2Expired;
    [SerializeField] protected GameObject _pack3card3Bkg;
    [SerializeField] protected GameObject _pack3card3BkgLimited;
    [SerializeField] protected Image _pack3card3Image;
    [SerializeField] protected TMP_Text _pack3card3Text;
    [SerializeField] protected GameObject _pack3card3Expired;

    [Space(10)]
    [Header("Four Items")]
    [SerializeField] protected GameObject _pack4card1Bkg;
    [SerializeField] protected GameObject _pack4card1BkgLimited;
    [SerializeField] protected Image _pack4card1Image;
    [SerializeField] protected TMP_Text _pack4card1Text;
    [SerializeField] protected GameObject _pack4card1Expired;
    [SerializeField] protected GameObject _pack4card2Bkg;
    [SerializeField] protected GameObject _pack4card2BkgLimited;
    [SerializeField] protected Image _pack4card2Image;
    [SerializeField] protected TMP_Text _pack4card2Text;
    [SerializeField] protected GameObject _pack4card2Expired;
    [SerializeField] protected GameObject _pack4card3Bkg;
    [SerializeField] protected GameObject _pack4card3BkgLimited;
    [SerializeField] protected Image _pack4card3Image;
    [SerializeField] protected TMP_Text _pack4card3Text;
    [SerializeField] protected GameObject _pack4card3Expired;
    [SerializeField] protected GameObject _pack4card4Bkg;
    [SerializeField] protected GameObject _pack4card4BkgLimited;
    [SerializeField] protected Image _pack4card4Image;
    [SerializeField] protected TMP_Text _pack4card4Text;
    [SerializeField] protected GameObject _pack4card4Expired;

    /// <summary>
    /// Expiry state when Populate ran; SetItem copies it to each card's expired overlay.
    /// </summary>
    bool _expired;
    DateTime _expireTime;
    StoreItemDataModel _starterPack;

    public void OnBuyButtonClicked()
    {
      BuyItem(_starterPack);
    }

    public override void Populate()
    {
      // Expiry time and expired flag come from the store before any card is filled, because
      // SetItem reads _expired.
      _expireTime = store.GetExpireTime();
      _expired = store.HasExpired();

      _titleText.SetText(store.shopTheme.title);

      // Only the first store item is offered; the store must have at least one item.
      _starterPack = store.items[0];
      // The ",0" is an alignment width of zero, so no padding is added; a cost of 9.99 shows as
      // "9.99 USD".
      _priceText.SetText(string.Format("{0,0} USD", _starterPack.cost));

      _timer.SetActive(store.shopTheme.showTimer);

      // number
      var possLength = _starterPack.displayPossibilities.Length;
      // Any count other than 2, 3 or 4 fills no cards and leaves all three layouts as they were.
      if (possLength == 2 )
      {
        PopulateItems2();
      }
      if (possLength == 3 )
      {
        PopulateItems3();
      }
      if (possLength == 4 )
      {
        PopulateItems4();
      }


      // timer
      if ( _expired )
      {
        SetEverythingExpired();
      }
      else if ( store.shopTheme.showTimer )
      {
        // Shows the remaining time at once, then registers a tick with a one-second interval.
        TimerUpdateTick();
        AddTimedCall(TIMED_CALL_ID, 1f, TimerUpdateTick);
      }
      else
      {
        // Without a visible timer, a single call is scheduled one second past expiry so the
        // expired state still appears. For example, 90 seconds left schedules it after 91 seconds.
        DateTime serverTime = ServerTimeUtil.clientToServerDateTime( System.DateTime.UtcNow );
        TimeSpan timeLeft = _expireTime - serverTime;
        AddTimedCall(TIMED_CALL_ID, (float)timeLeft.TotalSeconds + 1f, TimerUpdateTick);
      }

      var args = new Dictionary<string, string>();
      args.Add("playerId",BaseModel<PlayerModel>.Instance.id.ToString());
      // Sends the player id with the view report; both response handlers are null, so the outcome
      // is not checked.
      ServerRequestUtil.Send("viewedStarterPack", args,null,null);

    }
  
    private void TimerUpdateTick()
    {
      // Expiry is compared in server time, so a wrong client clock does not move the deadline.
      DateTime serverTime = ServerTimeUtil.clientToServerDateTime( System.DateTime.UtcNow );
      TimeSpan timeLeft = _expireTime - serverTime;
      UpdateTimerText(timeLeft);
      // At zero or below the text keeps its last value until SetEverythingExpired replaces it, and
      // the tick removes itself so it stops running.
      if ( timeLeft.TotalSeconds <= 0 )
      {
        // this item has expired so change everything!
        SetEverythingExpired();
        RemoveProcess(TIMED_CALL_ID);
      }
    }

    /// <summary>
    /// Marks the cards of all three layouts expired, not only the visible one, and leaves OK as the
    /// only button.
    /// </summary>
    private void SetEverythingExpired()
    {
      _timerText.SetText("EXPIRED");
      _claimButton.gameObject.SetActive(false);
      _closeButton.gameObject.SetActive(false);
      _OkButton.gameObject.SetActive(true);
      _pack2card1Expired.SetActive(true);
      _pack2card2Expired.SetActive(true);
      _pack3card1Expired.SetActive(true);
      _pack3card2Expired.SetActive(true);
      _pack3card3Expired.SetActive(true);
      _pack4card1Expired.SetActive(true);
      _pack4card2Expired.SetActive(true);
      _pack4card3Expired.SetActive(true);
      _pack4card4Expired.SetActive(true);
      _expiresText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each PopulateItemsN shows its own layout, hides the other two, and fills cards in the same
    /// order as the display possibilities.
    /// </summary>
    private void PopulateItems2()
    {
      _pack2.SetActive(true);
      _pack3.SetActive(false);
      _pack4.SetActive(false);

      SetItem(_starterPack.displayPossibilities[0],
        _pack2card1Bkg,
        _pack2card1BkgLimited,
        _pack2card1Expired,
        _pack2card1Image,
        _pack2card1Text);

      SetItem(_starterPack.displayPossibilities[1],
        _pack2card2Bkg,
        _pack2card2BkgLimited,
        _pack2card2Expired,
        _pack2card2Image,
        _pack2card2Text);
    }

    private void PopulateItems3()
    {
      _pack2.SetActive(false);
      _pack3.SetActive(true);
      _pack4.SetActive(false);

      SetItem(_starterPack.displayPossibilities[0],
        _pack3card1Bkg,
        _pack3card1BkgLimited,
        _pack3card1Expired,
        _pack3card1Image,
        _pack3card1Text);

      SetItem(_starterPack.displayPossibilities[1],
        _pack3card2Bkg,
        _pack3card2BkgLimited,
        _pack3card2Expired,
        _pack3card2Image,
        _pack3card2Text);

      SetItem(_starterPack.displayPossibilities[2],
        _pack3card3Bkg,
        _pack3card3BkgLimited,
        _pack3card3Expired,
        _pack3card3Image,
        _pack3card3Text);
    }

    private void PopulateItems4()
    {
      _pack2.SetActive(false);
      _pack3.SetActive(false);
      _pack4.SetActive(true);

      SetItem(_starterPack.displayPossibilities[0],
        _pack4card1Bkg,
        _pack4card1BkgLimited,
        _pack4card1Expired,
        _pack4card1Image,
        _pack4card1Text);

      SetItem(_starterPack.displayPossibilities[1],
        _pack4card2Bkg,
        _pack4card2BkgLimited,
        _pack4card2Expired,
        _pack4card2Image,
        _pack4card2Text);

      SetItem(_starterPack.displayPossibilities[2],
        _pack4card3Bkg,
        _pack4card3BkgLimited,
        _pack4card3Expired,
        _pack4card3Image,
        _pack4card3Text);

      SetItem(_starterPack.displayPossibilities[3],
        _pack4card4Bkg,
        _pack4card4BkgLimited,
        _pack4card4Expired,
        _pack4card4Image,
        _pack4card4Text);
    }

    private void UpdateTimerText(TimeSpan timeLeft)
    {
      // Zero or negative time is ignored so the "EXPIRED" text set on expiry is not overwritten.
      if (timeLeft.TotalSeconds > 0)
        _timerText.SetText(TimeFormatUtil.FormatTime(timeLeft));
    }

    /// <summary>
    /// Fills one card from a display possibility. The type sets a default amount text and sprite,
    /// and tokens of type 1 get the limited background instead of the normal one. A bundle and
    /// asset set on the possibility itself override the default sprite. A sprite that cannot be
    /// found leaves the card's current image.
    /// </summary>
    private void SetItem(PackagePossibilitiesDataModel item,
      GameObject bkg,
      GameObject bkgLimited,
      GameObject expiredGob,
      Image itemImage,
      TMP_Text itemText)
    {
      Sprite sprite;
      bool isToken = false;
      string assetBundle = string.Empty;
      string asset = string.Empty;
      string amt = string.Empty;

      // Based on what it is we want to change things
      switch (item.internalName)
      {
        case "TOKEN":
          // Only the first id of the possibility is shown; a token id missing from the token list
          // leaves the card with empty text and the normal background.
          TokenDataModel tokenData = Models.TokenListModel.Instance.GetTokenById(item.ids[0]);
          if (tokenData != null)
          {
            amt = "Token";
            assetBundle = tokenSpriteBook;
            asset = tokenData.asset;
            isToken = tokenData.type == 1;
          }
          break;

        case "CHIPS":
          isToken = false;
          // Chips and bucks show the possibility's minimum amount.
          amt = StringFormatter.CoinFormat(item.min);
          assetBundle = spriteBookAsset;
          asset = "Icon_CoinPile_01";
          break;

        case "MONOPOLY_BUCKS":
          isToken = false;
          amt = StringFormatter.BucksFormat(item.min);
          assetBundle = commonSpriteBook;
          asset = "Currency_Bucks_256";
          break;
        default:
          // An unknown type is logged; the card keeps empty text and the normal background.
          UnityEngine.Debug.LogError("UNRECOGNIZED TYPE " + item.internalName);
          break;
      }


      bkg.SetActive(!isToken);
      bkgLimited.SetActive(isToken);

      expiredGob.SetActive(_expired);

      if (!string.IsNullOrEmpty(item.bundle) && !string.IsNullOrEmpty(item.asset))
      {
        sprite = _resourceManager.LoadSprite(item.bundle, item.asset);
      }
      else
      {
        sprite = _resourceManager.GetSprite(assetBundle, asset);
      }
      if (sprite != null)
        itemImage.sprite = sprite;
      itemText.SetText(amt);
    }

		protected override void OnPopupCloseButtonClicked()
    {
      // Resumes the popup queue before the close animation starts.
      PopupManager.PausePopupQueue = false;
      CloseWithAnimation();
    }
		
    protected override void CloseWindow()
    {
      base.CloseWithAnimation();
    }
    
    public override void OnCloseAnimationComplete()
    {
      // Runs the base cleanup once the close animation has finished.
      CleanUpAndDestroy();
    }
 	}
}
