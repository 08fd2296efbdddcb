using System;
using UnityEngine;
using System.Linq;

/// <summary>
/// API Messages for Statistics/Misc
/// 
/// - StatisticsRequest
/// - StatisticsResponse
/// </summary>


/// <summary>
/// Request various stats and info from VTube Studio
/// </summary>
[Serializable]
public class StatisticsRequest : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "StatisticsRequest";
}



///<summary>
/// Response to a Statistics request
///</summary>
[Serializable]
public class StatisticsResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "StatisticsResponse";

    // vtubestudio uptime
    public long uptime = 0;

    // current framerate
    public int framerate = 0;

    // vtubestudio version
    public string vTubeStudioVersion;

    // number of plugins
    public int allowedPlugins = 0;
    /// <summary>
    /// Plugins with an open connection, as opposed to allowedPlugins, which counts plugins granted
    /// access.
    /// </summary>
    public int connectedPlugins = 0;

    // is steam active and running?
    public bool startedWithSteam = false;

    // current window resolution
    public int windowWidth = 0;
    public int windowHeight = 0;

    // is the window in fullscreen mode?
    public bool windowIsFullscreen = false;
}




/// <summary>
/// Folder locations info
/// 
/// - Request
/// - Response
/// </summary>


/// <summary>
/// Request a list of folders where models, backgrounds and items are stored
/// </summary>
[Serializable]
public class VTSFolderInfoRequest : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "VTSFolderInfoRequest";
}


///<summary>
/// Response to a folder information request
///</summary>
[Serializable]
public class VTSFolderInfoResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "VTSFolderInfoResponse";


    // folder paths for models, background images or items.
    public string models;
    public string backgrounds;
    public string items;

    /// <summary>
    /// Also holds paths for config, logs and backups besides user content folders.
    /// </summary>
    public string config;
    public string logs;

    public string backup;
}


/// <summary>
/// API state broadcast of VTube Studio
///  - Is the API server active?
///  - If it is active, the port
///  - The window title
///  - The tracking port
///  - Some unique identifier of the instance.
///  
/// </summary>
[Serializable]
public class VTubeStudioAPIStateBroadcast : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "VTubeStudioAPIStateBroadcast";

    /// <summary>
    /// When false, port and trackingPort may keep their -1 defaults.
    /// </summary>
    public bool active = false;
    public string instanceID;
    public string windowTitle;
    /// <summary>
    /// -1 means no port is known, for example while the API server is inactive.
    /// </summary>
    public int port = -1;
    public int trackingPort = -1;
}
