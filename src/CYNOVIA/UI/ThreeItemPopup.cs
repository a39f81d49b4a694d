/*
 * Shows a store popup with up to three store items, and each buy button passes its cached item to
 * BuyItem. PopupStart caches the first three entries of the store's item array and sets the title,
 * then calls Populate. Populate fills each slot's reward, struck-through amount, price and
 * optional bonus badge. The close button resumes the popup queue, fades the modal, raises an event
 * and starts the close animation. When that animation ends, the home button is re-enabled and the
 * popup is cleaned up.
 */
using UnityEngine;
using UnityEngine.UI;
using CYNOVIA.ProcessManagement;
using System;
using CYNOVIA.Audio;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using TMPro;
using CYNOVIA.Utils;
using CYNOVIA.Stores;
using CYNOVIA.Stats;
using CYNOVIA.DataModels;
using CYNOVIA.PopupManagement;

namespace CYNOVIA.UI
{
	public class ThreeItemPopup : BaseStorePopup 
	{
		/// <summary>
		/// Event name raised when the player dismisses the popup with the close button instead of
		/// buying.
		/// </summary>
		public const string EVENT_OUT_OF_COINS_CLOSED = "outOfCoinsClosed";
		#region Exposed fields

		[SerializeField]
		protected TMP_Text title;

		[SerializeField]
		protected Text description;

		[SerializeField]
		protected TMP_Text multiplier;

		[SerializeField]
		protected TmpCreditsTextFormatter strikeItem1Coins;

		[SerializeField]
		protected TmpCreditsTextFormatter item1Coins;

		[SerializeField]
		protected TmpTextFormatter item1Price;

		[SerializeField]
		protected Image item1Icon;

		[SerializeField]
		protected TmpCreditsTextFormatter strikeItem2Coins;

		[SerializeField]
		protected TmpCreditsTextFormatter item2Coins;

		[SerializeField]
		protected TmpTextFormatter item2Price;

		[SerializeField]
		protected Image item2Icon;

		[SerializeField]
		protected TmpCreditsTextFormatter strikeItem3Coins;

		[SerializeField]
		protected TmpCreditsTextFormatter item3Coins;

		[SerializeField]
		protected TmpTextFormatter item3Price;

		[SerializeField]
		protected Image item3Icon;

		[SerializeField]
		protected GameObject ItemPercent1;

		[SerializeField]
		protected TMP_Text ItemPercentText1;

		[SerializeField]
		protected GameObject ItemPercent2;

		[SerializeField]
		protected TMP_Text ItemPercentText2;

		[SerializeField]
		protected GameObject ItemPercent3;

		[SerializeField]
		protected TMP_Text ItemPercentText3;

		#endregion

		#region Private

		private StoreItemDataModel _item1;
		private StoreItemDataModel _item2;
		private StoreItemDataModel _item3;

		private const int MAX_ITEMS_IN_STORE = 3;

		#endregion

		#region BaseStorePopup overrides

		protected override void PopupStart()
		{
			// A slot is null when the store has fewer items; for example, a two-item store leaves
			// _item3 null.
			_item1 = (store.items.Length > 0) ? store.items[0] : null;
            _item2 = (store.items.Length > 1) ? store.items[1] : null;
            _item3 = (store.items.Length > 2) ? store.items[2] : null;
			
			title.SetText(store.GetThemeStoreName());

			Populate ();
		}
		public override void Populate()
		{
			// The multiplier label is optional in the prefab, so a missing reference just skips
			// it.
			if(multiplier != null) { 
				multiplier.SetText(_item1.multiplierText);
			}
			
			PopulateFields(strikeItem1Coins, item1Coins, item1Price, _item3, ItemPercent1, ItemPercentText1);
			PopulateFields (strikeItem2Coins, item2Coins, item2Price, _item1, ItemPercent2, ItemPercentText2);
			PopulateFields (strikeItem3Coins, item3Coins, item3Price, _item2, ItemPercent3, ItemPercentText3);
		}
		private void PopulateFields(TmpCreditsTextFormatter strikeItem, TmpCreditsTextFormatter itemCoin, TmpTextFormatter itemPrice, StoreItemDataModel item, GameObject itemPercent, TMP_Text percentText) {
			
			// A null item leaves that slot's labels as they were in the prefab instead of clearing
			// them.
			if(item == null) {
				return;
			}

			// Only the strike-through formatter is optional; itemCoin and itemPrice have no null
			// check and must be assigned.
			if(strikeItem != null){
				strikeItem.SetText ((long)item.GetStrikeThruAmount());
			}
			
			itemCoin.SetText ((long)item.GetRewardAmount());
			
			itemPrice.SetText (item.cost);

			// The badge shows only when percentBonus is non-empty, and percentText is then used
			// without a check.
			if(itemPercent != null) {
				if(!String.IsNullOrEmpty(item.percentBonus)) {
					
					itemPercent.SetActive(true);
					percentText.SetText(item.percentBonus);
					
				} else{					
					itemPercent.SetActive(false);
				}		
			}
		}

		/// <summary>
		/// Bound to UI buttons; a slot the store did not fill passes null to BuyItem.
		/// </summary>
		public void OnBuyBigItem()
		{
			BuyItem (_item1);
		}
		
		public void OnBuyMediumItem()
		{
			BuyItem (_item2);
		}
		
		public void OnBuySmallItem()
		{
			BuyItem (_item3);
		}

		#endregion

		#region Events
		/// <summary>
		/// Adds to a multicast delegate, so registering the same callback twice makes it run twice.
		/// </summary>
		public void RegisterForShopClosedEvent(StoresManager.ShopClosedEvent callback)
		{
			_onShopClosedEvent += callback;
		}

		protected override void OnPopupCloseButtonClicked()
		{
			// The queue is unpaused before the _closing guard, so a repeated click during closing
			// still unpauses it.
			PopupManager.PausePopupQueue = false;

			if (_closing)
			{
				return;
			}

			PopupManager.FadeModal();
			
			// Marks this close as not coming from a purchase, for base-class code that reads the
			// flag.
			_closedFromPurchase = false;

			EventManager.TriggerEvent(EVENT_OUT_OF_COINS_CLOSED);
						
			CloseWindow();
		}
		
		#endregion
		
		#region Animation Events
		protected override void CloseWindow()
		{
			base.CloseWithAnimation ();
		}
		
		/// <summary>
		/// Animator event
		/// </summary>
		public override void OnCloseAnimationComplete()
		{
			// Reached from the close animation that CloseWindow starts.
			CleanUpAndDestroy ();
		}
		#endregion

		protected override void CleanUpAndDestroy ()
		{
			// The home button is re-enabled before the base cleanup runs.
			EventManager.TriggerEvent("enableHomeButton", true, true);
			base.CleanUpAndDestroy ();
		}
	}
}
