/*
 * Contract for a text element: its shared material, a rebuild on canvas update, and its instance
 * ID.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public interface ITextElement
    {
        Material sharedMaterial { get; }
        void Rebuild(CanvasUpdate update);
        int GetInstanceID();
    }
}
