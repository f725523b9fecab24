/*
 * Entering its animator state finds the object named "Manager" and switches to the TSR view
 * through ChangeToTSR.
 */
using UnityEngine;

public class ZoomInBehaviour : StateMachineBehaviour
{
    TSRManager manager;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        manager = GameObject.Find("Manager").GetComponent<TSRManager>();
        manager.ChangeToTSR();
    }
}
