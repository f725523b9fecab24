using UnityEngine;

public class VMSCow : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Hiding the cow is the signal that stage 4 of ScriptVMS and ScriptVMS300 waits for.
    /// </summary>
    public void Exit()
    {
        gameObject.SetActive(false);
    }
}
