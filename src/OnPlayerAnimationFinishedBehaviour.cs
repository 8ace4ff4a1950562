/*
 * On leaving its animator state, forwards that state's info to the PlayerController singleton's
 * OnAnimationFinished.
 */
using UnityEngine;

public class OnPlayerAnimationFinishedBehaviour : StateMachineBehaviour
{
    // Called when animation finishes
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        PlayerController.Instance.OnAnimationFinished(stateInfo);
    }
}
