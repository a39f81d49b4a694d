using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// The state of the Compute_DT_EventArgs event.
    /// </summary>
    public enum Compute_DistanceTransform_EventTypes
    {
        Processing, Completed
    }
}
