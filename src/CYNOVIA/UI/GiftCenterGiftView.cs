/*
 * Shows one row of the gift center list: either a Facebook-connect prompt or a received gift with
 * its sender text, reward amount and icons. SetMessage stores the gift, but the widgets are only
 * filled once OnResourcesLoaded has run, and SetMessage is ignored while a claim animation is in
 * progress. A collect click sets the claim flag, drives the animator's bClaim parameter and raises
 * onCollectButtonClicked. OnClaimComplete, when invoked, clears the animating flag, marks the item
 * and raises OnElementInvisible. Friend pictures load asynchronously and are applied only if the
 * view still holds the same gift.
 */
namespace CYNOVIA.UI
{
    using System;

    using CYNOVIA.Audio;
    using CYNOVIA.DataModels;
    using CYNOVIA.Models;
    using CYNOVIA.Mail;
    using CYNOVIA.UI.Utils;
    using CYNOVIA.Utils;

    using SyneMex.AnimationManagement;
    using SyneMex.ServerComs.Models;
    using SyneMex.ServerComs.Utils;

    using UnityEngine;
    using UnityEngine.UI;

    using PLATFORM = CYNOVIA.Utils.Platform;
    using TMPro;

    public class GiftCenterGiftView : ProcessManagement.ManagedMonoBehaviour, IVirtualContentItem
    {

        /// <summary>
        /// Receives the clicked gift and the world position of the fbCoin image.
        /// </summary>
        public delegate void CollectButtonClicked(GiftDataModel data, Vector3 pos);
        public delegate void ConnectFaceBookClicked();
        public delegate void ElementInvisible(Transform t);
        public GameObject enableFaceBookPanel;
        public GameObject enableItem;
        public GameObject enableItemText;
        public GameObject enableItemFX;

        [SerializeField]
        protected GameObject _mainPanel;

        public TMP_Text facebookText;
        public TMP_Text facebookRewardAmount;
        public TMP_Text rewardAmount;
        public Button claimButton;
        public GameObject buttonVisual;
        public TMP_Text expiredText;

        public Animator _animator;
        private AnimatorManager _animManager;

        public TmpCreditsTextFormatter     fbpAwardAmount;
        public Image fbCoin;
        public Image rewardIcon;
        public Image rewardFlyIcon;
        public Image msgIcon;
        public TMP_Text msgText;
        public TmpCreditsTextFormatter msgAwardAmount;

        private GiftDataModel _gift;

        public CollectButtonClicked     onCollectButtonClicked;
        public ConnectFaceBookClicked   onConnectToFaceBookClicked;

        public ElementInvisible         OnElementInvisible;

        private string _bundleName;
        private string _spriteName;

        /// <summary>
        /// Set true by OnClaimComplete and cleared again by SetMessage and UpdateDisplay.
        /// </summary>
        private bool   _isMarked;
        /// <summary>
        /// Stays false until OnResourcesLoaded; until then SetMessage and LoadSprite only record
        /// data and touch no widgets.
        /// </summary>
        private bool   _resourcesLoaded;
        /// <summary>
        /// True from an accepted collect click until OnClaimComplete; while it is set, SetMessage
        /// returns without changing anything.
        /// </summary>
        private bool   _isAnimating;
        /// <summary>
        /// Blocks a second collect click on the same gift until SetMessage resets it.
        /// </summary>
        private bool   _isClaimed;

