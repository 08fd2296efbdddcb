/*
 * Receives motion frames over UDP and hands parsed bone poses to MocopiController. A socket
 * callback off the main thread checks that a datagram's first chunk has a known four-character
 * tag. It keeps the datagram only if it comes from the selected sender, and queues it. LateUpdate
 * drains the queue on the main thread, parses each datagram into bones and forwards them. Once a
 * second, checkFPSAndSelectSender turns the packet count into an FPS value and re-picks the sender
 * from those heard in that second. StartReceiving must run before data flows, and the queue,
 * counters and receiving flag are static, so all instances share them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using System.Collections.Concurrent;
using System.Linq;

public class VTSMocopiReceiver : MonoBehaviour
{
    /// <summary>
    /// ChangePort takes effect only on the next StartReceiving, where the socket is bound.
    /// </summary>
    private int port = 12351;

    /// <summary>
    /// Tags the first chunk of a datagram may carry for it to be accepted; any other datagram is
    /// dropped on the receiver thread.
    /// </summary>
    private static List<string> allowedFourCC = new List<string> {
        "skdf", "head", "sndf", "bons", "bndt", "fram", "ipad", "rcvp", "fnum", "time", "btdt"
    };

    /// <summary>
    /// One chunk: a 4-byte little-endian size, a 4-character ASCII tag, then Size bytes of body, as
    /// read by parseSMF2.
    /// </summary>
    public struct SMFData
    {
        public uint Size;
        public string FourCC;
        public byte[] Data;

        public override string ToString()
        {
            return $"<SMFData: {Size} bytes, {FourCC}>";
        }
    }

    private bool MOCOPI_LOG_DETAILS = false;

    public VTSMocopiController MocopiController;

    public int currentFPS = 0;

    /// <summary>
    /// Senders heard with valid data since the last once-a-second check; used by both the socket
    /// thread and the main thread, hence senderLock.
    /// </summary>
    HashSet<string> activeSenders = new HashSet<string>();
    readonly object senderLock = new object();

    static bool isReceiving = false;
    UdpClient udpClient;

    //metrics
    static int receivedDataPacketsWithinLastSecond = 0;
    static int FPS = 0;

    private List<MocopiBoneData> currentBoneList = new List<MocopiBoneData>();
    Dictionary<MocopiBoneID, MocopiBoneData> boneData = new Dictionary<MocopiBoneID, MocopiBoneData>();

    /// <summary>
    /// Hand-off between the socket callback, which enqueues, and LateUpdate, which dequeues.
    /// </summary>
    static ConcurrentQueue<byte[]> receivedMessages = new ConcurrentQueue<byte[]>();
    /// <summary>
    /// Detailed logging is forced off outside the editor before config is read, so in builds only
    /// the stored setting can turn it on.
    /// </summary>
    private void Start()
    {
        if (!Application.isEditor && MOCOPI_LOG_DETAILS)
        {
            MOCOPI_LOG_DETAILS = false;
        }

        if (!MOCOPI_LOG_DETAILS)
        {
            MOCOPI_LOG_DETAILS = ConfigManager.GetBool(ConfigManager.C_MOCOPI_LOG_DETAILS, false);
        }

        receivedDataPacketsWithinLastSecond = 0;
        FPS = 0;
        currentFPS = 0;
    }

    private void LateUpdate()
    {
        if (isReceiving)
        {
            checkIfDataArrived();
        }
    }

    /// <summary>
    /// Maps an angle into [-180, 180]; C#'s % keeps the sign, e.g. 270 becomes -90 and -350 becomes
    /// 10.
    /// </summary>
    private float normalizeAngle(float angle)
    {
        angle = angle % 360;

        if (angle > 180)
            angle -= 360;
        if (angle < -180)
            angle += 360;

        return angle;
    }

    private Vector3 normalizeEuler(Vector3 euler)
    {
        return new Vector3(normalizeAngle(euler.x), normalizeAngle(euler.y), normalizeAngle(euler.z));
    }

    public void ChangePort(int newPort)
    {
        port = newPort;
    }

    /// <summary>
    /// Restarts if already running, binds to all local addresses on port, starts the receive chain
    /// and the one-second timer, then clears buffers and raises isReceiving.
    /// </summary>
    public void StartReceiving()
    {
        if (udpClient != null) //stop now if we are already receiving
        {
            StopReceiving();
        }

        //clear old data
        lock (senderLock)
        {
            activeSenders.Clear();
            selectedSenderKey = null;
        }

        //start the receiver
        IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Any, port);
        udpClient = new UdpClient(remoteEndpoint);
        // The endpoint is passed as state so the callback can reuse it for EndReceive and the next
        // BeginReceive.
        udpClient.BeginReceive(udpDataReceived, remoteEndpoint);

        Debug.Log($"{VTSMocopiController.LOG_TAG} Starting mocopi receiver, listening on UDP port {port}.");

        FPS = 0;
        currentFPS = 0;
        receivedDataPacketsWithinLastSecond = 0;

        CancelInvoke("checkFPSAndSelectSender");
        InvokeRepeating("checkFPSAndSelectSender", 1.0f, 1.0f);

        currentBoneList.Clear();
        boneData.Clear();
        receivedMessages.Clear();
        isReceiving = true;
    }

    /// <summary>
    /// Nulling udpClient is what ends the callback chain, since the callback re-arms only while it
    /// is set.
    /// </summary>
    public void StopReceiving()
    {
        //reset metrics
        FPS = 0;
        currentFPS = 0;
        receivedDataPacketsWithinLastSecond = 0;

        CancelInvoke("checkFPSAndSelectSender");

        udpClient.Close();
        udpClient.Dispose();
        udpClient = null;

        currentBoneList.Clear();
        boneData.Clear();
        receivedMessages.Clear();

        lock (senderLock)
        {
            activeSenders.Clear();
            selectedSenderKey = null;
        }

        isReceiving = false;
    }

    /// <summary>
    /// currentBoneList is reused for every datagram; only datagrams that yield at least one bone
    /// count toward FPS.
    /// </summary>
    void checkIfDataArrived()
    {
        while (receivedMessages.TryDequeue(out byte[] receiveBytes))
        {
            currentBoneList.Clear();
            if (parseSMFMessages(receiveBytes, currentBoneList) && currentBoneList.Count > 0)
            {
                gotBoneData(currentBoneList);
                receivedDataPacketsWithinLastSecond++;
            }
            else
            {
                if (MOCOPI_LOG_DETAILS)
                    Debug.LogError($"{VTSMocopiController.LOG_TAG} Discarded invalid mocopi data on main thread.");
            }
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread: it reads one datagram, filters it, and re-arms BeginReceive
    /// while udpClient is set, so each datagram schedules the next receive.
    /// </summary>
    private void udpDataReceived(IAsyncResult asyncResult)
    {
        IPEndPoint remoteEndpoint = (IPEndPoint)asyncResult.AsyncState;

        if (udpClient != null)
        {
            byte[] receiveBytes = udpClient.EndReceive(asyncResult, ref remoteEndpoint);

            bool dataCouldBeValidMocopi = false; 

            // Fewer than 8 bytes cannot hold a single chunk header.
            if (receiveBytes.Length >= 8)
            {
                var firstFourCChWithSize = parseSMF2(receiveBytes, 0, receiveBytes.Length);

                dataCouldBeValidMocopi = firstFourCChWithSize.FourCC != null
                    && firstFourCChWithSize.FourCC != "inv_"
                    && firstFourCChWithSize.FourCC != "big_"
                    && allowedFourCC.Contains(firstFourCChWithSize.FourCC);
            }

            if (dataCouldBeValidMocopi)
            {
                string senderKey = remoteEndpoint.Address + "_" + remoteEndpoint.Port;
                lock (senderLock)
                {
                    activeSenders.Add(senderKey);
                    
                    if (selectedSenderKey == null)
                    {
                        selectedSenderKey = senderKey;
                        Debug.Log($"{VTSMocopiController.LOG_TAG} Got data from mocopi sender: {selectedSenderKey.Replace("_", ":")}");
                    }
                }

                if (selectedSenderKey.Equals(senderKey))
                {
                    //only accept mocopi data from the first sender that sent data 
                    receivedMessages.Enqueue(receiveBytes);
                }
            }

            else
            {
                if (MOCOPI_LOG_DETAILS)
                    Debug.LogError($"{VTSMocopiController.LOG_TAG} Discarded invalid mocopi data on receiver thread.");
            }
        }

        if (udpClient != null)
        {
            udpClient.BeginReceive(udpDataReceived, remoteEndpoint);
        }
    }

    private string selectedSenderKey;
    /// <summary>
    /// Runs every second through InvokeRepeating on the main thread.
    /// </summary>
    void checkFPSAndSelectSender()
    {
        //calculate FPS
        if (receivedDataPacketsWithinLastSecond <= 0)
        {
            FPS = 0;
            currentFPS = 0;
        }
        else
        {
            FPS = receivedDataPacketsWithinLastSecond;
            currentFPS = receivedDataPacketsWithinLastSecond;
        }

        receivedDataPacketsWithinLastSecond = 0;

        //switch to the first (sorted) sender that sent data within the last second if it differs from the current one
        lock (senderLock)
        {
            if (activeSenders.Count > 0)
            {
                string newSenderKey = activeSenders.OrderBy(key => key).First();

                if ((selectedSenderKey == null && newSenderKey != null)
                    || (selectedSenderKey != null && newSenderKey != null && !selectedSenderKey.Equals(newSenderKey)))
                {
                    selectedSenderKey = newSenderKey;
                    Debug.Log($"{VTSMocopiController.LOG_TAG} Switched mocopi sender. Receiving data from {selectedSenderKey.Replace("_", ":")}");
                }
            }

            activeSenders.Clear();
        }
    }

    public int GetReceiverFPS()
    {
        return FPS;
    }

    /// <summary>
    /// fram, btrs and btdt advance only past their 8-byte header, so their contents are read as
    /// following chunks; other tags skip header plus body. A bnid sets the pending bone number and
    /// the next tran completes the bone, which is kept only if a bnid came first. Returns true only
    /// when a bone was added; an inv_ or big_ chunk rejects the whole datagram.
    /// </summary>
    private bool parseSMFMessages(byte[] message, List<MocopiBoneData> boneListToFill)
    {
        if (boneListToFill == null)
            boneListToFill = new List<MocopiBoneData>();
        boneListToFill.Clear();

        int offset = 0;
        // This local boneData is the list passed in, not the dictionary field of the same name.
        var boneData = boneListToFill;
        MocopiBoneData currentBone = new MocopiBoneData { BoneNumber = -1 };

        bool hasStartedBoneData = false;
        bool hasParsedABone = false;

        // Caps the walk at 4096 chunks; a datagram with more is parsed only that far.
        int loopCount = 4096; //avoids infinite loops
        while (offset + 8 <= message.Length && loopCount-- > 0)
        {
            var parsedData = parseSMF2(message, offset, message.Length - offset);
            if (parsedData.FourCC == "inv_" || parsedData.FourCC == "big_")
            {
                return false;
            }

            switch (parsedData.FourCC)
            {
                case "fram": //frame -> first parent
                    {
                        offset += 8;
                        break;
                    }

                case "btrs": //bone root start -> optional message for each body part
                    {
                        offset += 8;
                        break;
                    }

                case "btdt": //bone data
                    {
                        hasStartedBoneData = true;
                        offset += 8;
                        break;
                    }

                case "bnid": //id of the next bone
                    {
                        if (hasStartedBoneData && parsedData.Data.Length >= 2) //first byte is part number, second is extra number
                        {
                            // Read as a 16-bit integer in the machine's byte order from the first
                            // two body bytes.
                            currentBone.BoneNumber = BitConverter.ToInt16(parsedData.Data, 0);
                            currentBone.BoneID = (MocopiBoneID)currentBone.BoneNumber;
                        }

                        offset += 8 + (int)parsedData.Size;
                        break;
                    }

                case "tran": //4 Byte float array with Quaternion info and then 4 Byte float array with position data
                    {
                        // 28 bytes are seven 4-byte floats: quaternion x, y, z, w, then position
                        // x, y, z.
                        if (hasStartedBoneData && parsedData.Data.Length >= 28)
                        {
                            float[] tranFloats = new float[7];
                            for (int i = 0; i < 7; i++)
                            {
                                tranFloats[i] = BitConverter.ToSingle(parsedData.Data, i * 4);
                            }

                            //first receive Quat order (x,y,z,w)
                            //unity quat is X,Y,Z, W, but X and W must be mirrored/inverted
                            currentBone.Rotation = new Quaternion(-tranFloats[0], tranFloats[1], tranFloats[2], -tranFloats[3]).normalized;
                            // Negating x and w is the same rotation as negating y and z, which
                            // with the negated position x mirrors the pose along the X axis.
                            // EulerNormalized holds the Euler angles in [-180, 180].
                            currentBone.EulerNormalized = normalizeEuler(currentBone.Rotation.eulerAngles);

                            //and then receive vec3 order (x,y,z)
                            currentBone.Translation = new Vector3(-tranFloats[4], tranFloats[5], tranFloats[6]);

                            if (currentBone.BoneNumber >= 0)
                            {
                                boneData.Add(currentBone);
                                hasParsedABone = true;
                            }

                            // Reset so a later tran without its own bnid is not attached to this
                            // bone number.
                            currentBone = new MocopiBoneData { BoneNumber = -1 };
                        }

                        offset += 8 + (int)parsedData.Size;
                        break;
                    }

                default: //a unimportant message -> skip
                    {
                        offset += 8 + (int)parsedData.Size;
                        break;
                    }
            }
        }

        return hasParsedABone;
    }

    /// <summary>
    /// Reads one chunk at offset, e.g. bytes 02 00 00 00, then bnid and two body bytes give Size 2,
    /// and the caller moves on 10 bytes.
    /// </summary>
    private SMFData parseSMF2(byte[] data, int offset, int length)
    {
        SMFData resultData = new SMFData();

        // A header running past the buffer gets the tag inv_.
        if (offset < 0 || offset + 8 > data.Length)
        {
            resultData.Size = 0;
            resultData.FourCC = "inv_";
            resultData.Data = Array.Empty<byte>();

            return resultData;
        }

        uint size = (uint)(data[offset + 3] << 24 | data[offset + 2] << 16 | data[offset + 1] << 8 | data[offset]);
        // Sizes above 131072 are tagged big_, which makes parseSMFMessages reject the datagram.
        if (size > 131072)
        {
            resultData.Size = 0;
            resultData.FourCC = "big_";
            resultData.Data = Array.Empty<byte>();

            return resultData;
        }

        resultData.FourCC = Encoding.ASCII.GetString(data, offset + 4, 4);
        // A body running past the buffer keeps its real tag but gets Size 0 and empty Data, so the
        // caller steps over only the 8-byte header.
        if (offset + 8 + size > data.Length)
        {
            resultData.Size = 0;
            resultData.Data = Array.Empty<byte>();

            return resultData;
        }

        resultData.Size = size;
        resultData.Data = new byte[resultData.Size];
        Array.Copy(data, offset + 8, resultData.Data, 0, resultData.Size);

        return resultData;
    }

    /// <summary>
    /// Indexes bones by BoneID, a later duplicate replacing an earlier one. The field is cleared
    /// and refilled on each call, so the controller always receives the same dictionary instance.
    /// </summary>
    private void gotBoneData(List<MocopiBoneData> bones)
    {
        boneData.Clear();
        foreach (MocopiBoneData bone in bones)
        {
            boneData[bone.BoneID] = bone;
        }

        MocopiController.NewDataArrivedFromMocopi(boneData);
    }
}
