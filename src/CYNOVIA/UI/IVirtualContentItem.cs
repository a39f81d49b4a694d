/*
 * Implementers can toggle their visibility and play a start anim.
 */
namespace CYNOVIA.UI
{
    public interface IVirtualContentItem
    {
        void SetItemVisible(bool isVisible);
        void PlayStartAnim();
    }
}
