using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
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

/// A plugin on the started program's API websocket on 127.0.0.1 (run inside a loopback-only network namespace).
/// Replies are answered on the engine's main thread, so waiting pumps frames.
sealed class Plugin : IDisposable
{
    readonly TestHost host;
    readonly ClientWebSocket socket = new ClientWebSocket();
    System.Threading.Tasks.Task<WebSocketReceiveResult> pending;
    readonly byte[] buffer = new byte[1 << 20];

    /// Connects to the API's port (the API is on).
    internal Plugin(TestHost host)
    {
        this.host = host;
        var task = socket.ConnectAsync(new Uri("ws://127.0.0.1:" + VTubeStudioAPI.GetActualPort()), CancellationToken.None);
        Pump(host, () => task.IsCompleted);
        task.GetAwaiter().GetResult();
        Thread.Sleep(50); // the package's server drops a connection whose first message arrives while its open handler runs (README)
    }

    /// Turns the API on as its toggle would, connects and authenticates as "Test Plugin".
    internal static Plugin Authenticated(TestHost host)
    {
        TurnOn(host);
        Plugin plugin = new Plugin(host);
        plugin.Authenticate();
        return plugin;
    }

    public void Dispose() => socket.Dispose();

    internal static void TurnOn(TestHost host)
    {
        host.Frames(2); // the API's toggle works once its Start has found its config and executors
        UnityEngine.Object.FindFirstObjectByType<VTubeStudioAPI>().apiToggle.On = true;
        host.Frames(2);
    }

    internal static void Pump(TestHost host, Func<bool> done, int timeoutMs = 10000)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < timeoutMs, "timed out");
            host.Frames(1);
            Thread.Sleep(1);
        }
    }

    internal JObject Receive()
    {
        var text = new StringBuilder();
        while (true)
        {
            pending ??= socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
            Pump(host, () => pending.IsCompleted);
            WebSocketReceiveResult result = pending.Result;
            pending = null;
            text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
            if (result.EndOfMessage)
            {
                return JObject.Parse(text.ToString());
            }
        }
    }

    internal void SendRaw(string text)
    {
        socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    internal JObject Request(string type, object data = null, string requestID = "r1")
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

    /// A token asked for and allowed through the permission window's button.
    internal string RequestToken(string plugin)
    {
        SendRaw(new JObject
        {
            ["apiName"] = "VTubeStudioPublicAPI", ["apiVersion"] = "1.0", ["requestID"] = "tok", ["messageType"] = "AuthenticationTokenRequest",
            ["data"] = new JObject { ["pluginName"] = plugin, ["pluginDeveloper"] = "Tester" }
        }.ToString());
        PluginPermissionWindow window = UnityEngine.Object.FindFirstObjectByType<PluginPermissionWindow>();
        Pump(host, () => window.window.On);
        window.allowButton.OnPointerClick(null);
        return (string)Receive()["data"]["authenticationToken"];
    }

    internal void Authenticate(string plugin = "Test Plugin")
    {
        string token = RequestToken(plugin);
        JObject reply = Request("AuthenticationRequest", new { pluginName = plugin, pluginDeveloper = "Tester", authenticationToken = token });
        Assert.True((bool)reply["data"]["authenticated"]);
    }
}

[Collection("engine")]
public class ApiTests : IDisposable
{
    TestHost host;
    Plugin plugin;

    public void Dispose()
    {
        plugin?.Dispose();
        EngineHost.Quit();
        host?.Dispose();
    }

    static string ModelsData([CallerFilePath] string source = "") => Path.Combine(Path.GetDirectoryName(source), "Data", "Models", "Live2DModels");

    void Boot(Action<string> prepare = null)
    {
        host = TestHost.Boot(prepare);
    }

    /// Boots, turns the API on as its toggle would, connects and (unless told not to) authenticates as "Test Plugin".
    void Start(bool authenticate = true, Action<string> prepare = null)
    {
        Boot(prepare);
        Plugin.TurnOn(host);
        plugin = new Plugin(host);
        if (authenticate)
        {
            plugin.Authenticate();
        }
    }

    void Pump(Func<bool> done, int timeoutMs = 10000) => Plugin.Pump(host, done, timeoutMs);

    JObject Receive() => plugin.Receive();

    void SendRaw(string text) => plugin.SendRaw(text);

