#if TRACKERS_READY // until the trackers' classes compile in the build (they wait on ConfigManager, IOHelper and UI classes)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;
using Param = FaceTrackingParamInfo.FaceTrackingParam;

[Collection("engine")]
public class TrackersTests
{
    private static T Live<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

    /// An OpenSeeFace packet: a face turned by yawDegrees, eyes open.
    private static byte[] OpenSeePacket(double time, float yawDegrees)
    {
        List<byte> b = new List<byte>();
        void f(float v) => b.AddRange(BitConverter.GetBytes(v));
        b.AddRange(BitConverter.GetBytes(time));
        b.AddRange(BitConverter.GetBytes(0));
        f(1280); f(720); f(1); f(1);
        b.Add(1);
        f(0.01f);
        Quaternion q = Quaternion.Euler(0, yawDegrees, 0);
        f(q.x); f(q.y); f(q.z); f(q.w);
        f(0); f(yawDegrees); f(0);
        f(0); f(0); f(-5);
        for (int i = 0; i < OpenSeeData.POINTS; i++) f(0.9f);
        for (int i = 0; i < OpenSeeData.POINTS * 2; i++) f(100);
        for (int i = 0; i < OpenSeeData.POINTS_3D * 3; i++) f(0.1f * (i % 7));
        for (int i = 0; i < 14; i++) f(0);
        return b.ToArray();
    }

    private static void Chunk(List<byte> packet, string fourCC, byte[] data)
    {
        packet.AddRange(BitConverter.GetBytes((uint)data.Length));
        packet.AddRange(Encoding.ASCII.GetBytes(fourCC));
        packet.AddRange(data);
    }

    [Fact]
    public void Job19_WebcamFaceTrackerGivesFaceParametersAndCalibrationFile()
    {
        using TestHost host = TestHost.Boot();
        WT_OpenSeeFace face = Live<WT_OpenSeeFace>();
        OpenSee.OpenSee receiver = Live<OpenSee.OpenSee>();
        List<bool> found = new List<bool>();
        FaceParameters last = null;
        face.faceTrackingEvent.AddListener((gotFace, data, parameters) => { found.Add(gotFace); if (gotFace) last = parameters; });
        host.Frames(1);
        face.Reset();
        face.SetOn(true);

        for (int i = 1; i <= 30; i++)
        {
            receiver.ReceivePacket(OpenSeePacket(i * 0.02, 20f));
            host.Frames(1);
        }

        Assert.False(found[1], "a face seen for a few frames only doesn't count as found yet");
        Assert.True(found[found.Count - 1]);
        Assert.True(last.TryGetFaceTrackingParameterValue(Param.FaceAngleX, out float _));
        Assert.True(last.TryGetFaceTrackingParameterValue(Param.EyeOpenLeft, out float _));
        string[] calibration = Directory.GetFiles(host.Data, WT_OpenSeeFace.WEBCAM_CALIB_FILE_NAME, SearchOption.AllDirectories);
        Assert.Single(calibration);
        WebcamCalibrationData saved = JSONSerializable<WebcamCalibrationData>.JSONDeserialize(File.ReadAllText(calibration[0]));
        Assert.Equal(OpenSeeData.POINTS_3D, saved.calibrationPoints.Length);
    }

    [Fact]
    public void Job19_FaceLostAfterPacketsStop()
    {
        using TestHost host = TestHost.Boot();
        WT_OpenSeeFace face = Live<WT_OpenSeeFace>();
        OpenSee.OpenSee receiver = Live<OpenSee.OpenSee>();
        bool lastFound = false;
        face.faceTrackingEvent.AddListener((gotFace, data, parameters) => lastFound = gotFace);
        host.Frames(1);
        face.SetOn(true);
        for (int i = 1; i <= 20; i++)
        {
            receiver.ReceivePacket(OpenSeePacket(i * 0.02, 0f));
            host.Frames(1);
        }
        Assert.True(lastFound);

        host.Frames(32);

        Assert.False(lastFound);
    }

    /// A hand packet with the left hand only: wrist at 0, the index bent by indexBend degrees at its base, the other
    /// fingers curled in (90° at each joint).
    private static byte[] LeftHandPacket(double time, float indexBend)
    {
        List<byte> b = new List<byte>();
        void f(float v) => b.AddRange(BitConverter.GetBytes(v));
        void i32(int v) => b.AddRange(BitConverter.GetBytes(v));
        b.AddRange(BitConverter.GetBytes(time));
        i32(1); i32(0);
        i32(0); i32(0); f(1);
        i32(0); f(0); f(0); f(0);
        for (int finger = 0; finger < 5; finger++)
        {
            Vector3 point = new Vector3(finger * 2 - 4, 6, 0);
            Vector3 direction = point.normalized;
            Vector3 axis = Vector3.Cross(direction, Vector3.forward);
            float[] bends = finger == 1 ? new[] { indexBend, 0f, 0f } : new[] { 90f, 90f, 90f };
            for (int joint = 0; joint < 4; joint++)
            {
                i32(1 + finger * 4 + joint); f(point.x); f(point.y); f(point.z);
                if (joint < 3)
                {
                    direction = Quaternion.AngleAxis(bends[joint], axis) * direction;
                    point += direction * 2;
                }
            }
        }
        return b.ToArray();
    }

