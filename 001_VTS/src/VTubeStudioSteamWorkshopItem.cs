/*
 * Holds one Steam Workshop item's display data: the Steamworks item itself, plus credit, preview,
 * size and frame-rate fields that are set from outside, and formats the item's last-update time
 * for display.
 */
using System;
using Steamworks.Ugc;
using System.Collections.Generic;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Convert = System.Convert;
using File = System.IO.File;
using Path = System.IO.Path;

/// <summary>
/// This class represents a single Steam Workshop item.
/// </summary>
[Serializable]
public class VTubeStudioSteamWorkshopItem
{
    /// <summary>
    /// The Steamworks item the other fields describe; GetLongDateString reads its update time.
    /// </summary>
    public Item WorkshopItem;
    public int AdditionalPreviewCount;
    public bool CreditingRequired;
    public bool Animated;
    public bool Live2DItem;
    public bool Official;
    public bool Verified;
    public string IconURL;
    public string Artist;
    public string ArtistOriginal;
    public bool ArtistIsTwitter; //are the original artist, and artist the Twitter name, we can link their user pages
    public string Modeler;
    public string ModelerOriginal;
    public bool ModelerIsTwitter;
    public string Credits;
    public string Description;

    public long FileSizeBytes;
    /// <summary>
    /// Starts as an empty list, so previews can be added without a null check.
    /// </summary>
    public List<string> AdditionalPreviews = new List<string>();

    public float FPS;
    public VTubeStudioSteamWorkshopItemType WorkshopItemType;

    public string GetLongDateString()
    {
        var item = WorkshopItem;
        if (item.Updated != null)
        {
            // Converts to the machine's local time zone, then joins the long date and short time
            // with a comma, in the current culture's formats.
            var dt = item.Updated.ToLocalTime();
            string dtString = dt.ToLongDateString() + ", " + dt.ToShortTimeString();
            return dtString;
        }

        return "";
    }
}
