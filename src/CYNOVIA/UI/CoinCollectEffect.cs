/*
 * Flies an effect transform from a start point to a destination over a fixed travel time, then
 * stops its particles and destroys its game object after a fade-out delay. Callers set the start
 * position, destination, curve index and optional completion event, then call ShowEffect to reset
 * the timer and starting point; ManagedUpdate moves the effect each frame. The path bends through
 * the chosen CurvePointSet if it has points. When travel ends, or one of three listened events
 * fires outside one FTUE stage, CompleteEffect snaps to the destination and raises the completion
 * event. The same timer then counts the fade-out.
 */
using UnityEngine;
using SyneMex.Events;
using CYNOVIA.FTUE;

namespace CYNOVIA.UI
{
    public class CoinCollectEffect : CYNOVIA.ProcessManagement.ManagedMonoBehaviour
    {
        /// <summary>
        /// With two or more points the first two are cubic Bezier controls and any extra are
        /// ignored; one point gives a quadratic curve; none gives a straight line.
        /// </summary>
        [System.Serializable]
        public struct CurvePointSet
        {
            // 0 - 1 value for t removes orientation in the affect
            public Transform[] _curvePoints;
        }

#pragma warning disable 0649 //field is never assigned and will always have default value null
        [SerializeField]
        protected CYNOVIA.DataModels.RewardDataModel.RewardType _rewardType;
        public CYNOVIA.DataModels.RewardDataModel.RewardType RewardType
        {
            get { return this._rewardType; }
        }

        [SerializeField]
        protected int _curvePointIndex = 0;
        /// <summary>
        /// If this index is not below the number of sets, ManagedUpdate logs an error and returns
        /// every frame, so the effect never moves, completes or destroys itself.
        /// </summary>
        public int CurvePointIndex
        {
            set
            {
                this._curvePointIndex = value;
            }
        }

        [SerializeField]
        protected Camera _effectsCamera = null;
        [SerializeField]
        protected Transform _effectTransform = null;
        [SerializeField]
        protected Transform _startPositionAnchor = null;

        [SerializeField]
        protected ParticleSystem _effectParticle = null;
        [SerializeField]
        protected CurvePointSet[] _curvePoints = null;

        protected Vector3 _effectStartingPoint;
        protected Vector3 _effectDestination;
        public Vector3 EffectDestination
        {
            set { this._effectDestination = value; }
        }
        [SerializeField]
        protected float _travelTime;
        [SerializeField]
        protected float _fadeOutTime;
        [SerializeField]
        protected AnimationCurve _easingCurve;
        protected float _travelTimer;

        protected CYNOVIA.UI.Dashboard.BaseDashboardView _activeDash = null;

        protected bool _complete = false;

        protected Vector3 _startPosition = new Vector3();
        public Vector3 StartPosition
        {
            // Moves the effect and the anchor right away and records the starting point;
            // ShowEffect records it again after flattening the local z.
            set
            {
                this._startPosition = value;
                this._effectTransform.position = this._startPosition;
                this._effectStartingPoint = this._effectTransform.position;
                this._startPositionAnchor.position = this._startPosition;
            }
        }
        protected bool _useInputPosition = false;
        public bool UseInputPosition
        {
            set { this._useInputPosition = value; }
        }

        protected string _onCompleteEvent = null;
        public string OnCompleteEvent
        {
            set { this._onCompleteEvent = value; }
        }

        protected override void OnManagedEnable() {
            base.OnManagedEnable();
            // Each of these events ends the flight early; OnManagedDisable removes the same three
            // listeners.
            EventManager.StartListening("loadingLobby", OnLeavingLevel);
            EventManager.StartListening("loadingSlot", OnLeavingLevel);
            EventManager.StartListening("modalDisplayed", OnLeavingLevel);
        }

        protected override void OnManagedDisable() {
            base.OnManagedDisable();
            EventManager.StopListening("loadingLobby", OnLeavingLevel);
            EventManager.StopListening("loadingSlot", OnLeavingLevel);
            EventManager.StopListening("modalDisplayed", OnLeavingLevel);
        }

