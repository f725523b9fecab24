/*
 * Leaving its animator state finds the object named "Manager" and switches back to the parlour
 * view through ChangeToPR.
 */
using UnityEngine;

public class ZoomOutBehaviour : StateMachineBehaviour
{
    TSRManager manager;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        manager = GameObject.Find("Manager").GetComponent<TSRManager>();
        manager.ChangeToPR();
    }
} 
