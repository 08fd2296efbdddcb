using VTS;
using UnityEngine; // Debug.Log
using Mirror;

public class MessageHandler_FPS : VNetSingletonMonoBehaviour<MessageHandler_FPS>
{
    public const int DEFAULT_SEND_FPS =  50;
    public const int MIN_SEND_FPS     =  10;
    public const int MAX_SEND_FPS     =  60;

    public struct Message_ServerToClient_FPS : NetworkMessage
    {
        public int FPS;
    }

    /// <summary>
    /// Clamped once at load so the starting rate always falls within the min/max range.
    /// </summary>
    private static int sendFPS  = DEFAULT_SEND_FPS.ClampBetween(MIN_SEND_FPS, MAX_SEND_FPS);
    /// <summary>
    /// Replaced in Awake with 1/sendFPS; example: 50 FPS gives 0.02 seconds between sends.
    /// </summary>
    private static float waitTime = 0.1f;

    public GenericSlider MultiplayerFPSSlider;

    public override void RegisterHandlers()
    {
        NetworkClient.RegisterHandler<Message_ServerToClient_FPS>(receivedFPSUpdateFromServer);
    }

    public override void UnregisterHandlers()
    {
        NetworkClient.UnregisterHandler<Message_ServerToClient_FPS>();
    }

    private void Awake()
    {
        waitTime = 1f / sendFPS;
        InitVNetSingleton(this);
    }

    private void sendFPSUpdateToAllClients()
    {
        if (NetworkServer.active)
        {
            Message_ServerToClient_FPS msg = new Message_ServerToClient_FPS()
            {
                FPS = sendFPS
            };
            // Also reaches the host's own client, whose handler then skips the slider update
            // because it is the server.
            NetworkServer.SendToAll(msg, 0, true); // CAREFUL #1 WITH SELF
        }
    }

    private void receivedFPSUpdateFromServer(Message_ServerToClient_FPS fpsMessage)
    {
        // Incoming values are clamped, so a bad host value can never make waitTime zero or huge.
        sendFPS = fpsMessage.FPS.ClampBetween(MIN_SEND_FPS, MAX_SEND_FPS);
        waitTime = 1f / sendFPS;

        bool isHost = NetworkServer.active;

        if (!isHost)
        {
            SetFPSFromHost(sendFPS);
        }

        Debug.Log($"[VNet] Host{(isHost ? " (you) " : " ")}updated session data exchange rate to {sendFPS} updates per second.");
    }

    public void SetFPSFromHost(int newFPS)
    {
        if (!NetworkServer.active)
        {
            sendFPS = newFPS.ClampBetween(MIN_SEND_FPS, MAX_SEND_FPS);
            waitTime = 1f / sendFPS;
            // Maps the FPS onto 0..SliderRange and adds MIN_SEND_FPS; example: range 50 and 20 FPS
            // give 0.2*50+10 = 20.
            int sliderValue = (int)((((float)sendFPS).MapAndClamp(MIN_SEND_FPS, MAX_SEND_FPS, 0, 1) * MultiplayerFPSSlider.SliderRange) + MIN_SEND_FPS);
            // Keeps the offset result inside the slider's range, so values near the maximum are
            // clamped to SliderRange.
            sliderValue = sliderValue.ClampBetween(0, MultiplayerFPSSlider.SliderRange);
            MultiplayerFPSSlider.SetValueManual(sliderValue);
        }
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            RegisterHandlers();
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            UnregisterHandlers();
        }
    }

    public void HostDataFPSChanged(int newSendFPS)
    {
        newSendFPS = newSendFPS.ClampBetween(MIN_SEND_FPS, MAX_SEND_FPS);
        // Compared after clamping, so inputs beyond the limits that clamp to the current rate send
        // nothing.
        bool valueChanged = newSendFPS != sendFPS;

        sendFPS = newSendFPS;
        waitTime = 1f / sendFPS;

        if (valueChanged && NetworkServer.active)
        {
            // Slight delay important; otherwise the host could change its own value to 50, then spam the "scroll down entry list" button, and then update 
            // the FPS from 50 to, say, 20 and send that to all clients. Another one or 2 scrolls down would send it to a value that would have worked if the host ever sent it.
            // Server => Host message goes through, client => host goes through after delay though and then invalidates the previously sent 10 FPS
            CancelInvoke(nameof(sendFPSUpdateToAllClients));
            Invoke(nameof(sendFPSUpdateToAllClients), 0.15f);
        }
    }

    public static int GetFPS()
    {
        return sendFPS;
    }

    public static float GetSendSleepTimeSeconds()
    {
        return waitTime;
    }
}