        /// <summary>
        /// The timer is not reset here, so the fade-out counts from the travel time already spent:
        /// at 0.8 seconds spent with a fade-out of 0.5, the object is destroyed on the next update.
        /// </summary>
        private void OnLeavingLevel() {
            if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_ReachLevelTwo)) {
                return;
            }
            this._complete = true;
            this.CompleteEffect();
        }

        public void ShowEffect() {
            //Initialize starting and ending points

            if (this._useInputPosition) {
                //Set the flash position to mouse position
                this._effectTransform.position = this._effectsCamera.ScreenToWorldPoint(Input.mousePosition);
            }
            else {
                this._effectTransform.position = this._startPosition;
            }
            // A point from the camera's screen conversion keeps the camera's depth, so the local z
            // is zeroed before the start point is recorded.
            ZeroLocalZ();

            this._effectStartingPoint = this._effectTransform.position;
            this._travelTimer = 0;
        }

        public void SetDestinationPosition(Vector3 pos) {
            this._effectDestination = pos;
        }

        protected override void ManagedStart() {
            CYNOVIA.Audio.SoundManager.PlayFromSoundBank("coinflyup");
        }

        public override void ManagedUpdate() {
            //Update Progress
            this._travelTimer += Time.deltaTime;

            CurvePointSet set = new CurvePointSet();

            if (_curvePointIndex < _curvePoints.Length) {
                set = _curvePoints[_curvePointIndex];
            }
            else // Look out of bounds
            {
                Debug.LogError("Invalid curve point index for Coin Collect Effect");
                return;
            }

            if (this._complete) {
                //You're finishing so stop the particle and count down until you need to destroy
                if (this._effectParticle.isPlaying) {
                    this._effectParticle.Stop();
                }

                if (this._travelTimer >= this._fadeOutTime) {
                    CleanUpAndDestroy();
                }

                return; // get out of here so we don't overwrite stuff
            }

            // With a travel time of 0 this fires on the first update, so the division below never
            // divides by zero.
            if (this._travelTimer >= this._travelTime) {
                this.CompleteEffect();
                // The reset makes the timer count the fade-out: with travel 1 and fade-out 0.5,
                // destruction comes about 1.5 seconds after ShowEffect.
                this._travelTimer = 0;
                this._complete = true;
                return;
            }

            // The linear fraction runs 0 to 1 and the easing curve remaps it, so the speed along
            // the path follows the curve's shape.
            float progress = this._travelTimer / this._travelTime;

            // Get progress based on easing curve
            progress = this._easingCurve.Evaluate(progress);

            // Bezier formula: B(t)=(1-t)^{3} P_{0}+3(1-t)^{2} t P_{1}+3(1-t) t^{2} P_{2}+t^{3} P_{3}
            Vector3 nextPosition = new Vector3();
            if (set._curvePoints.Length > 1) {
                // At progress 0.5 the weights are 0.125, 0.375, 0.375 and 0.125, so the midpoint
                // leans toward the two control points.
                nextPosition = ((1 - progress) * (1 - progress) * (1 - progress)) * this._effectStartingPoint + 3 * (1 - progress) * (1 - progress) * progress * set._curvePoints[0].position + 3 * (1 - progress) * progress * progress * set._curvePoints[1].position + progress * progress * progress * this._effectDestination;
            }
            else if (set._curvePoints.Length > 0) { // Quadratic Bezier = B(t)=(1-t)^{2} P_0+2(1-t) t P_1+t^{2} P_2
                // At progress 0.5 the weights are 0.25, 0.5 and 0.25.
                nextPosition = ((1 - progress) * (1 - progress)) * this._effectStartingPoint + 2 * (1 - progress) * progress * set._curvePoints[0].position + progress * progress * this._effectDestination;
            }
            else {
                // Straight linear interpolation, used when the chosen set has no points.
                nextPosition = this._effectStartingPoint + progress * (this._effectDestination - this._effectStartingPoint);
            }

            this._effectTransform.position = nextPosition;
        }

        private void CompleteEffect() {
            this._effectTransform.position = this._effectDestination;
            ZeroLocalZ();

            //Send event if we need to
            if (this._onCompleteEvent != null && this._onCompleteEvent.Length > 0) {
                EventManager.TriggerEvent(this._onCompleteEvent);
            }
        }

        private void ZeroLocalZ() {
            this._effectTransform.localPosition = new Vector3(this._effectTransform.localPosition.x, this._effectTransform.localPosition.y, 0f);
        }

        private void CleanUpAndDestroy() {
            // Destroys the whole game object; its disable handling then removes the event
            // listeners.
            UnityEngine.Object.Destroy(this.gameObject);
        }

    }
}
