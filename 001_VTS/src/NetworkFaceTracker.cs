using System.Net.NetworkInformation;
using UnityEngine;
using UnityEngine.Events;
using TelepathyVTS;
using Newtonsoft.Json;

/// <summary>
/// Desktop-only: passes the tracking from USB, or else from the network server, to the avatar every
/// frame.
/// </summary>
public class NetworkFaceTracker : MonoBehaviour
{
    public VTubeStudioNetworkServer server;
    public IPhoneUSBClient usb;

    public ARCoreFaceTrackingEvent trackingStateChange;
    public ARCoreFaceTrackingEvent faceTrackingEvent;

    private FaceParameters faceParameters;

    private bool faceFound = false;



    public void Start()
    {
        if (!PlatformHelper.IsDesktop)
        {
            // Not relevant on smartphones and other platforms.
            Destroy(this);
        }
    }




    public void Update()
    {
        // USB wins whenever it is active, even if a network client is connected as well.
        if (usb.USBActivated())
        {
            faceParameters = usb.GetFaceParameters();
            faceFound = usb.GetFaceFound();
        }
        else
        {
            // Check if we have a server and if there is someone connected
            if (server.IsRunningAndConnected())
            {
                faceParameters = server.GetFaceParameters();
                faceFound = server.GetFaceFound();
            }
            else
            {
                // faceParameters keeps its old value, so the event still fires each frame, with
                // found false and null data.
                faceFound = false;
            }
        }


        if (faceParameters != null)
        {
            // We don't have a FaceTrackingData object available, so we hand in a new one. It shouldn't be used.
            // When we are through with eliminating remaining usages of FaceTrackingdata, this can be removed.
            FaceTrackingData data = new FaceTrackingData();
            data.found = faceFound;
            data.source = FaceTrackingData.FaceTrackingDataSource.iOSOverNetwork;
            // Without a face, both the data and the parameters are sent as null, so listeners must
            // handle nulls.
            faceTrackingEvent.Invoke(faceFound, faceFound ? data : null, faceFound ? faceParameters : null);
        }
    }

    [System.Serializable]
    public class ARCoreFaceTrackingEvent : UnityEvent<bool, FaceTrackingData, FaceParameters>
    {
        // http://answers.unity.com/answers/809221/view.html
    }
}
