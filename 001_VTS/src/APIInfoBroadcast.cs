/*
 * Broadcasts UDP packets on every local IPv4 subnet so that the API can be found from the network.
 * Start works out directed broadcast addresses from the host's IPv4 addresses and their interface
 * masks, then starts a background thread. After an initial wait, the thread alternates between a
 * JSON state message on broadcastPort and a legacy binary discovery packet on
 * broadcastPort_Legacy. Both kinds go through sendMessageUsingUDPBroadcast, which keeps one
 * UdpClient per port and recreates it after a SocketException. OnDestroy signals shutdownEvent,
 * joins the thread and only then closes the clients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class APIInfoBroadcast : MonoBehaviour
{
    private const int broadcastPort = 47779;
    private const int broadcastPort_Legacy = 47777;

    public VTubeStudioNetworkServer VTSNetworkServer;

    /// <summary>
    /// Directed broadcast addresses, one per local IPv4 address whose mask was found; the list is
    /// built once in Start and reused for every send.
    /// </summary>
    private List<IPAddress> broadcastIP = new List<IPAddress>();

    private static string LOG_TAG = "[APIBroadcast]";
    private Thread apiInfoBroadcastThread;
    private ManualResetEvent shutdownEvent = new ManualResetEvent(false);
    /// <summary>
    /// Volatile so that the broadcast thread sees OnDestroy clearing it.
    /// </summary>
    private volatile bool isRunning = true;

    // Reusable buffer for sending — avoids per-call allocation
    private static byte[] messageBuffer = new byte[8192];
    private static readonly System.Random random = new System.Random();

    // Reuse UdpClients per port to avoid binding ephemeral ports on every send
    private Dictionary<int, UdpClient> udpClientsByPort = new Dictionary<int, UdpClient>();

    void Start()
    {
        if (PlatformHelper.IsDesktop == false)
        {
            return;
        }

        // The addresses are computed before the thread starts, so the thread only reads this list.
        broadcastIP = getBroadcastIPs();

        apiInfoBroadcastThread = new Thread(threadLoopUDPBroadcast);
        // A background thread does not keep the process alive, though OnDestroy still stops it
        // explicitly.
        apiInfoBroadcastThread.IsBackground = true;
        apiInfoBroadcastThread.Start();
    }

    private void sendUDPBroadcast_API()
    {
        // Called only from the broadcast thread, so every getter here runs off the Unity main
        // thread.
        VTubeStudioAPIStateBroadcast vtsAPIStateBroadcast = new VTubeStudioAPIStateBroadcast();

        vtsAPIStateBroadcast.windowTitle = WindowNameController.GetWindowTitle();
        vtsAPIStateBroadcast.port = VTubeStudioAPI.GetActualPort();
        vtsAPIStateBroadcast.trackingPort = VTSNetworkServer.GetActualPort();
        vtsAPIStateBroadcast.active = VTubeStudioAPI.GetVTubeStudioAPIState().Equals(APIState.On);
        vtsAPIStateBroadcast.instanceID = InstanceIDHelper.GetInstanceID();

        APIBaseMessage<VTubeStudioAPIStateBroadcast> broadcastMessage = VTubeStudioAPI.GetBasicResponse<VTubeStudioAPIStateBroadcast>("", "VTubeStudioAPIStateBroadcast", "VTubeStudioAPIStateBroadcast");
        broadcastMessage.data = vtsAPIStateBroadcast;

        string broadcastMessageJson = JsonUtility.ToJson(broadcastMessage);
        sendMessageUsingUDPBroadcast(broadcastPort, broadcastMessageJson);
    }

    private static byte[] GetBytesForInt(int i)
    {
        // BitConverter uses host byte order, so reversing gives big-endian on little-endian hosts;
        // for example, 1 becomes 00 00 00 01.
        byte[] bytes = BitConverter.GetBytes(i);
        Array.Reverse(bytes);
        return bytes;
    }

    private void sendUDPBroadcast_OldDiscovery()
    {
        List<byte> discoveryMessage = new List<byte>();

        // Predefined "Magic numbers" -- this is the discovery header
        discoveryMessage.AddRange(new byte[] { 0, 0, 9 });

        // Generate Message Sender ID
        byte[] senderIDBytes = new byte[2];
        // Two fresh random bytes are generated for each packet.
        random.NextBytes(senderIDBytes);

        // Get VTS API Port
        int vtsPort = VTSNetworkServer.GetActualPort();

        // Add message buffer
        discoveryMessage.AddRange(senderIDBytes);
        // After the header and the sender bytes come a big-endian 2222, 32 zero bytes and two
        // big-endian 1s, followed by the name.
        discoveryMessage.AddRange(GetBytesForInt(2222));
        discoveryMessage.AddRange(new byte[32]);
        discoveryMessage.AddRange(GetBytesForInt(1));
        discoveryMessage.AddRange(GetBytesForInt(1));

        // Add device name
        string deviceName = $"VTS_BRDC_HELLO_[{vtsPort}]";
        // Each ASCII byte is followed by a zero, which yields the UTF-16LE form of the name; for
        // example, 'V' becomes 56 00.
        byte[] deviceNameBytes = Encoding.ASCII.GetBytes(deviceName);
        for (int i = 0; i < deviceNameBytes.Length; i++)
        {
            discoveryMessage.Add(deviceNameBytes[i]);
            discoveryMessage.Add(0); // Need an extra 0 for each bye in the name
        }

        byte[] bytesToSend = discoveryMessage.ToArray();

        // A null message selects the payloadOverride path in sendMessageUsingUDPBroadcast.
        sendMessageUsingUDPBroadcast(broadcastPort_Legacy, null, bytesToSend);
    }

    // Sends data to client by directly using UDP broadcasting
    private void sendMessageUsingUDPBroadcast(int portToSendOn, string message, byte[] payloadOverride = default)
    {
        // With an empty address list nothing is sent and no error is raised.
        foreach (var currentIP in broadcastIP)
        {
            // Use IPEndPoint struct to contain IP address and dedicated port number
            IPEndPoint broadcastEndPoint = new IPEndPoint(currentIP, portToSendOn);

            // Reuse UdpClient per port — avoids binding a NEW ephemeral port every send
            if (!udpClientsByPort.TryGetValue(portToSendOn, out UdpClient udpClient))
            {
                // EnableBroadcast must be set before sending to a broadcast address.
                udpClient = new UdpClient();
                udpClient.EnableBroadcast = true;
                udpClientsByPort[portToSendOn] = udpClient;
            }

            byte[] bytesToSend;
            int bytesLength;

            if (message == default && payloadOverride != default)
            {
                // Legacy path: pre-built byte array (legacy discovery message)
                bytesToSend = payloadOverride;
                bytesLength = bytesToSend.Length;
            }
            else
            {
                // API state path: encode JSON string into reusable buffer (zero-alloc)
                bytesLength = Encoding.ASCII.GetBytes(message, 0, message.Length, messageBuffer, 0);
                bytesToSend = messageBuffer;
            }

            try
            {
                // Only the first bytesLength bytes are sent, so bytes left in the buffer from an
                // earlier, longer message are ignored.
                udpClient.Send(bytesToSend, bytesLength, broadcastEndPoint);
            }
            catch (SocketException)
            {
                // Dispose and recreate the UdpClient so subsequent sends succeed
                udpClient.Close();
                udpClientsByPort.Remove(portToSendOn);

                udpClient = new UdpClient();
                udpClient.EnableBroadcast = true;
                udpClientsByPort[portToSendOn] = udpClient;

                // The retry has no catch of its own: a second failure propagates to the thread
                // loop, and the remaining addresses are skipped for that round.
                udpClient.Send(bytesToSend, bytesLength, broadcastEndPoint);
            }
        }
    }

    public List<IPAddress> getBroadcastIPs()
    {
        List<IPAddress> result = new List<IPAddress>();
        List<IPAddress> localIPs = new List<IPAddress>();

        // Only IPv4 addresses are kept, because the arithmetic below works on four-byte addresses.
        IPAddress[] ipList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
        foreach (var currentIP in ipList)
        {
            if (currentIP.AddressFamily == AddressFamily.InterNetwork)
            {
                localIPs.Add(currentIP);
            }
        }

        foreach (var currentIP in localIPs)
        {
            var broadcastMask = getHostMask(currentIP);

            // Addresses for which no interface mask was found are skipped.
            if (broadcastMask == default || currentIP == default)
            {
                continue;
            }

            byte[] invertedMaskBytes = new byte[4];
            byte[] broadcastIPBytes = new byte[4];

            // CALCULATE BROADCAST ADDRESS
            // Invert the MASK octets, after that OR it with the host (bottlenet, hostbits). Bottlenet deconstructs subnet into bits, 1s and 0s.
            for (int invertedMaskOctets = 0; invertedMaskOctets < 4; invertedMaskOctets++)
            {
                invertedMaskBytes[invertedMaskOctets] = (byte)~broadcastMask.GetAddressBytes().ElementAt(invertedMaskOctets);

                broadcastIPBytes[invertedMaskOctets] = (byte)(currentIP.GetAddressBytes().ElementAt(invertedMaskOctets) | invertedMaskBytes[invertedMaskOctets]);
            }

            result.Add(new IPAddress(broadcastIPBytes));
        }

        return result;
    }

    private IPAddress getHostMask(IPAddress ip)
    {
        NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
        foreach (var current in networkInterfaces)
        {
            var containingHost = ip;
            IPInterfaceProperties ipProps = current.GetIPProperties();
            foreach (UnicastIPAddressInformation uniAdress in ipProps.UnicastAddresses)
            {
                // Matches by string form across every interface; the first matching unicast
                // entry's IPv4Mask is returned, and null means no interface has this address.
                if (uniAdress.Address.ToString() == containingHost.ToString())
                {
                    return uniAdress.IPv4Mask;
                }
            }
        }

        return null;
    }

    private void threadLoopUDPBroadcast()
    {
        // Waits 7210 ms before the first send. If OnDestroy signals during this wait, WaitOne
        // returns early, isRunning is already false and the loop below never runs.
        shutdownEvent.WaitOne(7210);

        if (isRunning)
        {
            Logger.LogFromThread(LOG_TAG + " Starting API info broadcast thread.", true);
        }
        else
        {
            Logger.LogFromThread(LOG_TAG + " Shutting down API info broadcast thread. No data was sent.", true);
        }

        int broadcastNumber = 0;
        while (isRunning)
        {
            broadcastNumber++;

            try
            {
                // Odd rounds (1, 3, 5) send the JSON state and even rounds send the legacy packet,
                // so with the 2133 ms wait each kind goes out about every 4266 ms.
                if (broadcastNumber % 2 == 1)
                {
                    sendUDPBroadcast_API();
                }
                else
                {
                    sendUDPBroadcast_OldDiscovery();
                }
            }
            catch (Exception e)
            {
                // The error is logged and the loop continues, so one failed round does not stop
                // later broadcasts.
                Logger.LogErrorFromThread(LOG_TAG + " " + e.GetType() + " - " + (e.Message == null ? "" : e.Message) + " " + (e.StackTrace == null ? "" : e.StackTrace), true);
            }

            // WaitOne returns true as soon as shutdownEvent is set, which ends the thread without
            // waiting out the interval.
            if (shutdownEvent.WaitOne(2133))
            {
                Logger.LogFromThread(LOG_TAG + " Shutting down API info broadcast thread.", true);
                return;
            }
        }
    }

    private void OnDestroy()
    {
        // Skips cleanup when Start never created the thread, as on non-desktop platforms, or when
        // this has already run.
        if (PlatformHelper.IsDesktop == false || isRunning == false || apiInfoBroadcastThread == null || shutdownEvent == null)
        {
            return;
        }

        isRunning = false;

        // Set wakes the waiting thread at once and Join waits for it to exit, so no send can use a
        // client after the loop below closes it.
        shutdownEvent?.Set();
        apiInfoBroadcastThread?.Join();

        // Dispose all reusable UdpClients
        try
        {
            foreach (var kvp in udpClientsByPort)
            {
                kvp.Value?.Close();
            }
        }
        catch { }

        udpClientsByPort.Clear();
    }
}