        protected override void ManagedAwake()
        {
            base.ManagedAwake();

            // The animator wrapper is created here, so methods that use _animManager must not run
            // before ManagedAwake.
            _animManager = new AnimatorManager(_animator);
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

        protected override void OnResourcesLoaded()
        {
            _resourcesLoaded = true;
            // Applies any gift that was passed to SetMessage earlier, since UpdateDisplay was
            // skipped while resources were not yet loaded.
            SetMessage(_gift);
        }

        public void PlayStartAnim()
        {
            if (_mainPanel != null && _mainPanel.activeSelf)
            {
                // A refresh count of 0 or 1 fires the tAppear trigger; at 2 or more the row goes
                // straight to bShow without the appear animation.
                if (GiftCenterPopup.giftRefreshCount <= 1)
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

        public void SetMessage(GiftDataModel gift)
        {
            // The new gift is dropped, not queued, so a claim in progress keeps its content until
            // it completes.
            if (_isAnimating == true)
            {
                return;
            }

            _isClaimed = false;
            IsMarked = false;

            _gift = gift;

            if (_resourcesLoaded)
            {
                // Animator parameters are only reset while the object is active in the hierarchy.
                if (gameObject.activeInHierarchy)
                {
                    _animManager.SetParameter("bClaim", false);
                    _animManager.SetParameter("bExpired", false);
                }

                UpdateDisplay();
            }
        }

        public GiftDataModel GetMessage()
        {
            return _gift;
        }

        private void UpdateDisplay()
        {
            enableFaceBookPanel.SetActive(false);
            _isMarked = false;

            if (_gift == null)
            {
                SetItemVisible(false);
                claimButton.interactable = false;
                return;
            }

            if (_gift.IsFaceBookLoginButton)
            {
                SetItemVisible(false);
                claimButton.interactable = true;
                enableFaceBookPanel.SetActive(true);

                GiftingModel giftModel = GiftingModel.Instance;

                // A flag below 1 shows the reward offer with its coin amount; otherwise only the
                // plain connect text appears and the coin is hidden.
                if(giftModel.facebookFirstConnectFlag < 1)
                {
                    facebookText.text = "Connect to Facebook and get:";
                    fbCoin.gameObject.SetActive(true);

                    facebookRewardAmount.SetText("+" + StringFormatter.CoinFormat(giftModel.GetFacebookLoginRewardAmount()));
                }
                else
                {
                    facebookText.text = "Connect to Facebook";
                    facebookRewardAmount.SetText(string.Empty);
                    fbCoin.gameObject.SetActive(false);
                    facebookRewardAmount.SetText(string.Empty);
                }
            }
            else
            {

                SetItemVisible(true);
                claimButton.interactable = true;

                FriendDataModel friend = FriendsModel.Instance.getFriend(_gift.senderFacebookId);
                // Unknown senders fall back to "Someone", and each '#' in the message is replaced
                // with it, so "# sent you a gift" becomes "Someone sent you a gift".
                string senderName = (friend != null) ? friend.name : "Someone";

                if (string.IsNullOrEmpty(_gift.message) == false)
                {
                    msgText.text = _gift.message.Replace("#", senderName);
                }

                msgAwardAmount.SetText((long)_gift.RewardAmount);
                // The reward text stays empty when possibleRewards is null, even though
                // msgAwardAmount above is always set.
                rewardAmount.SetText(_gift.possibleRewards != null ? "+" + StringFormatter.CoinFormat(_gift.RewardAmount) : string.Empty);
                // The same icon from the "common" bundle is loaded into all three images.
                fbCoin.sprite = _resourceManager.LoadSprite("common", _gift.RewardIconName);
                rewardIcon.sprite = _resourceManager.LoadSprite("common", _gift.RewardIconName);
                rewardFlyIcon.sprite = _resourceManager.LoadSprite("common", _gift.RewardIconName);

                if (_gift.IsPlayerGiftOrGiftBack)
                {
                    msgIcon.gameObject.SetActive(true);

                    // Player gifts take their interactability from GiftCenter.CanCollectGifts,
                    // overriding the true set above.
                    claimButton.interactable = GiftCenter.CanCollectGifts;

                    // The current UTC time is converted to server time before being compared with
                    // the gift's expiry; a later time sets bExpired.
                    var serverTime = ServerTimeUtil.clientToServerDateTime(DateTime.UtcNow);
                    if (serverTime > _gift.ExpireTime)
                    {
                        _animManager.SetParameter("bExpired", true);
                    }

                    LoadFacebookPicture(_gift.senderFacebookId);
                }
                else
                {
                    // Gifts that are not from a player use the sprite named by the gift's bundle
                    // and asset.
                    LoadSprite(_gift.bundle, _gift.asset);
                }
            }
        }

        private void LoadSprite(string bundleName, string spriteName)
        {
            // The names are recorded even when resources are not yet loaded; the sprite is
            // assigned only once they are.
            _bundleName = bundleName;
            _spriteName = spriteName;

            if (_resourcesLoaded)
            {
                msgIcon.sprite = _resourceManager.LoadSprite(_bundleName, _spriteName);
            }
        }

        private void LoadFacebookPicture(string fbId)
        {
            var friend = FriendsModel.Instance.getFriend(fbId);
            if (friend != null)
            {
                // The gift is captured so the callback can compare references; a texture that
                // arrives after the row has been given a different gift is discarded rather than
                // shown on it.
                GiftDataModel gift = _gift;
                _resourceManager.LoadTexture(friend.pictureUrl, texture =>
                {
                    if (_gift == gift)
                    {
                        OnFriendImageLoaded(texture);
                    }
                });
            }
            else
            {
                // Without a friend record there is no picture URL, so the bundle sprite is used
                // instead.
                LoadSprite(_gift.bundle, _gift.asset);
            }
        }

        private void OnFriendImageLoaded(Texture2D texture)
        {
            // Can't use link operator because it doesn't work nicely with the CLR and IL2CPP compilation targets.
            if (gameObject == null || texture == null || msgIcon == null)
            {
                return;
            }

            // The sprite spans the whole texture, with its pivot at the bottom-left corner.
            msgIcon.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }

        public void PlayClaimAnim()
        {
            _animManager.SetParameter("bClaim", true);
        }

        public void OnCollectButtonClicked()
        {
            if (_gift == null || _isClaimed)
            {
                return;
            }

            _isClaimed = true;

            // Non-player gifts always pass; player gifts pass only while CollectedToday is below
            // MaxCollects. For example, with a limit of 5 and 5 already collected, no sound,
            // animation or event happens, yet _isClaimed stays true, so further clicks are ignored
            // until SetMessage.
            if (!_gift.IsPlayerGiftOrGiftBack || GiftCenter.CollectedToday < GiftCenter.MaxCollects)                
            {
                CYNOVIA.Audio.SoundManager.PlayFromSoundBank("buttonclick");            

                _isAnimating = true;

                _animManager.SetParameter("bClaim", true);

                if (onCollectButtonClicked != null)
                {
                    onCollectButtonClicked(_gift, fbCoin.transform.position);
                }
            }
        }

        /// <summary>
        /// Ends the claim started by OnCollectButtonClicked and lets the list react to the row no
        /// longer showing a gift.
        /// </summary>
        public void OnClaimComplete()
        {
            _isAnimating = false;
            _isMarked = true;

            if (OnElementInvisible != null)
            {
                OnElementInvisible(transform);
            }
        }

        public void OnConnectFacebookButtonClicked()
        {
            if (onConnectToFaceBookClicked != null)
            {
                onConnectToFaceBookClicked();
            }
        }

        /// <summary>
        /// The FX object is switched off in both branches; hiding also closes the Facebook panel.
        /// </summary>
        public void SetItemVisible(bool isVisible)
        {
            if (isVisible)
            {
                enableItem.SetActive(true);
                enableItemText.SetActive(true);
                enableItemFX.SetActive(false);
            }
            else
            {
                enableItem.SetActive(false);
                enableItemText.SetActive(false);
                enableItemFX.SetActive(false);
                enableFaceBookPanel.SetActive(false);
            }
        }
    }
}
