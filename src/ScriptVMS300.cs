/*
 * Runs the same six-stage cow and gate loop as the robot scene, adding a screen texture and a
 * timed milking sequence. Stage 0 resets the screen to texture 0 and clears the robot animator's
 * "canExit". FourthCup starts Milking, which shows textures 1 and 2 for milkingTime seconds each.
 * Milking then sets "canExit" and hides all cups. The stage machine and the coroutine share only
 * the animator bools and screenModel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScriptVMS300 : MonoBehaviour
{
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

    /// <summary>
    /// Seconds each milking texture stays up; for example, 4 gives 8 seconds before canExit is set.
    /// </summary>
    public float milkingTime;

    /// <summary>
    /// Index 0 is shown at each cow entrance, and 1 then 2 during Milking.
    /// </summary>
    public Texture[] screenTextures;
    /// <summary>
    /// Reading material on this renderer gives it its own instance, so texture swaps leave the
    /// shared asset untouched.
    /// </summary>
    public MeshRenderer screenModel;

    // Start is called before the first frame update
    void Start()
    {
        vmsAnimation = GetComponent<Animator>();
        cowAnimation = cow.GetComponent<Animator>();
    }

    // Update is called once per frame
    void Update()
    {
        switch (stage)
        {
            case 0: // Entrance of cow
                // Alternates between materials 0 and 1, as integer Random.Range excludes 2.
                while (idCowMaterial == prevIdCowMaterial)
                {
                    idCowMaterial = Random.Range(0, 2);
                }
                prevIdCowMaterial = idCowMaterial;
                time = 0;
                screenModel.material.mainTexture = screenTextures[0];
                cow.transform.Find("geo").Find("cow_low").GetComponent<Renderer>().material = cowMaterials[idCowMaterial];
                cow.SetActive(true);
                cowAnimation.SetBool("canExit", false);
                cowAnimation.SetBool("canEnter", true);
                vmsAnimation.SetBool("cowEntered", false);
                vmsAnimation.SetBool("cowExited", false);
                // Cleared every cycle and set again only at the end of Milking.
                vmsAnimation.SetBool("canExit", false);
                vmsAnimation.Play("OpenEnterGate");
                stage = 1;
                break;

            case 1: // Waiting until cow enters
                if (cowAnimation.GetCurrentAnimatorStateInfo(0).IsName("Entered")) // If Cow has entered the VMS300
                {
                    stage = 2;
                }
                break;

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
                if (!cowAnimation.gameObject.activeSelf)
                {
                    vmsAnimation.SetBool("cowExited", true);
                    stage = 5;
                }
                break;

            case 5:
                time += Time.deltaTime;
                if (time >= 3)
                {
                    stage = 0;
                }
                break;
        }
    }

    /// <summary>
    /// Runs on this MonoBehaviour and stops if its GameObject is deactivated, in which case canExit
    /// is never set.
    /// </summary>
    IEnumerator Milking()
    {
        screenModel.material.mainTexture = screenTextures[1];
        yield return new WaitForSeconds(milkingTime);
        screenModel.material.mainTexture = screenTextures[2];
        yield return new WaitForSeconds(milkingTime);
        // Set before the cups are hidden, so the robot animator sees the exit signal first.
        vmsAnimation.SetBool("canExit", true);
        Ending();
    }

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
        // Each call starts a separate coroutine, so two calls overlap and set the textures and
        // canExit twice.
        StartCoroutine(Milking());
    }

    public void Ending()
    {
        foreach (GameObject cup in cups)
        {
            cup.SetActive(false);
        }
    }
}
