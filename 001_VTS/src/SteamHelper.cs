/*
 * Static Steam helpers: a localhost check for Mirror connections, online state and status colors
 * for Steam friends, conversion of Steamworks images into Unity textures, and shortening of Steam
 * IDs for display.
 */
using Steamworks;
using System;
using UnityEngine;
using UnityEngine.Assertions;

public static class SteamHelper
{
    public static bool ParticipantIsLocalhost(Mirror.NetworkConnection conn)
    {
        if(conn == null)
        {
            return false;
        }
        return ParticipantIsLocalhost(conn.address);
    }

    /// <summary>
    /// Null gives false. The comparison trims the address and ignores case, so " LocalHost " counts
    /// as localhost.
    /// </summary>
    public static bool ParticipantIsLocalhost(string address)
    {
        if(address == null)
        {
            return false;
        }
        return address.Trim().Equals("localhost", StringComparison.InvariantCultureIgnoreCase);
    }

    public static Color GetSteamUserStatusColor(VTubeStudioSteamUser user)
    {
        if (user != null)
        {
            return GetSteamUserStatusColor(user.SteamUser);
        }
        return Colors.Color.SteamUserColorOffline;
    }

    public static bool UserOnline(VTubeStudioSteamUser user, bool includeSnoozingBusyAndAway)
    {
        if (user != null)
        {
            return GetSteamUserOnline(user.SteamUser, includeSnoozingBusyAndAway);
        }
        return false;
    }

    /// <summary>
    /// Offline gives false and online-and-available gives true. Online but snoozing, busy or away
    /// returns the flag, so callers choose how to treat those users.
    /// </summary>
    public static bool GetSteamUserOnline(Friend steamUser, bool includeSnoozingBusyAndAway)
    {
        bool isOnline = steamUser.IsOnline;
        if (isOnline)
        {
            if (steamUser.IsSnoozing || steamUser.IsBusy || steamUser.IsAway)
            {
                return includeSnoozingBusyAndAway;
            }
            return true;
        }
        return false;
    }

    //Get status dot color for Steam user
    public static Color GetSteamUserStatusColor(Friend steamUser)
    {
        bool isOnline = steamUser.IsOnline;
        if (isOnline)
        {
            if (steamUser.IsSnoozing || steamUser.IsBusy || steamUser.IsAway)
            {
                return Colors.Color.SteamUserColorAway;
            }
            return Colors.Color.SteamUserColorOnline;
        }
        return Colors.Color.SteamUserColorOffline;
    }

    //Yay raw pixel hell
    public static Texture2D ConvertSteamImageToTexture2D(Steamworks.Data.Image steamProfilePic, bool fast)
    {
        Texture2D texture = null;

        try
        {
            if (steamProfilePic.Data == null || steamProfilePic.Width <= 0 || steamProfilePic.Height <= 0)
            {
                return null;
            }
            if (fast)
            {
                //It seems Steam gives us bmp data right out of the box.
                //Try fill a UnityEngine.Texture2D with it using LoadRawTextureData.
                //It might not work so it can be set to slow in case of any issues.
                texture = new Texture2D((int)steamProfilePic.Width, (int)steamProfilePic.Height, TextureFormat.RGBA32, false, true);
                texture.filterMode = FilterMode.Trilinear;
                // Assumes 4 bytes per pixel. Rows are copied in reverse, so with a height of 64
                // source row 0 becomes texture row 63, the top in Unity's bottom-up layout.
                int rowBytes = (int)steamProfilePic.Width * 4;
                int height = (int)steamProfilePic.Height;
                byte[] flipped = new byte[steamProfilePic.Data.Length];
                for (int row = 0; row < height; row++)
                {
                    Buffer.BlockCopy(steamProfilePic.Data, row * rowBytes, flipped, (height - 1 - row) * rowBytes, rowBytes);
                }
                texture.LoadRawTextureData(flipped);
            }
            else
            {
                //This is a slower way of converting a byte[] to a texture by
                //interpreting each pixel one at a time instead of copying them over all at once.
                //Also don't know if this is correct in all cases.
                texture = new Texture2D((int)steamProfilePic.Width, (int)steamProfilePic.Height, TextureFormat.ARGB32, false);
                texture.filterMode = FilterMode.Trilinear;
                for (int x = 0; x < steamProfilePic.Width; x++)
                {
                    for (int y = 0; y < steamProfilePic.Height; y++)
                    {
                        var p = steamProfilePic.GetPixel(x, y);
                        // The slow path flips y the same way and scales each 0 to 255 channel to 0
                        // to 1.
                        texture.SetPixel(x, ((int)steamProfilePic.Height) - 1 - y, new Color(p.r / 255.0f, p.g / 255.0f, p.b / 255.0f, p.a / 255.0f));
                    }
                }
            }

            texture.Apply();

            return texture;
        }
        catch
        {
            if (texture != null)
            {
                UnityEngine.Object.Destroy(texture);
            }

            return null;
        }
    }

    public static string CensoredSteamID(ulong steamID)
    {
        return CensoredSteamID(steamID.ToString());
    }

    /// <summary>
    /// Blank or shorter than 6 characters gives "...". 6 to 8 characters keep the first 3, and
    /// longer IDs keep the first 6, so "12345678901234567" becomes "123456...".
    /// </summary>
    public static string CensoredSteamID(string steamID)
    {
        if ((steamID == null) || StringHelper.IsNullOrEmptyOrWhitespace(steamID) || steamID.Length < 6)
        {
            return "...";
        }
        if (steamID.Length < 9)
        {
            return steamID.Substring(0, 3) + "...";
        }
        return steamID.Substring(0, 6) + "...";
    }
}
