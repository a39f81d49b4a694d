/*
 * Shows an error dialog: it loads a prefab from Resources, instantiates it, fills in the title and
 * body text, then starts its show animation.
 */
using TMPro;
using SyneMex.AnimationManagement;
using CYNOVIA.ProcessManagement;
using UnityEngine;

namespace CYNOVIA.UI
{
    public class ErrorHandlerView : ManagedMonoBehaviour
    {
        private static string _prefabPath = "ErrorHandler/ErrorHandlerView";

        [SerializeField]
        private TextMeshProUGUI _title;
        [SerializeField]
        private TextMeshProUGUI _body;
        [SerializeField]
        private Animator _animator;

        private AnimatorManager _animatorManager; 

        /// <summary>
        /// If the prefab cannot be loaded, nothing is shown and no error is raised.
        /// </summary>
        public static void DisplayError(string title, string body)
        {
            var resourceObject = Resources.Load<ErrorHandlerView>(_prefabPath);
            if (resourceObject != null)
            {
                var instance = Instantiate(resourceObject);
                instance.Initialize(title, body);
            }
        }

        protected override void OnManagedEnable()
        {
            _animatorManager = new AnimatorManager(_animator);
        }

        /// <summary>
        /// Uses the animator manager created in OnManagedEnable, so the instance must already be
        /// enabled.
        /// </summary>
        public void Initialize(string title, string body)
        {
            _title.text = title;
            _body.text = body;
            _animatorManager.SetParameter("bShow", true);
        }
    }
}