    JObject Request(string type, object data = null, string requestID = "r1") => plugin.Request(type, data, requestID);

    static void AssertError(JObject reply, ErrorID expected)
    {
        Assert.Equal("APIError", (string)reply["messageType"]);
        Assert.Equal((int)expected, (int)reply["data"]["errorID"]);
    }

    PluginPermissionWindow PluginWindow => UnityEngine.Object.FindFirstObjectByType<PluginPermissionWindow>();

    [Fact]
    public void Server_AutostartsAndAnswersStateRequest()
    {
        Boot(TrackersTests.Settings(null, (ConfigManager.C_API_AUTOSTART, true)));
        host.Frames(340);
        plugin = new Plugin(host);

        JObject reply = Request("APIStateRequest", null, "state-1");

        Assert.Equal("APIStateResponse", (string)reply["messageType"]);
        Assert.Equal("state-1", (string)reply["requestID"]);
        Assert.True((bool)reply["data"]["active"]);
        Assert.False((bool)reply["data"]["currentSessionAuthenticated"]);
    }

    [Fact]
    public void Server_RejectsBadEnvelopesAndUnauthenticatedRequests()
    {
        Start(false);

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
            Boot();
            Plugin.TurnOn(host);
            Assert.Equal(8002, VTubeStudioAPI.GetActualPort());
            plugin = new Plugin(host);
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
        Start(false);

        string token = plugin.RequestToken("Test Plugin");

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
        Start(false);

        AssertError(Request("AuthenticationTokenRequest", new { pluginName = "ab", pluginDeveloper = "Tester" }), ErrorID.TokenRequestPluginNameInvalid);
        AssertError(Request("AuthenticationTokenRequest", new { pluginName = "Test Plugin", pluginDeveloper = "Tester", pluginIcon = "not base64!" }), ErrorID.TokenRequestPluginIconInvalid);
        AssertError(Request("AuthenticationRequest", new { pluginName = "Test Plugin", pluginDeveloper = "Tester" }), ErrorID.AuthenticationTokenMissing);

        SendRaw("{\"apiName\":\"VTubeStudioPublicAPI\",\"apiVersion\":\"1.0\",\"messageType\":\"AuthenticationTokenRequest\",\"data\":{\"pluginName\":\"Test Plugin\",\"pluginDeveloper\":\"Tester\"}}");
        Pump(() => PluginWindow.window.On);
        AssertError(Request("AuthenticationTokenRequest", new { pluginName = "Other Plugin", pluginDeveloper = "Tester" }), ErrorID.TokenRequestCurrentlyOngoing);
        PluginWindow.denyButton.OnPointerClick(null);

        AssertError(Receive(), ErrorID.TokenRequestDenied);
        Assert.Empty(Directory.GetFiles(host.PathOf("Config", "Plugins"), "*.vtsauth"));
    }

    [Fact]
    public void Permission_GrantedThroughTheWindowIsReported()
    {
        Start();
        AssertError(Request("PermissionRequest", new { requestedPermission = "NoSuchPermission" }), ErrorID.PermissionRequestUnknownPermission);

        SendRaw("{\"apiName\":\"VTubeStudioPublicAPI\",\"apiVersion\":\"1.0\",\"messageType\":\"PermissionRequest\",\"data\":{\"requestedPermission\":\"LoadCustomImagesAsItems\"}}");
        APIPermissionWindow window = APIPermissionWindow.Instance();
        Pump(() => !window.IsReady());
        window.transform.Find("Button OK").GetComponent<Lean.Gui.LeanButton>().OnPointerClick(null);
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
        Start();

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
        Start();

        AssertError(Request("EventSubscriptionRequest", new { eventName = "NoSuchEvent" }), ErrorID.EventSubscriptionRequestEventTypeUnknown);
        AssertError(Request("EventSubscriptionRequest", new { subscribe = true }), ErrorID.EventSubscriptionRequestEventTypeUnknown);
        AssertError(Request("EventSubscriptionRequest", new { eventName = "TestEvent", config = new { testMessageForEvent = new string('x', 33) } }), ErrorID.Event_ModelLoadedEvent_ModelIDInvalid);
        Request("EventSubscriptionRequest", new { eventName = "TestEvent" });
        JObject reply = Request("EventSubscriptionRequest", new { subscribe = false });

        Assert.Equal(0, (int)reply["data"]["subscribedEventCount"]);
    }

