using Febucci.UI;
using Febucci.UI.Core;
using UnityEngine;
namespace VTS.Animations.Utils
{
	public class ShowTextOnEnterState : StateMachineBehaviour
	{
		//OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// This restarts the typewriter on every state entry. It throws if no
			// TypewriterByCharacter exists among the animator's children.
			animator.gameObject.GetComponentInChildren<TypewriterByCharacter>().StartShowingText(true);
		}
	}
}
