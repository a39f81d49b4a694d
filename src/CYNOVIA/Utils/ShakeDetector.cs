/*
 * Detects a device shake from the accelerometer and fires a UnityEvent on each frame a shake is
 * seen. ManagedUpdate runs the check only when the FTUE allows it: always when no FTUE is active,
 * never while the FTUE disables spin, and during the first-spin stage only if the player is not on
 * a first-time play.
 */
using CYNOVIA.FTUE;
using CYNOVIA.ProcessManagement;
using SyneMex.ServerComs.Models;
using UnityEngine;
using UnityEngine.Events;

namespace CYNOVIA.Utils
{
    using Models;

    [System.Serializable]
    public class ShakeDetector : ManagedMonoBehaviour
    {
        [SerializeField]
        private UnityEvent _onShakeEvent;

        [SerializeField]
        private float avgTime = 0.5f;
        [SerializeField]
        private float peakLevel = 0.6f;

        private Vector3 avgAccel = Vector3.zero;

        private bool DetectShake()
        {
            //lerp to compute the average acceleration over time
            float damp = avgTime * Time.deltaTime;
            Vector3 acceleration = Input.acceleration;
            // This is a low-pass filter: with avgTime 0.5 at 60 fps, damp is about 0.0083, so the
            // average moves under 1% toward each reading. It is updated only on frames that run
            // the check, so it stays where it was while the check is gated.
            avgAccel = Vector3.Lerp(avgAccel, acceleration, damp);

            //subtract the avg acceleration out of our current accelearation and look for peaks
            acceleration -= avgAccel;

            //get the final magnitude in any direction
            float magnitude = acceleration.magnitude;

            // peakLevel uses the same units as Input.acceleration, and every frame above it counts
            // as a shake, so one movement can fire several times.
            if (magnitude > peakLevel)
            {
                return true;
            }
            if (magnitude < -peakLevel)
            {
                return true;
            }

            return false;
        }

        private void Spin()
        {
            if (DetectShake())
            {
                _onShakeEvent.Invoke();
            }
        }

        public override void ManagedUpdate()
        {
            if (FTUEManager.IsActive)
            {
                if (!FTUEManager.DisableSpin())
                {
                    if (FTUEManager.IsCurrentStage(FTUEFlag.FTUE_FirstSpin))
                    {
                        if (!BaseModel<PlayerModel>.Instance.FirstTimePlay)
                        {
                            Spin();
                        }
                    }
                    else
                    {
                        Spin();
                    }
                }
            }
            else
            {
                Spin();
            }
        }
    }
}