    // A change made in the model tab (an idle animation chosen) and one in the hotkeys tab (a hotkey added) each reach a
    // subscribed plugin as ModelConfigChangedEvent, the second marked as a hotkey change.
    [Fact]
    public void Events_ModelConfigChangesInTheTabsArePushed()
    {
        host = ModelsTests.BootWithRememberedCat();
        plugin = Plugin.Authenticated(host);
        Request("EventSubscriptionRequest", new { eventName = "ModelConfigChangedEvent", subscribe = true });

        UnityEngine.Object.FindFirstObjectByType<ModelMetaDataItem>().ClickedAnimationSelectionButton(false);
        ModelsTests.Choose(host, "wave");
        JObject general = Receive();
        UnityEngine.Object.FindFirstObjectByType<ConfigTab_Hotkeys>().AddItem();
        JObject hotkeys = Receive();

        Assert.Equal(("ModelConfigChangedEvent", "TestCat", false), ((string)general["messageType"], (string)general["data"]["modelName"], (bool)general["data"]["hotkeyConfigChanged"]));
        Assert.True((bool)hotkeys["data"]["hotkeyConfigChanged"]);
    }

    [Fact]
    public void Discovery_BroadcastCarriesTheApiState()
    {
        using var listener = new UdpClient(new IPEndPoint(IPAddress.Any, 47779));
        Boot();
        Plugin.TurnOn(host);
        var receive = listener.ReceiveAsync();
        Pump(() => receive.IsCompleted, 15000);

        JObject message = JObject.Parse(Encoding.ASCII.GetString(receive.Result.Buffer));
        Assert.Equal("VTubeStudioAPIStateBroadcast", (string)message["messageType"]);
        Assert.Equal(VTubeStudioAPI.GetActualPort(), (int)message["data"]["port"]);
        Assert.True((bool)message["data"]["active"]);
    }

    [Fact]
    public void CustomParameter_CreatedInjectedReadAndDeleted()
    {
        Start();

        Assert.Equal("ParameterCreationResponse", (string)Request("ParameterCreationRequest", new { parameterName = "MyParam", explanation = "test", min = 0, max = 1, defaultValue = 0.2 })["messageType"]);
        Assert.Equal("InjectParameterDataResponse", (string)Request("InjectParameterDataRequest", new { parameterValues = new[] { new { id = "MyParam", value = 0.5 } } })["messageType"]);
        JObject injected = Request("ParameterValueRequest", new { name = "MyParam" });
        host.Frames(80);
        JObject afterTimeout = Request("ParameterValueRequest", new { name = "MyParam" });
        JObject list = Request("InputParameterListRequest");
        JObject deleted = Request("ParameterDeletionRequest", new { parameterName = "MyParam" });

        Assert.Equal(0.5f, (float)injected["data"]["value"], 3);
        Assert.Equal("Test Plugin", (string)injected["data"]["addedBy"]);
        Assert.Equal(0.2f, (float)afterTimeout["data"]["value"], 3);
        Assert.Contains(list["data"]["customParameters"], p => (string)p["name"] == "MyParam");
        Assert.Equal("MyParam", (string)deleted["data"]["parameterName"]);
        AssertError(Request("ParameterValueRequest", new { name = "MyParam" }), ErrorID.ParameterValueRequestParameterNotFound);
    }

    [Fact]
    public void CustomParameter_BadNamesValuesAndModesAreRejected()
    {
        Start();

        AssertError(Request("ParameterCreationRequest", new { parameterName = "My Param", min = 0, max = 1, defaultValue = 0 }), ErrorID.CustomParamNameInvalid);
        AssertError(Request("ParameterCreationRequest", new { parameterName = "abc", min = 0, max = 1, defaultValue = 0 }), ErrorID.CustomParamNameInvalid);
        AssertError(Request("ParameterCreationRequest", new { parameterName = "BigParam", min = 0, max = 2000000, defaultValue = 0 }), ErrorID.CustomParamValuesInvalid);
        AssertError(Request("InjectParameterDataRequest", new { parameterValues = new[] { new { id = "NoSuchParam", value = 0.5 } } }), ErrorID.InjectDataParamNameNotFound);
        AssertError(Request("InjectParameterDataRequest", new { mode = "sideways", parameterValues = new[] { new { id = "FaceAngleX", value = 0.5 } } }), ErrorID.InjectDataModeUnknown);
        AssertError(Request("ParameterDeletionRequest", new { parameterName = "NoSuchParam" }), ErrorID.CustomParamDeletionNotFound);
    }

