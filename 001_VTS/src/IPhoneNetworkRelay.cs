/*
 * Relays tracking messages between several desktop instances that listen on neighbouring local
 * ports. queueTrySendToOtherInstances fills a concurrent queue, and Update drains it on the main
 * thread. For each message, its Fwd and USB values set the relay state, and the message is re-sent
 * to basePort+1 and/or basePort-1 with Fwd moved one step. Two timers started in Start keep this
 * going: checkState watches for changes in state or port and restarts the connection loop, and
 * connectorLoop opens or drops the up and down clients for the current state and refreshes the
 * smartphone-connected flag.
 */
using System.Collections.Concurrent;
using UnityEngine;
using TelepathyVTS;
using System.Text;
using System.Linq;

public class IPhoneNetworkRelay : MonoBehaviour
{
    private const string DEBUG_TAG = "[VTS Network Relay]";

    /// <summary>
    /// Written by Update, once per message or on disconnect, and read by the timer methods.
    /// </summary>
    private RelayState state;
    /// <summary>
    /// State seen by the previous checkState pass; serialized so it is visible in the inspector.
    /// </summary>
    [SerializeField]
    private RelayState lastState;

    // Prevents a single instance from connecting over for networking loops
    private const int MAX_RELAY_DISTANCE = 32;

    // Target IP, port, etc. for client connection
    private string LOCAL_IP = "127.0.0.1";

    /// <summary>
    /// Filled by queueTrySendToOtherInstances and drained in Update; the concurrent queue lets both
    /// sides run without a lock.
    /// </summary>
    private ConcurrentQueue<VTubeStudioNetworkMessage> networkMessageQueue
    = new ConcurrentQueue<VTubeStudioNetworkMessage>();

    /// <summary>
    /// Checks in priority order, and the first match wins. With no connection the state is
    /// Disconnected. USB 1 gives USBReceiver whatever Fwd is. Fwd 0 gives Receiver, |Fwd| of 32 or
    /// more gives EndInstance, and otherwise the sign picks Upstream or Downstream. Examples: Fwd 3
    /// gives Upstream, Fwd -5 gives Downstream, Fwd -40 gives EndInstance.
    /// </summary>
    private void determineRelayState(int forward, int USB, bool networkConnected, bool usbConnected)
    {
        if (!networkConnected && !usbConnected)
        {
            state = RelayState.Disconnected;
            return;
        }

        if (USB == 1)
        {
            state = RelayState.USBReceiver;
            return;
        }

        if (forward == 0)
        {
            state = RelayState.Receiver;
            return;
        }

        if (Mathf.Abs(forward) >= MAX_RELAY_DISTANCE)
        {
            state = RelayState.EndInstance;
            return;
        }

        if (forward > 0)
        {
            state = RelayState.Upstream;
        }
        else
        {
            state = RelayState.Downstream;
        }
    }

    public VTubeStudioNetworkServer server;
    /// <summary>
    /// Never reset, unlike the per-second counter below.
    /// </summary>
    public volatile int receivedMessages; // CUMULATIVE
    /// <summary>
    /// Reset only by connectorLoop, and only once it exceeds 1.
    /// </summary>
    public volatile int receivedMessagesInLastSecond;
    public IPhoneUSBClient usb;
    /// <summary>
    /// clientUp targets the higher port (or the base port in USB mode) and clientDown the lower
    /// one; null while not in use.
    /// </summary>
    private Client clientUp, clientDown;
    /// <summary>
    /// Both start at -1, so the first checkState pass always sees a port change and restarts the
    /// loop.
    /// </summary>
    private int basePort = -1;
    private int lastBasePort = -1;

    /// <summary>
    /// Connection attempts since the last cancel; only the value 0 matters, to log the first
    /// attempt.
    /// </summary>
    private int upTries, downTries;
    private MinMaxInt MIN_MAX_PORT = new MinMaxInt(2, 65533); // Ports

