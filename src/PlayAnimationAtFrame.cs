using UnityEngine;

/// <summary>
/// Starts the robot's animation where the cow stands in its stall, so the robot's work matches it.
/// </summary>
public class PlayAnimationAtFrame : MonoBehaviour
{
    public string stateName;
    // 0 to 1, set by TSRManager.ChangeToTSR before the close-up is activated.
    public float pos;

    private void OnEnable()
    {
        GetComponent<Animator>().Play(stateName, 0, pos);
    }
}
