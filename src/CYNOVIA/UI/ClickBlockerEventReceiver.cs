/*
 * Turns a click on the blocker into the global clickBlockerClicked event, so listeners need no
 * reference to this component.
 */
using CYNOVIA.ProcessManagement;
using SyneMex.Events;

namespace CYNOVIA.UI
{
    public class ClickBlockerEventReceiver : ManagedMonoBehaviour
    {
        public const string CLICK_BLOCKER_CLICKED = "clickBlockerClicked";

        public void OnClickBlockerClicked()
        {
            EventManager.TriggerEvent(CLICK_BLOCKER_CLICKED);
        }
    }
}
