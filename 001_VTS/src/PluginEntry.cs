using System;
using System.Collections.Generic;
using UnityEngine;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework;
using UnityEngine.EventSystems;
using UnityEngine.Networking;





/// <summary>
/// Plugin registration related data.
/// </summary>
[Serializable]
public class PluginEntry
{
    // user friendly name
    public string Name;

    // legacy identifier 1/2 -- name of developer
    public string Developer;

    // origin of the plugin
    public string Origin;

    // uniquie identifier per plugin
    public string ID;

    // permissions granted to this plugin
    public List<APIPermission> Permissions;

    // base64 encoded texture for plugin icon
    public string IconBase64;


    // used during session
    [NonSerialized] public string Token;

    /// <summary>
    /// Session fields are not serialized and must be set again each run.
    /// </summary>
    [NonSerialized] public string RequestID;

    [NonSerialized] public string SessionID;

    // loaded when needed, deleted when no longer needed
    [NonSerialized] public Texture2D IconTexture;

    // plugin been granted access to VTube Studio?
    [NonSerialized] public bool Authorized;

    // plugin file
    [NonSerialized] public string FileName;
}
