using UnityEngine;
using UnityEngine.Events;

namespace TMPro
{
    /// <summary>
    /// Used for running Coroutine tweens.
    /// </summary>
    internal interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }

        float duration { get; }

        bool ValidTarget();
    }
}