    // Forward message to other instances if needed
    public void queueTrySendToOtherInstances(VTubeStudioNetworkMessage networkMessage)
    {
        // On other platforms the message is dropped and no counter changes.
        if(PlatformHelper.IsDesktop)
        {
            networkMessageQueue.Enqueue(networkMessage);
            receivedMessages++;
            receivedMessagesInLastSecond++;
        }
    }

    private volatile bool smartphoneConnected = false;

    public bool SmartphoneConnected()
    {
        if(PlatformHelper.IsDesktop)
        {
            return smartphoneConnected;
        }

        return false;
    }

    public bool IsReceivingWiFiDataFromRealSmartphone()
    {
        // Uses the state set by the most recent message, so it is true only while messages arrive
        // with Fwd 0 and no USB flag.
        return smartphoneConnected && state == RelayState.Receiver && PlatformHelper.IsDesktop;
    }

    void Start()
    {
        if (!PlatformHelper.IsDesktop)
        {
            Debug.Log("[VTS Network Relay] VTS network relay not supported on mobile.");
            return;
        }

        // checkState first runs at 8 s and then every 1.06 s; connectorLoop first runs at 9.1 s
        // and then every 1.1 s.
        InvokeRepeating("checkState", 8f, 1.06f);
        InvokeRepeating("connectorLoop", 9f + .1f, 1.1f);
    }

    private void checkState()
    {
        if (state == RelayState.USBReceiver)
        {
            // In USB mode the requested port is used; otherwise the port the server actually
            // bound.
            basePort = server.GetRequestedPort();
        }
        else
        {
            basePort = server.GetActualPort();
        }

        var stateChanged = state != lastState;
        var portChanged = basePort != lastBasePort;
        var anyChanged = stateChanged || portChanged;
        if (anyChanged)
        {
            var reason = stateChanged ? "because state changed" : "because port changed";
            Debug.Log($"{DEBUG_TAG} Update required {reason}. New state: \"{state}\" (was {lastState}) on port {basePort} (was {lastBasePort})");
        }

        lastState = state;
        lastBasePort = basePort;

        // The loop is stopped, connections are dropped 0.1 s later, and the loop restarts at 1.4
        // s. This way the new connections are built for the new state and port, not the old ones.
        if (anyChanged)
        {
            CancelInvoke("connectorLoop");
            Invoke(nameof(cancelActiveConnectionsNow), 0.1f);
            InvokeRepeating("connectorLoop", 1.4f, 1.1f); // start initialization with the new state
        }
    }

    private void cancelActiveConnectionsNow()
    {
        cancelUpstream();
        cancelDownstream();
        // Clearing the counters makes the next attempt log again.
        upTries = 0;
        downTries = 0;
    }

    private void cancelUpstream()
    {
        if (clientUp != null)
        {
            clientUp.Disconnect();
            clientUp = null;
        }
    }

    private void cancelDownstream()
    {
        if (clientDown != null)
        {
            clientDown.Disconnect();
            clientDown = null;
        }
    }

    private void connectorLoop()
    {

        // Example with basePort 8000: Upstream connects to 8001, Downstream to 8000-1 = 7999, and
        // Receiver to both. USBReceiver connects up to 8000 itself.
        if (state == RelayState.Disconnected || state == RelayState.EndInstance)
        {
            cancelActiveConnectionsNow();
        }
        else if (state == RelayState.Upstream)
        {
            cancelDownstream(); // not supported
            startUpstreamAt(basePort + 1);
        }
        else if (state == RelayState.Downstream)
        {
            cancelUpstream(); // not supported
            startDownstreamAt(basePort - 1);
        }
        else if (state == RelayState.USBReceiver)
        {
            cancelDownstream(); // not supported
            startUpstreamAt(basePort);
        }
        else if (state == RelayState.Receiver)
        {
            startUpstreamAt(basePort + 1);
            startDownstreamAt(basePort - 1);
        }

        // The flag is true only if more than one message arrived since the last reset. With one
        // message per tick the counter is not reset, so it reaches 2 on the next tick and sets the
        // flag then.
        smartphoneConnected = false;
        if(receivedMessagesInLastSecond > 1)
        {
            receivedMessagesInLastSecond = 0;
            smartphoneConnected = true;
        }

    }

