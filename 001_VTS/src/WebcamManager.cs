using UnityEngine;

/// <summary>
/// Finds the saved webcam among the connected ones and picks its mode.
/// </summary>
public class WebcamManager : MonoBehaviour
{
    private int selectedWebcamID = -1;
    private int selectedCapabilityID = -1;
    private int selectedFPS = 30;

    public bool TrySetWebcamConfig(SavedWebcamConfig config)
    {
        selectedWebcamID = -1;
        selectedCapabilityID = -1;
        WebCamDevice[] devices = WebCamTexture.devices;
        for (int i = 0; i < devices.Length; i++)
        {
            if (devices[i].name == config.name)
            {
                selectedWebcamID = i;
                selectedCapabilityID = 0;
                int.TryParse(config.fps, out selectedFPS);
                return true;
            }
        }
        return false;
    }

    public int GetSelectedWebcamID()
    {
        return selectedWebcamID;
    }

    public int GetSelectedWebcamCapabilityID()
    {
        return selectedCapabilityID;
    }

    public int GetSelectedWebcamFPS()
    {
        return selectedFPS;
    }
}
