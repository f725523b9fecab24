/*
 * Builds the whole scene in code under one marker object, fills in the scripts' fields and
 * declares every Animator controller, then turns console lines into frames of Engine.Frame.
 * Everything is created while the marker is inactive and is activated only at the end of the
 * constructor, so OnEnable and the first frame's Start find every field already set. Main
 * alternates Command, which changes the scene and runs its frames, with Show, which only reads the
 * scene and prints it. The public fields hold the built objects so the tests can assert on them.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;

/// <summary>
/// The host's part: builds the scene in code, declares the Animator controllers, runs the frames
/// through the engine's stand-in, takes typed commands and prints what a viewer would see.
/// </summary>
public class Program
{
    /// <summary>
    /// Game time per frame: "wait 1" runs 1 / 0.02 = 50 frames, and the tests time their traces in
    /// the same steps.
    /// </summary>
    public const float FrameTime = 0.02f;

    public Material[] cowMaterials = { new Material("Cow0"), new Material("Cow1"), new Material("Cow2") };
    public Texture[] screenTextures = { new Texture { name = "Screen0" }, new Texture { name = "Screen1" }, new Texture { name = "Screen2" } };
    public GameObject marker, parlour, tsr, robot;
    public TrackableBehaviour trackable;
    public Canvas canvas;
    public TSRManager manager;
    public ConstantUI ui;
    public RotatePR3100 parlourRotate;
    public RotateTSR tsrRotate;
    public Animator zoom;
    public ScriptVMS vms200;
    public ScriptVMS300 vms300;

    public static void Main()
    {
        var program = new Program();
        program.Show();
        // Stops at end of input, when ReadLine gives null; a line that Command rejects prints its
        // own message and skips Show.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            if (program.Command(line))
                program.Show();
        }
        Engine.Unload();
    }

    public Program()
    {
        // Built inactive, then activated at once, as a scene loads.
        marker = new GameObject("Marker");
        // A new GameObject starts active; deactivating it here is what lets SetActive(true) below
        // see a change and send OnEnable once all children and fields exist.
        marker.SetActive(false);
        trackable = marker.AddComponent<TrackableBehaviour>();
        trackable.TrackableName = "Marker";
        marker.AddComponent<DefaultTrackableEventHandler>();
        marker.AddComponent<Collider>();
        var m = marker.transform;
        canvas = Child("Canvas", m).AddComponent<Canvas>();
        var managerObject = Child("Manager", m);
        ui = managerObject.AddComponent<ConstantUI>();
        ui.button = Child("ZoomButton", canvas.transform).AddComponent<Button>();
        manager = managerObject.AddComponent<TSRManager>();

        parlour = Child("PR3100", m);
        Child("Platform", parlour.transform).AddComponent<MeshRenderer>();
        parlourRotate = Row("Rotate", parlour.transform).gameObject.AddComponent<RotatePR3100>();
        parlourRotate.rotationCows = parlourRotate.transform;
        parlourRotate.cowMaterials = cowMaterials;
        // Degrees per second, turned backwards: Update adds -2 · 0.02 = -0.04° a frame, so from 3°
        // the angle wraps below 0° to 359.96° and reaches the 357–356° snap window after about 3
        // s.
        parlourRotate.speed = 2;
        // The same 3° that RotatePR3100 snaps back to, so the first turn lasts as long as every
        // later one.
        parlourRotate.transform.localRotation = Quaternion.Euler(0, 3, 0);

        tsr = Child("TSR", m);
        tsrRotate = Row("Rotate", tsr.transform).gameObject.AddComponent<RotateTSR>();
        tsrRotate.rotationCows = tsrRotate.transform;
        tsrRotate.cowMaterials = cowMaterials;
        tsrRotate.speed = 2;
        robot = Child("Robot", tsr.transform);
        var robotController = new AnimatorController();
        // One 3 s state that leads to itself once its length has played, so normalizedTime runs
        // from 0 to 1 over 3 s and starts again.
        robotController.State("Milk", 3).To("Milk");
        robot.AddComponent<Animator>().runtimeAnimatorController = robotController;
        robot.AddComponent<PlayAnimationAtFrame>().stateName = "Milk";
        // Deactivated after the robot is built, so activating the marker wakes nothing in the
        // close-up; its scripts get OnEnable and Start only when it is activated later.
        tsr.SetActive(false);

        var zoomController = new AnimatorController();
        // ZoomIn is declared first, so it is the default state each time this Animator is enabled;
        // after 0.5 s it moves to Zoomed.
        zoomController.State("ZoomIn", 0.5f).With(new UIBehaviour(), new ZoomInBehaviour()).To("Zoomed");
        // Zoomed has no length-based exit; it stays until the Zoom bool reads false.
        zoomController.State("Zoomed").To("ZoomOut", "Zoom", false);
        zoomController.State("ZoomOut", 0.5f).With(new UIBehaviour(), new ZoomOutBehaviour()).To("Parlour");
        zoomController.State("Parlour");
        zoom = Child("Zoom", m).AddComponent<Animator>();
        zoom.runtimeAnimatorController = zoomController;
        zoom.SetBool("Zoom", true);
        // While disabled, the Animator keeps no state because Step clears it, so every enabling
        // replays ZoomIn from the start.
        zoom.enabled = false;

        manager.pr3100 = new[] { parlour };
        manager.tsr = tsr;
        // Only the four cow_low objects under the row carry Renderers, so this gives exactly four
        // cows, in stall order.
        manager.cows = parlourRotate.GetComponentsInChildren<Renderer>(true);
        manager.prRotate = parlourRotate.transform;
        manager.tsrRotate = tsrRotate.transform;
        manager.zoom = zoom;
        manager.pr = parlour.transform;
        manager.rubber = Child("Rubber", parlour.transform).transform;
        manager.rubber.gameObject.AddComponent<MeshRenderer>();
        manager.robot = robot;

        GameObject cow;
        GameObject[] cups;
        var station = Station("VMS200", Controller(false), out cow, out cups);
        vms200 = station.AddComponent<ScriptVMS>();
        vms200.cow = cow;
        vms200.cups = cups;
        vms200.cowMaterials = cowMaterials;
        station = Station("VMS300", Controller(true), out cow, out cups);
        vms300 = station.AddComponent<ScriptVMS300>();
        vms300.cow = cow;
        vms300.cups = cups;
        vms300.cowMaterials = cowMaterials;
        vms300.milkingTime = 2;
        vms300.screenTextures = screenTextures;
        vms300.screenModel = Child("Screen", station.transform).AddComponent<MeshRenderer>();
        vms300.screenModel.material = new Material("Screen");

        marker.SetActive(true);
        // This frame sends Start to every enabled script on an active object and puts each active
        // Animator into its default state; RotatePR3100 reads TSRManager.materialId here, while
        // the inactive close-up and station cows wait.
        Engine.Frame(FrameTime);
        // The camera starts with no marker in view.
        trackable.ReportStatus(TrackableBehaviour.Status.NO_POSE);
    }

    static GameObject Child(string name, Transform parent)
    {
        var child = new GameObject(name);
        child.transform.parent = parent;
        return child;
    }

    // Four stalls, each holding geo/cow_low.
    static Transform Row(string name, Transform parent)
    {
        var row = Child(name, parent).transform;
        for (int i = 0; i < 4; i++)
            Child("cow_low", Child("geo", Child("Stall" + i, row).transform).transform).AddComponent<MeshRenderer>();
        return row;
    }

    GameObject Station(string name, AnimatorController controller, out GameObject cow, out GameObject[] cups)
    {
        var station = Child(name, marker.transform);
        station.AddComponent<Animator>().runtimeAnimatorController = controller;
        cups = Enumerable.Range(1, 4).Select(i => Child("Cup" + i, station.transform)).ToArray();
        foreach (var cup in cups)
        {
            cup.AddComponent<MeshRenderer>();
            cup.SetActive(false);
        }
        cow = Child("Cow", station.transform);
        Child("cow_low", Child("geo", cow.transform).transform).AddComponent<MeshRenderer>();
        cow.AddComponent<VMSCow>();
        var cowController = new AnimatorController();
        // Away is the default and waits for canEnter; WalkIn plays for 2 s, Entered waits for
        // canExit, and WalkOut plays for 2 s.
        cowController.State("Away").To("WalkIn", "canEnter");
        cowController.State("WalkIn", 2).To("Entered");
        cowController.State("Entered").To("WalkOut", "canExit");
        cowController.State("WalkOut", 2).To("Gone");
        // Gone calls Exit on the cow's scripts as it is entered and has no transition, so the
        // cow's Animator stays there.
        cowController.State("Gone", 1, "Exit");
        cow.AddComponent<Animator>().runtimeAnimatorController = cowController;
        // While inactive, the cow is hidden and its Animator forgets its state, so each activation
        // starts again from Away.
        cow.SetActive(false);
        return station;
    }

    // VMS200 takes the cups off itself; on VMS300 the fourth cup starts the milking, whose end sets canExit.
    static AnimatorController Controller(bool milking)
    {
        var c = new AnimatorController();
        c.State("Closed");
        c.State("OpenEnterGate").To("FirstCup", "cowEntered");
        // Each cup state lasts 0.5 s and, on entry, calls the method of its own name on the
        // station's scripts.
        c.State("FirstCup", 0.5f, "FirstCup").To("SecondCup");
        c.State("SecondCup", 0.5f, "SecondCup").To("ThirdCup");
        c.State("ThirdCup", 0.5f, "ThirdCup").To("FourthCup");
        if (milking)
        {
            c.State("FourthCup", 0.5f, "FourthCup").To("OpenExitGate", "canExit");
        }
        else
        {
            // Without milking, the sequence is 2 s on four cups, then two 0.5 s ending steps, 3 s
            // in all before OpenExitGate.
            c.State("FourthCup", 2, "FourthCup").To("EndingFirst");
            c.State("EndingFirst", 0.5f, "EndingFirst").To("EndingSecond");
            c.State("EndingSecond", 0.5f, "EndingSecond").To("OpenExitGate");
        }
        c.State("OpenExitGate").To("Closed", "cowExited");
        return c;
    }

    /// <summary>
    /// Does what one typed line asks, then runs its frames. false for a line it does not know.
    /// </summary>
    public bool Command(string line)
    {
        // RemoveEmptyEntries makes doubled spaces harmless; an empty line gives no words, so
        // FirstOrDefault is null and the switch falls to default.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : "";
        switch (words.FirstOrDefault())
        {
            case "found":
                trackable.ReportStatus(TrackableBehaviour.Status.TRACKED);
                break;
            case "lost":
                trackable.ReportStatus(TrackableBehaviour.Status.NO_POSE);
                break;
            case "click":
                // The button's listener in the scene calls ChangeMode while the button is interactable.
                if (ui.button.interactable)
                    manager.ChangeMode();
                break;
            // Parsing ignores case, so "key space" gives KeyCode.Space; the key is down for this
            // one frame only, and an unknown name falls through to default.
            case "key" when Enum.TryParse(arg, true, out KeyCode key):
                Engine.Frame(FrameTime, key);
                return true;
            case "wait" when float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds):
                // Rounds to whole frames: "wait 1.8" runs 90 frames and "wait 1" runs 50.
                for (int i = 0; i < Math.Round(seconds / FrameTime); i++)
                    Engine.Frame(FrameTime);
                return true;
            default:
                Console.WriteLine("unknown command: " + line + " (found, lost, click, key space, key a, wait S)");
                return false;
        }
        // found, lost and click each get one frame, so their effects have run before Show.
        Engine.Frame(FrameTime);
        return true;
    }

    public void Show()
    {
        Console.WriteLine("view: " + (tsr.activeSelf ? "close-up" : "parlour") + " | content: " + (canvas.enabled ? "shown" : "hidden")
            + " | button: " + (ui.button.interactable ? "free" : "blocked") + " | zoom: " + State(zoom));
        Console.WriteLine("parlour: " + Angle(parlourRotate.transform) + " entering " + parlourRotate.enteringCowMaterial
            + " | cows " + string.Join(" ", manager.cows.Select(r => r.enabled ? r.sharedMaterial.name : "hidden")));
        Console.WriteLine(!tsr.activeSelf ? "close-up: off" : "close-up: " + Angle(tsrRotate.transform) + " | cows "
            + string.Join(" ", tsrRotate.GetComponentsInChildren<Renderer>().Select(r => r.sharedMaterial.name + "/" + r.sharedMaterial.renderQueue)));
        Console.WriteLine("robot: " + State(robot.GetComponent<Animator>()));
        Console.WriteLine("VMS200: " + Station(vms200.GetComponent<Animator>(), vms200.cow, vms200.cups));
        Console.WriteLine("VMS300: " + Station(vms300.GetComponent<Animator>(), vms300.cow, vms300.cups)
            + " | screen " + vms300.screenModel.sharedMaterial.mainTexture?.name);
    }

    static string Angle(Transform t)
    {
        return t.localRotation.eulerAngles.y.ToString("0.00", CultureInfo.InvariantCulture);
    }

    static string State(Animator animator)
    {
        var info = animator.GetCurrentAnimatorStateInfo(0);
        // Prints "off" when the Animator is disabled or holds no state, as before its first Step
        // or while its object is inactive.
        return !animator.enabled || info.name == null ? "off" : info.name + " " + info.normalizedTime.ToString("0.00", CultureInfo.InvariantCulture);
    }

    static string Station(Animator animator, GameObject cow, GameObject[] cups)
    {
        // A present cow shows its body material and its Animator state; each cup shows as its
        // number 1 to 4, or as - when inactive.
        return State(animator) + " | cow " + (cow.activeSelf ? cow.transform.Find("geo").Find("cow_low").GetComponent<Renderer>().sharedMaterial.name
            + " " + State(cow.GetComponent<Animator>()) : "away") + " | cups " + string.Join(" ", cups.Select((c, i) => c.activeSelf ? "" + (i + 1) : "-"));
    }
}