    /// <summary>
    /// Creates the client lazily and retries on every loop tick while it is neither connected nor
    /// connecting. Ports outside MIN_MAX_PORT are skipped.
    /// </summary>
    private void startUpstreamAt(int port)
    {
        if (MIN_MAX_PORT.ContainsValue(port))
        {
            if (clientUp == null)
            {
                clientUp = new Client();
            }

            if (!clientUp.Connected && !clientUp.Connecting)
            {
                if (upTries == 0)
                {
                    Debug.Log($"{DEBUG_TAG} Attempting to forward data to port {port} (UP).");
                }

                clientUp.Connect(LOCAL_IP, port, true);
                upTries++;
            }
        }

    }

    /// <summary>
    /// Mirror of startUpstreamAt for the lower port, with its own client and attempt counter.
    /// </summary>
    private void startDownstreamAt(int port)
    {
        if (MIN_MAX_PORT.ContainsValue(port))
        {
            if (clientDown == null)
            {
                clientDown = new Client();
            }

            if (!clientDown.Connected && !clientDown.Connecting)
            {
                if (downTries == 0)
                {
                    Debug.Log($"{DEBUG_TAG} Attempting to forward data to port {port} (DOWN).");
                }
                clientDown.Connect(LOCAL_IP, port, true);
                downTries++;
            }
        }

    }

    private void Update()
    {
        if (!PlatformHelper.IsDesktop) return;

        bool networkConnected = server.IsRunningAndConnected();
        bool usbConnected = usb.IsRunningAndConnected();

        // Set here as well because determineRelayState only runs when a message is dequeued.
        if (!networkConnected && !usbConnected)
        {
            state = RelayState.Disconnected;
        }

        while (!networkMessageQueue.IsEmpty)
        {
            VTubeStudioNetworkMessage networkMessage;
            if (networkMessageQueue.TryDequeue(out networkMessage))
            {
                int forward = networkMessage.Fwd;
                int USB = networkMessage.USB;

                // The state is recomputed for every message, so the last message in the batch
                // decides the state the timers see.
                determineRelayState(forward, USB, networkConnected, usbConnected);

                if (clientUp != null)
                {
                    if (clientUp.Connected)
                    {
                        // USB is cleared before sending, so the next instance does not treat
                        // itself as a USB receiver, and then restored. Fwd is sent unchanged, so
                        // with Fwd 0 the next instance becomes Receiver.
                        if (state == RelayState.USBReceiver)
                        {
                            networkMessage.USB = 0;
                            clientUp.Send(
                                 System.Text.Encoding.UTF8.GetBytes(
                                    JSONSerializable<VTubeStudioNetworkMessage>.JSONSerialize(networkMessage, false)
                                )
                            );
                            networkMessage.USB = 1;
                        }
                        else
                        {
                            // Going up, set to next higher value
                            networkMessage.Fwd++;
                            clientUp.Send(
                                 System.Text.Encoding.UTF8.GetBytes(
                                    JSONSerializable<VTubeStudioNetworkMessage>.JSONSerialize(networkMessage, false)
                                )
                            );
                            networkMessage.Fwd--; // rewind back to original value

                        }

                    }
                }

                // connectorLoop drops clientDown in the Upstream and USBReceiver states, so this
                // branch mainly sends in the Receiver and Downstream states.
                if (clientDown != null)
                {
                    if (clientDown.Connected)
                    {
                        // Going down, set to lower value
                        networkMessage.Fwd--;
                        clientDown.Send(
                              System.Text.Encoding.UTF8.GetBytes(
                                 JSONSerializable<VTubeStudioNetworkMessage>.JSONSerialize(networkMessage, false)
                              )
                        );
                        networkMessage.Fwd++; // rewind back to original value
                    }
                }
            }

        }
    }
}
