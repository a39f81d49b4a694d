/*
 * Shows a plain out-of-bucks notice. PopupAwake builds the animator wrapper and raises bShow to
 * animate it in, and the close button fades the modal and lowers bShow. The close animation's
 * completion callback then destroys the object.
 */
using SyneMex.AnimationManagement;
using UnityEngine;
using CYNOVIA.PopupManagement;

namespace CYNOVIA.UI
{
    public class QuestLogOutOfBucksPopup : Popup
    {
        #region Protected

        [SerializeField]
        protected Animator _animator;
        #endregion

        #region Private
        private AnimatorManager _animatorManager;
        #endregion

        #region Unity Functions

        protected override void PopupAwake()
        {
            _animatorManager = new AnimatorManager(_animator);
            _animatorManager.SetParameter("bShow", true);
        }
        #endregion  

        #region UI Actions

        public void OnCloseButton()
        {			
            PopupManager.FadeModal();
            _animatorManager.SetParameter("bShow", false);
        }

        public void OnCloseAnimationComplete()
        {
            UnityEngine.Object.Destroy(gameObject);
        }
        #endregion
    }

}
