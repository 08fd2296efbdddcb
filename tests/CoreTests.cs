using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class CoreTests
{
    [Fact]
    public void StartUp_CreatesFoldersConfigLogAndMissingVtsModelFiles()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            Directory.CreateDirectory(Path.Combine(data, "Live2DModels", "Cat"));
            File.WriteAllText(Path.Combine(data, "Live2DModels", "Cat", "Cat.model3.json"), "{\"Version\":3}");
        });
        host.Frames(2);

        Assert.True(Directory.Exists(host.PathOf("Config", "Plugins")));
        Assert.True(File.Exists(host.PathOf("Config", "vts_config.json")));
        Assert.Contains(ConfigManager.C_API_AUTOSTART, File.ReadAllText(host.PathOf("Config", "vts_config.json")));
        Assert.Single(Directory.GetFiles(host.PathOf("Logs"), "application_log_*.txt"));
        string vtube = host.PathOf("Live2DModels", "Cat", "Cat.vtube.json");
        Assert.True(File.Exists(vtube));
        Assert.Contains("\"Cat.model3.json\"", File.ReadAllText(vtube));
    }

    [Fact]
    public void StartUp_LeavesModelFoldersThatHaveAVtsFileAlone()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            Directory.CreateDirectory(Path.Combine(data, "Live2DModels", "Dog"));
            File.WriteAllText(Path.Combine(data, "Live2DModels", "Dog", "Dog.model3.json"), "{\"Version\":3}");
            File.WriteAllText(Path.Combine(data, "Live2DModels", "Dog", "Other.vtube.json"), "{}");
        });
        host.Frames(2);

        Assert.False(File.Exists(host.PathOf("Live2DModels", "Dog", "Dog.vtube.json")));
    }

    [Fact]
    public void Settings_AreKeptAcrossRuns()
    {
        TestHost host = TestHost.Boot();
        host.Frames(1);
        Lean.Gui.LeanToggle GoBackToDefaultPose() => UnityEngine.Object.FindFirstObjectByType<ConfigTab_Camera>().ModelTrackingLostBehaviourSettingsGroup.transform.Find(nameof(TrackingLostBehaviour.GoBackToDefaultPose)).GetComponent<Lean.Gui.LeanToggle>();
        GoBackToDefaultPose().TurnOn();
        ConfigManager.SetInt("TestInt", 42);
        ConfigManager.SetColor("TestColor", new Color(1f, 0f, 1f, 1f));
        ConfigManager.SetEnum("TestEnum", LogType.Warning);
        ConfigManager.SetVector3("TestVector", new Vector3(1f, 2f, 3f));
        using TestHost again = host.Restart();
        again.Frames(1);

        Assert.True(GoBackToDefaultPose().On);
        Assert.Equal(42, ConfigManager.GetInt("TestInt"));
        Assert.Equal(new Color(1f, 0f, 1f, 1f), ConfigManager.GetColor("TestColor"));
        Assert.Equal(LogType.Warning, ConfigManager.GetEnum("TestEnum", LogType.Log));
        Assert.Equal(new Vector3(1f, 2f, 3f), ConfigManager.GetVector3("TestVector", Vector3.zero));
        Assert.True(Directory.Exists(again.PathOf("Config")));
    }

    [Fact]
    public void Settings_BadStoredValuesGiveTheDefault()
    {
        using TestHost host = TestHost.Boot();
        ConfigManager.SetString("TestEnum", "NotAnEnumMember");
        ConfigManager.SetString("TestColor", "not a color");

        Assert.Equal(LogType.Assert, ConfigManager.GetEnum("TestEnum", LogType.Assert));
        Assert.Equal(Color.green, ConfigManager.GetColor("TestColor", Color.green));
        Assert.Equal(7, ConfigManager.GetInt("Missing", 7));
    }

    [Fact]
    public void Logging_WritesSessionFileAndRotatesOldLogs()
    {
        using TestHost host = TestHost.Boot(data =>
        {
            string logs = Path.Combine(data, "Logs");
            Directory.CreateDirectory(logs);
            for (int i = 0; i < 20; i++)
            {
                File.WriteAllText(Path.Combine(logs, "application_log_old" + i + ".txt"), "old");
            }
            File.WriteAllText(Path.Combine(logs, "notes.txt"), "not a log");
        });
        Debug.Log("[CoreTests] a line for the log file");
        host.Frames(3);
        EngineHost.Quit();

        string[] logs = Directory.GetFiles(host.PathOf("Logs"), "application_log_*.txt");
        Assert.Equal(17, logs.Length);
        Assert.True(File.Exists(host.PathOf("Logs", "notes.txt")));
        string session = logs.Single(l => !Path.GetFileName(l).StartsWith("application_log_old"));
        Assert.Contains("[CoreTests] a line for the log file", File.ReadAllText(session));
    }
}
