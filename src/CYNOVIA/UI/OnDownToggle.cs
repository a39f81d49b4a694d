/*
 * A Toggle that runs the optional PointerDown action on press, after the base Toggle has handled
 * it; a null action is skipped.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CYNOVIA.UI
{
    public class OnDownToggle : Toggle
    {
        public Action PointerDown;

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if(PointerDown != null)
            {
                PointerDown();
            }
        }
    }
}
