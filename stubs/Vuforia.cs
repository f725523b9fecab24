// Stand-in for Vuforia's marker tracker, written from what src/ calls: a trackable that hands each
// status the camera reports to its registered handlers. It sees no camera.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status { NO_POSE, DETECTED, TRACKED, EXTENDED_TRACKED }

        public string TrackableName;
        Status status = Status.NO_POSE;
        List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Add(handler);
        }

        public void UnregisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            handlers.Remove(handler);
        }

        // The camera's stand-in calls this with each new status.
        public void ReportStatus(Status newStatus)
        {
            var previous = status;
            status = newStatus;
            foreach (var handler in handlers.ToArray())
                handler.OnTrackableStateChanged(previous, newStatus);
        }
    }
}
