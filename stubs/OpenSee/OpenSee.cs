// Stand-in for OpenSee's receiver component (the OpenSeeFace tracker's Unity side): listens for the tracker's
// UDP packets on 127.0.0.1 and keeps the newest face, MediaPipe face and hand data.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace OpenSee
{
    public partial class OpenSee : MonoBehaviour
    {
        public static bool isNetworkTracker = false;

        public string listenAddress = "127.0.0.1";
        public int listenPort = 11573;

        private readonly object dataLock = new object();
        private OpenSeeData openSeeData;
        private MediapipeFaceData mediapipeFaceData;
        private Hands handData;
        private UdpClient socket;
        private Thread receiveThread;

        public OpenSeeData GetOpenSeeData()
        {
            lock (dataLock)
            {
                return openSeeData;
            }
        }

        public MediapipeFaceData GetMediapipeFaceData()
        {
            lock (dataLock)
            {
                return mediapipeFaceData;
            }
        }

        public Hands GetHandData()
        {
            lock (dataLock)
            {
                return handData;
            }
        }

        /// Sorts a packet by its size: a MediaPipe face, hands (16-byte header plus whole hands) or an OpenSeeFace face.
        public void ReceivePacket(byte[] packet)
        {
            const int handBytes = 12 + Hands.HAND_LANDMARK_POINTS * 16;
            const int mediapipeBytes = 8 + 4 * 4 + 16 * 4 + MediapipeFaceData.MEDIAPIPE_BLENDSHAPES * 4 + MediapipeFaceData.LANDMARK_POINTS * 12;
            lock (dataLock)
            {
                if (packet.Length == mediapipeBytes)
                {
                    mediapipeFaceData = new MediapipeFaceData();
                    mediapipeFaceData.ReadFromPacket(packet);
                }
                else if (packet.Length >= 16 && (packet.Length - 16) % handBytes == 0)
                {
                    handData = new Hands();
                    handData.ReadFromPacket(packet);
                }
                else if (packet.Length % OpenSeeData.PACKET_SIZE == 0 && packet.Length > 0)
                {
                    openSeeData = new OpenSeeData();
                    openSeeData.ReadFromPacket(packet, packet.Length - OpenSeeData.PACKET_SIZE);
                }
            }
        }

        private void Start()
        {
            try
            {
                socket = new UdpClient(new IPEndPoint(IPAddress.Parse(listenAddress), listenPort));
            }
            catch (SocketException e)
            {
                Debug.LogError("[OpenSee] Cannot listen on " + listenAddress + ":" + listenPort + ": " + e.Message);
                return;
            }
            receiveThread = new Thread(receive) { IsBackground = true };
            receiveThread.Start();
        }

        private void receive()
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            while (socket != null)
            {
                try
                {
                    ReceivePacket(socket.Receive(ref from));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void OnDestroy()
        {
            UdpClient closing = socket;
            socket = null;
            closing?.Close();
        }
    }
}
