using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// A plugin talking to the started program over a real websocket on 127.0.0.1 (run inside a loopback-only
/// network namespace). Replies are answered on the engine's main thread, so waiting pumps frames.
[Collection("engine")]
public class ApiTests : IDisposable
{
    readonly TestHost host = TestHost.Boot();
    ClientWebSocket socket;
    System.Threading.Tasks.Task<WebSocketReceiveResult> pending;
    readonly byte[] buffer = new byte[1 << 20];

    public void Dispose()
    {
        socket?.Dispose();
        EngineHost.Quit();
        host.Dispose();
    }

    void TurnOn()
    {
        host.Frames(2);
        UnityEngine.Object.FindFirstObjectByType<VTubeStudioAPI>().apiToggle.On = true;
        host.Frames(2);
    }

    void Connect(int port = 8001)
    {
        socket = new ClientWebSocket();
        var task = socket.ConnectAsync(new Uri("ws://127.0.0.1:" + port), CancellationToken.None);
        Pump(() => task.IsCompleted);
        task.GetAwaiter().GetResult();
    }

    void Pump(Func<bool> done, int timeoutMs = 10000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
            host.Frames(1);
            Thread.Sleep(1);
        }
    }

    JObject Receive()
    {
        var text = new StringBuilder();
        while (true)
        {
            pending ??= socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
            Pump(() => pending.IsCompleted);
            WebSocketReceiveResult result = pending.Result;
            pending = null;
            text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            if (result.EndOfMessage)
            {
                return JObject.Parse(text.ToString());
            }
        }
    }

    void SendRaw(string text)
    {
        socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    JObject Request(string type, object data = null, string requestID = "r1")
    {
        SendRaw(new JObject
        {
            ["apiName"] = "VTubeStudioPublicAPI",
            ["apiVersion"] = "1.0",
            ["requestID"] = requestID,
            ["messageType"] = type,
            ["data"] = JObject.FromObject(data ?? new { })
        }.ToString());
        return Receive();
    }

    static void AssertError(JObject reply, ErrorID expected)
    {
        Assert.Equal("APIError", (string)reply["messageType"]);
        Assert.Equal((int)expected, (int)reply["data"]["errorID"]);
    }

    PluginPermissionWindow PluginWindow => UnityEngine.Object.FindFirstObjectByType<PluginPermissionWindow>();

    string RequestToken(string plugin)
    {
        SendRaw(new JObject
        {
            ["apiName"] = "VTubeStudioPublicAPI", ["apiVersion"] = "1.0", ["requestID"] = "tok", ["messageType"] = "AuthenticationTokenRequest",
            ["data"] = new JObject { ["pluginName"] = plugin, ["pluginDeveloper"] = "Tester" }
        }.ToString());
        Pump(() => PluginWindow.window.On);
        PluginWindow.AllowPressed();
        return (string)Receive()["data"]["authenticationToken"];
    }

    void Authenticate(string plugin = "Test Plugin")
    {
        string token = RequestToken(plugin);
        JObject reply = Request("AuthenticationRequest", new { pluginName = plugin, pluginDeveloper = "Tester", authenticationToken = token });
        Assert.True((bool)reply["data"]["authenticated"]);
    }

    [Fact]
    public void Server_AutostartsAndAnswersStateRequest()
    {
        ConfigManager.SetBool(ConfigManager.C_API_AUTOSTART, true);
        host.Frames(340);
        Connect();

        JObject reply = Request("APIStateRequest", null, "state-1");

        Assert.Equal("APIStateResponse", (string)reply["messageType"]);
        Assert.Equal("state-1", (string)reply["requestID"]);
        Assert.True((bool)reply["data"]["active"]);
        Assert.False((bool)reply["data"]["currentSessionAuthenticated"]);
    }

    [Fact]
    public void Server_RejectsBadEnvelopesAndUnauthenticatedRequests()
    {
        TurnOn();
        Connect();

        SendRaw("{ not json");
        AssertError(Receive(), ErrorID.JSONInvalid);
        AssertError(Request("APIStateRequest", null, new string('x', 65)), ErrorID.RequestIDInvalid);
        AssertError(Request("CurrentModelRequest"), ErrorID.RequestRequiresAuthetication);
        SendRaw("{\"apiName\":\"Other\",\"apiVersion\":\"1.0\",\"messageType\":\"APIStateRequest\"}");
        AssertError(Receive(), ErrorID.APINameInvalid);
        SendRaw("{\"apiName\":\"VTubeStudioPublicAPI\",\"apiVersion\":\"2.0\",\"messageType\":\"APIStateRequest\"}");
        AssertError(Receive(), ErrorID.APIVersionInvalid);
    }

    [Fact]
    public void Server_TakesTheNextPortWhenItsPortIsTaken()
    {
        var blocker = new TcpListener(IPAddress.Loopback, 8001);
        blocker.Start();
        try
        {
            TurnOn();
            Assert.Equal(8002, VTubeStudioAPI.GetActualPort());
            Connect(8002);
            Assert.True((bool)Request("APIStateRequest")["data"]["active"]);
        }
        finally
        {
            blocker.Stop();
        }
    }

    [Fact]
    public void Authentication_AllowedTokenAuthenticatesAndIsStored()
    {
        TurnOn();
        Connect();

        string token = RequestToken("Test Plugin");

        Assert.Matches("^[0-9a-f]{64}$", token);
        Assert.Single(Directory.GetFiles(host.PathOf("Config", "Plugins"), "*.vtsauth"));
        JObject wrong = Request("AuthenticationRequest", new { pluginName = "Test Plugin", pluginDeveloper = "Tester", authenticationToken = new string('0', 64) });
        Assert.False((bool)wrong["data"]["authenticated"]);
        JObject right = Request("AuthenticationRequest", new { pluginName = "Test Plugin", pluginDeveloper = "Tester", authenticationToken = token });
        Assert.True((bool)right["data"]["authenticated"]);
        Assert.True((bool)Request("APIStateRequest")["data"]["currentSessionAuthenticated"]);
        AssertError(Request("NoSuchRequest"), ErrorID.APIMessageTypeUnknown);
    }

    [Fact]
    public void Authentication_DeniedAndInvalidTokenRequestsGetErrors()
    {
        TurnOn();
        Connect();

        AssertError(Request("AuthenticationTokenRequest", new { pluginName = "ab", pluginDeveloper = "Tester" }), ErrorID.TokenRequestPluginNameInvalid);
        AssertError(Request("AuthenticationTokenRequest", new { pluginName = "Test Plugin", pluginDeveloper = "Tester", pluginIcon = "not base64!" }), ErrorID.TokenRequestPluginIconInvalid);
        AssertError(Request("AuthenticationRequest", new { pluginName = "Test Plugin", pluginDeveloper = "Tester" }), ErrorID.AuthenticationTokenMissing);

        SendRaw("{\"apiName\":\"VTubeStudioPublicAPI\",\"apiVersion\":\"1.0\",\"messageType\":\"AuthenticationTokenRequest\",\"data\":{\"pluginName\":\"Test Plugin\",\"pluginDeveloper\":\"Tester\"}}");
        Pump(() => PluginWindow.window.On);
        AssertError(Request("AuthenticationTokenRequest", new { pluginName = "Other Plugin", pluginDeveloper = "Tester" }), ErrorID.TokenRequestCurrentlyOngoing);
        PluginWindow.DenyPressed();

        AssertError(Receive(), ErrorID.TokenRequestDenied);
        Assert.Empty(Directory.GetFiles(host.PathOf("Config", "Plugins"), "*.vtsauth"));
    }

    [Fact]
    public void Permission_GrantedThroughTheWindowIsReported()
    {
        TurnOn();
        Connect();
        Authenticate();
        AssertError(Request("PermissionRequest", new { requestedPermission = "NoSuchPermission" }), ErrorID.PermissionRequestUnknownPermission);

        SendRaw("{\"apiName\":\"VTubeStudioPublicAPI\",\"apiVersion\":\"1.0\",\"messageType\":\"PermissionRequest\",\"data\":{\"requestedPermission\":\"LoadCustomImagesAsItems\"}}");
        APIPermissionWindow window = APIPermissionWindow.Instance();
        Pump(() => !window.IsReady());
        window.ClickedButtonOK();
        JObject reply = Receive();

        Assert.Equal("PermissionResponse", (string)reply["messageType"]);
        Assert.True((bool)reply["data"]["grantSuccess"]);
        JToken granted = reply["data"]["permissions"].Single(p => (string)p["name"] == "LoadCustomImagesAsItems");
        Assert.True((bool)granted["granted"]);
        Assert.True((bool)Request("PermissionRequest", new { requestedPermission = "LoadCustomImagesAsItems" })["data"]["grantSuccess"]);
    }

    [Fact]
    public void Events_TestEventIsPushedEverySecond()
    {
        TurnOn();
        Connect();
        Authenticate();

        JObject reply = Request("EventSubscriptionRequest", new { eventName = "TestEvent", subscribe = true, config = new { testMessageForEvent = "hello" } });
        Assert.Equal(1, (int)reply["data"]["subscribedEventCount"]);
        Assert.Equal("TestEvent", (string)reply["data"]["subscribedEvents"][0]);
        int frameBefore = Time.frameCount;
        JObject first = Receive();
        JObject second = Receive();

        Assert.Equal("TestEvent", (string)first["messageType"]);
        Assert.Equal("hello", (string)first["data"]["yourTestMessage"]);
        Assert.Equal((int)first["data"]["counter"] + 1, (int)second["data"]["counter"]);
        Assert.InRange(Time.frameCount - frameBefore, 50, 110);
    }

    [Fact]
    public void Events_UnknownEventAndUnsubscribeAll()
    {
        TurnOn();
        Connect();
        Authenticate();

        AssertError(Request("EventSubscriptionRequest", new { eventName = "NoSuchEvent" }), ErrorID.EventSubscriptionRequestEventTypeUnknown);
        AssertError(Request("EventSubscriptionRequest", new { subscribe = true }), ErrorID.EventSubscriptionRequestEventTypeUnknown);
        AssertError(Request("EventSubscriptionRequest", new { eventName = "TestEvent", config = new { testMessageForEvent = new string('x', 33) } }), ErrorID.Event_ModelLoadedEvent_ModelIDInvalid);
        Request("EventSubscriptionRequest", new { eventName = "TestEvent" });
        JObject reply = Request("EventSubscriptionRequest", new { subscribe = false });

        Assert.Equal(0, (int)reply["data"]["subscribedEventCount"]);
    }

    [Fact]
    public void Discovery_BroadcastCarriesTheApiState()
    {
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Any, 47779));
        TurnOn();
        var receive = listener.ReceiveAsync();
        Pump(() => receive.IsCompleted, 15000);

        JObject message = JObject.Parse(Encoding.ASCII.GetString(receive.Result.Buffer));
        Assert.Equal("VTubeStudioAPIStateBroadcast", (string)message["messageType"]);
        Assert.Equal(8001, (int)message["data"]["port"]);
        Assert.True((bool)message["data"]["active"]);
    }
}
