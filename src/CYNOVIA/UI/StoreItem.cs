/*
 * One purchasable row in a store list. PopulateStoreItem fills the price, reward amounts, bonus
 * badge and multiplier panel from the item data. OnResourcesLoaded sets the icon. The buy button
 * forwards the stored item to whichever single callback was registered last.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CYNOVIA.Utils;
using CYNOVIA.ProcessManagement;
using CYNOVIA.DataModels;

namespace CYNOVIA.UI
{
  public class StoreItem : ManagedMonoBehaviour
  {
    protected const string spriteBookAsset = "Stores_Store_CommonSpriteBook";

    [SerializeField] protected TmpCreditsTextFormatter strikeCoinsAmount;

    [SerializeField] protected TmpCreditsTextFormatter coinsAmount;

    [SerializeField] protected TmpTextFormatter costAmount;

    [SerializeField] protected RectTransform percentageRect;

    [SerializeField] protected GameObject[] percBonusBackdrops;

    [SerializeField] protected Color[] percFillColors;

    [SerializeField] protected Color[] percOutlineColors;

    [SerializeField] protected TMPro.TMP_Text percNumLabel;

    [SerializeField] protected Image coinsImage;

		[SerializeField] protected GameObject _multipierPanel;
		[SerializeField] protected TextMeshProUGUI multiplierLabel;

    StoreItemDataModel _item;

    System.Action<StoreItemDataModel> _callback;

		/// <summary>
		/// Does nothing when no callback is registered or after CleanUpAndDestroy has cleared it.
		/// </summary>
		public void OnBuyButtonClicked()
		{
			if (_callback != null)
				_callback(_item);
    }

    /// <summary>
    /// Fills the row from the item. decorationIndex picks the bonus backdrop and the text colour
    /// only when it is inside those arrays, so a row index past their length shows the badge
    /// without either.
    /// </summary>
    public void PopulateStoreItem(StoreItemDataModel item, int decorationIndex)
    {
      _item = item;

      // handle percentage bonuses
      if ( !string.IsNullOrEmpty(_item.percentBonus) && percentageRect != null )
      {
        percentageRect.gameObject.SetActive(true);

				// Keeps the text before the first '%' and adds the sign back, e.g. "25% MORE"
				// becomes "25%".
				var perc = _item.percentBonus.Split('%');
				if ( perc.Length > 0 )
					percNumLabel.text = perc[0] + "%";

        if (decorationIndex < percBonusBackdrops.Length)
          percBonusBackdrops[decorationIndex].SetActive(true);

        if (decorationIndex < percFillColors.Length)
          percNumLabel.color = percFillColors[decorationIndex];
      }
      else if (percentageRect != null )
      {
        percentageRect.gameObject.SetActive(false);
      }

      costAmount.SetText( _item.cost );

      int rewardAmount = _item.GetRewardAmount();
      coinsAmount.SetText( (long)rewardAmount );
      // The struck-through amount is filled only when its label has text to replace.
      if ( strikeCoinsAmount.Text != null)
      {
        int rewardStrikeThru = _item.GetStrikeThruAmount();
        strikeCoinsAmount.SetText( (long)rewardStrikeThru );
      }

			// The multiplier panel is shown only when the item has multiplier text and the panel
			// is assigned.
			if (!string.IsNullOrEmpty(_item.multiplierText))
			{
				if (_multipierPanel != null)
				{
					_multipierPanel.SetActive (true);
					multiplierLabel.text = _item.multiplierText;
				}
			}
			else
			{
				if (_multipierPanel != null)
					_multipierPanel.SetActive (false);
			}

    }

    protected override void OnResourcesLoaded()
    {
      // Uses the icon the item names in the common store sprite book; if it is missing, the
      // prefab's sprite stays.
      Sprite s = _resourceManager.GetSprite(spriteBookAsset, _item.GetIconAsset() );
			if ( s != null )
        coinsImage.sprite = s;
    }

    public void RegisterForBuyButtonCallback(System.Action<StoreItemDataModel> callback)
    {
      // Replaces any earlier callback; only one is held at a time.
      _callback = callback;
    }

    public void UnRegisterForBuyButtonCallback()
    {
      _callback = null;
    }

    /// <summary>
    /// Clears the item and callback so later clicks do nothing; the row's GameObject itself is not
    /// destroyed here.
    /// </summary>
    public void CleanUpAndDestroy()
    {
      _callback = null;
      _item = null;
    }
  }
}