    [Fact]
    public void Job20_IndexUpOthersDownIsPointing()
    {
        using TestHost host = TestHost.Boot();
        OpenSee.OpenSee receiver = Live<OpenSee.OpenSee>();
        HandGestureImplementation gesture = HandGestureDetector.GetGestureByID("Pointing");
        SpecialParameters parameters = Live<SpecialParameters>();

        for (int i = 1; i <= 200; i++) // the gestures start checking 3 s after their start
        {
            receiver.ReceivePacket(LeftHandPacket(i * 0.02, 0f));
            host.Frames(1);
        }
        Assert.True(gesture.GetLeftActive());
        Assert.False(gesture.GetRightActive());
        Assert.False(HandGestureDetector.GetGestureByID("Peace").GetLeftActive());
        Assert.True(parameters.TryGetFaceSpecialParameterValue(Param.HandLeftFinger_2_Index, out float index) && index > 0.78f, "index " + index);

        for (int i = 201; i <= 300; i++) // index bent 60° at its base: about 0.74, below the 0.78 needed
        {
            receiver.ReceivePacket(LeftHandPacket(i * 0.02, 60f));
            host.Frames(1);
        }
        Assert.False(gesture.GetLeftActive());
    }

    [Fact]
    public void Job21_MocopiPacketGivesBodyParameters()
    {
        using TestHost host = TestHost.Boot();
        host.Frames(1);
        Live<VTSMocopiController>().Toggled_OnOff(true);

        List<byte> bones = new List<byte>();
        foreach (MocopiBoneID bone in Enum.GetValues(typeof(MocopiBoneID)))
        {
            Chunk(bones, "bnid", BitConverter.GetBytes((short)bone));
            List<byte> tran = new List<byte>();
            float[] values = { 0, 0, 0, 1, 0, bone == MocopiBoneID.root ? 1.5f : 0f, 0 };
            foreach (float v in values) tran.AddRange(BitConverter.GetBytes(v));
            Chunk(bones, "tran", tran.ToArray());
        }
        List<byte> packet = new List<byte>();
        packet.AddRange(BitConverter.GetBytes((uint)(8 + bones.Count)));
        packet.AddRange(Encoding.ASCII.GetBytes("fram"));
        packet.AddRange(BitConverter.GetBytes((uint)bones.Count));
        packet.AddRange(Encoding.ASCII.GetBytes("btdt"));
        packet.AddRange(bones);
        using (UdpClient sender = new UdpClient())
        {
            for (int i = 0; i < 120; i++) // connected once a second's frame count is above zero
            {
                sender.Send(packet.ToArray(), packet.Count, "127.0.0.1", 12351);
                System.Threading.Thread.Sleep(5);
                host.Frames(1);
            }
        }

        SpecialParameters parameters = Live<SpecialParameters>();
        Assert.True(parameters.TryGetFaceSpecialParameterValue(Param.MocopiConnected, out float connected));
        Assert.Equal(1f, connected);
        Assert.True(parameters.TryGetFaceSpecialParameterValue(Param.MocopiBodyPositionY, out float height));
        Assert.True(height > 0.3f, "root at 1.5 m → body position Y towards 0.6, got " + height);
    }

    [Fact]
    public void Job21_TobiiReportsNoDevice()
    {
        using TestHost host = TestHost.Boot();
        host.Frames(2);
        TobiiController.StartTobii();
        host.Frames(2);
        Assert.False(TobiiEyeTrackerData.FaceFound);
    }

    [Fact]
    public void Job22_MicrophoneSamplesGiveVoiceVolume()
    {
        using TestHost host = TestHost.Boot();
        Microphone.Connect("Test Mic");
        ConfigManager.SetString(ConfigManager.C_MIC_LAST_MICROPHONE_NAME, "Test Mic");
        ConfigManager.SetBool(ConfigManager.C_MIC_USE, true);
        VTSMicInput mic = Live<VTSMicInput>();
        float[] samples = new float[1024];
        host.Frames(200); // the saved microphone is turned on 3.7 s after the start, its saved gain at 3 s
        Assert.True(LipsyncProvider.MicActive);
        Assert.True(Microphone.IsRecording("Test Mic"));

        for (int i = 0; i < 20; i++) // the engine's audio thread hands each block of the playing source to its filters
        {
            for (int s = 0; s < samples.Length; s++) samples[s] = 0.5f * Mathf.Sin(s * 0.2f);
            typeof(VTSMicInput).GetMethod("OnAudioFilterRead", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(mic, new object[] { samples, 1 });
            host.Frames(1);
        }

        Assert.True(Live<SpecialParameters>().TryGetFaceSpecialParameterValue(Param.VoiceVolume, out float volume));
        Assert.True(volume > 0f);
        Assert.Equal(0f, samples[1]); // the microphone isn't played back
    }
}
#endif