    [Fact]
    public void Model_LoadedByIdIsReportedListedAndMoved()
    {
        Start(true, data => CopyFolder(ModelsData(), Path.Combine(data, "Live2DModels")));

        JObject available = Request("AvailableModelsRequest");
        Assert.Contains(available["data"]["availableModels"], m => (string)m["modelID"] == "testcat0001");
        Assert.Equal("testcat0001", (string)Request("ModelLoadRequest", new { modelID = "testcat0001" })["data"]["modelID"]);
        host.Frames(5);
        JObject parameters = Request("Live2DParameterListRequest");
        JObject moved = Request("MoveModelRequest", new { timeInSeconds = 0, valuesAreRelativeToModel = false, positionX = 0.3, positionY = -0.2, rotation = 0, size = 0 });
        host.Frames(2);
        JObject current = Request("CurrentModelRequest");

        Assert.True((bool)current["data"]["modelLoaded"]);
        Assert.Equal("testcat0001", (string)current["data"]["modelID"]);
        Assert.Contains(parameters["data"]["parameters"], p => (string)p["name"] == "ParamAngleX");
        Assert.Equal("MoveModelResponse", (string)moved["messageType"]);
        Assert.Equal(0.3f, (float)current["data"]["modelPosition"]["positionX"], 3);
        Assert.Equal(-0.2f, (float)current["data"]["modelPosition"]["positionY"], 3);
    }

    [Fact]
    public void Model_ArtMeshesAreListedTintedByNameAndOutlined()
    {
        Start(true, data => CopyFolder(ModelsData(), Path.Combine(data, "Live2DModels")));
        Request("ModelLoadRequest", new { modelID = "testcat0001" });
        host.Frames(5);

        JObject list = Request("ArtMeshListRequest");
        JObject tint = Request("ColorTintRequest", new { colorTint = new { colorR = 255, colorG = 0, colorB = 0, colorA = 255 }, artMeshMatcher = new { nameExact = new[] { "ArtMeshFace" } } });
        host.Frames(2);
        JObject unknown = Request("ArtMeshSelectionRequest", new { activeArtMeshes = new[] { "NoSuchMesh" } });
        Request("EventSubscriptionRequest", new { eventName = "ModelOutlineEvent", subscribe = true, config = new { draw = false } });
        JObject outline = Receive();

        Assert.Equal(new[] { "ArtMeshFace", "ArtMeshHair" }, list["data"]["artMeshNames"].Select(n => (string)n).OrderBy(n => n));
        Assert.Equal(1, (int)tint["data"]["matchedArtMeshes"]);
        Assert.Equal(Color.red, GameObject.Find("ArtMeshFace").GetComponent<Live2D.Cubism.Rendering.CubismRenderer>().Color);
        AssertError(unknown, ErrorID.ArtMeshSelectionRequestModelDoesNotHaveArtMesh);
        Assert.Equal("testcat0001", (string)outline["data"]["modelID"]);
    }

    [Fact]
    public void Model_RequestsWithoutALoadedModelGetTheirErrors()
    {
        Start();

        Assert.False((bool)Request("CurrentModelRequest")["data"]["modelLoaded"]);
        AssertError(Request("MoveModelRequest", new { timeInSeconds = 0.2, valuesAreRelativeToModel = false, positionX = 0, positionY = 0, rotation = 0, size = 0 }), ErrorID.MoveModelRequestNoModelLoaded);
        AssertError(Request("ModelLoadRequest", new { modelID = "bad id!" }), ErrorID.ModelIDInvalid);
        AssertError(Request("ModelLoadRequest", new { modelID = "nosuchmodel" }), ErrorID.ModelIDNotFound);
        // The hotkey manager answers "no model" and then goes on to "hotkey not found"; the two async sends can arrive swapped.
        int[] hotkeyErrors = new[] { Request("HotkeyTriggerRequest", new { hotkeyID = "wave" }), Receive() }.Select(r => (int)r["data"]["errorID"]).ToArray();
        Assert.Contains((int)ErrorID.HotkeyExecutionFailedBecauseNoModelLoaded, hotkeyErrors);
        Assert.Contains((int)ErrorID.HotkeyIDNotFoundInModel, hotkeyErrors);
    }

