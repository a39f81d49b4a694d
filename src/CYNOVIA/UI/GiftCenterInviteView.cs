/*
 * Shows one selectable friend row, filled from either a Facebook friend or a game friend record;
 * each SetFriend overload clears the field for the other source. The selection state lives in
 * _isOn, seeded from GiftCenter.IsFriendChecked. It is mirrored into the animator's bSelected
 * parameter whenever the object is active, and OnEnable resyncs it after the row was inactive.
 * Toggling refuses a new selection once GiftCenter.CheckedFriends has reached MAX_SENDTO_PER_CALL,
 * and accepted changes are reported through onValueChanged. The default icon shows until the
 * texture for the most recently requested URL arrives.
 */
using CYNOVIA.Audio;
using CYNOVIA.DataModels;
using CYNOVIA.Mail;
using CYNOVIA.ProcessManagement;
using CYNOVIA.UI;

using SyneMex.AnimationManagement;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

using CYNOVIA.Utils;

namespace CYNOVIA.UI
{
	public class GiftCenterInviteView : ManagedMonoBehaviour, IVirtualContentItem
	{
        /// <summary>
        /// Receives the row's friend id and its new selection state.
        /// </summary>
        public delegate void MailCenterFriendValueChanged(string id, bool isChecked);

        public GameObject enableContent;

        public Image friendIcon;
        public TMP_Text friendNameLabel;
        public Sprite defaultIcon;

        public Image                rewardIcon;
        public TMP_Text             rewardAmountLabel;
        
        public Animator _animator;
        private AnimatorManager _animManager;

        private FriendDataModel     _friend;
        private FacebookFriendDataModel _faceBookFriend;
        /// <summary>
        /// Taken from whichever friend was set last; it keeps its previous value when SetFriend
        /// receives null.
        /// </summary>
        private string              _id;
        /// <summary>
        /// The last URL requested, used to reject textures from earlier requests.
        /// </summary>
        private string              _pictureUrl;
        private bool                _isOn;

        public MailCenterFriendValueChanged onValueChanged;

        public FriendDataModel GetFriend()
        {
            return _friend;
        }

        public string GetFriendId() 
        {
            return _id;
        }

        protected override void ManagedAwake()
        {
            base.ManagedAwake();

            _animManager = new AnimatorManager(_animator);
        }

        public void OnEnable()
        {
            // Reapplies the selection, because SetIsOn skips the animator while the object is
            // inactive.
            _animManager.SetParameter("bSelected", _isOn);
        }

        public void SetFriend(FacebookFriendDataModel friend, int rewardAmount)
        {
            _friend = null;
            _faceBookFriend = friend;

            if (_faceBookFriend != null)
            {
                SetItemVisible(true);
                friendNameLabel.text = _faceBookFriend.name;
                
                SetIsOn(GiftCenter.IsFriendChecked(_faceBookFriend.id));

                _id = _faceBookFriend.id;

                // An amount above zero shows the icon with a "+" formatted value; zero or less
                // hides the icon and clears the text.
                if(rewardAmount > 0)
                {
                    rewardIcon.gameObject.SetActive(true);
                    rewardAmountLabel.SetText("+" + StringFormatter.CoinFormat(rewardAmount));
                }
                else
                {
                    rewardIcon.gameObject.SetActive(false);
                    rewardAmountLabel.SetText(string.Empty);
                }

                 LoadFriendPicture(_faceBookFriend.pictureURL);
            }
            else
            {
                friendNameLabel.text = string.Empty;

                SetItemVisible(false);
            }
        }

        public void SetFriend(FriendDataModel friend, int rewardAmount)
        {
            _faceBookFriend = null;
            _friend = friend;

            if (_friend != null)
            {
                SetItemVisible(true);
                friendNameLabel.text = _friend.name;

                SetIsOn(GiftCenter.IsFriendChecked(_friend.id));
                
                _id = _friend.id;

                if (rewardAmount > 0)
                {
                    rewardIcon.gameObject.SetActive(true);
                    rewardAmountLabel.SetText("+" + StringFormatter.CoinFormat(rewardAmount));
                }
                else
                {
                    rewardIcon.gameObject.SetActive(false);
                    rewardAmountLabel.SetText(string.Empty);
                }

                LoadFriendPicture(_friend.pictureUrl);
            }
            else
            {
                friendNameLabel.text = string.Empty;

                SetItemVisible(false);
            }
        }

        private void LoadFriendPicture(string pictureUrl)
        {
            // The default icon is shown at once, so a recycled row never keeps the previous
            // friend's picture while the download runs.
            friendIcon.sprite = defaultIcon;
            _pictureUrl = pictureUrl;
            _resourceManager.LoadTexture(pictureUrl, texture =>
            {
                // If SetFriend is called for friend A and then B before A's picture arrives, A's
                // callback sees B's URL in _pictureUrl and is ignored.
                if (_pictureUrl == pictureUrl)
                {
                    OnFriendImageLoaded(texture);
                }
            });
        }

        private void OnFriendImageLoaded(Texture2D texture)
        {
            // Can't use link operator because it doesn't work nicely with the CLR and IL2CPP compilation targets.
            if (gameObject == null || friendIcon == null || texture == null)
            {
                return;
            }

            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            friendIcon.sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
        }

        protected override void OnManagedDestroy()
        {
            // Drops listeners when the object is destroyed, so none are called on a destroyed row.
            onValueChanged = null;
        }

        public void SetItemVisible(bool isVisible)
        {
            enableContent.SetActive(isVisible);
        }

        /// <summary>
        /// Does nothing; this row has no start animation.
        /// </summary>
        public void PlayStartAnim()
        {
           
        }

        public bool IsOn()
        {
            return _isOn;
        }

        public void SetIsOn(bool isOn)
        {
            _isOn = isOn;

            // While inactive, only _isOn changes; OnEnable pushes it to the animator later.
            if(gameObject.activeInHierarchy)
            {
                _animManager.SetParameter("bSelected", _isOn);
            }
        }

        public void OnToggleButtonClicked()
        {
            SoundManager.PlayFromSoundBank("buttonclick");
            SetIsOn(!IsOn());

            if (_isOn)
            {
                // The count is checked after the row has turned on; if the limit is already
                // reached, for example 50 checked with a maximum of 50, the row silently switches
                // back off and no event is raised.
                if(GiftCenter.CheckedFriends.Count >= GiftCenter.MAX_SENDTO_PER_CALL)
                {
                    SetIsOn(false);
                }
                else if(onValueChanged != null)
                {
                    onValueChanged(_id, _isOn);
                }
            }
            else if(onValueChanged != null)
            {
                onValueChanged(_id, _isOn);
            }
        }
	}
}
