/*
 * A popup that fills its input fields with preset feed-post values when it starts. If the user is
 * logged in to Facebook, a click posts the description and picture URL and starts hiding the
 * popup. The showParam flag drives showing and hiding, and the object is destroyed once the close
 * animation completes.
 */
using Facebook.Unity;
using SyneMex.Events;
using SyneMex.ServerComs.Models;
using UnityEngine;
using UnityEngine.UI;
using CYNOVIA.Utils;
using CYNOVIA.Facebook;
using CYNOVIA.Models;
using CYNOVIA.FTUE;
using CYNOVIA.PopupManagement;

namespace  CYNOVIA.UI {
public class ShareExperimentalPopup : Popup {
	// Input fields
		public InputField link;
		public InputField linkName;
		public InputField caption;
		public InputField desc;
		public InputField picUrl;
		public InputField mediaSource;

		// Anim
		public AnimatorParameter showParam;

		protected override void PopupStart()
        {

			showParam.Bool = true;

		link.text = "https://apps.facebook.com/example-slots/";
		linkName.text = "Name Of The Thing;";
		caption.text = "Oh Caption My Caption";
		desc.text = "We describe the universe with words, because describing it with chocolate would be fattening.";
		picUrl.text = "http://i.imgur.com/wzObhpw.jpg";
		mediaSource.text = "https://giphy.com/gifs/l0IycI0rreFNQwmSQ/html5";
		
        }

		/// <summary>
		/// Does nothing unless logged in. Only desc and picUrl are sent; the other fields are
		/// display only.
		/// </summary>
		public void OnClickButton () {
			if (FacebookManager.IsLoggedIn()) {
				FacebookManager.FeedPost(desc.text, picUrl.text);
				showParam.Bool = false;
				}
		}

	private void ShareResult(IShareResult result){
	Debug.Log( "RawResult: " +  result.RawResult);
	}

		/// <summary>
		/// Fades the modal background and clears showParam to start the hide animation.
		/// </summary>
		protected override void OnPopupCloseButtonClicked()
        {
            PopupManager.FadeModal();
            showParam.Bool = false;
        }

        private void OnCloseAnimationComplete()
        {
            Destroy(gameObject);
        }
}
}
