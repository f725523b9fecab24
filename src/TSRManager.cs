/*
 * Switches the scene between the PR3100 objects and the TSR view. ChangeToTSR turns the parlour
 * rotation into a stall fraction for the robot animation and derives the shared materialId. It
 * then swaps the active objects, copies the rotation and hides the cow renderers. ChangeToPR
 * reverses this and reads the TSR's next_change back into materialId. DisableRenderers is
 * subscribed to the tracking-found action so that cows stay hidden while mode is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class TSRManager : MonoBehaviour
{
    public GameObject[] pr3100;
    public GameObject tsr;

    public Renderer[] cows;

    public Transform prRotate, tsrRotate;
    public Animator zoom;
    public Transform rubber, pr;
    private ConstantUI uiManager;
    public GameObject robot;
    /// <summary>
    /// Static and shared with RotateTSR.OnEnable, which starts its colour cycle from it.
    /// </summary>
    public static int materialId;
    /// <summary>
    /// Flipped only by ChangeMode and read by DisableRenderers.
    /// </summary>
    bool mode = false;

    // Start is called before the first frame update
    void Start()
    {
        uiManager = GetComponent<ConstantUI>();
        DefaultTrackableEventHandler.trackingFound += this.DisableRenderers;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            ChangeToTSR();
        }
        if (Input.GetKeyDown(KeyCode.A))
        {
            zoom.SetBool("Zoom", false);
        }
    }

    public void ChangeToTSR()
    {
        // This maps the parlour angle onto one 6-degree stall (360/60). For y = 358, stallAngle = 1
        // and pos = 5/6. For y = 2, stallAngle = 5 and pos = 1/6.
        float stallAngle = prRotate.localRotation.eulerAngles.y;
        if (prRotate.localRotation.eulerAngles.y > 355)
        {
            stallAngle -= 357;
        }
        else
        {
            stallAngle += 3;
        }
        // pos goes from 1 at stallAngle 0 to 0 at stallAngle 6; for example, 3 gives 0.5.
        robot.GetComponent<PlayAnimationAtFrame>().pos = (6 - stallAngle) / (360f / 60);
        uiManager.BlockButton(false);
        rubber.parent = tsr.transform;
        rubber.localPosition = Vector3.zero;
        zoom.enabled = true;
        // Steps the index back one and wraps -1 to 2, so enteringCowMaterial 0 gives 2; it is set
        // before tsr is activated because RotateTSR.OnEnable reads it.
        materialId = prRotate.GetComponent<RotatePR3100>().enteringCowMaterial - 1;
        if (materialId == -1)
        {
            materialId = 2;
        }
        foreach (GameObject pr in pr3100)
        {
            pr.SetActive(false);
        }
        tsr.SetActive(true);
        // Starts the TSR ring at the parlour's current angle.
        tsrRotate.localRotation = prRotate.localRotation;
        foreach (Renderer cow in cows)
        {
            cow.enabled = false;
        }
    }

    public void ChangeToPR()
    {
        uiManager.BlockButton(true);
        rubber.parent = pr;
        zoom.enabled = false;
        zoom.SetBool("Zoom", true);
        foreach (GameObject pr in pr3100)
        {
            pr.SetActive(true);
        }
        tsr.SetActive(false);
        // Carries the TSR's position in the colour cycle back as the shared index.
        materialId = tsrRotate.GetComponent<RotateTSR>().next_change;
        foreach (Renderer cow in cows)
        {
            cow.enabled = true;
        }
    }

    public void ChangeMode()
    {
        if (!mode)
        {
            ChangeToTSR();
        }
        else
        {
            zoom.SetBool("Zoom", false);
            uiManager.BlockButton(false);
        }
        mode = !mode;
    }

    /// <summary>
    /// Runs when a tracked target is found, which can re-enable renderers under it; in mode it
    /// hides the cows again.
    /// </summary>
    public void DisableRenderers()
    {
        if (mode)
        {
            foreach (Renderer cow in cows)
            {
                cow.enabled = false;
            }
        }
    }

    public void OnDestroy()
    {
        // Matches the subscription in Start so the static action drops this destroyed object.
        DefaultTrackableEventHandler.trackingFound -= this.DisableRenderers;
    }
}
