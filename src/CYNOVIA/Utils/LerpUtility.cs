/*
 * Remaps an interpolation fraction through one of five easing curves. Each curve sends 0 to 0 and
 * 1 to 1, and input outside that range is not clamped.
 */
using UnityEngine;

namespace CYNOVIA.Utils
{
    public class LerpUtility
    {
        public enum LerpCurve { EASE_OUT, EASE_IN, SMOOTH, SMOOTHER, EXPONENTIAL }

        public static float CurvePercentage(float t, LerpCurve curve)
        {
            // Starting from t means an enum value with no matching case returns the input
            // unchanged.
            float f = t;

            switch (curve)
            {
                case LerpCurve.EASE_OUT:
                    f = Mathf.Sin(t * Mathf.PI * .5f);
                    break;


                case LerpCurve.EASE_IN:
                    f = 1f - Mathf.Cos(t * Mathf.PI * .5f);
                    break;


                case LerpCurve.SMOOTH:
                    // https://en.wikipedia.org/wiki/Smoothstep
                    f = t * t * (3.0f - 2.0f * t);
                    break;

                case LerpCurve.SMOOTHER:
                    // https://en.wikipedia.org/wiki/Smoothstep
                    f = t * t * t * (t * (6f * t - 15f) + 10f);
                    break;

                // At t = 0.5 the curves give about 0.707 (ease out), 0.293 (ease in), 0.5 (both
                // smoothstep forms) and 0.25 (exponential).
                case LerpCurve.EXPONENTIAL:
                    f = t * t;
                    break;
            }

            return (f);
        }
    }
}
