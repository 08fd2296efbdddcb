// The start: plays the host's part (what the engine's scene would do). It creates the data folder layout and the
// project's manager objects in the engine's order, then runs the engine stand-in's frame loop.
using System;
using System.IO;
using Lean.Gui;
using UnityEngine;

public static partial class Program
{
    public static int Main(string[] args)
    {
        string data = Environment.GetEnvironmentVariable("VTS_DATA");
        int frames = -1;
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--data") data = args[i + 1];
            if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
        }
        if (string.IsNullOrEmpty(data))
        {
            Console.Error.WriteLine("usage: VTS --data <folder> [--frames N]");
            return 2;
        }
        Boot(data);
        int ran = EngineHost.RunUntilQuit(frames);
        Log("ran " + ran + " frames, data in " + Path.GetFullPath(data));
        EngineHost.Quit();
        return 0;
    }

    public static void Log(string line)
    {
        Console.WriteLine("[Start] " + line);
    }

    public static T Create<T>(string name = null) where T : Component
    {
        T component = new GameObject(name ?? typeof(T).Name).AddComponent<T>();
        Log("started " + typeof(T).Name);
        return component;
    }

    // Joins the scene holds that need every part's objects: they run at the first frame, with the Start of the objects
    // made before them.
    sealed class FirstFrameJoin : MonoBehaviour
    {
        internal Action join;

        void Start()
        {
            join();
            Destroy(this);
        }
    }

    static void AtFirstFrame(string name, Action join)
    {
        new GameObject(name).AddComponent<FirstFrameJoin>().join = join;
    }

    // A toggle joined as the scene joins it: turning it on or off calls the handler with true or false.
    public static void JoinToggle(LeanToggle toggle, Action<bool> toggled)
    {
        toggle.OnOn.AddListener(() => toggled(true));
        toggle.OnOff.AddListener(() => toggled(false));
    }

    public static void Boot(string data)
    {
        Directory.CreateDirectory(data);
        EngineHost.Init(Path.GetFullPath(data));
        SceneFill.HeldMany.Add(typeof(VTS.GenericSlider)); // each window's slider is its own
        SceneFill.HeldMany.Add(typeof(StatusIndicator)); // and its status light and tooltip
        SceneFill.HeldMany.Add(typeof(VTS.SimpleTooltip));
        StartCore();
        StartModels();
        StartApi();
        StartHotkeysUi();
        StartItems();
        StartTwitch();
        StartCollab();
        StartTrackers();
        StartEffects();
        StartCoreLate();
    }

    static partial void StartCore();
    static partial void StartCoreLate();
    static partial void StartModels();
    static partial void StartApi();
    static partial void StartHotkeysUi();
    static partial void StartItems();
    static partial void StartTwitch();
    static partial void StartCollab();
    static partial void StartTrackers();
    static partial void StartEffects();
}
