/*
 * Shows the live upload and download bitrate of the Mirror FizzySteam transport. While this user
 * is in a session, calculateData runs every COLLECTION_SECONDS. It reads the byte counters of the
 * server side or the client side, depending on whether a server is active, and converts them to
 * kbit/s. It then writes the values to two pairs of labels and zeroes the counters, so each run
 * measures only the interval since the last one. Joining starts the loop; leaving stops it, resets
 * everything and re-enables the click blocker.
 */
using Mirror;
using Steamworks;
using TMPro;
using UnityEngine;

public class UploadDownloadByteCounter : VNetSingletonMonoBehaviour<UploadDownloadByteCounter>
{
    private const int COLLECTION_SECONDS = 1; // Standard is 1 second.

    private const string KBITS_STRING = "kbit/s";

    /// <summary>
    /// Starts at -13 and rises by one per collection; a log line is written whenever it is a
    /// multiple of LOG_EVERY_X_COLLECTIONS.
    /// </summary>
    [SerializeField] private int collectionCounter = -13;

    [SerializeField] private float upKbps;
    [SerializeField] private float downKbps;
    [SerializeField] private int upBytes;
    [SerializeField] private int downBytes;

    /// <summary>
    /// 480 collections, which is 8 minutes at one collection per second. With the -13 start, the
    /// first log comes after 13 collections.
    /// </summary>
    private const int LOG_EVERY_X_COLLECTIONS = 60 * 8;

    public TextMeshProUGUI UploadSpeedText;
    public TextMeshProUGUI DownloadSpeedText;
    public TextMeshProUGUI UploadSpeedText_CollabControl;
    public TextMeshProUGUI DownloadSpeedText_CollabControl;
    public GameObject UploadDownloadSpeedClickBlocker;

    /// <summary>
    /// No message handlers are registered; only network events are used.
    /// </summary>
    public override void RegisterHandlers()
    {
    }

    public override void UnregisterHandlers()
    {
    }

    private void Awake()
    {
        InitVNetSingleton(this);
        resetDataCounters();
        resetStatistics();
    }

    private void Start()
    {
        UploadDownloadSpeedClickBlocker.SetActive(true);
    }

    private void calculateData()
    {
        bool isServer = NetworkServer.active;
        
        if (isServer)
        {
            // Calc upload/download during the last COLLECTION_SECONDS seconds.
            upBytes = Mirror.FizzySteam.NextServer.UpBytes / COLLECTION_SECONDS;
            downBytes = Mirror.FizzySteam.NextServer.DownBytes / COLLECTION_SECONDS;
            upKbps = ByteHelper.BytesToKilobits(upBytes);
            downKbps = ByteHelper.BytesToKilobits(downBytes);
        }
        else
        {
            // Calc upload/download during the last COLLECTION_SECONDS seconds.
            upBytes = Mirror.FizzySteam.NextClient.UpBytes / COLLECTION_SECONDS;
            downBytes = Mirror.FizzySteam.NextClient.DownBytes / COLLECTION_SECONDS;
            upKbps = ByteHelper.BytesToKilobits(upBytes);
            downKbps = ByteHelper.BytesToKilobits(downBytes);
        }

        UploadSpeedText.text = formattedKbits(upKbps);
        DownloadSpeedText.text = formattedKbits(downKbps);
        UploadSpeedText_CollabControl.text = formattedKbits(upKbps);
        DownloadSpeedText_CollabControl.text = formattedKbits(downKbps);

        collectionCounter++;

        if (collectionCounter % LOG_EVERY_X_COLLECTIONS == 0)
        {
            Debug.Log(
                $"[VNet] Upload/Download bitrate log ({(isServer ? "host" : "client")}). Upload: {UploadSpeedText.text}. Download: {DownloadSpeedText.text}.");
        }

        // Zeroing after each read makes the next call measure a fresh interval.
        resetDataCounters();
    }

    /// <summary>
    /// Clears both server and client counters, whichever side is in use.
    /// </summary>
    private void resetDataCounters()
    {
        Mirror.FizzySteam.NextServer.UpBytes = 0;
        Mirror.FizzySteam.NextServer.DownBytes = 0;

        Mirror.FizzySteam.NextClient.UpBytes = 0;
        Mirror.FizzySteam.NextClient.DownBytes = 0;
    }

    private void resetStatistics()
    {
        collectionCounter = -13; // Handle initial connection latencies, which may spike bitrate temporarily.
        upKbps = 0;
        downKbps = 0;
        upBytes = 0;
        downBytes = 0;
        UploadSpeedText.text = formattedKbits(0);
        DownloadSpeedText.text = formattedKbits(0);
        UploadSpeedText_CollabControl.text = formattedKbits(0);
        DownloadSpeedText_CollabControl.text = formattedKbits(0);
    }

    public override void NetworkEventCallback(NetworkEventType networkEvent, NetworkEventData networkEventData)
    {
        if (networkEvent == NetworkEventType.YouJoinedAsClient)
        {
            // Starts the periodic sampling and clears counters and statistics, so traffic from
            // before joining is not counted.
            InvokeRepeating(nameof(calculateData), COLLECTION_SECONDS, COLLECTION_SECONDS);
            resetDataCounters();
            resetStatistics();
            UploadDownloadSpeedClickBlocker.SetActive(false);
        }
        else if (networkEvent == NetworkEventType.YouLeftAsClient)
        {
            // Stops sampling and shows zero rates again.
            CancelInvoke(nameof(calculateData));
            resetDataCounters();
            resetStatistics();
            UploadDownloadSpeedClickBlocker.SetActive(true);
        }
    }

    public float GetUploadKbits()
    {
        return upKbps;
    }

    public float GetDownloadKbits()
    {
        return downKbps;
    }

    private static string formattedKbits(float kbits)
    {
        // Negative values are shown as 0, and one decimal is kept: 12.345 becomes "12.3 kbit/s".
        return Mathf.Clamp(kbits, 0, float.MaxValue).ToString("0.0") + " " + KBITS_STRING;
    }
}
