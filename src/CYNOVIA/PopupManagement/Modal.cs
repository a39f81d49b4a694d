/*
 * Fades the images of a full-screen blocker between a faded-out and a faded-in colour, and lifts
 * its own cameras above the rest of the scene. FadeIn and FadeOut reset the timer and turn on
 * managed updates. ManagedUpdate then blends the colours each frame and turns updates off once the
 * fade time has passed. During an unfinished FTUE stage, that stage's flags decide whether a fade
 * animates or the colour is set at once.
 */
using UnityEngine;
using UnityEngine.UI;

using SyneMex;
using SyneMex.Events;

using CYNOVIA.DataModels;
using CYNOVIA.FTUE;
using CYNOVIA.ProcessManagement;
using CYNOVIA.UI;

namespace CYNOVIA.PopupManagement
{
	public class Modal : ManagedMonoBehaviour 
	{
		public const string FADE_OUT 				= "fadeOut";
		public const string FADE_IN 				= "fadeIn";

		[SerializeField]			protected Camera[] _cameras;

		[SerializeField]			private float _fadeTime;
		[SerializeField]			private bool _fadeIn;
		[SerializeField]			protected Image[] _blockerImages;

		[SerializeField]			private Color _fadeOutColor;
		[SerializeField]			private Color _fadeInColor;

		private float _fadeTimer;
		private float _oldFadeTime;

		protected override void OnManagedEnable()
		{
			EventManager.StartListening( Modal.FADE_IN,				FadeIn );
			EventManager.StartListening( Modal.FADE_OUT,			FadeOut );
		}

		protected override void OnManagedDisable()
		{
			EventManager.StopListening( Modal.FADE_IN,				FadeIn );
			EventManager.StopListening( Modal.FADE_OUT,				FadeOut );
		}

		protected override void ManagedAwake()
		{
			var camList = Camera.allCameras;
			float topDepth = 0;
			// Finds the highest depth among all cameras, skipping those tagged IgnoreDepth while
			// the filter is on. With cameras at 0, 2 and 5, this modal's cameras get depth 6. If
			// every counted camera is below zero they get 1, because topDepth starts at 0.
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

			for ( int c = 0; c < _cameras.Length; c++ )
			{
				_cameras [c].depth = topDepth + 1;
			}

			_oldFadeTime = _fadeTime;
		}

		public override void ManagedUpdate()
		{
			_fadeTimer += Time.deltaTime;

			if( _fadeTimer > _fadeTime )
			{
				if(_fadeIn)
				{
					for( int i = 0; i < _blockerImages.Length; i++ )
					{
						_blockerImages[i].material.color = _fadeInColor;
					}
				}
				else
				{
					for( int i = 0; i < _blockerImages.Length; i++ )
					{
						_blockerImages[i].material.color = _fadeOutColor;
					}

					// The && pairs bind first, so click-through holes are disabled either during
					// an unfinished FTUE stage or whenever the generic tutorial popup is active.
					if(FTUEManager.IsActive && !FTUEManager.IsCurrentStageFinished || GenericTutorialPopup.IsActive)
					{
						EventManager.TriggerEvent( "disableClickthroughHoles" );
					}
				}

				DisableUpdate();
			}
			else
			{
				// t runs from 0 to 1 over the fade; with a 0.5 second fade and 0.25 seconds
				// elapsed, the colour sits halfway between the two.
				float t = _fadeTimer / _fadeTime;
				if(_fadeIn)
				{
					for( int i = 0; i < _blockerImages.Length; i++ )
					{
						_blockerImages[i].material.color = Color.Lerp( _fadeOutColor, _fadeInColor, t );
					}
				}
				else
				{
					for( int i = 0; i < _blockerImages.Length; i++ )
					{
						_blockerImages[i].material.color = Color.Lerp( _fadeInColor, _fadeOutColor, t );
					}
				}
			}
		}

		public void FadeIn()
		{
			// When the current unfinished FTUE stage does not use a modal fade-in, the colour is
			// set at once and no update runs.
			if( FTUEManager.IsActive && !FTUEManager.CurrentStage.useModalFadeIn && !FTUEManager.IsCurrentStageFinished )
			{
				for( int i = 0; i < _blockerImages.Length; i++ )
				{
					_blockerImages[i].material.color = _fadeInColor;
				}
			}
			else if( !_fadeIn )
			{
				// During an unfinished FTUE stage the fade is forced to one second, and the
				// previous value is saved for FadeOut to restore.
				if( FTUEManager.IsActive && !FTUEManager.IsCurrentStageFinished )
				{
					_oldFadeTime = _fadeTime;
					_fadeTime = 1;
				}

				for( int i = 0; i < _blockerImages.Length; i++ )
				{
					_blockerImages[i].material.color = _fadeOutColor;
				}

				_fadeIn = true;
				_fadeTimer = 0;

				EnableUpdate();
			}
		}

		public void ImmediateDisplay()
		{
			// A nested modal normally appears at once, but an FTUE stage that asks for a modal
			// fade-in still gets the animated fade.
			if(FTUEManager.IsActive && FTUEManager.CurrentStage.useModalFadeIn && !FTUEManager.IsCurrentStageFinished)
			{
				FadeIn();
			}
			else
			{
				for( int i = 0; i < _blockerImages.Length; i++ )
				{
					_blockerImages[i].material.color = _fadeInColor;
				}

				DisableUpdate();
			}
		}

		public void FadeOut()
		{
			if( FTUEManager.IsActive && !FTUEManager.CurrentStage.useModalFadeOut && !FTUEManager.IsCurrentStageFinished )
			{
				for( int i = 0; i < _blockerImages.Length; i++ )
				{
					_blockerImages[i].material.color = _fadeOutColor;
				}
			}
			else
			{
				if(FTUEManager.IsActive)
				{
					_fadeTime = _oldFadeTime;
				}

				for( int i = 0; i < _blockerImages.Length; i++ )
				{
					_blockerImages[i].material.color = _fadeInColor;
				}

				_fadeIn = false;
				_fadeTimer = 0;
				
				EnableUpdate();
			}
		}
	}
}
