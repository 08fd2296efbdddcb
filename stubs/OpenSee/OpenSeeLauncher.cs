// Stand-in for OpenSee's OpenSeeLauncher (starts the OpenSeeFace tracker process): no tracker binary is
// present here, so starting only records what was asked and reports nothing running.
using UnityEngine;

namespace OpenSee
{
    public partial class OpenSeeLauncher : MonoBehaviour
    {
        public bool trackerRunning { get; private set; }

        public bool StartTracker<TTrackerType>(TTrackerType trackingType, int cameraIndex, int capabilityIndex, int quality, int fps, int width, int height)
        {
            Debug.Log("[OpenSeeLauncher] No tracker program is installed; tracking type " + trackingType + " not started.");
            trackerRunning = false;
            return false;
        }

        public void StopTracker()
        {
            trackerRunning = false;
        }

        public bool MediapipeFaceTrackingActive()
        {
            return trackerRunning;
        }
    }
}
