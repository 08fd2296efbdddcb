using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
#if COLLAB_READY // until the collab part compiles in the build
using Mirror;
using Mirror.Authenticators;
using Mirror.FizzySteam;
using Steamworks;
using TelepathyVTS;
#endif
using UnityEngine;
using Xunit;

[Collection("engine")]
public class CollabTests
{
    static void FramesUntil(TestHost host, Func<bool> done, int max = 400)
    {
        for (int i = 0; i < max && !done(); i++)
        {
            host.Frames(1);
            Thread.Sleep(2);
        }
    }

    // Runs async project code off the test's context and waits for it.
    static void Await(Func<System.Threading.Tasks.Task> work) => System.Threading.Tasks.Task.Run(work).GetAwaiter().GetResult();

    static T Await<T>(Func<System.Threading.Tasks.Task<T>> work) => System.Threading.Tasks.Task.Run(work).GetAwaiter().GetResult();

    static List<string> CaptureLog()
    {
        List<string> lines = new List<string>();
        Application.logMessageReceivedThreaded += (text, stack, type) => { lock (lines) { lines.Add(text); } };
        return lines;
    }

    // ---- Rules the collab jobs rest on (password check of a joining participant; file compression and encryption) ----

    [Fact]
    public void CollabPassword_ClientNetworkHashPassesTheHostCheckOnlyForTheSamePassword()
    {
        HashedPassword hostCheck = new HashedPassword("secret words", HashedPasswordType.LocalDynamicallySalted);
        byte[] sentByClient = new HashedPassword("secret words", HashedPasswordType.SendOverNetworkStaticSalted).GetHashedPassword();
        byte[] wrongPassword = new HashedPassword("secret word", HashedPasswordType.SendOverNetworkStaticSalted).GetHashedPassword();

        Assert.True(hostCheck.CheckPasswordValid(sentByClient, false));
        Assert.False(hostCheck.CheckPasswordValid(wrongPassword, false));
        Assert.False(hostCheck.CheckPasswordValid(hostCheck.GetHashedPassword(), false));
        Assert.False(hostCheck.CheckPasswordValid(new byte[5], false));

        // The stored hash and salt restore a check that still accepts the client's hash.
        Tuple<string, string> saved = hostCheck.GetHashSaltCombinationStrings();
        HashedPassword restored = new HashedPassword(ByteHelper.ByteArrayFromHexString(saved.Item1), ByteHelper.ByteArrayFromHexString(saved.Item2));
        Assert.True(restored.CheckPasswordValid(sentByClient, false));
    }

    [Fact]
    public void AssetFiles_CompressedAndEncryptedFilesComeBackOnlyWithTheirKey()
    {
        using TestHost host = TestHost.Boot();
        byte[] original = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("{\"Version\":3,\"FileReferences\":{}}", 200)));
        VNetAssetFile file = new VNetAssetFile { FileContentRaw = original, RelativeFilePath = "cat.model3.json" };
        VNetCompressor_GZip gzip = new VNetCompressor_GZip(System.IO.Compression.CompressionLevel.Optimal);
        Await(() => gzip.CompressAsync(file));
        Assert.True(file.FileContentCompressed.Length < original.Length / 4);

        byte[] key = CryptoHelper.GetRandomBytesLength32Crypto();
        AESHelper.AESEncryptedBytes sealedFile = Await(() => AESHelper.EncryptBytes(file.FileContentCompressed, key, true));
        Assert.NotEqual(file.FileContentCompressed, sealedFile.EncryptedBytes);

        VNetAssetFile received = new VNetAssetFile { FileContentCompressed = Await(() => AESHelper.DecryptBytes(sealedFile.EncryptedBytes, key, sealedFile.InitializationVector, true)) };
        Await(() => gzip.DecompressAsync(received));
        Assert.Equal(original, received.FileContentRaw);

        byte[] withWrongKey = null; // a wrong key throws, or (when its padding happens to look valid) gives other bytes
        try { withWrongKey = Await(() => AESHelper.DecryptBytes(sealedFile.EncryptedBytes, CryptoHelper.GetRandomBytesLength32Crypto(), sealedFile.InitializationVector, true)); }
        catch (System.Security.Cryptography.CryptographicException) { }
        Assert.NotEqual(file.FileContentCompressed, withWrongKey);
        VNetAssetFile garbage = new VNetAssetFile { FileContentCompressed = new byte[] { 1, 2, 3 } };
        Await(() => gzip.DecompressAsync(garbage));
        Assert.Null(garbage.FileContentRaw);
    }

