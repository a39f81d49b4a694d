/*
 * Fills one row of a purchase-success list from a reward. The reward's internalName picks the
 * label text, a default sprite and whether the limited badge shows, and the row is then made
 * active.
 */
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.ResourceManagement;
using CYNOVIA.Utils;
using SyneMex.ServerComs.Models;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{ 
    [Serializable]
    public class PurchaseSuccessFullItem : MonoBehaviour
    {
        [SerializeField]
        protected GameObject _limited;
        [SerializeField]
        protected Image _itemImage;
        [SerializeField]
        protected TMP_Text _itemText;

        private const string commonSpriteBook = "CommonSpriteBook";
        private const string spriteBookAsset = "Stores_Store_CommonSpriteBook";
        private const string tokenSpriteBook = "TokensSpriteBook";

        public void SetItem(RewardDataModel item, ResourceManager resourceManager)
        {
            string name = string.Empty;
            string bundle = string.Empty;
            string asset = string.Empty;
            string rewardType = item.internalName;
            bool limited = false;

            // Tokens are looked up in the token list. An unknown id, like an unrecognised reward
            // type, leaves the label empty and the badge hidden.
            if (rewardType == "TOKEN")
            {
                TokenDataModel token = BaseModel<TokenListModel>.Instance.GetTokenById(item.id);
                if (token != null)
                {
                    name = token.name;
                    bundle = tokenSpriteBook;
                    asset = token.asset;
                    // Token type 1 is the only case that shows the limited badge.
                    limited = token.type == 1;
                }
            }
            else if (rewardType == "CHIPS")
            {
                // Chips and bucks show the quantity formatted as text, with fixed icons.
                name = StringFormatter.CoinFormat(item.quantity);
                bundle = spriteBookAsset;
                asset = "Icon_CoinPile_01";
                limited = false;
            }
            else if (rewardType == "MONOPOLY_BUCKS")
            {
                name = StringFormatter.BucksFormat(item.quantity);
                bundle = commonSpriteBook;
                asset = "iconBucks";
                limited = false;
            }

            _itemText.SetText(name);
            // A reward that carries both its own bundle and its own asset overrides the defaults
            // chosen above and is loaded with LoadSprite; if either is empty, the default sprite
            // is fetched with GetSprite.
            if (!string.IsNullOrEmpty(item.bundle) && !string.IsNullOrEmpty(item.asset))
            {
                _itemImage.sprite = resourceManager.LoadSprite(item.bundle, item.asset);
            }
            else
            {
                _itemImage.sprite = resourceManager.GetSprite(bundle, asset);
            }
            _limited.SetActive(limited);

            this.gameObject.SetActive(true);
        }
    }
}
