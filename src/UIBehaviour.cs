/*
 * On entering its animator state this calls BlockButton(false) on the "Manager" object's
 * ConstantUI, and calls BlockButton(true) on exit, looking the object up by name each time.
 */
using UnityEngine;

public class UIBehaviour : StateMachineBehaviour
{
    ConstantUI uimanager;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        uimanager = GameObject.Find("Manager").GetComponent<ConstantUI>();
        uimanager.BlockButton(false);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        uimanager = GameObject.Find("Manager").GetComponent<ConstantUI>();
        uimanager.BlockButton(true);
    }
}