#if COLLAB_READY
    const ulong HostID = 76561198000000001;
    const ulong GuestID = 76561198000000002;
    const string Password = "collab-pw-1";

    // ---- Job 18: phone tracking over TCP (TelepathyVTS framing, JSON) ----

    static byte[] FaceMessage(bool found, float angleX)
    {
        VTubeStudioNetworkMessage message = new VTubeStudioNetworkMessage
        {
            Ver = 1,
            Time = TimeHelper.UnixTimestampMilliseconds(),
            Type = VTubeStudioNetworkMessage.MessageType.FaceTrackingUpdate,
            found = found,
            Data = new List<NetworkFaceTrackingParamDTO> { new NetworkFaceTrackingParamDTO(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, angleX),
                new NetworkFaceTrackingParamDTO(FaceTrackingParamInfo.FaceTrackingParam.FacePositionX, 0f), new NetworkFaceTrackingParamDTO(FaceTrackingParamInfo.FaceTrackingParam.FacePositionY, 0f),
                new NetworkFaceTrackingParamDTO(FaceTrackingParamInfo.FaceTrackingParam.FacePositionZ, 0f) } // a phone sends the face position too
        };
        return Encoding.UTF8.GetBytes(VTubeStudioNetworkMessage.JSONSerialize(message));
    }

    [Fact]
    public void PhoneTracking_FaceDataFromPhoneReachesTheModel()
    {
        using TestHost host = TestHost.Boot(TrackersTests.Settings("[]", (ConfigManager.C_START_SERVER, true)));
        VTubeStudioModel cat = TrackersTests.LoadTestCat(host);
        VTubeStudioNetworkServer server = UnityEngine.Object.FindFirstObjectByType<VTubeStudioNetworkServer>();
        FramesUntil(host, () => server.GetActualPort() == 25565, 300); // the server left on last time starts 4.63 s after the start

        Client phone = new Client();
        phone.Connect("127.0.0.1", 25565);
        FramesUntil(host, () => phone.Connected && server.IsRunningAndConnected(), 200);
        Assert.True(phone.Send(FaceMessage(true, 15f)));
        FramesUntil(host, () => cat.NamedParams["ParamAngleX"].Value > 14.5f);

        Assert.True(UnityEngine.Object.FindFirstObjectByType<Live2DModelAnimator>().GetFaceParameters().TryGetFaceTrackingParameterValue(FaceTrackingParamInfo.FaceTrackingParam.FaceAngleX, out float value));
        Assert.Equal(15f, value);
        Assert.InRange(cat.NamedParams["ParamAngleX"].Value, 14.5f, 15.5f);

        phone.Send(FaceMessage(false, 0f));
        FramesUntil(host, () => !server.GetFaceFound());
        Assert.False(server.GetFaceFound());
        phone.Disconnect();
        server.StartServerToggle.TurnOff();
    }

    [Fact]
    public void PhoneTracking_TakenPortMovesTheServerToTheNextPort()
    {
        TcpListener blocker = new TcpListener(IPAddress.Loopback, 25565);
        blocker.Start();
        try
        {
            using TestHost host = TestHost.Boot();
            host.Frames(2);
            VTubeStudioNetworkServer server = UnityEngine.Object.FindFirstObjectByType<VTubeStudioNetworkServer>();
            server.StartServerToggle.TurnOn();
            FramesUntil(host, () => server.GetActualPort() == 25566, 200);

            Assert.Equal(25566, server.GetActualPort());
            Assert.Equal(25565, server.GetRequestedPort());
            server.StartServerToggle.TurnOff();
        }
        finally
        {
            blocker.Stop();
        }
    }

    // ---- Job 27: collab session over the Mirror stand-in ----

    static VTubeStudioSteamUser SteamUser(ulong id, string name) => new VTubeStudioSteamUser { SteamID = id, CurrentName = name, SteamUser = new Friend(id), ValidAndLoaded = true };

    // The host starts the session as a user would: once the setup window has loaded the saved session (5 s after the
    // start: the host's role and data rate) and shows its status, the user opens it (it puts them in the host's slot).
    static TestHost HostSession(string password = Password)
    {
        TestHost host = TestHost.Boot(data => { SteamClient.StandInLogOff();
            TrackersTests.Settings(null, (ConfigManager.C_MULTIPLAYER_TYPE, (int)CollabParticipantType.Host), (ConfigManager.C_MULTIPLAYER_FPS, 20))(data); });
        SteamClient.StandInLogOn(HostID, "Host");
        MultiplayerSetupWindow setup = UnityEngine.Object.FindFirstObjectByType<MultiplayerSetupWindow>();
        FramesUntil(host, () => setup.StatusText.text != "", 400);
        GameObject.Find("Collab Button").GetComponent<Lean.Gui.LeanButton>().OnClick.Invoke();
        FramesUntil(host, () => setup.BaseWindow.On, 2000); // the user lookup takes about 1.5 s
        CollabState state = CollabState.Instance();
        state.UserChanged(1, SteamUser(GuestID, "Guest"), 0);
        state.SetPassword(new HashedPassword(password, HashedPasswordType.LocalDynamicallySalted));
        state.SetPasswordForFileEncryption(new HashedPassword(password, HashedPasswordType.SendOverNetworkStaticSalted));
        VTSNetworkManager.Instance().StartSession();
        FramesUntil(host, () => NetworkClient.isConnected && NetworkClient.connection.isAuthenticated, 50);
        return host;
    }

    static NextClient Join(TestHost host, string password, ulong steamID = GuestID)
    {
        NextClient guest = NextClient.JoinLocalHost(steamID);
        host.Frames(2);
        guest.Send(new VTSNetAuthenticator.AuthRequestMessage
        {
            AuthKey = new HashedPassword(password, HashedPasswordType.SendOverNetworkStaticSalted).GetHashedPassword(),
            Version = Encoding.UTF8.GetBytes(VTSNetAuthenticator.NETCODE_VERSION),
            Nickname = "Guest"
        });
        host.Frames(3);
        return guest;
    }

    static List<T> Received<T>(NextClient peer) where T : struct, NetworkMessage
    {
        List<T> found = new List<T>();
        foreach (byte[] bytes in peer.Received.ToArray())
        {
            if (NetworkMessages.TryUnpack(bytes, out T message))
            {
                found.Add(message);
            }
        }
        return found;
    }

    [Fact]
    public void Collab_HostAndGuestChatThenTheGuestIsKicked()
    {
        using TestHost host = HostSession();
        NextClient guest = Join(host, Password);
        VTSNetAuthenticator.AuthResponseMessage answer = Received<VTSNetAuthenticator.AuthResponseMessage>(guest).Single();
        Assert.Equal(VTSNetAuthenticator.CODE_OK, answer.Code);
        Assert.Equal(20, answer.DataFPS); // the saved data rate
        Assert.Equal(CollabState.Instance().GetSessionID(), answer.SessionKey);

        guest.Send(new ReadyMessage());
        guest.Send(new AddPlayerMessage());
        guest.Send(new MessageHandler_Chat.Message_ClientToServer_ChatMessage
        {
            Message = new VNetChatMessage { SteamID = GuestID, Message = "hello host", Time = TimeHelper.UnixTimestampMilliseconds() }
        });
        FramesUntil(host, () => MessageHandler_Chat.Instance().GetChatMessages().Count > 0, 100);

        Assert.Equal("hello host", MessageHandler_Chat.Instance().GetChatMessages().Single().Message);
        Assert.Contains(Received<MessageHandler_Chat.Message_ServerToClient_ChatMessage>(guest), m => m.Messages.Any(c => c.Message == "hello host" && c.SteamID == GuestID));
        Assert.NotNull(VTSNetworkManager.Instance().GetConnectionForSteamID(GuestID));

        CollabState.Instance().UserChanged(1, null, GuestID);
        host.Frames(3);

        Assert.Contains(Received<MessageHandler_UserKicked.Message_ServerToClient_UserKicked>(guest), m => m.KickedUser == GuestID);
        Assert.Null(CollabState.Instance().GetParticipantBySteamID(GuestID));
        guest.Disconnect();
        FramesUntil(host, () => VTSNetworkManager.Instance().GetConnectionForSteamID(GuestID) == null, 20);
        Assert.Null(VTSNetworkManager.Instance().GetConnectionForSteamID(GuestID));

        NextClient again = Join(host, Password);
        Assert.Equal(VTSNetAuthenticator.CODE_NOT_ON_GUEST_LIST, Received<VTSNetAuthenticator.AuthResponseMessage>(again).Single().Code);
        VTSNetworkManager.Instance().StopSession();
        host.Frames(2);
        Assert.False(NetworkServer.active);
    }

    [Fact]
    public void Collab_WrongPasswordWrongVersionAndUninvitedUsersAreRefused()
    {
        using TestHost host = HostSession();
        NextClient wrongPassword = Join(host, "not-the-password");
        NextClient stranger = Join(host, Password, 76561198000000099);
        NextClient oldVersion = NextClient.JoinLocalHost(GuestID);
        host.Frames(2);
        oldVersion.Send(new VTSNetAuthenticator.AuthRequestMessage
        {
            AuthKey = new HashedPassword(Password, HashedPasswordType.SendOverNetworkStaticSalted).GetHashedPassword(),
            Version = Encoding.UTF8.GetBytes("0.1"),
            Nickname = "Old"
        });
        host.Frames(3);

        Assert.Equal(VTSNetAuthenticator.CODE_WRONG_PASSWORD, Received<VTSNetAuthenticator.AuthResponseMessage>(wrongPassword).Single().Code);
        Assert.Equal(VTSNetAuthenticator.CODE_NOT_ON_GUEST_LIST, Received<VTSNetAuthenticator.AuthResponseMessage>(stranger).Single().Code);
        Assert.Equal(VTSNetAuthenticator.CODE_WRONG_VERSION, Received<VTSNetAuthenticator.AuthResponseMessage>(oldVersion).Single().Code);
        Assert.Null(VTSNetworkManager.Instance().GetConnectionForSteamID(GuestID));

        // A refused connection may not send anything else, and it is dropped after the answer.
        wrongPassword.Send(new ReadyMessage());
        FramesUntil(host, () => !wrongPassword.Connected, 3);
        Assert.False(wrongPassword.Connected);
        FramesUntil(host, () => !stranger.Connected && !oldVersion.Connected, 100);
        Assert.False(stranger.Connected || oldVersion.Connected);
    }

    [Fact]
    public void Collab_MessagesRoundTripThroughTheGeneratedCode()
    {
        NetworkMessages.EnsureReadWriters();
        MessageHandler_Ping.Message_ServerToClient_Ping ping = new MessageHandler_Ping.Message_ServerToClient_Ping
        {
            PlayerIDs = new List<ulong> { HostID, GuestID },
            Nicknames = new List<string> { "Host", null },
            Ping = new List<int> { 0, 42 },
            UploadDownloadState = new List<byte> { 0, 2 },
            UploadStateDetails = new List<VNetAssetUploadDownloadProgress> { null, null },
            DownloadStateDetails = new List<VNetAssetUploadDownloadProgress> { null, new VNetAssetUploadDownloadProgress { DoneKilobytes = 5, TotalKilobytes = 9, IsValid = true } }
        };
        Assert.True(NetworkMessages.TryUnpack(NetworkMessages.Pack(ping), out MessageHandler_Ping.Message_ServerToClient_Ping back));
        Assert.Equal(ping.PlayerIDs, back.PlayerIDs);
        Assert.Equal(ping.Nicknames, back.Nicknames);
        Assert.Equal(ping.Ping, back.Ping);
        Assert.Null(back.UploadStateDetails[1]);
        Assert.Equal(9, back.DownloadStateDetails[1].TotalKilobytes);

        VNetAssetShareResult asset = new VNetAssetShareResult
        {
            AssetType = VNetAssetType.Item_Image, AssetName = "cat", AssetID = "cat.png", Owner = GuestID, SessionID = new byte[32],
            Files = new List<VNetAssetFile> { new VNetAssetFile { RelativeFilePath = "cat.png", FileID = new byte[] { 1, 2, 3 }, AESEncryptionKey = new byte[32] } }
        };
        byte[] packed = NetworkMessages.Pack(new MessageHandler_ItemUpdate.Message_ClientToServer_SharedAsset { SharedAsset = asset });
        Assert.True(NetworkMessages.TryUnpack(packed, out MessageHandler_ItemUpdate.Message_ClientToServer_SharedAsset sharedBack));
        Assert.Equal("cat.png", sharedBack.SharedAsset.Files.Single().RelativeFilePath);
        Assert.Equal(new byte[] { 1, 2, 3 }, sharedBack.SharedAsset.Files.Single().FileID);
        Assert.Equal(GuestID, sharedBack.SharedAsset.Owner);

        // A truncated message does not read past its end.
        Assert.ThrowsAny<Exception>(() => NetworkMessages.TryUnpack(packed.Take(packed.Length - 4).ToArray(), out MessageHandler_ItemUpdate.Message_ClientToServer_SharedAsset _));
    }

    // ---- Job 28: asset sharing through the storage server ----

    sealed class StorageServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Objects = new Dictionary<string, byte[]>();
        public readonly string BaseURL;

        public StorageServer()
        {
            int port = FreePort();
            BaseURL = $"http://127.0.0.1:{port}/bucket/";
            listener.Prefixes.Add(BaseURL);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                // The storage keeps each file under the session folder its header names; a delete empties that folder.
                string folder = context.Request.Headers[R2Folder.GetHeaderName()] + "/";
                string key = folder + context.Request.Url.AbsolutePath;
                lock (Objects)
                {
                    if (context.Request.HttpMethod == "PUT")
                    {
                        using MemoryStream body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        Objects[key] = body.ToArray();
                    }
                    else if (context.Request.HttpMethod == "GET" && Objects.TryGetValue(key, out byte[] content))
                    {
                        context.Response.OutputStream.Write(content, 0, content.Length);
                    }
                    else if (context.Request.HttpMethod == "DELETE")
                    {
                        foreach (string stored in Objects.Keys.Where(stored => folder.Length > 1 && stored.StartsWith(folder)).ToList())
                        {
                            Objects.Remove(stored);
                        }
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                }
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }

    static string SourceFile([System.Runtime.CompilerServices.CallerFilePath] string source = "") => source;

    static VNetAssetShareResult Wait(TestHost host, Func<VNetAssetShareResult> result)
    {
        for (int i = 0; i < 500 && result() == null; i++)
        {
            host.Frames(1);
            Thread.Sleep(10);
        }
        return result();
    }

    // The host's program shares the item put into its scene and its loaded model; the guest (a participant's machine)
    // gets their download details and fetches the item with the program's download code; the host's quit ends the
    // session and empties its storage folder.
    [Fact]
    public void AssetSharing_TheHostsItemAndModelAreSharedTheGuestDownloadsWithThePasswordAndTheSessionsEndDeletesThem()
    {
        using StorageServer storage = new StorageServer();
        Environment.SetEnvironmentVariable("VTS_VNET_STORAGE_URL", storage.BaseURL);
        try
        {
            using TestHost host = HostSession();
            List<string> asyncErrors = new List<string>();
            Application.logMessageReceivedThreaded += (text, stack, type) => { if (type == LogType.Exception && stack.Contains("VNet")) lock (asyncErrors) { asyncErrors.Add(text + stack); } };
            byte[] image = Enumerable.Range(0, 5000).Select(i => (byte)(i % 7)).ToArray();
            Directory.CreateDirectory(host.PathOf("Items"));
            File.WriteAllBytes(host.PathOf("Items", "cat.png"), image);
            string model = Path.Combine(Path.GetDirectoryName(SourceFile()), "Data", "Models", "Live2DModels", "TestCat");
            foreach (string file in Directory.GetFiles(model, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(host.PathOf("Live2DModels", "TestCat", Path.GetRelativePath(model, file))));
                File.Copy(file, host.PathOf("Live2DModels", "TestCat", Path.GetRelativePath(model, file)));
            }
            NextClient guest = Join(host, Password);
            guest.Send(new ReadyMessage());
            guest.Send(new AddPlayerMessage());
            guest.Send(new MessageHandler_ModelSharing.Message_ClientToServer_ModelSharing { AllowSharing = true });
            guest.Send(new MessageHandler_Ping.Message_ClientToServer_Ping { Ping = 20 });
            FramesUntil(host, MultiplayerJoinInfo.IsShown, 1000);
            MultiplayerJoinInfo.Instance().GetComponentInChildren<Lean.Gui.LeanButton>().OnClick.Invoke();
            ItemController.Instance().TryToQuickAddItemAtPath(host.PathOf("Items", "cat.png"));
            VTubeStudioModelLoader.Instance().LoadModelByFileNameOrModelIDIfPossibleAtThisMoment("testcat0001", ModelLoadPositionType.LoadInCenterDefault);
            VNetAssetShareResult Shared() => Received<MessageHandler_ItemUpdate.Message_ServerToClient_NewAssetInfoForClient>(guest).SingleOrDefault().SharedAssets?.Single();
            bool ModelShared() => Received<MessageHandler_ModelChanged.Message_ServerToClient_ModelChanged>(guest).Any(m => m.SteamID == HostID && m.Model?.AssetName == "TestCat");
            FramesUntil(host, () => Shared() != null && ModelShared(), 3000);

            Assert.True(ModelShared());
            bool ModelDataSent() => Received<MessageHandler_ModelData.Message_ServerToClient_ModelStateData>(guest).Any(m => m.ModelData.Any(d => d.SteamID == HostID && d.ModelID == "testcat0001" && d.ParamData.Length > 0));
            FramesUntil(host, ModelDataSent, 300);
            Assert.True(ModelDataSent());
            Assert.Equal(("cat.png", HostID), (Shared().AssetID, Shared().Owner));
            Assert.DoesNotContain(storage.Objects.Values, o => o.AsSpan().IndexOf(image.AsSpan(0, 64)) >= 0);
            VNetAssetShareResult Download()
            {
                VNetAssetShareResult downloaded = null;
                VNetAssetShareResult announced = Shared();
                new VNetShare_AmazonS3().Download(new VNetAssetDownloadRequest(announced, announced.SessionID, announced.AssetType,
                    new VNetCompressor_GZip(System.IO.Compression.CompressionLevel.Optimal), new VNetEncryptor_AES(), r => downloaded = r));
                return Wait(host, () => downloaded);
            }
            Assert.Equal(image, VNetAssetLoader.ReadRawFileFromVNetAsset(Download(), Path.Combine("Items", "cat.png")));
            CollabState.Instance().SetPasswordForFileEncryption(new HashedPassword("another password", HashedPasswordType.SendOverNetworkStaticSalted));
            Assert.Null(Download().Files.Single().FileContentRaw);

            EngineHost.Quit();
            for (int i = 0; i < 500 && storage.Objects.Count > 0; i++)
            {
                Thread.Sleep(10);
            }
            Assert.Empty(storage.Objects);
            Assert.Empty(asyncErrors);
        }
        finally
        {
            Environment.SetEnvironmentVariable("VTS_VNET_STORAGE_URL", null);
        }
    }

    [Fact]
    public void AssetSharing_OversizedUploadIsRefusedAndTemporarilyBanned()
    {
        using TestHost host = TestHost.Boot();
        host.Frames(2);
        CollabState state = CollabState.Instance();
        state.GenerateNewSessionID();
        string folder = host.PathOf("Many");
        Directory.CreateDirectory(folder);
        for (int i = 0; i < 151; i++)
        {
            File.WriteAllText(Path.Combine(folder, $"texture_{i:000}.png"), "x" + i);
        }
        File.WriteAllText(Path.Combine(folder, "Many.vtube.json"), "{}");

        VNetAssetShareResult result = null;
        new VNetShare_AmazonS3().Upload(new VNetAssetShareRequest(folder, "many", "Many.vtube.json", "Many", 0, HostID, state.GetSessionID(),
            VNetAssetType.VTubeStudioModel, new VNetCompressor_GZip(System.IO.Compression.CompressionLevel.Fastest), new VNetEncryptor_AES(), r => result = r));
        Wait(host, () => result);

        Assert.False(result.Success);
        Assert.Empty(result.Files);
        Assert.True(VNetTempBannedAssets.IsBanned(HashHelper.ComputeMD5Hash("many_" + folder + "_" + VNetAssetType.VTubeStudioModel)));
    }

    // ---- Job 29: Steam and the Workshop without a Steam client ----

    [Fact]
    public void Steam_NotLoggedOnGivesTheNoSteamResults()
    {
        using TestHost host = TestHost.Boot(data => SteamClient.StandInLogOff());
        host.Frames(2);

        Assert.Equal(SteamAvailability.SteamClientInvalid, SteamManager.GetSteamAvailability());
        Assert.False(SteamManager.SteamAvailable());
        Assert.Equal(0UL, (ulong)SteamManager.GetSteamUserID());

        WorkshopAccessManager workshop = UnityEngine.Object.FindFirstObjectByType<WorkshopAccessManager>();
        List<VTubeStudioSteamWorkshopItem> found = null;
        Await(() => workshop.ExecuteQuery(new WorkshopFilterSettings(), () => { }, p => { }, items => found = items));
        Assert.NotNull(found);
        Assert.Empty(found);
        bool? deleted = null;
        Await(() => workshop.DeleteWorkshopItem(new Steamworks.Data.PublishedFileId { Value = 1234 }, () => { }, p => { }, () => deleted = true, () => deleted = false));
        Assert.False(deleted);

        // A collab session cannot start without Steam.
        VTSNetworkManager.Instance().StartSession();
        host.Frames(2);
        Assert.False(NetworkServer.active);
        Assert.False(CollabState.Instance().IsActive());
    }

    // ---- Job 37: purchases stay locked ----

    [Fact]
    public void Purchases_StoreAnswersUnpaidAndAForgedLocalFlagDoesNotUnlock()
    {
        using TestHost host = TestHost.Boot();
        // Before the first frame: on desktop the subscription UI removes the store manager once the scene has loaded.
        IAPManager iap = UnityEngine.Object.FindFirstObjectByType<IAPManager>();
        iap.Initialize();
        Assert.False(iap.IsSubscribed());

        PlayerPrefs.SetString(HashHelper.ComputeSha256Hash("com.Welnerix.VTubeStudio.vtspro"), "forged");
        Assert.False(iap.CheckLocalSubscribed());
        iap.Initialize();
        Assert.False(iap.IsSubscribed());
    }


    // ---- Job 38: update check against a local page ----

    // Serves the page once on 127.0.0.1 for the update checker's address and returns its log line.
    static string UpdateCheckAgainst(string page)
    {
        HttpListener server = new HttpListener();
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        new Thread(() =>
        {
            try
            {
                HttpListenerContext context = server.GetContext();
                byte[] html = Encoding.UTF8.GetBytes(page);
                context.Response.OutputStream.Write(html, 0, html.Length);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
            }
        }) { IsBackground = true }.Start();
        Environment.SetEnvironmentVariable("VTS_URL_REDIRECTS", $"https://downloads.example=http://127.0.0.1:{port}");
        try
        {
            using TestHost host = TestHost.Boot();
            List<string> log = CaptureLog();
            Func<string> line = () => { lock (log) { return log.LastOrDefault(l => l.StartsWith("[UpdateChecker]") && !l.Contains("You are currently on")); } };
            FramesUntil(host, () => line() != null, 800);
            return line();
        }
        finally
        {
            Environment.SetEnvironmentVariable("VTS_URL_REDIRECTS", null);
            server.Close();
        }
    }

    [Fact]
    public void UpdateCheck_NewerVersionOnThePageIsReported()
    {
        Assert.Equal("[UpdateChecker] Update available: v9.8.7 (you are on v1.0.0)",
            UpdateCheckAgainst("<a href=\"x\" title=\"VTubeStudio_Windows_9_8_7.zip\">download</a>"));
    }

    [Theory]
    [InlineData("<a title=\"VTubeStudio_Windows_1_0_0.zip\">", "newest version")]
    [InlineData("<a title=\"VTUBESTUDIO_WINDOWS_0_9_9.ZIP\">", "newer than the current")]
    [InlineData("<a title=\"VTubeStudio_Windows_1_10_0.zip\">", "Could not extract")]
    public void UpdateCheck_SameOlderOrUnreadableVersions(string page, string expected)
    {
        Assert.Contains(expected, UpdateCheckAgainst(page));
    }
#endif
}
