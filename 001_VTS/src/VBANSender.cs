/*
 * Streams captured audio to a VBAN receiver over UDP on a background thread. The capture callback
 * copies each buffer into a ring buffer and signals an event. The thread then drains the ring
 * buffer, feeds every buffer to the VU bar, and, when the capture manager allows it, packs the
 * samples into VBAN packets of 16-bit values. Start launches the sender only if capture is on;
 * stopSender wakes and joins the thread before closing the socket, and SetPort can restart both
 * for a new destination port.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Audio;
using System.Linq;


public class VBANSender : MonoBehaviour
{
    /// <summary>
    /// Overwritten with the length of the latest callback buffer; the first length also sizes each
    /// ring buffer slot.
    /// </summary>
    public int SamplesPerPacket;
    public string DestIP = "127.0.0.1";

    // The audio input capture manager, which tells us if we're using VBAN or not
    public VTSAudioCapture AudioReadManager;
    public VUBarLeftRight VUBar;
    public bool isRunning;

    /// <summary>
    /// Overwritten by the channel count of every callback, and written into each packet header.
    /// </summary>
    [Range(1, 8)]
    public int Channels = 2;   // 1 = mono, 2 = stereo, etc.

    [Range(8000, 192000)]
    public int SampleRate = 48000;

    private UdpClient udpClient;
    /// <summary>
    /// Packet counter written little-endian into every header; as a uint it wraps after 2^32
    /// packets.
    /// </summary>
    private uint frameCount = 0;

    private System.Threading.Thread udpThread;
    /// <summary>
    /// Auto-reset, so each Set releases one WaitOne.
    /// </summary>
    private AutoResetEvent dataAvailableEvent = new(false);

    /// <summary>
    /// Reused for every packet and touched only by the sender thread: a 28-byte header plus 256
    /// two-byte samples is 540 bytes.
    /// </summary>
    private byte[] udpBufferVBANThread = new byte[1500];
    /// <summary>
    /// Loop flag; stopSender clears it before signalling so the woken thread exits.
    /// </summary>
    private bool senderThreadRunning;

    private string streamName = "VTubeStudio";
    private int destPortVBAN = VBANConstants.DEFAULT_VBAN_PORT;

    /// <summary>
    /// Created lazily on the first callback with 64 slots.
    /// </summary>
    private FloatArrayRingBuffer ringBuffer;

    /// <summary>
    /// Stereo is forced before outputSampleRate is read. The saved port is then validated through
    /// SetPort without saving or restarting.
    /// </summary>
    void Awake()
    {
        if (!PlatformHelper.SupportsSound)
        {
            //sound probably doesn't work with android
            return;
        }

        forceStereo();

        SampleRate = AudioSettings.outputSampleRate;

        destPortVBAN = ConfigManager.GetInt(ConfigManager.C_AUDIO_VBAN_DEST_PORT, VBANConstants.DEFAULT_VBAN_PORT);
        SetPort(destPortVBAN, false, false);
    }

    void Start()
    {
        if (!PlatformHelper.SupportsSound)
        {
            //sound probably doesn't work with android
            return;
        }

        int windowNumber = WindowNameController.GetWindowInstanceNumber();
        // Instance 1 keeps "VTubeStudio" and instance 2 gives "VTubeStudio2"; only the first 16
        // characters reach the header.
        string windowNumberString = (windowNumber > 1) ? string.Format("{0}", windowNumber) : string.Empty;

        streamName = "VTubeStudio" + windowNumberString;

        // Initial status update
        updateThreadState();
    }

    private void forceStereo()
    {
        var config = UnityEngine.AudioSettings.GetConfiguration();

        if (config.speakerMode != AudioSpeakerMode.Stereo)
        {
            Debug.Log("[VTS Audio] Forcing Unity audio output to stereo.");
            config.speakerMode = AudioSpeakerMode.Stereo;
            AudioSettings.Reset(config);
        }
    }

    /// <summary>
    /// Acts only on a change: it starts when capture is on and the sender is stopped, and stops in
    /// the opposite case.
    /// </summary>
    private void updateThreadState()
    {
        bool isOn = AudioReadManager.AudioIsOn;
        if (isOn && !isRunning)
            startSender();
        else if (!isOn && isRunning)
            stopSender();
    }

    /// <summary>
    /// The flag and socket are set before the thread starts, and the listener is registered last,
    /// so audio only arrives once the thread and socket exist.
    /// </summary>
    private void startSender()
    {
        Debug.Log($"[VTS Audio] Starting VBAN audio sender thread on port {destPortVBAN}.");

        senderThreadRunning = true;

        udpClient = new UdpClient(DestIP, destPortVBAN);

        udpThread = new System.Threading.Thread(udpVBANSenderThreadLoop)
        {
            IsBackground = true,
            Priority = System.Threading.ThreadPriority.AboveNormal
        };
        udpThread.Start();

        VTSAudioCapture.Instance.RegisterListener(gotAudioData);

        isRunning = true;
    }

    private void stopSender()
    {
        Debug.Log("[VTS Audio] Stopping VBAN audio sender thread.");

        VTSAudioCapture.Instance.UnregisterListener(gotAudioData);

        // Signalling after clearing the flag wakes a thread blocked in WaitOne; Join then waits
        // for it to leave the loop before the socket it uses is closed.
        senderThreadRunning = false;
        dataAvailableEvent.Set();

        udpThread?.Join();
        udpThread = null;

        udpClient?.Close();
        udpClient = null;

        ringBuffer?.Clear();

        isRunning = false;
    }

    void OnApplicationQuit()
    {
        if (!PlatformHelper.SupportsSound)
        {
            return;
        }

        stopSender();
    }

    private void gotAudioData(float[] data, int channels, float volume)
    {
        Channels = channels;
        SamplesPerPacket = data.Length;

        if (ringBuffer == null)
        {
            int maxValuesCount = SamplesPerPacket;
            int maxFloatArrays = 64;

            this.ringBuffer = new FloatArrayRingBuffer(maxFloatArrays, maxValuesCount);
        }

        this.ringBuffer.TryWrite(data, volume);

        dataAvailableEvent.Set();
    }

    /// <summary>
    /// A single signal may cover several buffers, so each wake drains everything readable.
    /// </summary>
    private void udpVBANSenderThreadLoop()
	{
        while (senderThreadRunning)
        {
            dataAvailableEvent.WaitOne();

            // Volume/VU is tracked separately from data packets, so we can just take all packets.
            while (ringBuffer != null && ringBuffer.TryRead(out var valuesFromBuffer))
            {
                VUBar.GotDataCalcVU(valuesFromBuffer, Channels);
                if (AudioReadManager.SendAudioToOBS())
                {
                    sendUdp(valuesFromBuffer);
                }
            }
        }
    }

    private void sendUdp(float[] samples)
    {
        if (samples == null) return;

        // VBAN max payload is 256 frames
        const int MAX_FRAMES_PER_PACKET = 256;
        int offset = 0;

        while(offset < samples.Length)
        {
            // The limit counts values, not per-channel frames. Example: a 1024-value buffer goes
            // out as 4 packets of 256, and in stereo each header reports 256/2 − 1 = 127.
            int framesToSend = Math.Min(MAX_FRAMES_PER_PACKET, samples.Length - offset);
            int idx = 0;

            //header
            udpBufferVBANThread[idx++] = (byte)'V';
            udpBufferVBANThread[idx++] = (byte)'B';
            udpBufferVBANThread[idx++] = (byte)'A';
            udpBufferVBANThread[idx++] = (byte)'N';

            // When SampleRate is absent from VBAN_SAMPLE_RATE_LIST, index 5 is used.
            int rateIndex = Array.IndexOf(VBANConstants.VBAN_SAMPLE_RATE_LIST, SampleRate);
            if(rateIndex < 0) rateIndex = 5; // 48kHz

            udpBufferVBANThread[idx++] = (byte)(0 | rateIndex); //SR
            udpBufferVBANThread[idx++] = (byte)(framesToSend / Channels - 1); //nSamp
            udpBufferVBANThread[idx++] = (byte)(Channels - 1); //nChans
            // Format code 1 matches the 16-bit samples written in the payload.
            udpBufferVBANThread[idx++] = 1; //bitFormat

            for (int j = 0; j < 16; j++)
            {
                udpBufferVBANThread[idx++] = j < streamName.Length ? (byte)streamName[j] : (byte)0;
            }

            // Counter bytes go lowest first.
            udpBufferVBANThread[idx++] = (byte)(frameCount & 0xFF);
            udpBufferVBANThread[idx++] = (byte)((frameCount >> 8) & 0xFF);
            udpBufferVBANThread[idx++] = (byte)((frameCount >> 16) & 0xFF);
            udpBufferVBANThread[idx++] = (byte)((frameCount >> 24) & 0xFF);


            // payload
            for (int i = 0; i < framesToSend; i++)
            {
                // Scales −1..1 floats to int16 and clamps the result: 1.0 becomes 32767 and −0.5
                // becomes −16384.
                short intSample = (short)Mathf.Clamp(samples[offset + i] * 32768f, -32768f, 32767f);

                //write as int16 little endian
                udpBufferVBANThread[idx++] = (byte)(intSample & 0xFF);
                udpBufferVBANThread[idx++] = (byte)((intSample >> 8) & 0xFF);
            }


            // send the packet
            udpClient.Send(udpBufferVBANThread, idx);

            frameCount++;
            offset += framesToSend;
        }
    }

    /// <summary>
    /// Validates the port with the default as fallback, then also replaces 0, negatives and 65535
    /// or more with the default. The sender restarts only when it is running and a restart is
    /// requested, and the port actually used is returned.
    /// </summary>
    public int SetPort(int newPort, bool save, bool restartThreadIfRunning)
    {
        //do not allow using commonly used TCP / UDP ports (this includes VTSs normal port)
        destPortVBAN = StringHelper.VerifyPort(newPort.ToString(), VBANConstants.DEFAULT_VBAN_PORT.ToString());
        if (destPortVBAN <= 0 || destPortVBAN >= ushort.MaxValue)
        {
            destPortVBAN = VBANConstants.DEFAULT_VBAN_PORT;
        }

        if (save)
        {
            ConfigManager.SetInt(ConfigManager.C_AUDIO_VBAN_DEST_PORT, destPortVBAN);
        }

        if (senderThreadRunning && restartThreadIfRunning)
        {
            stopSender();
            startSender();
        }

        return destPortVBAN;
    }

    public int GetPort()
    {
        return destPortVBAN;
    }
}
