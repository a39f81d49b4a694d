/*
 * A Button that invokes onExit whenever the pointer leaves it, before the base Button updates its
 * own state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace CYNOVIA.UI
{
    public class OnExitButton : Button
    {
        public UnityEvent onExit = new UnityEvent();

        public override void OnPointerExit(PointerEventData eventData)
        {
            onExit.Invoke();

			base.OnPointerExit(eventData);
        }
    }
}
