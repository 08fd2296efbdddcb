using System;
using System.IO;
using UnityEngine;
using Xunit;

[CollectionDefinition("engine", DisableParallelization = true)]
public class EngineCollection { }

/// Boots the start in a new temporary data folder; Dispose resets the engine stand-in.
public class TestHost : IDisposable
{
    public string Data { get; }

    public TestHost(Action<string> prepare = null)
    {
        EngineHost.Reset();
        Data = Path.Combine(Path.GetTempPath(), "vts-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Data);
        prepare?.Invoke(Data);
        EngineHost.StepSeconds = 0.02f;
        Program.Boot(Data);
    }

    public static TestHost Boot(Action<string> prepare = null) => new TestHost(prepare);

    public void Frames(int n) => EngineHost.RunFrames(n);

    public string PathOf(params string[] parts) => Path.Combine(Data, Path.Combine(parts));

    public void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(Data, true); } catch (IOException) { }
    }
}
