/*
 * Shows the player's active token sprite in the lobby and, when logged in to Facebook, a banner
 * with the profile picture. OnManagedEnable builds the animator wrapper and subscribes the event
 * handlers, and the startup hooks and handlers all drive animation through that wrapper. The token
 * sprite and appear sound are filled in once resources load. Clicking the visible token opens the
 * token selector popup and hides the token. The _isHidden flag, shared by the click, hide and
 * appear-complete handlers, decides when it shows again.
 */
using CYNOVIA.DataModels;
using CYNOVIA.Models;
using CYNOVIA.PopupManagement;
using CYNOVIA.ProcessManagement;
using CYNOVIA.Utils;
using SyneMex.AnimationManagement;
using SyneMex.Events;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI.Lobby
{
    ///<summary>
    ///This class is the view component for the fixed token appearing in lobby top-left of world view.
    ///Launches the TokenSelectorPopup when touched if it is not visible.
    ///</summary>
    public class PlayerTokenView : ManagedMonoBehaviour
    {
        /// <summary>
        /// Event names subscribed in OnManagedEnable, so any EventManager.TriggerEvent with these
        /// strings reaches this view.
        /// </summary>
        public const string PLAYER_TOKEN_UPDATED = "playerTokenUpdated";
        public const string HIDE_TOKEN = "hideToken";
        public const string PLAYER_TOKEN_APPEARED = "playerTokenAppeared";
        public const string PLAYER_TOKEN_APPEAR_COMPLETE = "playerTokenAppearComplete";
        /// <summary>
        /// Animator parameter names handed to AnimatorManager as triggers or bool parameters.
        /// </summary>
        public const string AP_CHANGE = "tChange";
        public const string AP_VISIBLE = "tVisible";
        public const string AP_INVISIBLE = "tInvisible";
        public const string AP_PORTRAIT = "bShowPortrait";

        [SerializeField] protected RectTransform canvasRect;
        [SerializeField] private Image spriteImage;
        [SerializeField] private GameObject fbBanner;
        [SerializeField] private Image fbImage;
        [SerializeField] private Animator _animator;

        private AnimatorManager _animatorManager;
        /// <summary>
        /// Set by a click or a hide event, and cleared by a show event or the appear-complete
        /// event; while it is set, clicks are ignored, so the selector popup cannot be opened twice
        /// before the token returns.
        /// </summary>
        private bool _isHidden;
        private AudioClip _appearSound;

        /// <summary>
        /// Id of the token last drawn; stays -1 until UpdateTokenImage finds data for the active
        /// token.
        /// </summary>
        private int _currentSpriteId = -1;
        /// <summary>
        /// Last portrait URL requested, compared in UpdateFacebookImage so the same picture is not
        /// loaded again.
        /// </summary>
        private string _picUrl = string.Empty;

        protected override void OnManagedEnable()
        {
            // A fresh wrapper is built on every enable, and ManagedStart and all handlers below
            // use it.
            _animatorManager = new AnimatorManager(_animator);

            EventManager.StartListening(PLAYER_TOKEN_UPDATED, OnPlayerTokenUpdated);
            EventManager.StartListening(HIDE_TOKEN, OnHideToken);
            EventManager.StartListening(PLAYER_TOKEN_APPEARED, PlayAppearSound);
            EventManager.StartListening(PLAYER_TOKEN_APPEAR_COMPLETE, OnTokenAppearComplete);
            // This literal must match the one passed to StopListening, or the handler stays
            // registered after disable.
            EventManager.StartListening("showFaceBookPortraits", OnShowPortrait);
        }

        protected override void OnManagedDisable()
        {
            // Each subscription from OnManagedEnable is removed here with the same name and
            // handler pair.
            EventManager.StopListening(PLAYER_TOKEN_UPDATED, OnPlayerTokenUpdated);
            EventManager.StopListening(HIDE_TOKEN, OnHideToken);
            EventManager.StopListening(PLAYER_TOKEN_APPEARED, PlayAppearSound);
            EventManager.StopListening(PLAYER_TOKEN_APPEAR_COMPLETE, OnTokenAppearComplete);
            EventManager.StopListening("showFaceBookPortraits", OnShowPortrait);
        }

        protected override void ManagedStart()
        {
            UpdateFacebookImage();
            _animatorManager.SetParameter(AP_PORTRAIT, true);
        }

        protected override void OnResourcesLoaded()
        {
            UpdateTokenImage();
            // PlayAppearSound checks this clip for null, so the appear event before resources load
            // plays nothing.
            _appearSound = (AudioClip)_resourceManager.GetAsset("MovePiece");
        }

        public void Initialize(Transform trans)
        {
            // Passing false keeps the view's local position and scale relative to the new parent
            // rather than its world placement.
            transform.SetParent(trans, false);
        }

        public void OnTokenClicked()
        {
            // Clicks are ignored entirely while a dialog sequence runs.
            if (DialogManager.DialogSequenceActive)
            {
                return;
            }

            if (!_isHidden)
            {
                Audio.SoundManager.PlayFromSoundBank("buttonclick");        
                PopupManager.AddPopup("TokenSelectorPopupData");
                // The sprite is cleared at once; it becomes visible again only through a show
                // event or UpdateTokenImage.
                spriteImage.color = Color.clear;
                _animatorManager.SetTrigger(AP_INVISIBLE);
                _isHidden = true;
            }
        }

        public void OnHideToken(object[] paramList)
        {
            // paramList[0] must be a bool. Only real changes act: a hide request while hidden, or
            // a show request while visible, does nothing.
            bool hide = (bool)paramList[0];
            if (hide && !_isHidden)
            {
                _animatorManager.SetParameter(AP_INVISIBLE, hide);
                spriteImage.color = Color.clear;
                _isHidden = true;
            }
            else if (!hide && _isHidden)
            {
                _animatorManager.SetParameter(AP_VISIBLE, !hide);
                spriteImage.color = Color.white;
                _isHidden = false;
            }
        }

        private void OnShowPortrait()
        {
            _animatorManager.SetTrigger(AP_PORTRAIT);
        }

        private void UpdateFacebookImage()
        {
            if (Facebook.FacebookManager.IsLoggedIn())
            {
                fbBanner.SetActive(true);
                //Caching the image to prevent unwarranted message calls
                if (string.IsNullOrEmpty(_picUrl) || _picUrl != UserFacebookModel.Instance.pictureUrl)
                {
                    // Example: with _picUrl empty and a model URL set, the URL is stored and
                    // loaded; a later call with the same URL skips the load. An empty model URL is
                    // stored but never loaded.
                    _picUrl = UserFacebookModel.Instance.pictureUrl;

                    if (!string.IsNullOrEmpty(_picUrl))
                    {
                        _resourceManager.LoadTexture(_picUrl, OnUserImageLoaded, null);
                    }
                }
            }
            else
            {
                fbBanner.SetActive(false);
            }
        }

        private void OnUserImageLoaded(Texture2D texture)
        {
            if (texture != null)
            {
                // The sprite covers the whole texture with its pivot at the bottom-left corner; a
                // null texture leaves the image unchanged.
                fbImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                fbImage.color = Color.white;
            }
        }

        private void UpdateTokenImage()
        {
            int activeToken = PlayerModel.Instance.activeTokenId;

            TokenDataModel tokenData = TokenListModel.Instance.GetTokenById(activeToken);
            if (tokenData != null)
            {
                // Falls back to the "hat" sprite when the token's asset name is missing from the
                // sprite book.
                Sprite tokenSprite = _resourceManager.GetSprite("TokensSpriteBook", tokenData.asset);

                if (tokenSprite == null)
                {
                    tokenSprite = _resourceManager.GetSprite("TokensSpriteBook", "hat");
                }

                // Keeps the current width and sets the height to the sprite's rect height, e.g. a
                // sprite 120 units tall makes the image 120 tall.
                spriteImage.rectTransform.sizeDelta = new Vector2(spriteImage.rectTransform.sizeDelta.x, tokenSprite.rect.height);
                spriteImage.sprite = tokenSprite;
                spriteImage.color = Color.white;
                _currentSpriteId = activeToken;
            }
        }

        private void PlayAppearSound()
        {
            if (_appearSound != null)
            {
                Audio.SoundManager.PlaySound(_appearSound);
            }
        }

        private void OnPlayerTokenUpdated()
        {
            UpdateTokenImage();
            // Fired after the sprite swap, so the change animation shows the new token.
            _animatorManager.SetTrigger(AP_CHANGE);
        }

        private void OnTokenAppearComplete()
        {
            // Only the flag is cleared here; the sprite colour was already restored by
            // UpdateTokenImage or a show event.
            _isHidden = false;
        }
    }
}
