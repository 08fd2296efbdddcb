/*
 * Animator state behaviour that, when its state exits, tells the ImageYesNoUIEntry on the same
 * object that it may be deleted.
 */
using UnityEngine;

public class ImageYesNoUIHideDone : StateMachineBehaviour
{
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator != null && animator.gameObject != null)
        {
            ImageYesNoUIEntry entry = animator.gameObject.GetComponent<ImageYesNoUIEntry>();
            if (entry != null)
            {
                entry.ReadyToDelete();
            }
        }
    }
}
