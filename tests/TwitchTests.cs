using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using TwitchLib.Client.Models;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class TwitchTests
{
    /// A small stand-in for the token check endpoint on 127.0.0.1.
    private static HttpListener StartValidationServer(string prefix, long expiresIn, List<string> seenAuth)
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
                byte[] body = Encoding.UTF8.GetBytes("{\"client_id\":\"x\",\"login\":\"streamer\",\"user_id\":\"1234\",\"scopes\":[],\"expires_in\":" + expiresIn + "}");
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
        using TestHost host = TestHost.Boot();
        List<string> log = new List<string>();
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (log) log.Add(text); };
        List<string> seenAuth = new List<string>();
        HttpListener validation = StartValidationServer("http://127.0.0.1:9697/validate/", 90000, seenAuth);
        TwitchOAuthCredentials.VALIDATE_URL = "http://127.0.0.1:9697/validate/";
        try
        {
            UnityEngine.Object.FindFirstObjectByType<TwitchOAuthResponseListener>().StartOAuthTokenRequest();
            string state = WaitForLogged(log, new Regex(@"Calling verification URL: .*&state=([^&]+)"));
            Assert.NotNull(state);
            Assert.NotNull(WaitForLogged(log, new Regex(@"(Local webserver started)")));

            using HttpClient client = new HttpClient();
            GetWhileRunning(client, "http://localhost:9696/auth?oauth=access_token=wrongstatetoken1&state=nope");
            GetWhileRunning(client, "http://localhost:9696/auth?oauth=access_token=goodtoken123456&state=" + state);

            Assert.NotNull(WaitForLogged(log, new Regex(@"Validated token .* for user ""(streamer)""")));
            Assert.Equal("goodtoken123456", TwitchOAuthCredentials.OAuthToken);
            Assert.Equal("1234", TwitchOAuthCredentials.userID);
            Assert.True(TwitchOAuthCredentials.OAuthReady());
            lock (seenAuth) Assert.Equal(new[] { "OAuth goodtoken123456" }, seenAuth.Distinct());
        }
        finally
        {
            validation.Stop();
            TwitchOAuthCredentials.VALIDATE_URL = TwitchOAuthCredentials.validationURL;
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
