/*
 * Shows or hides everything under this object as Vuforia reports its target found or lost, and
 * raises two static actions that other scripts subscribe to. Start finds a TrackableBehaviour on
 * the same object and registers this handler, and OnDestroy unregisters it.
 * OnTrackableStateChanged maps each status change to OnTrackingFound or OnTrackingLost. Those
 * toggle child renderers, colliders and canvases, then fire trackingFound or trackingLost.
 */
using UnityEngine;
using Vuforia;

public class DefaultTrackableEventHandler : MonoBehaviour,
                                               ITrackableEventHandler
{
    #region PROTECTED_MEMBER_VARIABLES

    /// <summary>
    /// Assigned in Start only when a TrackableBehaviour sits on the same GameObject; otherwise it
    /// stays null and the handler is never registered.
    /// </summary>
    protected TrackableBehaviour mTrackableBehaviour;

    #endregion // PROTECTED_MEMBER_VARIABLES

    /// <summary>
    /// Static, so it is shared by every handler instance: any target being found notifies all
    /// subscribers, and a subscriber must remove itself, as TSRManager does in OnDestroy.
    /// </summary>
    public static System.Action trackingFound;
    public static System.Action trackingLost;

    #region UNITY_MONOBEHAVIOUR_METHODS

    protected virtual void Start()
    {
        mTrackableBehaviour = GetComponent<TrackableBehaviour>();
        // Unity's object truth test is false for a missing or destroyed component, so registration
        // is skipped and no state changes arrive.
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.RegisterTrackableEventHandler(this);
        }
    }
    
    protected virtual void OnDestroy()
    {
        if (mTrackableBehaviour)
        {
            mTrackableBehaviour.UnregisterTrackableEventHandler(this);
        }
    }

    #endregion // UNITY_MONOBEHAVIOUR_METHODS

    #region PUBLIC_METHODS

    /// <summary>
    /// Implementation of the ITrackableEventHandler function called when the
    /// tracking state changes.
    /// </summary>
    public void OnTrackableStateChanged(
        TrackableBehaviour.Status previousStatus,
        TrackableBehaviour.Status newStatus)
    {
        // The found check runs first, so any found status wins regardless of the previous one; for
        // example, NO_POSE to TRACKED shows the augmentations.
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
        {
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " found");
            OnTrackingFound();
        }
        else if (previousStatus == TrackableBehaviour.Status.TRACKED &&
                 newStatus == TrackableBehaviour.Status.NO_POSE)
        {
            // Only TRACKED to NO_POSE logs "lost"; every other non-found change falls to the else
            // branch, which hides the same way without logging.
            Debug.Log("Trackable " + mTrackableBehaviour.TrackableName + " lost");
            OnTrackingLost();
        }
        else
        {
            // For combo of previousStatus=UNKNOWN + newStatus=UNKNOWN|NOT_FOUND
            // Vuforia is starting, but tracking has not been lost or found yet
            // Call OnTrackingLost() to hide the augmentations
            OnTrackingLost();
        }
    }

    #endregion // PUBLIC_METHODS


    #region PRIVATE_METHODS

    protected virtual void OnTrackingFound()
    {
        // Passing true includes inactive children, so components under disabled GameObjects are
        // switched too; the lookup is repeated on every call.
        var rendererComponents = GetComponentsInChildren<Renderer>(true);
        var colliderComponents = GetComponentsInChildren<Collider>(true);
        var canvasComponents = GetComponentsInChildren<Canvas>(true);

        // Enable rendering:
        foreach (var component in rendererComponents)
            component.enabled = true;

        // Enable colliders:
        foreach (var component in colliderComponents)
            component.enabled = true;

        // Enable canvas':
        foreach (var component in canvasComponents)
            component.enabled = true;
        // A static Action with no subscribers is null, and invoking it would throw.
        if(trackingFound != null)
        {
            trackingFound();
        }
    }


    protected virtual void OnTrackingLost()
    {
        var rendererComponents = GetComponentsInChildren<Renderer>(true);
        var colliderComponents = GetComponentsInChildren<Collider>(true);
        var canvasComponents = GetComponentsInChildren<Canvas>(true);

        // Disable rendering:
        foreach (var component in rendererComponents)
            component.enabled = false;

        // Disable colliders:
        foreach (var component in colliderComponents)
            component.enabled = false;

        // Disable canvas':
        foreach (var component in canvasComponents)
            component.enabled = false;
        if (trackingLost != null)
        {
            trackingLost();
        }
    }

    #endregion // PRIVATE_METHODS
}
