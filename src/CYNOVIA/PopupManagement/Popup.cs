/*
 * Base behaviour for popups, built on the managed lifecycle: it seals the managed hooks and
 * exposes empty virtual Popup hooks for subclasses. After awake it waits for the popup manager's
 * initialize event, takes the popup name, expiry time, custom parameters and close listener from
 * it, and then stops listening. On enable it lifts its own cameras above every other camera. On
 * destroy it tells close listeners the popup's name and removes the pending expiry call.
 */
using System;
using SyneMex;
using SyneMex.Events;
using UnityEngine;

using CYNOVIA.Audio;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.PopupManagement
{
	public class Popup : ManagedMonoBehaviour, IPopup 
	{
		const string EXPIRE_TIME_ID = "expireTimeId";

		[Space(15)]
		[SerializeField]			private Camera[] _cameras;

		private string _popupName;
		private Action<string> _onCloseEvent;

		[Header("Audio Overrides")]
		[SerializeField]			private bool _duckMusicOnAppear;
		[SerializeField]			private AudioClip _sndOpenUI;
		[SerializeField]			private AudioClip _sndCloseUI;
		[SerializeField]			private AudioClip _sndButtonClick;
		[SerializeField]			private AudioClip _music;

		public AudioClip Music
		{
			get { return _music; }
		}

		#region PUBLIC_METHODS
		public void AddOnCloseListener( Action<string> listener )
		{
			_onCloseEvent += listener;
		}

		public void RemoveOnCloseListener( Action<string> listener )
		{
			_onCloseEvent -= listener;
		}


		public virtual void OnPopupShowComplete()
		{}
		#endregion

		#region MANAGED_METHODS
		/// <summary>
		/// Sealed so subclasses cannot skip the event subscription; they put their setup in
		/// PopupAwake instead.
		/// </summary>
		protected sealed override void ManagedAwake()
		{
			//Important that this is the last subscriber to this event so that the popup has access to all other data if data is handled from manager. 
			EventManager.StartListening( PopupManager.INITIALIZE_POPUP_EVENT, InitializePopup );

			PopupAwake();
		}

		protected sealed override void ManagedStart()
		{
			PopupStart();

			if ( _duckMusicOnAppear )
			{
				SoundManager.DuckMusic();
			}
			OnPopupMusicBegin();
		}

		protected sealed override void OnManagedEnable()
		{
			// Finds the highest depth among the active cameras, then stacks this popup's cameras
			// above it in array order. With other depths 0, 2 and 5, two popup cameras get 6 and
			// 7. topDepth starts at 0, so if every depth is negative the first camera gets 1.
			var camList = Camera.allCameras;
			float topDepth = 0;
			foreach( Camera c in camList )
			{
				if (PopupManager.UseIgnoreDepthFilter && c.tag == "IgnoreDepth")
				{
					continue;
				}

				if( c.depth > topDepth )
				{
					topDepth = c.depth;
				}
			}

			foreach( Camera c in _cameras )
			{
				if (PopupManager.UseIgnoreDepthFilter && c.tag == "IgnoreDepth")
				{
					continue;
				}

				topDepth++;
				c.depth = topDepth;
			}

			OnPopupEnable();
		}

		protected sealed override void OnManagedDisable()
		{
			if ( _duckMusicOnAppear )
			{
				SoundManager.UnDuckMusic();
			}

			OnPopupDisable();
		}

		protected sealed override void OnManagedDestroy()
		{
			// Listeners get the name that InitializePopup stored, so a popup destroyed before
			// initialization passes null.
			if( _onCloseEvent != null && _onCloseEvent.GetInvocationList().Length > 0 )
			{
				_onCloseEvent(_popupName);
				Delegate.RemoveAll( _onCloseEvent, _onCloseEvent );
			}

			RemoveProcess( EXPIRE_TIME_ID );

			OnPopupDestroy();
		}
		#endregion

		#region PROTECTED_METHODS
		protected virtual void SetPopupParams( object[] paramList )
		{}

		protected virtual void PopupAwake()
		{}

		protected virtual void PopupStart()
		{}

		protected virtual void OnPopupEnable()
		{}

		protected virtual void OnPopupDisable()
		{}

		/// <summary>
		/// Overrides should call base, or override music started in OnPopupMusicBegin keeps playing
		/// after the popup closes.
		/// </summary>
		protected virtual void OnPopupDestroy()
		{
			if ( _music != null )
			{
				SoundManager.StopOverrideMusic();
			}
		}

		protected void PlayButtonClickSound()
		{
			if ( _sndButtonClick != null )
			{
				SoundManager.PlaySound( _sndButtonClick );
			}
			else
			{
				SoundManager.PlayFromSoundBank( "buttonclick" );
			}
		}

		protected virtual void OnPopupSoundOpen()
		{
			if ( _sndOpenUI != null )
			{
				SoundManager.PlaySound( _sndOpenUI );
			}
			else
			{
				SoundManager.PlayFromSoundBank( "openui" );
			}
		}

		protected virtual void OnPopupSoundClose()
		{
			if ( _sndCloseUI != null )
			{
				SoundManager.PlaySound( _sndCloseUI );
			}
			else
			{
				SoundManager.PlayFromSoundBank( "closeui" );
			}
		}

		protected virtual void OnPopupMusicBegin()
		{
			if ( _music != null )
			{
				SoundManager.PlayOverrideMusic( _music );
			}
		}

		public void OnCloseButtonClicked()
		{
			PlayButtonClickSound();
			OnPopupCloseButtonClicked();
		}

		protected virtual void OnPopupCloseButtonClicked()
		{}
		
		protected virtual void OnExpireTimeClose() 
		{}
		#endregion

		#region PRIVATE_METHODS
		/// <summary>
		/// paramList holds, in order: name (string), expiry time (int), popup parameters
		/// (object[]), close listener (Action&lt;string&gt;). A wrong type throws at its cast.
		/// </summary>
		private void InitializePopup(object[] paramList)
		{
			// Unsubscribing first means only the first initialize event after awake configures
			// this popup.
			EventManager.StopListening( PopupManager.INITIALIZE_POPUP_EVENT, InitializePopup );	

			_popupName = (string)paramList[0];

			int expireTime = (int)paramList[1];

			SetPopupParams((object[])paramList[2]);

			AddOnCloseListener( (Action<string>)paramList[3] );

			// Zero or a negative value means the popup never closes on its own.
			if( expireTime > 0 )
			{
				AddDelayCall( EXPIRE_TIME_ID, expireTime, OnExpireTimeClose );
			}

			Animator popupAnim = GetComponent<Animator>();
			if(popupAnim != null)
			{
				// Evaluates the animator once with no time passing, so its first state is applied
				// right away.
				popupAnim.Update(0);
			}
		} 
		#endregion
	}
}
