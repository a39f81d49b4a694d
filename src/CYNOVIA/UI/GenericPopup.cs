/*
 * Generic dialog configured by position in paramList: 0 title, 1 body, 2 body style, 3 No label, 4
 * No callback, 5 No visible, 6 Yes label, 7 Yes callback, 8 Yes visible, 9 close callback, 10
 * close visible, 11 close on click. An index is applied only when the list reaches it; anything
 * left unset keeps its prefab state. Each button handler runs its callback and destroys the popup
 * only when index 11 was true.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CYNOVIA.PopupManagement;
using SyneMex.AnimationManagement;

namespace CYNOVIA.UI
{
	public class GenericPopup : Popup
	{
		[SerializeField] private TextMeshProUGUI _title;
		[SerializeField] private TextMeshProUGUI _body;
		/// <summary>
		/// This is the legacy Text alternative to _body; paramList[2] picks which one is shown.
		/// </summary>
		[SerializeField] private Text _bodyReg;
		[SerializeField] private Button _noButton;
		[SerializeField] private TextMeshProUGUI _noButtonActiveText;
		[SerializeField] private TextMeshProUGUI _noButtonDisabledText;
		[SerializeField] private Button _yesButton;
		[SerializeField] private TextMeshProUGUI _yesButtonActiveText;
		[SerializeField] private TextMeshProUGUI _yesButtonDisabledText;
		[SerializeField] private Button _closeButton;
		[SerializeField] private Animator _animator;

		private Action _noButtonCallback;
		private Action _yesButtonCallback;
		private Action _closeButtonCallback;
		/// <summary>
		/// When false, the buttons leave the popup open, and removing it is up to the callback or
		/// the caller.
		/// </summary>
		private bool _closeOnButtonClick = false;
		private AnimatorManager _animatorManager;

		protected override void PopupAwake()
		{
			_animatorManager = new AnimatorManager( _animator );
			_animatorManager.SetParameter( "bShow", true );
		}

		protected override void SetPopupParams( object[] paramList )
		{
			// A null paramList throws here.
			int length = paramList.Length;
			if ( length > 0 )
			{
				_title.text = ( string )paramList[ 0 ];
			}
			// The body text is applied only when index 2 is also given; with a length of 2, index
			// 1 is ignored.
			if ( length > 2 )
			{
                // True fills the legacy Text and hides the TMP body; false does the reverse.
                if ( ( bool )paramList[ 2 ] )
                {
                    _body.gameObject.SetActive(false);
                    _bodyReg.text = (string)paramList[1];
                }
                else
                {
                    _bodyReg.gameObject.SetActive(false);
                    _body.text = (string)paramList[1];
                }
			}
			// The label fields are optional, and unassigned ones are skipped; the active and
			// disabled labels get the same text, so the button reads the same in either state.
			if ( length > 3 && _noButtonActiveText )
			{
				_noButtonActiveText.text = ( string )paramList[ 3 ];
			}
			if ( length > 3 && _noButtonDisabledText )
			{
				_noButtonDisabledText.text = ( string )paramList[ 3 ];
			}
			if ( length > 4 )
			{
				// Each callback and flag slot must hold the matching type, or the cast throws.
				_noButtonCallback = ( Action )paramList[ 4 ];
			}
			if ( length > 5 )
			{
				_noButton.gameObject.SetActive( ( bool )paramList[ 5 ] );
			}
			if ( length > 6 && _yesButtonActiveText )
			{
				_yesButtonActiveText.text = ( string )paramList[ 6 ];
			}
			if ( length > 6 && _yesButtonDisabledText )
			{
				_yesButtonDisabledText.text = ( string )paramList[ 6 ];
			}
			if ( length > 7 )
			{
				_yesButtonCallback = ( Action )paramList[ 7 ];
			}
			if ( length > 8 )
			{
				_yesButton.gameObject.SetActive( ( bool )paramList[ 8 ] );
			}
			if ( length > 9 )
			{
				_closeButtonCallback = ( Action )paramList[ 9 ];
			}
			if ( length > 10 )
			{
				_closeButton.gameObject.SetActive( ( bool )paramList[ 10 ] );
			}
			if ( length > 11 )
			{
				_closeOnButtonClick = ( bool )paramList[ 11 ];
			}
		}

		public void OnNoClick()
		{
			if ( _noButtonCallback != null && _noButtonCallback.GetInvocationList().Length > 0 )
			{
				_noButtonCallback();
			}
			if ( _closeOnButtonClick )
			{
				// The popup is destroyed after the callback, so the callback runs while the popup
				// still exists.
				Destroy( gameObject );
			}
		}

		public void OnYesClick()
		{
			if ( _yesButtonCallback != null && _yesButtonCallback.GetInvocationList().Length > 0 )
			{
				_yesButtonCallback();
			}
			if ( _closeOnButtonClick )
			{
				Destroy( gameObject );
			}
		}

		public void OnCloseClick()
		{
			if ( _closeButtonCallback != null && _closeButtonCallback.GetInvocationList().Length > 0 )
			{
				_closeButtonCallback();
			}
			if ( _closeOnButtonClick )
			{
				Destroy( gameObject );
			}
		}
	}
}
