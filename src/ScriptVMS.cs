/*
 * Runs a looping milking-robot scene as a six-stage machine that advances in Update. Stage 0 gives
 * the cow a material, shows it and opens the entry gate. The next stages wait for the cow animator
 * to reach "Entered", tell the robot animator, and wait for "OpenExitGate" before letting the cow
 * leave. The machine then waits for the cow object to deactivate and pauses three seconds before
 * starting again. The public cup methods show and hide cups by fixed index.
 */
using UnityEngine;

public class ScriptVMS : MonoBehaviour
{
    /// <summary>
    /// Defaults to 0, so the first Update starts a cow cycle.
    /// </summary>
    private int stage;
    private float time;

    public GameObject cow;

    private Animator vmsAnimation;
    private Animator cowAnimation;

    public Material[] cowMaterials;
    public GameObject[] cups;

    public float cupSpeed;

    private int idCowMaterial;
    int prevIdCowMaterial;

    // Start is called before the first frame update
    void Start()
    {
        vmsAnimation = GetComponent<Animator>();
        cowAnimation = cow.GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        switch(stage)
        {
            case 0: // Entrance of cow
                // Integer Random.Range excludes the upper bound, so only 0 or 1 comes out; the
                // loop repeats until it differs, making the cows alternate 1, 0, 1 and so on.
                while(idCowMaterial == prevIdCowMaterial)
                {
                    idCowMaterial = Random.Range(0, 2);
                }
                prevIdCowMaterial = idCowMaterial;
                time = 0;
                cow.transform.Find("geo").Find("cow_low").GetComponent<Renderer>().material = cowMaterials[idCowMaterial];
                // The cow is hidden at the end of each cycle (stage 4 waits for that), so it is
                // reactivated before its animator bools are set.
                cow.SetActive(true);
                cowAnimation.SetBool("canExit", false);
                cowAnimation.SetBool("canEnter", true);
                vmsAnimation.SetBool("cowEntered", false);
                vmsAnimation.SetBool("cowExited", false);
                vmsAnimation.Play("OpenEnterGate");
                stage = 1;
                break;

            case 1: // Waiting until cow enters
                if (cowAnimation.GetCurrentAnimatorStateInfo(0).IsName("Entered")) // If Cow has entered the VMS200
                {
                    stage = 2;
                }
                break;

            // A one-frame step that sets cowEntered once and moves on.
            case 2:
                vmsAnimation.SetBool("cowEntered", true);
                stage = 3;
                break;

            case 3:
                if (vmsAnimation.GetCurrentAnimatorStateInfo(0).IsName("OpenExitGate"))
                {
                    cowAnimation.SetBool("canExit", true);
                    cowAnimation.SetBool("canEnter", false);
                    stage = 4;
                }
                break;

            case 4:
                // The cow has to deactivate itself, as VMSCow.Exit does, or the machine stays in
                // this stage.
                if(!cowAnimation.gameObject.activeSelf)
                {
                    vmsAnimation.SetBool("cowExited", true);
                    stage = 5;
                }
                break;

            case 5:
                // Accumulates frame time from the reset in stage 0, giving a three-second pause.
                time += Time.deltaTime;
                if (time >= 3)
                {
                    stage = 0;
                }
                break;
        }
    }

    /// <summary>
    /// The cup methods index cups directly, so cups needs at least four entries.
    /// </summary>
    public void FirstCup()
    {
        cups[0].SetActive(true);
    }
    public void SecondCup()
    {
        cups[1].SetActive(true);        
    }
    public void ThirdCup()
    {
        cups[2].SetActive(true);
    }
    public void FourthCup()
    {
        cups[3].SetActive(true);
    }

    /// <summary>
    /// Hides cups 2 and 3, while EndingSecond hides 0 and 1 and Ending hides all.
    /// </summary>
    public void EndingFirst()
    {
        cups[2].SetActive(false);
        cups[3].SetActive(false);
    }
    public void EndingSecond()
    {
        cups[0].SetActive(false);
        cups[1].SetActive(false);
    }

    public void Ending()
    {
        foreach(GameObject cup in cups)
        {
            cup.SetActive(false);
        }
    }
}
