/*
 * Overrides the music volume from the distance between this object and the first camera that
 * carries an AudioListener. The distance past range, clamped to the band up to outerRange, becomes
 * a fraction of that band, which is eased and scaled as volume = silenceValue × (1 − eased
 * fraction). At or beyond outerRange, and on disable, the override is set to 0.
 */
using UnityEngine;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.Utils
{
    using SyneMex.Audio;

    public class MusicFader : ManagedMonoBehaviour
    {
        public float range = 50.0f;
        public float outerRange = 60.0f;
        private float silenceValue = -80.0f;

        private float distanceBetween;
        private float fadeWindow;
        private float nearby;
        private float volume;
        private Transform _ourT;
        private Transform _camT;

        protected override void ManagedAwake()
        {
            _ourT = transform;

            Camera[] cams = Camera.allCameras;

            foreach (Camera cam in cams)
            {
                if (cam.GetComponent<AudioListener>() != null)
                {
                    _camT = cam.transform;
                    break;
                }
            }

            // This is computed only once, so later edits to range or outerRange are not reflected
            // in it.
            fadeWindow = outerRange - range;
        }

        protected override void OnManagedEnable()
        {
            base.OnManagedEnable();
        }

        protected override void OnManagedDisable()
        {
            base.OnManagedDisable();
            SoundSystem.OverrideMusicVolume(0.0f);
        }

        public override void ManagedUpdate()
        {
            // If no camera with an AudioListener was found at awake, this does nothing.
            if (_camT != null && _ourT != null)
            {
                distanceBetween = Vector3.Distance(_ourT.position, _camT.position);
                nearby = Mathf.Min(fadeWindow, Mathf.Max(0, distanceBetween - range));
                // Example with the defaults: a distance of 55 gives nearby = 5 and a fraction of
                // 0.5, so the volume is −80 × (1 − eased 0.5).
                volume = silenceValue - (silenceValue * LerpUtility.CurvePercentage((nearby / fadeWindow), LerpUtility.LerpCurve.EASE_OUT));

                if (distanceBetween < outerRange)
                {
                    SoundSystem.OverrideMusicVolume(volume);
                }
                else
                {
                    SoundSystem.OverrideMusicVolume(0.0f);
                }
            }
        }
    }
}
