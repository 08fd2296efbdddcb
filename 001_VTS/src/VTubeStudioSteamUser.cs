/*
 * Serializable data holder for one Steam user: Steam ID, current display name, profile picture
 * with its loaded flag, Steamworks Friend handle and a validity flag.
 */
using System;
using UnityEngine;
using Steamworks;
using Rnd = UnityEngine.Random;
using Debug = UnityEngine.Debug;

[Serializable]
public class VTubeStudioSteamUser
{
    public const string PREFIX_SD_IMAGE_DB = "steam_uid_";

    public ulong SteamID { get; set; }
    public string CurrentName { get; set; }
    public Texture2D ProfilePic { get; set; }
    public bool ProfilePicLoaded { get; set; }
    public Friend SteamUser { get; set; }
    public bool ValidAndLoaded { get; set; }
}