    [Fact]
    public void Items_LoadedFromTheItemsFolderAreListedAndUnloaded()
    {
        Start(true, data =>
        {
            Directory.CreateDirectory(Path.Combine(data, "Items"));
            File.WriteAllBytes(Path.Combine(data, "Items", "star.png"), new Texture2D(128, 128).EncodeToPNG());
        });

        JObject before = Request("ItemListRequest", new { includeAvailableItemFiles = true, includeItemInstancesInScene = true });
        JObject loaded = Request("ItemLoadRequest", new { fileName = "star.png", positionX = 0.5, positionY = -0.5, fadeTime = 0 });
        host.Frames(5);
        string instanceID = (string)loaded["data"]["instanceID"];
        Vector3 itemPosition = ItemController.Instance().GetItemWithInstanceIDInCurrentScene(instanceID).transform.parent.parent.position; // the item's base
        JObject during = Request("ItemListRequest", new { includeItemInstancesInScene = true });
        JObject moved = Request("ItemMoveRequest", new { itemsToMove = new[] { new { itemInstanceID = instanceID, timeInSeconds = 0, positionX = 0.5 } } });
        JObject unloaded = Request("ItemUnloadRequest", new { instanceIDs = new[] { instanceID } });

        Assert.Contains(before["data"]["availableItemFiles"], f => (string)f["fileName"] == "star.png");
        Assert.Equal(0, (int)before["data"]["itemsInSceneCount"]);
        Assert.Equal(1, (int)during["data"]["itemsInSceneCount"]);
        Assert.Equal(instanceID, (string)during["data"]["itemInstancesInScene"][0]["instanceID"]);
        Assert.True(itemPosition.x > 0 && itemPosition.y < 0, "right and down on the model's camera: " + itemPosition);
        Assert.True((bool)moved["data"]["movedItems"][0]["success"]);
        Assert.Equal(instanceID, (string)unloaded["data"]["unloadedItems"][0]["instanceID"]);
        AssertError(Request("ItemLoadRequest", new { fileName = "missing.png" }), ErrorID.ItemFileNameNotFound);
    }

    // The API on, the cat loaded through it and a star item loaded beside it: the star's instance ID.
    string StartWithTheCatAndAStarLoaded()
    {
        Start(true, data =>
        {
            CopyFolder(ModelsData(), Path.Combine(data, "Live2DModels"));
            Directory.CreateDirectory(Path.Combine(data, "Items"));
            File.WriteAllBytes(Path.Combine(data, "Items", "star.png"), new Texture2D(128, 128).EncodeToPNG());
        });
        Request("ModelLoadRequest", new { modelID = "testcat0001" });
        host.Frames(5);
        string id = (string)Request("ItemLoadRequest", new { fileName = "star.png", fadeTime = 0 })["data"]["instanceID"];
        host.Frames(5);
        return id;
    }

    [Fact]
    public void Items_PinnedToTheLoadedModelThroughTheApi_ComeBackWhenItLoadsAgain_AndUnpinned()
    {
        string id = StartWithTheCatAndAStarLoaded();
        JObject Pin(bool pin) => Request("ItemPinRequest", new
        {
            pin, itemInstanceID = id, angleRelativeTo = "RelativeToModel", sizeRelativeTo = "RelativeToWorld", vertexPinType = "Center",
            pinInfo = new { modelID = "testcat0001", artMeshID = "ArtMeshFace", angle = 0, size = 0.3 }
        });
        JToken Listed() => Request("ItemListRequest", new { includeItemInstancesInScene = true })["data"]["itemInstancesInScene"][0];

        Assert.True((bool)Pin(true)["data"]["isPinned"]);
        JToken pinned = Listed();
        Assert.True((bool)pinned["pinnedToModel"]);
        Assert.Equal("testcat0001", (string)pinned["pinnedModelID"]);
        Assert.Equal("ArtMeshFace", (string)pinned["pinnedArtMeshID"]);
        JToken sorted = Request("ItemSortRequest", new { itemInstanceID = id, frontOn = true, setFrontOrder = "UseArtMeshID", withinModelOrderFront = "ArtMeshHair", setBackOrder = "Unchanged", setSplitPoint = "Unchanged" })["data"];
        Assert.True((bool)sorted["modelLoaded"] && (bool)sorted["loadedModelHadRequestedFrontLayer"]);
        host.Frames(110); // past the model load cooldown; loading the model again keeps its pinned item and brings it back
        Request("ModelLoadRequest", new { modelID = "testcat0001" });
        host.Frames(20);
        Assert.True(File.Exists(host.PathOf("Live2DModels", "TestCat", "items_pinned_to_model.json")));
        Assert.True((bool)Listed()["pinnedToModel"]);
        Assert.False((bool)Pin(false)["data"]["isPinned"]);
        Assert.False((bool)Listed()["pinnedToModel"]);
    }

