using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TwitchLib.Client.Models;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

[Collection("engine")]
public class TwitchTests
{
    /// A small stand-in for the token check endpoint on 127.0.0.1.
    private static HttpListener StartValidationServer(string prefix, long expiresIn, List<string> seenAuth)
    {
        return StartJsonServer(prefix, "{\"client_id\":\"x\",\"login\":\"streamer\",\"user_id\":\"1234\",\"scopes\":[],\"expires_in\":" + expiresIn + "}", seenAuth);
    }

    /// A small HTTP server on 127.0.0.1 answering every request with one JSON body.
    private static HttpListener StartJsonServer(string prefix, string json, List<string> seenAuth)
    {
        HttpListener server = new HttpListener();
        server.Prefixes.Add(prefix);
        server.Start();
        Task.Run(async () =>
        {
            while (server.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await server.GetContextAsync(); } catch { return; }
                lock (seenAuth) seenAuth.Add(ctx.Request.Headers["Authorization"]);
                byte[] body = Encoding.UTF8.GetBytes(json);
                ctx.Response.ContentType = "application/json";
                await ctx.Response.OutputStream.WriteAsync(body);
                ctx.Response.Close();
            }
        });
        return server;
    }

    private static string WaitForLogged(List<string> log, Regex pattern)
    {
        for (int i = 0; i < 200; i++)
        {
            lock (log)
            {
                Match m = log.Select(l => pattern.Match(l)).FirstOrDefault(x => x.Success);
                if (m != null) return m.Groups[1].Value;
            }
            EngineHost.RunFrame();
            Thread.Sleep(20);
        }
        return null;
    }

    // The listener answers on the engine's main thread, so frames run while the request waits.
    private static void GetWhileRunning(HttpClient client, string url)
    {
        Task<HttpResponseMessage> request = client.GetAsync(url);
        for (int i = 0; i < 500 && !request.IsCompleted; i++)
        {
            EngineHost.RunFrame();
            Thread.Sleep(10);
        }
        request.Result.Dispose();
    }

    [Fact]
    public void SignIn_ListenerTakesTheTokenAndKeepsItOnceTheCheckPasses()
    {
        using TestHost host = TestHost.Boot(data => Environment.SetEnvironmentVariable("VTS_URL_REDIRECTS", "https://id.twitch.tv=http://127.0.0.1:9697"));
        List<string> log = new List<string>();
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (log) log.Add(text); };
        List<string> seenAuth = new List<string>();
        HttpListener validation = StartValidationServer("http://127.0.0.1:9697/", 90000, seenAuth);
        try
        {
            TwitchConfigItem.Instance().GetComponentInChildren<Lean.Gui.LeanButton>().OnClick.Invoke(); // the sign-in button
            string state = WaitForLogged(log, new Regex(@"Calling verification URL: .*&state=([^&]+)"));
            Assert.NotNull(state);
            Assert.NotNull(WaitForLogged(log, new Regex(@"(Local webserver started)")));

            using HttpClient client = new HttpClient();
            GetWhileRunning(client, "http://localhost:9696/auth?oauth=access_token=wrongstatetoken1&state=nope");
            GetWhileRunning(client, "http://localhost:9696/auth?oauth=access_token=goodtoken123456&state=" + state);

            Assert.NotNull(WaitForLogged(log, new Regex(@"Validated token .* for user ""(streamer)""")));
            Assert.NotNull(WaitForLogged(log, new Regex(@"Getting user (profile) pic"))); // logged once the token is stored
            Assert.Equal("goodtoken123456", TwitchOAuthCredentials.OAuthToken);
            Assert.Equal("1234", TwitchOAuthCredentials.userID);
            Assert.True(TwitchOAuthCredentials.OAuthReady());
            lock (seenAuth) Assert.Equal(new[] { "OAuth goodtoken123456" }, seenAuth.Distinct());
        }
        finally
        {
            validation.Stop();
            Environment.SetEnvironmentVariable("VTS_URL_REDIRECTS", null);
        }
    }

    /// The chat server's side of Twitch's IRC dialect: login, then joining the channel. It is System.Net's websocket
    /// listener: the package's server drops a connection whose first message arrives while its open handler runs (README).
    private sealed class ChatServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<System.Net.WebSockets.WebSocket> sockets = new List<System.Net.WebSockets.WebSocket>();

        public ChatServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch { return; }
                    _ = Serve((await ctx.AcceptWebSocketAsync(null)).WebSocket);
                }
            });
        }

        private async Task Serve(System.Net.WebSockets.WebSocket socket)
        {
            lock (sockets) sockets.Add(socket);
            byte[] buffer = new byte[4096];
            try
            {
                while (true)
                {
                    System.Net.WebSockets.WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == System.Net.WebSockets.WebSocketMessageType.Close) return;
                    string line = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    if (line.StartsWith("NICK ")) Send(socket, ":tmi.twitch.tv 001 streamer :Welcome\r\n:tmi.twitch.tv 376 streamer :>");
                    if (line.StartsWith("JOIN ")) Send(socket, ":streamer!streamer@streamer.tmi.twitch.tv JOIN #streamer");
                }
            }
            catch (System.Net.WebSockets.WebSocketException) { }
        }

        private static void Send(System.Net.WebSockets.WebSocket socket, string text)
        {
            socket.SendAsync(Encoding.UTF8.GetBytes(text), System.Net.WebSockets.WebSocketMessageType.Text, true, CancellationToken.None).Wait();
        }

        public void Broadcast(string text)
        {
            lock (sockets) foreach (System.Net.WebSockets.WebSocket socket in sockets) Send(socket, text);
        }

        public void Dispose() => listener.Close();
    }

    /// The EventSub socket: a welcome with the session shortly after connect. (websocket-sharp on .NET loses a message
    /// that arrives while the client's OnOpen still runs: it hands it on with Delegate.BeginInvoke, which .NET lacks.)
    private class EventSubSocket : WebSocketBehavior
    {
        protected override void OnOpen()
        {
            Task.Delay(300).ContinueWith(t => Send("{\"metadata\":{\"message_id\":\"w1\",\"message_type\":\"session_welcome\"},\"payload\":{\"session\":{\"id\":\"session-1\",\"keepalive_timeout_seconds\":\"10\"}}}"));
        }
    }

    private static string ModelsData([CallerFilePath] string source = "")
    {
        return Path.Combine(Path.GetDirectoryName(source), "Data", "Models", "Live2DModels", "TestCat");
    }

    // The test cat with two Twitch-triggered hotkeys: "!wave" in chat, and a raid.
    private static void TwitchCat(string data)
    {
        string folder = Path.Combine(data, "Live2DModels", "TestCat");
        foreach (string file in Directory.GetFiles(ModelsData(), "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, Path.GetRelativePath(ModelsData(), file))));
            File.Copy(file, Path.Combine(folder, Path.GetRelativePath(ModelsData(), file)));
        }
        string modelFile = Path.Combine(folder, "TestCat.vtube.json");
        JObject model = JObject.Parse(File.ReadAllText(modelFile));
        model["Hotkeys"] = JArray.FromObject(new object[]
        {
            new { HotkeyID = "hk-wave", Name = "Wave", Action = "ToggleExpression", File = "closed_eyes.exp3.json", IsActive = true, TwitchTriggers = new { Active = true, Active_TextCommandTrigger = true, Trigger_TextCommandTrigger = "!Wave" } },
            new { HotkeyID = "hk-raid", Name = "Raid", Action = "ToggleExpression", File = "closed_eyes.exp3.json", IsActive = true, TwitchTriggers = new { Active = true, Active_RaidTrigger = true } }
        });
        File.WriteAllText(modelFile, model.ToString());
    }

    /// TwitchEventSub.Awake registers the payload types once per process; a test process boots the program many times.
    private static void ForgetEventSubTypes()
    {
        foreach (string name in new[] { "EventTypes", "EventPayloads" })
        {
            object map = typeof(TwitchEventSubEvents).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            (map as IDictionary)?.Clear();
            foreach (FieldInfo f in map.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)) (f.GetValue(map) as IDictionary)?.Clear();
        }
    }

    // The local Twitch servers a start with a kept token talks to: the token check, the chat socket, and the EventSub
    // socket with its subscriptions (each request's token and body kept in Posted). Disposing logs Twitch out, stops
    // them and takes the redirects back.
    sealed class LocalTwitch : IDisposable
    {
        public readonly List<string> Posted = new List<string>();
        public readonly ChatServer Chat;
        public readonly HttpServer EventSub;
        readonly HttpListener validation;
        readonly string chatAddress = TwitchLib.Communication.Clients.WebSocketClient.Address;

        // Before boot: the kept token, and the token check, the EventSub socket and its subscriptions sent to the ports.
        public static void KeepTokenAndRedirect(string data, int validationPort, int eventSubPort)
        {
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), new JObject { [TwitchOAuthCredentials.CONFIG_TWITCH_VTS_OAUTH_PLAYER_PREFS_KEY] = "goodtoken123456" }.ToString());
            Environment.SetEnvironmentVariable("VTS_URL_REDIRECTS", $"https://id.twitch.tv=http://127.0.0.1:{validationPort};wss://eventsub.wss.twitch.tv=ws://127.0.0.1:{eventSubPort};https://api.twitch.tv=http://127.0.0.1:{eventSubPort}");
        }

        public LocalTwitch(int validationPort, int chatPort, int eventSubPort)
        {
            validation = StartValidationServer($"http://127.0.0.1:{validationPort}/", 90000, new List<string>());
            Chat = new ChatServer($"http://127.0.0.1:{chatPort}/");
            TwitchLib.Communication.Clients.WebSocketClient.Address = $"ws://127.0.0.1:{chatPort}";
            EventSub = new HttpServer(IPAddress.Loopback, eventSubPort);
            EventSub.AddWebSocketService<EventSubSocket>("/ws");
            EventSub.OnPost += (sender, e) =>
            {
                lock (Posted) Posted.Add(e.Request.Headers["Authorization"] + " " + new StreamReader(e.Request.InputStream).ReadToEnd());
                e.Response.StatusCode = 202;
                e.Response.Close();
            };
            EventSub.Start();
        }

        public void Dispose()
        {
            TwitchInteraction.Instance()?.LogInOut(false);
            Chat.Dispose();
            EventSub.Stop();
            validation.Stop();
            Environment.SetEnvironmentVariable("VTS_URL_REDIRECTS", null);
            TwitchLib.Communication.Clients.WebSocketClient.Address = chatAddress;
        }
    }

    [Fact]
    public void Job26_ChatCommandAndEventSubRaid_TriggerTheirModelHotkeys()
    {
        ForgetEventSubTypes();
        using TestHost host = TestHost.Boot(data =>
        {
            TwitchCat(data);
            // Twitch left on with a kept token: the start-up check turns the panel's toggle on at 0.38 s.
            TrackersTests.Settings(null, (ConfigManager.C_TWITCH_INTERACTION_ON, true))(data);
            LocalTwitch.KeepTokenAndRedirect(data, 9698, 9701);
        });
        using LocalTwitch servers = new LocalTwitch(9698, 9699, 9701);
        host.Frames(1);
        VTubeStudioModelLoader.Instance().LoadModelByFileNameOrModelIDIfPossibleAtThisMoment("testcat0001", ModelLoadPositionType.LoadInCenterDefault);
        host.Frames(2);
        var results = new List<string>();
        UnityEngine.Object.FindFirstObjectByType<HotkeyManager>().hotkeyExecutionResultEvent.AddListener((apiEvent, entry, result, fromApi) => results.Add(entry.HotkeyID + " " + result));
        TwitchInteraction twitch = TwitchInteraction.Instance();
        for (int i = 0; i < 1500 && twitch.GetState() != TwitchConnectionState.BothConnected; i++) { host.Frames(1); Thread.Sleep(5); }
        Assert.Equal(TwitchConnectionState.BothConnected, twitch.GetState());
        lock (servers.Posted) Assert.Contains(servers.Posted, p => p.StartsWith("Bearer goodtoken123456 ") && p.Contains("\"type\":\"channel.raid\"") && p.Contains("\"session_id\":\"session-1\"") && p.Contains("\"to_broadcaster_user_id\":\"1234\""));

        servers.Chat.Broadcast("@user-id=77;display-name=Fan :fan!fan@fan.tmi.twitch.tv PRIVMSG #streamer :!wave ");
        string raid = "{\"metadata\":{\"message_id\":\"r1\",\"message_type\":\"notification\",\"subscription_type\":\"channel.raid\",\"subscription_version\":\"1\"},\"payload\":{\"event\":{\"from_broadcaster_user_id\":\"55\",\"from_broadcaster_user_name\":\"Raider\",\"viewers\":9}}}";
        servers.EventSub.WebSocketServices["/ws"].Sessions.Broadcast(raid);
        servers.EventSub.WebSocketServices["/ws"].Sessions.Broadcast(raid);
        for (int i = 0; i < 1000 && results.Count < 2; i++) { host.Frames(1); Thread.Sleep(5); }
        for (int i = 0; i < 50; i++) { host.Frames(1); Thread.Sleep(5); } // time for the repeated raid to arrive

        Assert.Equal(new[] { "hk-raid OK", "hk-wave OK" }, results.OrderBy(r => r));
    }

    [Fact]
    public void ChatOverlay_ShowsAChatMessage_ButNotOneAModeratorDeletesWhileItIsPending()
    {
        ForgetEventSubTypes();
        using TestHost host = TestHost.Boot(data =>
        {
            // Twitch and the chat overlay left on, with a kept token: the overlay turns on a few seconds after start.
            TrackersTests.Settings(null, (ConfigManager.C_TWITCH_INTERACTION_ON, true), (ConfigManager.C_TW_F_SCROLL_ONOFF, true))(data);
            LocalTwitch.KeepTokenAndRedirect(data, 9702, 9704);
        });
        List<string> log = new List<string>();
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (log) log.Add(text); };
        using LocalTwitch servers = new LocalTwitch(9702, 9703, 9704);
        for (int i = 0; i < 1500 && TwitchInteraction.Instance().GetState() != TwitchConnectionState.BothConnected; i++) { host.Frames(1); Thread.Sleep(5); }
        Assert.NotNull(WaitForLogged(log, new Regex(@"Turning (on) Twitch Chat Scroll")));

        // A message from a chatter with no colour set, and a second one that a moderator deletes right after it was sent
        // (one read of the socket).
        servers.Chat.Broadcast("@color=;display-name=Fan;id=msg-1;user-id=77 :fan!fan@fan.tmi.twitch.tv PRIVMSG #streamer :hello overlay\r\n"
            + "@color=#1E90FF;display-name=Fan;id=msg-2;user-id=77 :fan!fan@fan.tmi.twitch.tv PRIVMSG #streamer :deleted soon\r\n"
            + "@login=fan;target-msg-id=msg-2 :tmi.twitch.tv CLEARMSG #streamer :deleted soon");
        Transform overlay = TwitchChatFly.Instance().TwitchMessageContainer;
        string[] Shown() => overlay.GetComponentsInChildren<SpawnedTwitchMessage>().Select(m => m.MainText.text).ToArray();
        for (int i = 0; i < 500 && Shown().Length == 0; i++) { host.Frames(1); Thread.Sleep(5); }
        host.Frames(10); // the second would spawn within these frames, and a deleted one takes longer than these to fade

        Assert.Contains("hello overlay", Assert.Single(Shown()));
    }

    [Fact]
    public void Cheer_ResolvesTheHighestTierItReaches_OnlyForWholeCaseExactWordsOfValidCheermotes()
    {
        using TestHost host = TestHost.Boot();
        List<string> log = new List<string>();
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (log) log.Add(text); };
        static string Tier(int bits) => "{\"min_bits\":" + bits + ",\"id\":\"" + bits + "\",\"can_cheer\":true,\"images\":{\"dark\":{\"animated\":{\"4\":\"http://x/" + bits + ".gif\"},\"static\":{\"4\":\"http://x/" + bits + ".png\"}},\"light\":{\"animated\":{},\"static\":{}}}}";
        string list = "{\"data\":[{\"prefix\":\"Cheer\",\"type\":\"global_first_party\",\"tiers\":[" + Tier(1) + "," + Tier(100) + "]},"
            + "{\"prefix\":\"Solo\",\"type\":\"global_first_party\",\"tiers\":[" + Tier(1) + "]}]}";
        HttpListener helix = StartJsonServer("http://127.0.0.1:9700/", list, new List<string>());
        Environment.SetEnvironmentVariable("VTS_URL_REDIRECTS", "https://api.twitch.tv=http://127.0.0.1:9700");
        TwitchOAuthCredentials.OAuthToken = "goodtoken123456";
        try
        {
            TwitchCheermotes cheermotes = TwitchCheermotes.Instance();
            cheermotes.DownloadCheermotesFor("1234");
            Assert.Equal("1", WaitForLogged(log, new Regex(@"Found (\d+) cheermotes? for Twitch user ID 1234")));

            List<TwitchCheermotes.TwitchCheermoteInMessage> found = cheermotes.GetAllCheermoteURLs("Cheer150 nice Cheer1 Solo5 cheer100 Cheer100!");
            Assert.Equal(new[] { "Cheer150 http://x/100.gif", "Cheer1 http://x/1.gif" }, found.Select(c => c.CheermoteInMessage + " " + c.CheermoteURL));
            Assert.All(found, c => Assert.Equal(151, c.TotalBitsFoundInMessage));
        }
        finally
        {
            helix.Stop();
            Environment.SetEnvironmentVariable("VTS_URL_REDIRECTS", null);
        }
    }

    [Fact]
    public void ExtraEmotes_AreReadFromTheThreeEmoteLists()
    {
        List<ExtraEmote> bttv = ExtraEmoteJSONDeserializer.GetEmotes("{\"channelEmotes\":[],\"sharedEmotes\":[{\"id\":\"b1\",\"code\":\"catJAM\",\"imageType\":\"gif\"}]}", EmoteSource.SRC_BTTV, true);
        List<ExtraEmote> ffz = ExtraEmoteJSONDeserializer.GetEmotes("[{\"id\":\"7\",\"code\":\"OMEGALUL\",\"imageType\":\"png\",\"images\":{\"1x\":\"a\",\"2x\":\"b\",\"4x\":null}}]", EmoteSource.SRC_FFZ, false);
        List<ExtraEmote> tooShort = ExtraEmoteJSONDeserializer.GetEmotes("[]", EmoteSource.SRC_7TV, true);

        Assert.Equal("catJAM", Assert.Single(bttv).Name);
        Assert.Equal(EmoteAnimationType.Animated, bttv[0].Animated);
        Assert.Equal("OMEGALUL", Assert.Single(ffz).Name);
        Assert.Equal(2, ffz[0].Size);
        Assert.True(ffz[0].IsGlobal);
        Assert.Empty(tooShort);
    }

    [Fact]
    public void ChatOverlayFilter_BlocksByWordListThenByDetections()
    {
        TwitchMessageFilter filter = TwitchMessageFilter.Instance();
        ChatMessage msg = null;

        Assert.Equal(TwitchMessageFilterResult.Filtered_BlockedByUserWordList, filter.MessageAllowed_TwitchChatFly(msg, "I like Spoilers here", new[] { "spoilers" }, true, true, true, true));
        Assert.Equal(TwitchMessageFilterResult.Filtered_BlockedByURLDetection, filter.MessageAllowed_TwitchChatFly(msg, "see www.example.com", new string[0], true, false, false, false));
        Assert.Equal(TwitchMessageFilterResult.MessageOK, filter.MessageAllowed_TwitchChatFly(msg, "see www.example.com", new string[0], false, false, false, false));
        Assert.Equal(TwitchMessageFilterResult.Filtered_BlockedByScamDetection, filter.MessageAllowed_TwitchChatFly(msg, "Buy cheap viewers now", new string[0], false, false, false, true));
    }
}
