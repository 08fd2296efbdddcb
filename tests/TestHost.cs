using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

/// Boots the start in a data folder (a new temporary one unless given); Dispose resets the engine stand-in.
public class TestHost : IDisposable
{
    public string Data { get; }
    private readonly bool ownsData;

    public TestHost(Action<string> prepare = null, string data = null)
    {
        EngineHost.Reset();
        ResetOpenWindowCount();
        ownsData = data == null;
        Data = data ?? Path.Combine(Path.GetTempPath(), "vts-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Data);
        prepare?.Invoke(Data);
        EngineHost.StepSeconds = 0.02f;
        Program.Boot(Data);
    }

    /// Each boot is a new run of the program: a window a former test left open no longer counts as open.
    static void ResetOpenWindowCount()
    {
        const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
        typeof(Lean.Gui.LeanWindow).GetField("openWindows", statics).SetValue(null, 0);
        typeof(Lean.Gui.LeanWindow).GetField("openNonBlockingWindows", statics).SetValue(null, 0);
        ((System.Collections.IList)typeof(Lean.Gui.LeanWindow).GetField("openWindowList", statics).GetValue(null)).Clear();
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
