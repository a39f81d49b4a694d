/*
 * Moves the attached camera from a configured start point to a goal position, driven by two
 * events. The prepare event sets the start position, stores the goal and resets the timers. The
 * start event only turns on per-frame updates, so prepare must come first. Without a scroll
 * request, every axis eases from start to goal over the zoom time. With one, the camera first
 * zooms in y and z only, then scrolls x along a second curve while the zoom finishes. Either way
 * it raises a completion event and stops updating.
 */
using CYNOVIA.ProcessManagement;
using CYNOVIA.Utils;
using UnityEngine;

namespace CYNOVIA.UI
{
	public class CameraFlyIn : ManagedMonoBehaviour
	{
		public const string PREPARE_FOR_FLY_IN = "prepareForFlyIn";
		public const string START_CAMERA_FLY_IN = "startCameraFlyIn";
		public const string CAMERA_FLY_IN_COMPLETE_EVENT = "cameraFlyInCompleteEvent";

		[Space(15f)]
		[Header("Camera Starting Position")]
		[SerializeField]
		private float _cameraYStartingPosition;
		[SerializeField]
		private float _cameraZStartingPosition;

		[Space(15f)]
		[Header("Zoom In Data")]
		[SerializeField]
		private float _cameraZoomInTime;
		[SerializeField]
		private AnimationCurve _zoomEasingCurve;

		[Space(15f)]
		[Header("Scroll Data")]
		[SerializeField]
		[Range(0f, 1f)]
		private float _scrollStartPercentage;
		[SerializeField]
		private float _cameraScrollTime;
		[SerializeField]
		private AnimationCurve _scrollEasingCurve;

		/// <summary>
		/// _initialGoal is the goal's y and z at the start x, so the first stage zooms with no
		/// sideways movement; _scrollStartingPosition records where x is when the scroll stage
		/// begins.
		/// </summary>
		private Vector3 _flyInStartingPosition;
		private Vector3 _scrollStartingPosition;
		private Vector3 _goal;
		private Vector3 _initialGoal;

		private bool _scrollRequested;

		private float _flyInTimer;
		private float _scrollTimer;

		private bool _initialFlyInStage;

		protected override void OnManagedEnable()
		{
			SyneMex.Events.EventManager.StartListening(PREPARE_FOR_FLY_IN, PrepareCamera);
			SyneMex.Events.EventManager.StartListening(START_CAMERA_FLY_IN, StartFlyIn);
		}

		protected override void OnManagedDisable()
		{
			SyneMex.Events.EventManager.StopListening(PREPARE_FOR_FLY_IN, PrepareCamera);
			SyneMex.Events.EventManager.StopListening(START_CAMERA_FLY_IN, StartFlyIn);
		}

		/// <summary>
		/// paramList[0] must be a Vector3 goal, and an optional bool at index 1 turns on the
		/// zoom-then-scroll path. The current x is kept, so only y and z jump to the configured
		/// start values.
		/// </summary>
		private void PrepareCamera(object[] paramList)
		{
			_flyInStartingPosition = new Vector3(transform.position.x, _cameraYStartingPosition, _cameraZStartingPosition);

			_goal = (Vector3)paramList[0];

			if (paramList.Length > 1)
			{
				_scrollRequested = (bool)paramList[1];
				_scrollTimer = 0f;

				_initialGoal = new Vector3(_flyInStartingPosition.x, _goal.y, _goal.z);

				_initialFlyInStage = true;
			}

			transform.position = _flyInStartingPosition;
			_flyInTimer = 0f;
		}

		private void StartFlyIn()
		{
			EnableUpdate();
		}

		private void OnMovementComplete()
		{
			_initialFlyInStage = false;
			_scrollRequested = false;
			SyneMex.Events.EventManager.TriggerEvent(CAMERA_FLY_IN_COMPLETE_EVENT);
		}

		public override void ManagedUpdate()
		{
			// First stage runs until the timer reaches the scroll start fraction of the zoom time.
			// With a 2 s zoom and 0.5, it runs for 1 s, feeding the zoom curve inputs from 0 to
			// 0.5.
			if (_initialFlyInStage)
			{
				_flyInTimer += Time.deltaTime;

				if (_flyInTimer < _cameraZoomInTime * _scrollStartPercentage)
				{
					float percentage = _zoomEasingCurve.Evaluate(_flyInTimer / _cameraZoomInTime);

					transform.position = Vector3.Lerp(_flyInStartingPosition, _initialGoal, percentage);
				}
				else
				{
					// This frame doesn't move the camera. It records the x the scroll starts from
					// and hands over to the scroll stage on the next frame.
					_scrollStartingPosition = transform.position;
					_initialFlyInStage = false;
				}
			}
			else
			{
				// In the scroll stage only _scrollTimer decides completion, so if the scroll time
				// ends before the zoom time, y and z stop wherever they are.
				if (_scrollRequested)
				{
					_scrollTimer += Time.deltaTime;

					if (_scrollTimer < _cameraScrollTime)
					{
						_flyInTimer += Time.deltaTime;

						float xPos;
						float yPos;
						float zPos;

						// Once the zoom time has passed, y and z hold their current values while x
						// keeps scrolling.
						if (_flyInTimer < _cameraZoomInTime)
						{
							float percentage = _zoomEasingCurve.Evaluate(_flyInTimer / _cameraZoomInTime);

							yPos = Mathf.Lerp(_flyInStartingPosition.y, _goal.y, percentage);
							zPos = Mathf.Lerp(_flyInStartingPosition.z, _goal.z, percentage);
						}
						else
						{
							yPos = transform.position.y;
							zPos = transform.position.z;
						}

						float xPercentage = _scrollEasingCurve.Evaluate(_scrollTimer / _cameraScrollTime);

						xPos = Mathf.Lerp(_scrollStartingPosition.x, _goal.x, xPercentage);

						transform.position = new Vector3(xPos, yPos, zPos);
					}
					else
					{
						// Completion clears both stage flags and raises the completion event
						// before updates are turned off.
						OnMovementComplete();

						DisableUpdate();
					}
				}
				else
				{
					// With no scroll requested, all three axes ease straight from start to goal
					// over the zoom time.
					_flyInTimer += Time.deltaTime;

					if (_flyInTimer < _cameraZoomInTime)
					{
						float percentage = _zoomEasingCurve.Evaluate(_flyInTimer / _cameraZoomInTime);

						transform.position = Vector3.Lerp(_flyInStartingPosition, _goal, percentage);
					}
					else
					{
						OnMovementComplete();

						DisableUpdate();
					}
				}
			}
		}
	}
}
