using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sits on "Manager" beside TSRManager and holds the zoom button.
/// </summary>
public class ConstantUI : MonoBehaviour
{
    public Button button;

    /// <summary>
    /// false blocks the button while a zoom plays; true frees it again.
    /// </summary>
    public void BlockButton(bool state)
    {
        button.interactable = state;
    }
}
