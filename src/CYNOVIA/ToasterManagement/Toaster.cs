/*
 * Unity component for one on-screen toast message. Initialize fills it from ToasterData and shows
 * it, and for a positive display time it schedules CloseToaster. Closing cancels that scheduled
 * call, hides the toast, notifies close listeners once with the toaster name, and destroys the
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SyneMex.AnimationManagement;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.ToasterManagement
{
	public class Toaster : ManagedMonoBehaviour, IToaster
	{	
		[SerializeField] private TextMeshProUGUI _bodyText;
		
		[SerializeField] private Animator _animator;
		
		[SerializeField] private Image _screenBlocker;

		private string _toasterName;
		
		private AnimatorManager _animatorManager;

		private Action<string> _onCloseEvent;
		
		private const string DISPLAY_TIME_ID = "displayTimeId";
		
		public void Initialize(ToasterData data)
		{
			_toasterName = data.name;

			_screenBlocker.enabled = data.blockScreen;
			
			_bodyText.text = data.bodyText;

			_animatorManager = new AnimatorManager(_animator);
			
			if (data.displayTimeInSeconds > 0)
				AddDelayCall(DISPLAY_TIME_ID, data.displayTimeInSeconds, CloseToaster);
			
			_animatorManager.SetParameter("bShow", true);
		}

		public void AddOnCloseListener(Action<string> listener)
		{
			_onCloseEvent += listener;
		}
		
		public void RemoveOnCloseListener(Action<string> listener)
		{
			_onCloseEvent -= listener;
		}

		public void CloseToaster()
		{
			// Cancels the timed close so it cannot fire again after a manual close.
			RemoveProcess(DISPLAY_TIME_ID);

			_animatorManager.SetParameter("bShow", false);
			
			OnCloseAnimationComplete();
		}


		public void OnCloseAnimationComplete()
		{
			// Listeners are cleared after the call so a second close notifies nobody; Unity's bool
			// check on this skips Destroy for an object already destroyed.
			if (_onCloseEvent != null && _onCloseEvent.GetInvocationList().Length > 0)
			{
				_onCloseEvent(_toasterName);
				_onCloseEvent = null;
			}
			if (this && gameObject != null)
			{
				Destroy(gameObject);
			}
		}
	}
}
