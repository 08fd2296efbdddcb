/*
 * Listens on two UDP ports for a broadcast from the desktop app and passes the sender's IP and
 * port to the scan window. StartListening sets a shared static flag and starts two background
 * tasks, one per port and message format. Each task receives one datagram at a time with a 1200 ms
 * timeout. It then parses the datagram either as JSON or as a legacy UTF-16 payload holding a
 * bracketed port. The first valid broadcast clears the flag, which ends both loops, and its result
 * reaches NetworkScanWindow.FoundIP through the main-thread dispatcher. StopListening clears the
 * same flag, and desktop platforms skip scanning entirely.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Newtonsoft.Json;


public class NetworkDiscoveryScanner : MonoBehaviour
{
    private NetworkScanWindow networkScanWindow;

    private VTubeStudioNetworkAccessTrigger networkAccess;

    private UnityMainThreadDispatcher mainTheadDispatcher;

    /// <summary>
    /// Static and volatile because both background loops read it while the main thread writes it;
    /// clearing it is the only way the loops end.
    /// </summary>
    private static volatile bool scanning;
    private Task listenTask_API;
    private Task listenTask_Old;

    private const string LOG_TAG = "[NetworkDiscovery]";
    private const string BC_TAG = "VTS_BRDC_HELLO";
    /// <summary>
    /// Upper bound for each receive attempt; a loop notices a cleared flag only after its current
    /// attempt ends, so stopping can take up to this long.
    /// </summary>
    private const int UDP_RECV_TIMEOUT_MILLISECONDS = 1200;
    /// <summary>
    /// Legacy broadcasts arrive on this port and are parsed as UTF-16 text; the other port carries
    /// the JSON API broadcast.
    /// </summary>
    private const int udpBroadcastPort_Old = 47777;
    private const int udpBroadcastPort_API = 47779;

    void Awake()
    {
        // Both are looked up once here; the iPhone permission call and every reported result
        // depend on them being present in the scene.
        networkAccess = FindFirstObjectByType<VTubeStudioNetworkAccessTrigger>();
        networkScanWindow = FindFirstObjectByType<NetworkScanWindow>();
    }

    public void StartListening()
    {
        if (PlatformHelper.IsDesktop)
        {
            // Does not apply on macOS/Windows
            return;
        }

        if (PlatformHelper.IsIphone)
        {
            // Need to open this to get the system permission popup alert locally on iOS.
            networkAccess.TriggerNetworkPermissionRequest();
        }

        // The dispatcher must be set before the tasks start, because each receive loop enqueues a
        // log message right away.
        if (mainTheadDispatcher == null)
        {
            mainTheadDispatcher = UnityMainThreadDispatcher.Instance();
        }

        Debug.Log("[NetworkDiscovery] Starting VTube Studio PC app scan...");
        // Set before Task.Run so the new loops do not see false and exit at once.
        scanning = true;

        // Two independent loops share the one scanning flag; whichever accepts a broadcast first
        // clears it and so ends both.
        listenTask_Old = Task.Run(() => receiveUDPBroadcastMessageAsync(udpBroadcastPort_Old, false));
        listenTask_API = Task.Run(() => receiveUDPBroadcastMessageAsync(udpBroadcastPort_API, true));

        Debug.Log($"{LOG_TAG} Started VTube Studio PC app scan on port {udpBroadcastPort_Old} (old version) and {udpBroadcastPort_API} (API broadcast).");
    }


    /// <summary>
    /// Runs on a thread-pool thread, so every Unity call goes through the main-thread dispatcher.
    /// </summary>
    private async Task receiveUDPBroadcastMessageAsync(int port, bool apiBroadcast)
    {
        mainTheadDispatcher.Enqueue(() => { Debug.Log($"{LOG_TAG} Started VTube Studio PC app scan on port {port}. Type: {(apiBroadcast == true ? "API" : "Legacy")}."); });

        while (scanning)
        {
            byte[] buffer = null;
            string fromIP = null;

            // A fresh UdpClient is bound to the port for every receive attempt and disposed at the
            // end of the using block, so the port is released between attempts.
            using (UdpClient client = new UdpClient(port))
            {
                var timeoutCancellationTokenSource = new CancellationTokenSource();
                // The delay task below completes as canceled once this token fires, which is how
                // WhenAny gives up on a receive after 1200 ms.
                timeoutCancellationTokenSource.CancelAfter(UDP_RECV_TIMEOUT_MILLISECONDS);

                var receiveTask = client.ReceiveAsync();
                var timerTask = Task.Delay(Timeout.Infinite, timeoutCancellationTokenSource.Token);

                client.Client.ReceiveTimeout = UDP_RECV_TIMEOUT_MILLISECONDS;

                bool receivedSuccessfully = false;

                try
                {
                    // Whichever task finishes first decides: a datagram fills buffer and fromIP,
                    // while the timer or any exception leaves receivedSuccessfully false.
                    var firstCompletedTask = await Task.WhenAny(receiveTask, timerTask);
                    if (firstCompletedTask == receiveTask)
                    {
                        var result = await receiveTask;
                        buffer = result.Buffer;
                        fromIP = result.RemoteEndPoint?.Address?.ToString();
                        receivedSuccessfully = true; // Mark as received successfully
                    }
                    else
                    {
                        receivedSuccessfully = false; // Timer completed first
                    }
                }
                catch
                {
                    receivedSuccessfully = false;
                }

                if (!receivedSuccessfully)
                {
                    // Resetting buffer and fromIP makes the checks below skip this round.
                    client?.Close();
                    buffer = null;
                    fromIP = null;
                }
            }

            // Both formats must be 54 to 2047 bytes long, so other datagrams are ignored without a
            // log. A flag cleared during the wait also drops the result.
            if (scanning && fromIP != null && buffer != null && buffer.Length > 53 && buffer.Length < 2048)
            {
                bool isVTubeStudioBroadcast = false;
                string portString = null;
                string fromIPString = null;

                APIBaseMessage<VTubeStudioAPIStateBroadcast> discoveryMessageAPI = new APIBaseMessage<VTubeStudioAPIStateBroadcast>();

                if (apiBroadcast)
                {
                    // New API broadcast
                    try
                    {
                        // It counts as a valid broadcast when it deserializes and carries a
                        // trackingPort above zero; any parse error just marks it invalid.
                        discoveryMessageAPI = JsonConvert.DeserializeObject<APIBaseMessage<VTubeStudioAPIStateBroadcast>>(Encoding.UTF8.GetString(buffer));

                        if (discoveryMessageAPI != null && discoveryMessageAPI.data != null && discoveryMessageAPI.data.trackingPort > 0)
                        {
                            isVTubeStudioBroadcast = true;
                            portString = discoveryMessageAPI.data.trackingPort.ToString();
                            fromIPString = fromIP;
                        }
                    }
                    catch
                    {
                        isVTubeStudioBroadcast = false;
                    }
                }
                else
                {
                    // Old broadcast

                    // Size check - Data begins after 49 bytes - should be below 2k (we don't expect port info above 5 digits)
                    try
                    {
                        int startIndex = 49;
                        // The legacy payload starts at byte 49 and is decoded as UTF-16
                        // little-endian text (Encoding.Unicode).
                        string data = buffer.Length > 53
                            ? Encoding.Unicode.GetString(buffer.Skip(startIndex).ToArray())
                            : null;
                        if (data != null && data.Length >= 6 && data.Length <= 1024 && data.Contains(BC_TAG)) // Rough size check, another Size check, must contain our TAG
                        {
                            string dataString = "";
                            // The port sits between the first '[' and the next ']': for text like
                            // ...[25565]... element 1 of the split is 25565.
                            string[] dataStringSplit = data.Split(
                                    new Char[2] { '[', ']' });   // Get rid of the messy Encoding.
                            if (dataStringSplit.Length > 1)
                            {
                                dataString = dataStringSplit[1];
                                // Requires at least two characters and a value from 1 to 65535, so
                                // [7] and [70000] are both rejected.
                                if (dataString != null &&
                                    dataString.Length > 1 &&
                                    int.TryParse(dataString, out var parsedPort) &&
                                    parsedPort >= 1 && parsedPort <= 65535
                                )
                                {
                                    isVTubeStudioBroadcast = true;
                                    portString = parsedPort.ToString();
                                    fromIPString = fromIP;
                                }
                            }
                        }
                        else
                        {
                            mainTheadDispatcher.Enqueue(() => { Debug.Log($"{LOG_TAG} Received invalid broadcast on port {port}. Size mismatch or data error."); });
                        }
                    }
                    catch
                    {
                        isVTubeStudioBroadcast = false;
                    }
                }

                // Checked again because the other loop may have cleared the flag while this
                // datagram was being parsed.
                if (scanning)
                {
                    if (isVTubeStudioBroadcast)
                    {
                        // Clearing the flag here makes both loops end after their current round.
                        scanning = false;
                        mainTheadDispatcher.Enqueue(
                       () =>
                       {
                           Debug.Log($"[NetworkDiscovery] Received VTS app broadcast from IP {fromIPString} ({((apiBroadcast) ? "API broadcast" : "legacy broadcast")}). Port is {portString}.");

                       });

                        // FoundIP updates Unity UI objects, which must be touched on the main
                        // thread, hence the dispatcher.
                        mainTheadDispatcher.Enqueue(() =>
                        {
                            networkScanWindow.FoundIP(fromIPString, portString);
                        });
                    }
                    else
                    {
                        mainTheadDispatcher.Enqueue(() => { Debug.Log($"{LOG_TAG} Received invalid broadcast on port {port}. Size mismatch or deserialization error."); });
                    }
                }
            }

            buffer = null;
            fromIP = null;
        }
        // Reached once scanning is false, after the last receive attempt and its socket are done.
        mainTheadDispatcher.Enqueue(() => { Debug.Log($"{LOG_TAG} Shutting down VTube Studio PC app scan UDP receiver on port {port}."); });
    }

    public void StopListening()
    {
        if (PlatformHelper.IsDesktop)
        {
            // Does not apply on macOS/Windows
            return;
        }

        Debug.Log("[NetworkDiscovery] Stopping VTube Studio PC app scan.");
        // Only clears the flag; the receive tasks end on their own after their current receive
        // attempt.
        scanning = false;
    }

    void OnDestroy()
    {
        // Clears the flag when the object goes away, so the background loops stop instead of
        // outliving it.
        if (!PlatformHelper.IsDesktop && scanning)
        {
            StopListening();
        }
    }

}
