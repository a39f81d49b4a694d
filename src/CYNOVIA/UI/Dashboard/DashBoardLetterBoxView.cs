/*
 * Passes the letterbox's show and hide callbacks to the serialized parent LobbyDashboardView,
 * whose OnLetterBoxShown and OnLetterBoxHidden decide what runs next.
 */
namespace CYNOVIA.UI.Dashboard
{
    using ProcessManagement;
    using UnityEngine;

    public class DashBoardLetterBoxView : ManagedMonoBehaviour
    {
        [SerializeField] protected LobbyDashboardView _parentDashboard;

        public void OnLetterBoxShow()
        {
            _parentDashboard.OnLetterBoxShown();
        }

        public void OnLetterBoxHide()
        {
            _parentDashboard.OnLetterBoxHidden();
        }
    }
}