    [Fact]
    public void Items_PinWithANegativeProvidedVertexIsRefused_AndTheNextPinStillRuns()
    {
        string id = StartWithTheCatAndAStarLoaded();
        JObject Pin(int vertexID1) => Request("ItemPinRequest", new
        {
            pin = true, itemInstanceID = id, angleRelativeTo = "RelativeToModel", sizeRelativeTo = "RelativeToWorld", vertexPinType = "Provided",
            pinInfo = new { artMeshID = "ArtMeshFace", vertexID1, vertexID2 = 1, vertexID3 = 2, vertexWeight1 = 0.2, vertexWeight2 = 0.3, vertexWeight3 = 0.5, angle = 0, size = 0.3 }
        });

        AssertError(Pin(-1), ErrorID.ItemPinRequestPinPositionInvalid);
        Assert.True((bool)Pin(0)["data"]["isPinned"]);
    }

    [Fact]
    public void SceneOutput_EffectsOverlayAndNdiSettingsAreReported()
    {
        Start();

        JObject effects = Request("PostProcessingListRequest", new { fillPostProcessingEffectsArray = true });
        JObject overlay = Request("SceneColorOverlayInfoRequest");
        JObject ndi = Request("NDIConfigRequest", new { setNewConfig = false });

        Assert.Equal("PostProcessingListResponse", (string)effects["messageType"]);
        Assert.NotEmpty(effects["data"]["postProcessingEffects"]);
        Assert.False((bool)overlay["data"]["active"]);
        Assert.Equal("NDIConfigResponse", (string)ndi["messageType"]);
        var badResolution = new { setNewConfig = true, ndiActive = true, useCustomResolution = true, customWidthNDI = 3, customHeightNDI = 3 };
        AssertError(Request("NDIConfigRequest", badResolution), ErrorID.NDIConfigCooldownNotOver);
        host.Frames(480);
        AssertError(Request("NDIConfigRequest", badResolution), ErrorID.NDIConfigResolutionInvalid);
        Request("NDIConfigRequest", new { setNewConfig = true, ndiActive = true, useCustomResolution = true, customWidthNDI = 1280, customHeightNDI = 720 });
        JToken ndiNow = Request("NDIConfigRequest", new { setNewConfig = false })["data"];
        Assert.True((bool)ndiNow["ndiActive"] && (bool)ndiNow["useCustomResolution"]);

        var vignette = new { postProcessingOn = true, setPostProcessingValues = true, postProcessingValues = new[] { new { configID = "Vignette_Strength", configValue = "0.6" } } };
        Assert.True((bool)Request("PostProcessingUpdateRequest", vignette)["data"]["postProcessingActive"]);
        JToken entries = Request("PostProcessingListRequest", new { fillPostProcessingEffectsArray = true, effectIDFilter = new[] { "vignette" } })["data"]["postProcessingEffects"][0]["configEntries"];
        Assert.Equal(0.6f, (float)entries.First(e => (string)e["internalID"] == "vignette-strength")["floatValue"], 3);
        var unknown = new { setPostProcessingValues = true, postProcessingValues = new[] { new { configID = "Vignette_Nothing", configValue = "1" } } };
        AssertError(Request("PostProcessingUpdateRequest", unknown), ErrorID.PostProcessingUpdateRequestValueListInvalid);
        AssertError(Request("PostProcessingUpdateRequest", new { setPostProcessingPreset = true, presetToSet = "Missing" }), ErrorID.PostProcessingUpdateRequestPresetFileLoadFailed);
    }

    static void CopyFolder(string from, string to)
    {
        foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
    }
}
