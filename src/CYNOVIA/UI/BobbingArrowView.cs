/*
 * Shows one animated arrow on a UI canvas that has its own camera, places it when asked through
 * the event system, and removes it after its hide animation. On enable it builds an
 * AnimatorManager and subscribes to the destroy and set-position events. The set-position event
 * carries ArrowData, a flag for screen-size adjustment and an optional offset, and only the first
 * such event is applied. The destroy event only clears "bShow". OnAnimationComplete then marks the
 * current arrow as not shown and destroys the object. ManagedAwake lifts the arrow camera above
 * every camera found at that moment.
 */
using CYNOVIA.ProcessManagement;
using SyneMex.Events;
using SyneMex.AnimationManagement;
using UnityEngine;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
    public class BobbingArrowView : ManagedMonoBehaviour
    {
        public const string DESTROY_EVENT = "destroyArrowEvent";
        public const string SET_POSITION_EVENT = "setPositionEvent";

        private const float REFERENCE_WIDTH = 16f;
        private const float REFERENCE_HEIGHT = 9f;
        private const float X_OFFSET = 30f;

        private const float ASPECT_MODIFIER_THRESHOLD = .4f;
        private const float ASPECT_THRESHOLD = 1.5f;

        [SerializeField]
        private Camera _camera;
        [SerializeField]
        private CanvasScaler _canvasScaler;
        [SerializeField]
        private RectTransform _arrowTransform;
        [SerializeField]
        private RectTransform _subArrowTransform;
        [SerializeField]
        private Animator _animator;

        private ArrowData _arrowData;
        private bool _positionSet;

        private AnimatorManager _animatorManager;

        /// <summary>
        /// Takes the largest depth among Camera.allCameras and sets this camera one higher, so the
        /// arrow draws on top. The search starts from 0, so negative depths count as 0. For
        /// example, depths -1 and 2 give 3, and depths -3 and -1 give 1. This camera is in the list
        /// too, so if it is already highest it still rises by one.
        /// </summary>
        protected sealed override void ManagedAwake()
        {
            var cameras = Camera.allCameras;
            var highestCameraDepth = 0f;
            foreach (var cam in cameras)
            {
                if (cam.depth > highestCameraDepth)
                {
                    highestCameraDepth = cam.depth;
                }
            }
            highestCameraDepth++;

            _camera.depth = highestCameraDepth;
        }

        protected override void OnManagedEnable()
        {
            // The manager is rebuilt on every enable. SetPosition and OnDestroyArrow both use it,
            // so they need the object to have been enabled first.
            _animatorManager = new AnimatorManager(_animator);

            EventManager.StartListening(DESTROY_EVENT, OnDestroyArrow);
            EventManager.StartListening(SET_POSITION_EVENT, SetPosition);
        }

        protected override void OnManagedDisable()
        {
            EventManager.StopListening(DESTROY_EVENT, OnDestroyArrow);
            EventManager.StopListening(SET_POSITION_EVENT, SetPosition);
        }

        protected override void ManagedStart()
        {
            // Evaluates the animator with zero elapsed time, so its initial state is applied at
            // start instead of on the first frame.
            if (_animator != null)
            {
                _animator.Update(0);
            }
        }

        /// <summary>
        /// Keeps the reference height and replaces only the width. A setting of 0 matches the
        /// canvas to screen width and 1 matches it to height.
        /// </summary>
        private void SetCanvasScaler(float setting = 0, float referenceResolutionX = 2048)
        {
            _canvasScaler.referenceResolution = new Vector2(referenceResolutionX, _canvasScaler.referenceResolution.y);
            _canvasScaler.matchWidthOrHeight = setting;
        }

        /// <summary>
        /// Arrows that match height anchor at the canvas centre, with a 1536-wide reference matched
        /// on height. All others anchor at the bottom-right corner and use the default 2048 width
        /// matched on width. The bottom-centre pivot is set only when the main camera aspect is at
        /// most 1.5. For example, 4:3 (1.33) gets it, while 16:9 (1.78) keeps its existing pivot.
        /// </summary>
        private void SetMinMaxAnchors()
        {
            if (_arrowData.canvasMatchHeight)
            {
                var arrowAnchor = new Vector2(.5f, .5f);
                _arrowTransform.anchorMin = arrowAnchor;
                _arrowTransform.anchorMax = arrowAnchor;
                SetCanvasScaler(1, 1536);
            }
            else
            {
                var arrowMin = new Vector2(1f, 0f);
                var arrowPivot = new Vector2(.5f, 0f);
                _arrowTransform.anchorMin = arrowMin;
                _arrowTransform.anchorMax = arrowMin;
                if (Camera.main.aspect <= ASPECT_THRESHOLD)
                {
                    _arrowTransform.pivot = arrowPivot;
                }

                SetCanvasScaler();
            }
        }
		
		private void OnDestroyArrow()
		{
			_animatorManager.SetParameter("bShow", false);
		}

        /// <summary>
        /// The first call wins: _positionSet is never cleared, so later set-position events are
        /// ignored. paramList[0] must be ArrowData and paramList[1] a bool. An optional Vector3 at
        /// [2] replaces the data's arrowPosition. Anchors are set before the position, and
        /// AdjustForScreenSize reads the position just assigned, so this order must hold. The show
        /// animation starts last.
        /// </summary>
        private void SetPosition(object[] paramList)
        {
            if (!_positionSet)
            {
                _positionSet = true;
                _arrowData = (ArrowData)paramList[0];
                var useYOffset = (bool)paramList[1];
                SetMinMaxAnchors();

                if (paramList.Length > 2)
                {
                    var localOffset = (Vector3)paramList[2];
                    _arrowTransform.anchoredPosition = localOffset;
                }
                else
                {
                    _arrowTransform.anchoredPosition = _arrowData.arrowPosition;
                }

                if (useYOffset)
                {
                    AdjustForScreenSize();
                }

                _arrowTransform.rotation = Quaternion.Euler(_arrowData.arrowRotation);

                _animatorManager.SetParameter("bShow", true);
            }
        }

        /// <summary>
        /// Here "aspect" is the distance of the screen ratio from 16:9 (about 1.778). At 1920x1080
        /// it is 0: the sub-arrow keeps its size, and X moves right by half its width plus 30. At
        /// 4:3 (1.333) it is about 0.444, which is above the 0.4 threshold. Then no 30 is added,
        /// and the sub-arrow shrinks to about 55.6% of its current size. The shrink works on the
        /// current sizeDelta, so each extra call would shrink it further.
        /// </summary>
        private void AdjustForScreenSize()
        {
            var actual = (float)Screen.width / Screen.height;
            var aspect = Mathf.Abs(REFERENCE_WIDTH / REFERENCE_HEIGHT - actual);

            var adjustX = aspect < ASPECT_MODIFIER_THRESHOLD ? X_OFFSET : 0;

            // Width is divided by 2 in order to deal with the anchor. The Arrow Transform's pivot is 50%,
            // meaning that it will be close to the right by 50% * width. In order to adjust for this, we will need to adjust the X by the same amount
            // in order for the position to appear consistent throughout.
            var width = _subArrowTransform.sizeDelta.x - _subArrowTransform.sizeDelta.x * aspect;
            var height = _subArrowTransform.sizeDelta.y - _subArrowTransform.sizeDelta.y * aspect;
            _subArrowTransform.sizeDelta = new Vector2(width, height); 

            var adjustedX = _arrowTransform.anchoredPosition.x + _subArrowTransform.sizeDelta.x / 2 + adjustX;
            _arrowTransform.anchoredPosition = new Vector2(adjustedX, _arrowTransform.anchoredPosition.y);
        }

        /// <summary>
        /// Clears the record of the shown arrow before destroying the object.
        /// </summary>
        public void OnAnimationComplete()
        {
			UIBobbingArrowData.SetCurrentArrowAsNotShown();
            Destroy(gameObject);
        }
    }
}
