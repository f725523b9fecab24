/*
 * xUnit tests that build the example's scene afresh for each test and drive it through
 * Program.Command, or call the trackable and TSRManager directly, then assert on object state and
 * console output. The constructor resets the static TSRManager.materialId before Program's first
 * frame reads it, and it captures Console output in log. Dispose unloads the engine, so the next
 * test starts with no objects or coroutines left. Trace turns a run of frames into a list of timed
 * changes, which the station tests compare.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Vuforia;
using Xunit;

// The scripts share static state (TSRManager.materialId, the tracking events).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds the example's scene and drives it with the example's commands.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Collects everything the scripts and Command write to the console, for the found and lost
    /// message checks.
    /// </summary>
    StringWriter log = new StringWriter();
    Program app;

    public JobTests()
    {
        // Must come before new Program(), because RotatePR3100.Start reads it in that
        // constructor's frame.
        TSRManager.materialId = 0;
        Console.SetOut(log);
        app = new Program();
    }

    public void Dispose()
    {
        Engine.Unload();
    }

    static float Angle(Component c)
    {
        return c.transform.localRotation.eulerAngles.y;
    }

    static string Cows(Component row)
    {
        // Includes inactive renderers, in stall order, each shown as name/renderQueue.
        return string.Join(" ", row.GetComponentsInChildren<Renderer>(true).Select(r => r.sharedMaterial.name + "/" + r.sharedMaterial.renderQueue));
    }

    bool Shown(bool enabled)
    {
        // True only when every renderer, collider and canvas under the marker, inactive ones
        // included, has enabled equal to the argument.
        return app.marker.transform.GetComponentsInChildren<Renderer>(true).All(r => r.enabled == enabled)
            && app.marker.transform.GetComponentsInChildren<Collider>(true).All(c => c.enabled == enabled)
            && app.marker.transform.GetComponentsInChildren<Canvas>(true).All(c => c.enabled == enabled);
    }

    // Runs frame after frame and notes the time of each change of what is seen.
    List<(float time, string seen)> Trace(float seconds, Func<string> seen)
    {
        var trace = new List<(float time, string seen)>();
        // Each step is one 0.02 s frame; the noted time is the frame's index times 0.02, and a
        // view is noted only when it differs from the last one noted.
        for (int frame = 0; frame * Program.FrameTime < seconds; frame++)
        {
            app.Command("wait 0.02");
            string now = seen();
            if (trace.Count == 0 || trace[trace.Count - 1].seen != now)
                trace.Add((frame * Program.FrameTime, now));
        }
        return trace;
    }

    static string Station(GameObject cow, GameObject[] cups)
    {
        return (cow.activeSelf ? cow.transform.Find("geo").Find("cow_low").GetComponent<Renderer>().sharedMaterial.name : "away")
            + " " + string.Concat(cups.Select((c, i) => c.activeSelf ? "" + (i + 1) : "-"));
    }

    [Fact]
    public void TrackingShowsAndHidesTheContent()
    {
        int found = 0, lost = 0;
        Action onFound = () => found++, onLost = () => lost++;
        // These static events outlive the test, so the counters are removed in finally.
        DefaultTrackableEventHandler.trackingFound += onFound;
        DefaultTrackableEventHandler.trackingLost += onLost;
        try
        {
            Assert.True(Shown(false));
            app.Command("found");
            Assert.True(Shown(true));
            Assert.Contains("Trackable Marker found", log.ToString());
            app.Command("lost");
            Assert.True(Shown(false));
            Assert.Contains("Trackable Marker lost", log.ToString());
            // Each event fired once, for the one found and the one lost.
            Assert.Equal((1, 1), (found, lost));
        }
        finally
        {
            DefaultTrackableEventHandler.trackingFound -= onFound;
            DefaultTrackableEventHandler.trackingLost -= onLost;
        }
    }

    [Fact]
    public void TrackingCountsDetectedAndExtendedAsFoundAndLogsOnlyTrackedToNoPose()
    {
        app.trackable.ReportStatus(TrackableBehaviour.Status.DETECTED);
        Assert.True(Shown(true));
        app.trackable.ReportStatus(TrackableBehaviour.Status.NO_POSE);
        Assert.True(Shown(false));
        app.trackable.ReportStatus(TrackableBehaviour.Status.EXTENDED_TRACKED);
        Assert.True(Shown(true));
        app.trackable.ReportStatus(TrackableBehaviour.Status.NO_POSE);
        Assert.True(Shown(false));
        // The content still follows DETECTED and EXTENDED_TRACKED, yet leaving them logs no lost
        // message.
        Assert.DoesNotContain("lost", log.ToString());
    }

    [Fact]
    public void TheParlourTurnsEndlessly()
    {
        app.Command("found");
        // Set in the constructor's frame: from materialId 0 the cows take indices 1, 2, 0, 1, and
        // materialId is left at 1.
        Assert.Equal("Cow1/2000 Cow2/2000 Cow0/2000 Cow1/2000", Cows(app.parlourRotate));
        Assert.Equal(1, app.parlourRotate.enteringCowMaterial);
        app.Command("wait 1");
        // The constructor's frame, found's frame and 50 more frames at 0.04° each take 3° down to
        // about 0.92.
        Assert.InRange(Angle(app.parlourRotate), 0.5f, 1.5f);
        app.Command("wait 1");
        // Another 2° takes the angle below zero, to about -1.08, which wraps to 358.92.
        Assert.InRange(Angle(app.parlourRotate), 358, 360);
        app.Command("wait 1");
        // The third second reaches 357°, snaps back to 3° and turns a frame or two more; the
        // materials continue the cycle from materialId 1, giving 2, 0, 1, 2.
        Assert.InRange(Angle(app.parlourRotate), 2, 3);
        Assert.Equal("Cow2/2000 Cow0/2000 Cow1/2000 Cow2/2000", Cows(app.parlourRotate));
        Assert.Equal(2, app.parlourRotate.enteringCowMaterial);
    }

    [Fact]
    public void ClickZoomsIntoTheRobotCloseUp()
    {
        app.Command("found");
        app.Command("click");
        Assert.True(app.tsr.activeSelf);
        Assert.False(app.parlour.activeSelf);
        Assert.All(app.manager.cows, c => Assert.False(c.enabled));
        Assert.Equal(Angle(app.parlourRotate), Angle(app.tsrRotate));
        Assert.Equal("Cow1/2500 Cow2/2500 Cow0/2000 Cow1/2500", Cows(app.tsrRotate));
        // For an angle a below 180°, the expected start is (6 − (a + 3)) / 6; for example, a = 2.9
        // gives (6 − 5.9) / 6 ≈ 0.017.
        float pos = (6 - (Angle(app.parlourRotate) + 3)) / 6;
        var robot = app.robot.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        Assert.True(robot.IsName("Milk"));
        // One 0.02 s frame of a 3 s loop adds about 0.0067, which fits within the 0.01 margin.
        Assert.InRange(robot.normalizedTime, pos, pos + 0.01f);
        Assert.Same(app.tsr.transform, app.manager.rubber.parent);
        Assert.True(app.zoom.enabled);
        Assert.False(app.ui.button.interactable);
    }

    [Fact]
    public void ChangeToTSRMapsTheAngleOnBothSidesOfZeroAndWrapsMaterialId()
    {
        app.parlourRotate.transform.localRotation = Quaternion.Euler(0, 358, 0);
        app.parlourRotate.enteringCowMaterial = 0;
        app.manager.ChangeToTSR();
        // 5/6 is what the click test's formula gives when 358° is taken as -2°: (6 − 1) / 6; it is
        // compared to four decimals.
        Assert.Equal(5f / 6, app.robot.GetComponent<PlayAnimationAtFrame>().pos, 4);
        Assert.Equal(2, TSRManager.materialId);
        Assert.Equal("Cow0/2500 Cow1/2500 Cow2/2000 Cow0/2500", Cows(app.tsrRotate));
        app.parlourRotate.transform.localRotation = Quaternion.Euler(0, 2, 0);
        app.manager.ChangeToTSR();
        Assert.Equal(1f / 6, app.robot.GetComponent<PlayAnimationAtFrame>().pos, 4);
    }

    [Fact]
    public void TheCloseUpTurnsEndlessly()
    {
        app.Command("click");
        app.Command("wait 1.8");
        Assert.Equal("Cow1/2500 Cow2/2500 Cow0/2500 Cow1/2500", Cows(app.tsrRotate));
        var copies = app.tsrRotate.GetComponentsInChildren<Renderer>(true).Select(r => r.sharedMaterial).ToList();
        app.Command("wait 1.5");
        // Assert.False uses Object's bool conversion, so each material copy read earlier must be
        // destroyed by now.
        Assert.All(copies, copy => Assert.False(copy));
        Assert.InRange(Angle(app.tsrRotate), 2, 3);
        Assert.Equal("Cow2/2500 Cow0/2500 Cow1/2000 Cow2/2500", Cows(app.tsrRotate));
        Assert.Equal(2, app.tsrRotate.next_change);
    }

    [Fact]
    public void SecondClickZoomsBackOutAndTheParlourGoesOnFromTheCloseUp()
    {
        app.Command("click");
        app.Command("wait 4");
        app.Command("click");
        app.Command("wait 1");
        Assert.True(app.parlour.activeSelf);
        Assert.False(app.tsr.activeSelf);
        Assert.All(app.manager.cows, c => Assert.True(c.enabled));
        Assert.Same(app.parlour.transform, app.manager.rubber.parent);
        Assert.False(app.zoom.enabled);
        Assert.True(app.zoom.GetBool("Zoom"));
        Assert.Equal(2, TSRManager.materialId);
        Assert.True(app.ui.button.interactable);
        app.Command("wait 3");
        // The parlour's first shift after the zoom starts from materialId 2, giving 0, 1, 2, 0.
        Assert.Equal("Cow0/2000 Cow1/2000 Cow2/2000 Cow0/2000", Cows(app.parlourRotate));
    }

    [Fact]
    public void TheButtonIsBlockedWhileAZoomPlays()
    {
        app.Command("key space");
        app.Command("wait 1");
        Assert.True(app.ui.button.interactable);
        app.Command("key a");
        Assert.False(app.ui.button.interactable);
        app.Command("click");
        app.Command("wait 1");
        Assert.False(app.tsr.activeSelf);
        Assert.True(app.ui.button.interactable);
        app.Command("click");
        Assert.True(app.tsr.activeSelf);
    }

    [Fact]
    public void FoundAgainInTheCloseUpKeepsTheParlourCowsHidden()
    {
        app.Command("click");
        app.Command("wait 1");
        app.Command("found");
        Assert.True(app.canvas.enabled);
        Assert.All(app.manager.cows, c => Assert.False(c.enabled));
        app.Command("click");
        app.Command("wait 1");
        Assert.All(app.manager.cows, c => Assert.True(c.enabled));
        // Unloading here, ahead of Dispose's own call, checks that OnDestroy leaves the static
        // trackingFound event with no handlers.
        Engine.Unload();
        Assert.Null(DefaultTrackableEventHandler.trackingFound);
    }

    [Fact]
    public void VMS200MilksCowAfterCow()
    {
        var trace = Trace(30, () => Station(app.vms200.cow, app.vms200.cups));
        Assert.Equal(new[] { "Cow1 ----", "Cow1 1---", "Cow1 12--", "Cow1 123-", "Cow1 1234", "Cow1 12--", "Cow1 ----", "away ----",
            "Cow0 ----", "Cow0 1---", "Cow0 12--", "Cow0 123-", "Cow0 1234", "Cow0 12--", "Cow0 ----", "away ----", "Cow1 ----" },
            trace.Select(t => t.seen).Take(17));
        // From the cow leaving to the next one appearing takes 3 s; the bound of 3.1 allows for
        // whole frames.
        Assert.InRange(trace[8].time - trace[7].time, 3, 3.1f);
    }

    [Fact]
    public void VMS300ShowsTheMilkingAndLetsTheCowOutAfterTwiceMilkingTime()
    {
        var exit = app.vms300.GetComponent<Animator>();
        var trace = Trace(16, () => Station(app.vms300.cow, app.vms300.cups) + " "
            + app.vms300.screenModel.sharedMaterial.mainTexture.name + (exit.GetBool("canExit") ? " canExit" : ""));
        Assert.Equal(new[] { "Cow1 ---- Screen0", "Cow1 1--- Screen0", "Cow1 12-- Screen0", "Cow1 123- Screen0", "Cow1 1234 Screen1",
            "Cow1 1234 Screen2", "Cow1 ---- Screen2 canExit", "away ---- Screen2 canExit", "Cow0 ---- Screen0" }, trace.Select(t => t.seen).Take(9));
        // Screen1 to Screen2 takes milkingTime, 2 s; the next line checks that Screen1 to canExit
        // takes twice that.
        Assert.InRange(trace[5].time - trace[4].time, 2, 2.05f);
        Assert.InRange(trace[6].time - trace[4].time, 4, 4.05f);
    }
}
