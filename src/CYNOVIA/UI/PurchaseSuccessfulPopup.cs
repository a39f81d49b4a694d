/*
 * Shows the confirmation after a store purchase, either as a single coin-amount layout or as a
 * grid of reward items, and then plays the flying-coin or flying-bucks effects and the close
 * animation. SetPopupParams stores the positional arguments. OnResourcesLoaded looks up the
 * purchased item, chooses the layout and sets which effects to fly. Acknowledging plays the
 * effects and starts the close animation. If the click comes before resources finish loading, that
 * step waits for OnResourcesLoaded. When the close animation completes, the popup resumes the
 * popup queue, unblocks dashboard input and destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;
using SyneMex.AnimationManagement;
using SyneMex.ServerComs.Models;
using SyneMex.Events;
using CYNOVIA.Models;
using CYNOVIA.UI.Dashboard;
using CYNOVIA.Stats;
using CYNOVIA.DataModels;
using CYNOVIA.Utils;
using CYNOVIA.PopupManagement;

namespace CYNOVIA.UI
{
  public class PurchaseSuccessfulPopup : Popup
  {
    const string commonSpriteBook = "CommonSpriteBook";
    const string spriteBookAsset = "Stores_Store_CommonSpriteBook";
    const string tokenSpriteBook = "TokensSpriteBook";

    /// <summary>
    /// Objects used only by the single coin-amount layout; they are shown for the coin layout and
    /// hidden for the item grid.
    /// </summary>
    [SerializeField] protected GameObject[] _singleItemStuff;
    [SerializeField] protected TMPro.TMP_Text titleLabel;
    [SerializeField] protected Text subTitleLabel;
    [SerializeField] protected Image coinImage;
    [SerializeField] protected TmpTextFormatter coinAmountLabel;
    [SerializeField] protected TMPro.TMP_Text buttonTextLabel;
    [SerializeField] protected TMPro.TMP_Text _tokenHelpText;
    [SerializeField] protected PurchaseSuccessFullItem[] _items;
    [SerializeField] protected GameObject _itemCollectButton;
    [SerializeField] protected GameObject _coinCollectButton;
    [SerializeField] protected Animator _animator;

    AnimatorManager _animManager;
    /// <summary>
    /// Set on the first acknowledge click so repeated clicks do nothing; SetPopupParams clears it
    /// again.
    /// </summary>
    bool _inputBlocked;
    bool _resourcesLoaded;
    /// <summary>
    /// Set when the player acknowledges before resources are loaded, so OnResourcesLoaded runs the
    /// effects instead.
    /// </summary>
    bool _loadEffectsOnResourceLoad;
    bool _showFlyingCoins;
    bool _showFlyingBucks;
    string _itemPurchased;
    /// <summary>
    /// Name of the animator bool that PlayCloseAnim clears; both open paths set it.
    /// </summary>
    string _closeAnimParam;
    StoreDataModel _storePurchasedFrom;
    RewardDataModel[] _rewards;
    StoreItemDataModel _storeItem;

    protected override void PopupAwake()
    {
      _animManager = new AnimatorManager(_animator);
    }

    /// <summary>
    /// Arguments are positional and each is optional: title, subtitle, coin amount (int), source
    /// store, purchased item id, reward array. A shorter list leaves the later fields unchanged;
    /// for example, three arguments set only the labels and the coin amount.
    /// </summary>
    protected override void SetPopupParams(object[] paramList)
    {
      _inputBlocked = false;
      var numParams = paramList.Length;
      // Title - string
      if (numParams > 0)
        titleLabel.text = (string)paramList[0];

      // Text - string
      if (numParams > 1)
        subTitleLabel.text = (string)paramList[1];

      // Coin Amount - int
      if (numParams > 2)
        coinAmountLabel.SetText((int)paramList[2]);

      // Store purchased from
      if (numParams > 3)
        _storePurchasedFrom = (StoreDataModel)paramList[3];

      // item id
      if (numParams > 4)
        _itemPurchased = (string)paramList[4];

      // item rewards
      if (numParams > 5)
        _rewards = (RewardDataModel[])paramList[5];
    }

    protected override void OnResourcesLoaded()
    {
      // The purchased item is looked up only when both the store and the item id were passed;
      // otherwise _storeItem stays null and Populate falls back to the coin layout.
      if ( _storePurchasedFrom != null && !string.IsNullOrEmpty(_itemPurchased) )
      {
        _storeItem = _storePurchasedFrom.GetItemById(_itemPurchased);
        // Cost is sent as a two-decimal string, e.g. 4.5 becomes "4.50".
        Stat.StorePurchaseAwardPopup(_storeItem.cost.ToString("0.00"));
      }

      _resourcesLoaded = true;
      if (_loadEffectsOnResourceLoad)
        OnEffectsReady();

      Populate();
    }

    private void ShowSingleItemStuff(bool show)
    {
      foreach (GameObject go in _singleItemStuff)
      {
        go.SetActive(show);
      }
    }

    /// <summary>
    /// Chooses the item grid when the purchased item has several display possibilities, or exactly
    /// one that is not "CHIPS". For example, one "CHIPS" entry or zero entries gives the coin
    /// layout, while one "TOKEN" entry or a CHIPS plus BUCKS pair gives the grid.
    /// </summary>
    private void Populate()
    {
      if ( _storeItem != null )
      {
        var poss = _storeItem.displayPossibilities;
        if (poss.Length > 1 || (poss.Length == 1 && poss[0].internalName != "CHIPS") )
        {
          PopulateItems();
          return;
        }
      }

      for (int i = 0; i < _items.Length; i++)
      {
        _items[i].gameObject.SetActive(false);
      }

      PopulateCoins();
    }

    private void PopulateItems()
    {
      ShowSingleItemStuff(false);
      
      for (int i = 0; i < _items.Length; i++)
      {
        _items[i].gameObject.SetActive(false);
      }

      _tokenHelpText.gameObject.SetActive(false);

      // Fills as many slots as both arrays allow, e.g. five rewards and four slots fill four;
      // slots left over stay hidden from the loop above.
      for (int i = 0; i < _rewards.Length && i < _items.Length; i++)
      {
        PopulateItemToItem(_rewards[i], _items[i]);
      }

      // set needed animations
      _closeAnimParam = "bShow";
      _animManager.SetTrigger("tStarterOpen");
    }

    /// <summary>
    /// The slot renders the reward itself; this method only records side effects. Because the
    /// checks are chained with else-if, each reward sets at most one of: token help text, flying
    /// coins, flying bucks.
    /// </summary>
    private void PopulateItemToItem(RewardDataModel item, PurchaseSuccessFullItem fullItem)
    {
      fullItem.SetItem(item, _resourceManager);
      if (item.IsToken())
        _tokenHelpText.gameObject.SetActive(true);
      else if (item.IsCoins())
        _showFlyingCoins = true;
      else if (item.IsBucks())
        _showFlyingBucks = true;
    }

    /// <summary>
    /// Maps a reward's internal name to a label, sprite book and sprite. An unknown name, or a
    /// token id not found in the token list, leaves the label empty and asks for a sprite with
    /// empty bundle and asset names.
    /// </summary>
    private void PopulateItem(RewardDataModel item, Image itemImage, TMPro.TMP_Text itemText)
    {
      string amt = string.Empty;
      string assetBundle = string.Empty;
      string asset = string.Empty;

      switch (item.internalName)
      {
        case "TOKEN":
          TokenDataModel tokenData = Models.TokenListModel.Instance.GetTokenById(item.id);
          if (tokenData != null)
          {
            amt = "Token";
            assetBundle = tokenSpriteBook;
            asset = tokenData.asset;
            _tokenHelpText.gameObject.SetActive(true);
          }
          break;
        case "CHIPS":
          amt = StringFormatter.CoinFormat(item.quantity);
          assetBundle = spriteBookAsset;
          asset = "Icon_CoinPile_01";
          break;
        case "MONOPOLY_BUCKS":
          amt = StringFormatter.BucksFormat(item.quantity);
          assetBundle = commonSpriteBook;
          asset = "Currency_Bucks_256";
          break;
      }

      itemImage.gameObject.SetActive(true);
      itemText.SetText(amt);
      itemImage.sprite = _resourceManager.GetSprite(assetBundle, asset);
    }

    private void PopulateCoins()
    {
      ShowSingleItemStuff(true);

      // set needed animations
      _closeAnimParam = "bShow";
      // The coin layout always flies coins on close, whatever the rewards are.
      _animManager.SetTrigger("tOpen");

      // show flying coins
      _showFlyingCoins = true;
    }

    public void PlayCloseAnim()
    {
      // Clearing the bool named by _closeAnimParam starts the close transition; the popup is
      // destroyed later in OnCloseAnimationComplete.
      _animManager.SetParameter(_closeAnimParam, false);
    }

    public void OnAcknowledgePurchaseClicked()
    {
      if ( _inputBlocked )
        return;

      _inputBlocked = true;
      PlayButtonClickSound();
      if ( _storePurchasedFrom != null && _storeItem != null )
      {
        Stat.StorePurchaseAwardCollect(_storeItem.cost.ToString("0.00"));
      }

      // Stop any effects for the popup anim and prepare for closing
      if (_resourcesLoaded)
        OnEffectsReady();
      else
        _loadEffectsOnResourceLoad = true;
    }

    /// <summary>
    /// Coins and bucks each spawn their own effect, so a purchase with both flies both. Each effect
    /// starts from the input position and flies to the dashboard destination for its reward type.
    /// When it finishes it raises "updatecoins". The close animation is started without waiting for
    /// the effects to finish.
    /// </summary>
    void OnEffectsReady()
    {
      EventManager.TriggerEvent("dashboardUpdateOnDisable", true);
      GameObject newCoinCollectEffect;
      if (_showFlyingCoins)
      {
        Object prefab = _resourceManager.GetAsset("fx_coincollect");
        newCoinCollectEffect = Instantiate(prefab) as GameObject;
        if (newCoinCollectEffect != null)
        {
          CoinCollectEffect coinCollectEffectTemp = newCoinCollectEffect.GetComponent<CoinCollectEffect>();
          coinCollectEffectTemp.UseInputPosition = true;
          coinCollectEffectTemp.SetDestinationPosition(BaseDashboardView.Instance.FindEffectDestination(coinCollectEffectTemp.RewardType).position);
          coinCollectEffectTemp.OnCompleteEvent = "updatecoins";
          coinCollectEffectTemp.ShowEffect();
        }
      }

      // Monopoly Bucks
      if (_showFlyingBucks)
      {
        Object prefab = _resourceManager.GetAsset("fx_buckscollect");
        newCoinCollectEffect = Instantiate(prefab) as GameObject;
        if (newCoinCollectEffect != null)
        {
          CoinCollectEffect coinCollectEffectTemp = newCoinCollectEffect.GetComponent<CoinCollectEffect>();
          coinCollectEffectTemp.UseInputPosition = true;
          coinCollectEffectTemp.SetDestinationPosition(BaseDashboardView.Instance.FindEffectDestination(coinCollectEffectTemp.RewardType).position);
          coinCollectEffectTemp.OnCompleteEvent = "updatecoins";
          coinCollectEffectTemp.ShowEffect();
        }
      }

      PlayCloseAnim();
    }

    public void OnCloseAnimationComplete()
    {
      DestroyAndCleanUp();
    }
  
    void DestroyAndCleanUp()
    {
      // Lets the popup queue continue and gives dashboard input back before the object goes away.
      PopupManager.PausePopupQueue = false;
      EventManager.TriggerEvent("dashboardBlockInput", false);
      Destroy(gameObject);
    }
  }
}
