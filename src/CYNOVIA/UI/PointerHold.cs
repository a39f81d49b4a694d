/*
 * Turns a press-and-hold on a UI element into one or more hold events. A pointer-down starts a
 * timer, and ManagedUpdate adds frame time to it while the pointer stays down. When the timer
 * reaches the hold threshold, ManagedUpdate invokes the hold event, and it can repeat that event
 * on an interval. Pointer-up, pointer-exit and a single non-repeating fire all end the hold
 * through Cleanup, which also stops the effect and may send a build-up-end event.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.UI
{
	public class PointerHold : ManagedMonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
	{
		[SerializeField]
		protected float _holdThreshold;
		[SerializeField]
		protected float _repeatTiming;
		[Tooltip("Optional Button reference to handle state updates due to pointer events")]
		[SerializeField]
		protected Button _button;
		[SerializeField]
		protected UnityEvent _onHoldThresholdEvent;
		[SerializeField]
		protected ParticleSystem _onHoldEffect;
		[SerializeField]
		protected bool _soundEventOnHold;
		
		private bool _isPointerDown;
		private float _pointerDownCount;
		private float _startBuildUpSndThreshold = 0.15f;
		private bool _buildUpSndStarted;
		private bool _autoTriggered;

		public UnityEvent OnHoldThresholdEvent { get{ return _onHoldThresholdEvent; } }

		public void OnPointerDown(PointerEventData a_eventData){
			// Cleanup runs before the flag is cleared, so it still sees the previous press's
			// trigger state.
			Cleanup();
			_autoTriggered = false;
			_isPointerDown = true;
            if (_onHoldEffect != null)
            {
                _onHoldEffect.Play();
            }
		}

		public void OnPointerUp(PointerEventData a_eventData){
			Cleanup();
		}

		public void OnPointerExit(PointerEventData a_eventData){
			Cleanup();
			if(_button != null){
				// Forwards the release so the optional Button leaves its pressed state when the
				// pointer slides off.
				_button.OnPointerUp(a_eventData);
			}
		}

		public override void ManagedUpdate(){
			if(_isPointerDown){
				_pointerDownCount += Time.deltaTime;
				// The build-up-begin event is sent once per press, after 0.15 seconds of holding.
				if(_soundEventOnHold && !_buildUpSndStarted && _pointerDownCount >= _startBuildUpSndThreshold){
					_buildUpSndStarted = true;
					SyneMex.Events.EventManager.TriggerEvent("slotGameAutoSpinBuildUpBegin");
				}
				
				if(_pointerDownCount >= _holdThreshold){
					OnHoldThreshold();
					if(_repeatTiming > 0){
						// With a threshold of 1 and a repeat timing of 0.25, the count drops to
						// 0.75 after the first fire, so the event fires every 0.25 seconds after
						// the first second.
						_pointerDownCount -= _repeatTiming;
					}else{
						Cleanup();
					}
				}
			}
		}

		public void OnHoldThreshold(){
			_autoTriggered = true;
			_onHoldThresholdEvent.Invoke();
		}

		private void Cleanup(){
			_isPointerDown = false;
			_pointerDownCount = 0;
			_buildUpSndStarted = false;
			// The end event is skipped once the hold has fired.
			if(!_autoTriggered){
				SyneMex.Events.EventManager.TriggerEvent("slotGameAutoSpinBuildUpEnd");
			}
            if (_onHoldEffect != null)
            {
                _onHoldEffect.Stop();
            }
		}
	}
}
