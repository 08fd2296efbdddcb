using System;
using System.IO;
using UnityEngine;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

/// Boots the start in a data folder (a new temporary one unless given); Dispose resets the engine stand-in.
public class TestHost : IDisposable
{
    public string Data { get; }
    private readonly bool ownsData;

    // Collab statics the program keeps for its whole run (event receivers it only adds to, the cached own Steam ID,
    // the asset deleter's quit hook and its list), the open-window counts, the settings window's shown flag and the effects card's open-list flag (a window
    // a former test left open) and the API's server (a test that turned it on without quitting); a new process starts
    // them empty.
    static TestHost() => EngineHost.Resetting += () =>
    {
        const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
        ((System.Collections.IList)typeof(VTSNetworkManager).GetField("networkEventReceivers", Static).GetValue(null)).Clear();
        typeof(CollabState).GetField("ownSteamID", Static).SetValue(null, 0UL);
        typeof(Executor_PostProcessingUpdateRequest).GetField("allConfigItems", Static).SetValue(null, null); // the effect update table, built once from a run's effects
        typeof(VNetAssetDeleter).GetField("quitHooked", Static).SetValue(null, false);
        typeof(VNetAssetDeleter).GetField("quitting", Static).SetValue(null, false);
        ((System.Collections.IList)typeof(VNetAssetDeleter).GetField("registeredAssets", Static).GetValue(null)).Clear();
        typeof(ConfigWindowController).GetField("configWindowShown", Static).SetValue(null, false);
        typeof(Lean.Gui.LeanWindow).GetField("openWindows", Static).SetValue(null, 0);
        typeof(Lean.Gui.LeanWindow).GetField("openNonBlockingWindows", Static).SetValue(null, 0);
        ((System.Collections.IList)typeof(Lean.Gui.LeanWindow).GetField("openWindowList", Static).GetValue(null)).Clear();
        typeof(PostProcessingUICard).GetNestedType("PPUIActiveState", Static).GetField("Active_SelectEffectForConfig").SetValue(null, false);
        ((WebSocketSharp.Server.WebSocketServer)typeof(VTubeStudioAPI).GetField("wssv", Static).GetValue(null))?.Stop(); // the API's server, which only a quit stops
    };

    public TestHost(Action<string> prepare = null, string data = null)
    {
        EngineHost.Reset();
        ownsData = data == null;
        Data = data ?? Path.Combine(Path.GetTempPath(), "vts-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Data);
        prepare?.Invoke(Data);
        EngineHost.StepSeconds = 0.02f;
        Program.Boot(Data);
    }

    public static TestHost Boot(Action<string> prepare = null) => new TestHost(prepare);

    /// Quits the running program as the engine does at exit and starts it again on the same data folder.
    public TestHost Restart()
    {
        EngineHost.Quit();
        return new TestHost(null, Data);
    }

    public void Frames(int n) => EngineHost.RunFrames(n);

    public string PathOf(params string[] parts) => Path.Combine(Data, Path.Combine(parts));

    public void Dispose()
    {
        EngineHost.Reset();
        if (ownsData)
        {
            try { Directory.Delete(Data, true); } catch (IOException) { }
        }
    }
}
