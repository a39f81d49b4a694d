/*
 * Store popup that shows the player's coin and bucks balances plus up to six purchasable items. It
 * uses a fixed pool of item rows created on awake. Populate switches on and fills one row for each
 * store item, up to six, and routes each row's buy button to the base BuyItem. On close it clears
 * every row before the base cleanup.
 */
using UnityEngine;
using CYNOVIA.Utils;
using SyneMex.ServerComs.Models;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;

namespace CYNOVIA.UI
{
	public class SixItemPopup : BaseStorePopup
  {
		// Store Labels
		[SerializeField] protected TmpCreditsTextFormatter _coinsText;
		[SerializeField] protected TmpCreditsTextFormatter _monopolyBucksText;

		// Store Objects
		[SerializeField] protected RectTransform itemList;

		// Prefabs
		[SerializeField] protected GameObject itemPrefab;

    /// <summary>
    /// Size of the row pool; store items past this index are not displayed.
    /// </summary>
    const int MAX_ITEMS_IN_STORE = 6;

    System.Collections.Generic.List<StoreItem> _storeItems = new System.Collections.Generic.List<StoreItem>();

    protected override void PopupAwake()
    {
      base.PopupAwake();

       // clean out anything if it's there already
      foreach (Transform child in itemList)
      {
        Destroy (child.gameObject);
      }

      _storeItems.Clear();

      // spawn your items
      for(int i = 0; i < MAX_ITEMS_IN_STORE; i++)
      {
        var go = GameObject.Instantiate<GameObject>(itemPrefab);
        // Passing false keeps the prefab's local layout values under the list instead of
        // preserving its world position.
        go.transform.SetParent(itemList,false);
        StoreItem storeItem = go.GetComponent<StoreItem>();
        _storeItems.Add(storeItem);

        // start off pitching your item in a deactivated state
        go.SetActive(false);
      }
    }

    public override void Populate()
    {
      _coinsText.SetText(BaseModel<PlayerModel>.Instance.credits);
      _monopolyBucksText.SetText((long)BaseModel<PlayerModel>.Instance.MonopolyBucks);

      for (int i = 0; i < store.items.Length; i++)
      {
        var storeItemTemp = store.items[i];

        // Items past the sixth are skipped; rows whose index has no store item stay inactive.
        if (i >= MAX_ITEMS_IN_STORE)
          continue;
        
        var item = _storeItems[i];
        item.gameObject.SetActive(true);
        // The row index also selects that row's bonus backdrop and colour in StoreItem.
        item.PopulateStoreItem(storeItemTemp,i);
        
        item.RegisterForBuyButtonCallback( BuyItem );
      }
    }

    public void RegisterForShopClosedEvent(CYNOVIA.Stores.StoresManager.ShopClosedEvent callback)
    {
      // Callbacks are added, not replaced, so registering twice calls the callback twice.
      _onShopClosedEvent += callback;
    }
		
    protected override void OnPopupCloseButtonClicked()
    {
      if (_closing)
        return; // this is already shutting down, so don't process more clicks
      
      PopupManager.PausePopupQueue = false;
      PopupManager.FadeModal();
      CloseWindow();
    }
    
    protected override void CloseWindow()
    {
      base.CloseWithAnimation();
    }
    
    public override void OnCloseAnimationComplete()
    {
      CleanUpAndDestroy();
    }

    protected override void CleanUpAndDestroy()
    {
      // Clears each row's data and buy callback so clicks during teardown no longer reach BuyItem.
      for(int i = 0; i < _storeItems.Count; i++)
        _storeItems[i].CleanUpAndDestroy ();
      _storeItems.Clear();

      base.CleanUpAndDestroy();
    }
 	}
}
