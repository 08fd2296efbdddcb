/*
 * Scales the animator speed to the item's fade time while a state is active, so the state plays in
 * that many seconds, and restores normal speed when the state exits.
 */
using UnityEngine;

public class SetItemAnimationSpeed : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        SceneItem item = animator.GetComponent<SceneItem>();
        if (item == null)
        {
            // Falls back to the grandparent transform when the SceneItem is not on the animator's
            // own object.
            item = animator.transform.parent.parent.GetComponent<SceneItem>();
        }
        float fadeTime = 0.2f;
        if (item != null && item.ItemInfo != null)
        {
            fadeTime = item.ItemInfo.FadeTime;
        }

        if (item != null && item.ItemInfo != null && (item.ItemInfo.IsVNetModel || item.ItemInfo.IsVNetItem))
        {
            // VNet models and items use a fixed 0.075 s fade, which gives a speed of about 13.3.
            fadeTime = 0.075f;
        }

        if (fadeTime <= 0)
        {
            // Avoids division by zero: a fade time of 0 becomes 0.00001, which gives a speed of
            // 100000.
            fadeTime = 0.00001f;
        }

        fadeTime = fadeTime.ClampBetween(0, 2);
        // Clamping to 2 means the speed is at least 0.5; the default 0.2 s gives a speed of 5.
        float speed = 1 / fadeTime;

        animator.speed = speed;
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.speed = 1.0f;
    }
}
