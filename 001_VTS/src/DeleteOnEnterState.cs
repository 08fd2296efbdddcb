/*
 * Animator state behaviour that destroys the animator's GameObject once the entered state's length
 * in seconds has passed.
 */
using UnityEngine;

public class DeleteOnEnterState : StateMachineBehaviour
{
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Object.Destroy(animator.gameObject, stateInfo.length);
	}
}
