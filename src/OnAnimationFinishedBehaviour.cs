/*
 * State-machine behaviour that raises AnimationFinished with the state info whenever the animator
 * leaves the state it is attached to.
 */
using UnityEngine;

public class OnAnimationFinishedBehaviour : StateMachineBehaviour
{
    // Animation finished
    public delegate void AnimationFinishedHandler(AnimatorStateInfo stateInfo);
    public event AnimationFinishedHandler AnimationFinished;

    // Called when animation finishes
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Copying the delegate first stops an unsubscribe between the check and the call from
        // invoking null.
        AnimationFinishedHandler handler = AnimationFinished;
        if (handler != null)
        {
            handler(stateInfo);
        }
    }
}
