#if TRACKERS_READY // until the trackers' classes compile in the build (they wait on ConfigManager, IOHelper and UI classes)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Param = FaceTrackingParamInfo.FaceTrackingParam;

[Collection("engine")]
public class TrackersTests
{
    private static T Live<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();

    /// The settings a user's earlier run left, written to the config file before boot; given hotkeys (JSON), the test
    /// cat with them is in the models folder.
    internal static Action<string> Settings(string catHotkeys, params (string key, object value)[] settings) => data =>
    {
        if (catHotkeys != null)
        {
            string folder = Path.Combine(data, "Live2DModels", "TestCat");
            foreach (string file in Directory.GetFiles(TestCatFolder(), "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(folder, Path.GetRelativePath(TestCatFolder(), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            JObject model = JObject.Parse(File.ReadAllText(Path.Combine(folder, "TestCat.vtube.json")));
            model["Hotkeys"] = JArray.Parse(catHotkeys);
            File.WriteAllText(Path.Combine(folder, "TestCat.vtube.json"), model.ToString());
        }
        JObject config = new JObject();
        foreach ((string key, object value) in settings)
        {
            string group = value is bool ? "BoolData" : value is int ? "IntData" : "StringData";
            ((JObject)(config[group] ??= new JObject()))[key] = JToken.FromObject(value);
        }
        Directory.CreateDirectory(Path.Combine(data, "Config"));
        File.WriteAllText(Path.Combine(data, "Config", "vts_config.json"), config.ToString());
    };

    internal static VTubeStudioModel LoadTestCat(TestHost host)
    {
        host.Frames(1);
        VTubeStudioModelLoader.Instance().LoadModelByFileNameOrModelIDIfPossibleAtThisMoment("testcat0001", ModelLoadPositionType.LoadInCenterDefault);
        host.Frames(1);
        return VTubeStudioModelLoader.GetMainModel();
    }

    private static string TestCatFolder([CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "Models", "Live2DModels", "TestCat");

    /// Sends a packet to the webcam tracker's port as the tracker program does, and waits (bounded) until it is read.
    private static void Send(UdpClient tracker, byte[] packet, Func<bool> arrived)
    {
        tracker.Send(packet, packet.Length, "127.0.0.1", 11573);
        for (int i = 0; i < 500 && !arrived(); i++)
        {
            System.Threading.Thread.Sleep(2);
        }
    }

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
    public void Job19_SavedWebcamStartsTracking_PacketsGiveFaceParametersAndCalibrationFile_FaceLostWhenTheyStop()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            Settings(null, (ConfigManager.C_WEBCAM_AUTOSTART, true), (ConfigManager.C_WEBCAM_NAME, "Test Cam"),
                (ConfigManager.C_WEBCAM_RESOLUTION, "1280x720"), (ConfigManager.C_WEBCAM_FPS, "30"))(data);
            WebCamTexture.Connect("Test Cam");
        });
        host.Frames(170); // the saved webcam is started 3.2 s after the start
        OpenSee.OpenSee receiver = Live<OpenSee.OpenSee>();
        using UdpClient tracker = new UdpClient();

        for (int i = 1; i <= 30; i++) // calibrated on the 9th packet, facing ahead; then turned
        {
            double time = i * 0.02;
            Send(tracker, OpenSeePacket(time, i <= 10 ? 0f : 20f), () => receiver.GetOpenSeeData()?.time == time);
            host.Frames(1);
            Assert.True(i > 5 || !FaceFoundChecker.FaceCurrentlyFound(), "a face seen for a few frames only doesn't count as found yet");
        }

        Assert.True(FaceFoundChecker.FaceCurrentlyFound());
        FaceParameters face = Live<Live2DModelAnimator>().GetFaceParameters();
        Assert.True(face.TryGetFaceTrackingParameterValue(Param.FaceAngleX, out float angle) && Math.Abs(angle) > 5f, "FaceAngleX " + angle);
        Assert.True(face.TryGetFaceTrackingParameterValue(Param.EyeOpenLeft, out float _));
        string[] calibration = Directory.GetFiles(host.Data, WT_OpenSeeFace.WEBCAM_CALIB_FILE_NAME, SearchOption.AllDirectories);
        Assert.Single(calibration);
        WebcamCalibrationData saved = JSONSerializable<WebcamCalibrationData>.JSONDeserialize(File.ReadAllText(calibration[0]));
        Assert.Equal(OpenSeeData.POINTS_3D, saved.calibrationPoints.Length);

        host.Frames(40);
        Assert.False(FaceFoundChecker.FaceCurrentlyFound());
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
    public void Job20_IndexUpOthersDownIsPointing_FiresTheModelsGestureHotkey()
    {
        using TestHost host = TestHost.Boot(Settings(@"[{ ""HotkeyID"": ""hk-point"", ""Name"": ""Point"", ""Action"": ""ToggleExpression"", ""File"": ""closed_eyes.exp3.json"", ""IsActive"": true, ""Triggers"": { ""ScreenButton"": -1 }, ""HandGestureSettings"": { ""GestureLeft"": ""Pointing"", ""SecondsUntilDetection"": 0 } }]"));
        VTubeStudioModel cat = LoadTestCat(host);
        OpenSee.OpenSee receiver = Live<OpenSee.OpenSee>();
        HandGestureImplementation gesture = HandGestureDetector.GetGestureByID("Pointing");
        SpecialParameters parameters = Live<SpecialParameters>();
        using UdpClient tracker = new UdpClient();

        for (int i = 1; i <= 200; i++) // the gestures start checking 3 s after their start
        {
            double time = i * 0.02;
            Send(tracker, LeftHandPacket(time, 0f), () => receiver.GetHandData()?.Timestamp == time);
            host.Frames(1);
        }
        Assert.True(gesture.GetLeftActive());
        Assert.False(gesture.GetRightActive());
        Assert.False(HandGestureDetector.GetGestureByID("Peace").GetLeftActive());
        Assert.True(parameters.TryGetFaceSpecialParameterValue(Param.HandLeftFinger_2_Index, out float index) && index > 0.78f, "index " + index);
        Assert.True(cat.NamedParams["ParamEyeLOpen"].Value < 0.5f, "the Pointing hotkey turned closed_eyes on");

        for (int i = 201; i <= 300; i++) // index bent 60° at its base: about 0.74, below the 0.78 needed
        {
            double time = i * 0.02;
            Send(tracker, LeftHandPacket(time, 60f), () => receiver.GetHandData()?.Timestamp == time);
            host.Frames(1);
        }
        Assert.False(gesture.GetLeftActive());
    }

    [Fact]
    public void Job21_MocopiPacketGivesBodyParameters()
    {
        using TestHost host = TestHost.Boot(Settings(null, (ConfigManager.C_MOCOPI_CONNECT, true)));
        host.Frames(250); // the receiver left on last time starts 4.81 s after the start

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
    public void Job21_TobiiAndUsbReportNoDevice()
    {
        List<string> log = new List<string>();
        using TestHost host = TestHost.Boot(Settings(null, (ConfigManager.C_USB_CONNECTION_ON_PC, true), (ConfigManager.C_TOBII_USE_EYE_TRACKING, true)));
        Application.logMessageReceived += (text, stack, type) => log.Add(type == LogType.Exception ? stack : text);
        host.Frames(280); // the USB client left on last time starts 0.4 s after the start, Tobii's saved state is read at 5.2 s

        Assert.False(TobiiEyeTrackerData.FaceFound);
        Assert.Contains(log, line => line.Contains("no connected Tobii tracker was found"));
        IPhoneUSBClient usb = Live<IPhoneUSBClient>();
        Assert.False(usb.USBActivated());
        Assert.False(usb.IsRunningAndConnected());
        Assert.Contains(log, line => line.Contains("[USB]") && line.Contains("NoDevice"));
        Assert.DoesNotContain(log, line => line.Contains("at IPhoneUSBClient."));
    }

    [Fact]
    public void Job21_TurningUsbOrNetworkOnTurnsTheOtherOff()
    {
        using TestHost host = TestHost.Boot();
        host.Frames(2);
        VTubeStudioNetworkServer server = Live<VTubeStudioNetworkServer>();
        IPhoneUSBClient usb = Live<IPhoneUSBClient>();
        iMobileDevice.iDevice.iDeviceApi.StandInServiceRunning = true; // the phone USB service runs, no phone is attached
        server.StartServerToggle.TurnOn();
        usb.USBToggle.TurnOn();
        host.Frames(30); // the USB client starts 0.4 s after its switch
        Assert.False(server.StartServerToggle.On);
        Assert.True(usb.USBToggle.On);

        server.StartServerToggle.TurnOn();
        Assert.False(usb.USBToggle.On);
        server.StartServerToggle.TurnOff();
    }

    [Fact]
    public void Job22_MicrophoneSamplesGiveVoiceVolume()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            Settings(null, (ConfigManager.C_MIC_LAST_MICROPHONE_NAME, "Test Mic"), (ConfigManager.C_MIC_USE, true), (ConfigManager.C_LIPSYNC_TYPE, "ULipSync"))(data);
            Microphone.Connect("Test Mic", Enumerable.Range(0, 1024).Select(s => 0.5f * Mathf.Sin(s * 0.2f)).ToArray());
        });
        host.Frames(200); // the saved microphone is turned on 3.7 s after the start, its saved gain at 3 s
        Assert.True(LipsyncProvider.MicActive);
        Assert.True(Microphone.IsRecording("Test Mic"));

        host.Frames(20); // the engine's audio thread hands each block of the playing microphone to its filters

        Assert.True(Live<SpecialParameters>().TryGetFaceSpecialParameterValue(Param.VoiceVolume, out float volume));
        Assert.True(volume > 0f);
    }
}
#endif
