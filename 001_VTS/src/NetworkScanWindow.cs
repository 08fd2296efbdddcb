using System.Net;
using System.Net.Sockets;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Lean.Gui;

public class NetworkScanWindow : MonoBehaviour
{
    public LeanWindow window;
    public TextMeshProUGUI scanText;
    public TextMeshProUGUI ipText;
    public GameObject useIPClickBlocker;
    public NetworkDiscoveryScanner networkDiscovery;
    public GameObject networking;
    public TMP_InputField serverIPInputField;
    public TMP_InputField serverPortInputField;
    public VTubeStudioNetworkClient netClient;
    public Animator ipTextAnimator;

    private string lastFoundIP;
    private string lastFoundPort;
    public bool foundIpIsV6 = false;

    void Awake()
    {
        // Hide from view initially to avoid weird scaling anim.
        GetComponent<CanvasGroup>().alpha = 0f;

        // Initially start inactive
        window.TurnOff();

        // Expand to full screen
        RectTransform t = (RectTransform)transform;
        t.SetLeft(0f);
        t.SetRight(0f);
    }

    /// <summary>
    /// Clearing lastFoundIP lets FoundIP accept the next result; until then, later results are
    /// ignored.
    /// </summary>
    public void BeginNetworkScan()
    {
        // Cancleing the show IP delayed Invoke.
        // Just to make sure it does not show the old results, in case of new scanning.
        CancelInvoke("showIPDelayed");

        scanText.text = L.GetString("now_scanning_for_broadcast"); // Trigger desktop application to start the UDP Broadcast service";
        ipText.fontSize = 120;
        ipText.text = string.Empty;
        useIPClickBlocker.SetActive(true);
        window.TurnOn();
        lastFoundIP = string.Empty;
        networkDiscovery.StartListening();
    }

    public void CancelClicked()
    {
        window.TurnOff();
        networkDiscovery.StopListening();
        CancelInvoke("showIPDelayed");
        ipTextAnimator.SetBool("Show", false);
    }

    public void UseThisIPClicked()
    {
        window.TurnOff();
        networkDiscovery.StopListening();

        CancelInvoke("showIPDelayed");
        ipTextAnimator.SetBool("Show", false);

        serverIPInputField.SetTextWithoutNotify(lastFoundIP);
        netClient.TargetAddressChanged(lastFoundIP);

        int port = -1;
        // The port is applied only if it parses into 1 to 65535; otherwise the client keeps its
        // previous port.
        if (lastFoundPort != null && int.TryParse(lastFoundPort, out port) == true && port > 0 && port <= 65535)
        {
            string portString = port.ToString();
            serverPortInputField.SetTextWithoutNotify(portString);
            netClient.TargetPortChanged(portString);
        }
    }

    public void FoundIP(string ip, string port)
    {
        // Only the first result per scan is used; later calls are dropped until BeginNetworkScan
        // resets the field.
        if (StringHelper.IsNullOrEmpty(lastFoundIP))
        {
            // Sometimes Win 10 maps IPv4 addresses to v6. Check for them and map them back to IPv4 so that the user can
            // just use them in their server.
            var ipv4 = IPAddress.Parse(ip);
            if (ipv4.IsIPv4MappedToIPv6)
            {
                foundIpIsV6 = false;
                ip = ipv4.MapToIPv4().ToString();
                ipText.fontSize = 120;
            }
            else
            {
                foundIpIsV6 = true;
                // Smaller font so the longer IPv6 text fits.
                ipText.fontSize = 80;
            }

            lastFoundIP = ip;
            lastFoundPort = port;

            // stop listening for this meaningful message from Desktop.
            networkDiscovery.StopListening();

            // show the ip text after some delay, to make the UI experience smoother
            Invoke("showIPDelayed", 2f);
        }
    }

    private void showIPDelayed()
    {
        ipTextAnimator.SetBool("Show", true);
        ipText.text = lastFoundIP;
        useIPClickBlocker.SetActive(false);
    }
}
