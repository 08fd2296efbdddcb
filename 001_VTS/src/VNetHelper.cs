/*
 * Static helpers for networking and rendering. They map server connections to Steam IDs through a
 * cache that SessionStateChanged clears, and read round-trip time and client connection state from
 * Mirror. They also build Live2D sorting-layer names from an order number and classify files by
 * extension.
 */
using UnityEngine;
using Mirror;
using Steamworks;
using System.Collections.Generic;


public static class VNetHelper
{
	private const string LIVE2D_DEFAULT_LAYER_NAME = "Live2DLayer";
	private const string LIVE2D_SORTING_LAYER_PREFIX = "Default"; //needs to be Default
    private const string LIVE2D_SORTING_LAYER_PREFIX_ITEM_MODE = "VNet_ItemMode";
	private const string LIVE2D_SORTING_LAYER_DRAGGING_ITEMS = "VNet_Dragging";

	private const string LIVE2D_TEXTURE_FILE_PREFIX = "texture_";

	private static Dictionary<string, ulong> networkConnectionToSteamID = new Dictionary<string, ulong>();

	/// <summary>
	/// Resolution order: a cached ID for the address; 0 for a null connection or address, which is
	/// not cached; this client's own Steam ID for the local player; otherwise the address parsed as
	/// a number. The last two results are cached.
	/// </summary>
	public static ulong GetSteamIDForConnectionOnServer(NetworkConnection networkConnection)
	{
		ulong val;
		if (networkConnection != null && networkConnection.address != null && networkConnectionToSteamID.TryGetValue(networkConnection.address, out val))
		{
			return val;
		}

		if (networkConnection == null || networkConnection.address == null)
		{
			return (ulong)0;
		}

		if (networkConnection.identity != null && networkConnection.identity.isLocalPlayer)
		{
			val = SteamClient.SteamId;
			networkConnectionToSteamID[networkConnection.address] = val;
			return val;
		}

		ulong steamID = 0;
		// A non-numeric address parses to 0, and that 0 stays cached until SessionStateChanged
		// clears the table.
		ulong.TryParse(networkConnection.address, out steamID);
		val = steamID;
		networkConnectionToSteamID[networkConnection.address] = val;
		return val;
	}

	/// <summary>
	/// On disconnect and connect, the assigned SteamID may be different. VNetHelper.GetSteamIDForConnectionOnServer
	/// uses dictionaries that exist only while you're connected. Those dicts need to be cleared on connect and disconnect.
	/// </summary>
	public static void SessionStateChanged()
	{
		networkConnectionToSteamID.Clear();
	}

	public static int PingMilliseconds_ClientServerClient()
	{
		// rtt is in seconds. The value is truncated, so 0.0425 becomes 42.
		return (int)(NetworkTime.rtt * 1000d);//use double to avoid cast error
	}

	public static bool IsThisClientConnectedAndAuthenticated()
	{
		return NetworkClient.isConnected && NetworkClient.connection != null && NetworkClient.connection.isAuthenticated;
	}

	public static int GetLive2DLayerID()
	{
		return LayerMask.NameToLayer(LIVE2D_DEFAULT_LAYER_NAME);
	}

	/// <summary>
	/// Examples: 0 gives "Default", 3 gives "Default_3", 12 is clamped to "Default_8" with a
	/// warning, and -20 gives "Default_-8".
	/// </summary>
	public static string GetSortingLayerNameForOrder(int order)
	{
		int maxMinOrder = 8;
		int minOrder = -8;

		if (order == 0)
		{
			return LIVE2D_SORTING_LAYER_PREFIX;
		}

		if (order > maxMinOrder)
		{
			Debug.LogWarning($"Requested sorting layer {order} is too high. Will decrease to maximum, which is {maxMinOrder}");
			order = maxMinOrder;
		}
		else if(order < minOrder)
		{
			Debug.LogWarning($"Requested sorting layer {order} is too low. Will increase to minimum, which is {minOrder}");
			order = minOrder;
		}

		return $"{LIVE2D_SORTING_LAYER_PREFIX}_{order}";
    }
    public static string GetSortingLayerNameForOrder_ItemMode(int order)
    {
      
        int maxMinOrder = 5;
        int minOrder = 0;

        // The order is inverted before clamping: 0 gives "VNet_ItemMode_5", 5 gives "_0", -2
        // becomes 7 and is clamped to 5, and 9 becomes -4 and is clamped to 0. The warnings report
        // the inverted value.
        order = maxMinOrder - order;

        if (order > maxMinOrder)
        {
            Debug.LogWarning($"Requested sorting layer {order} is too high. Will decrease to maximum, which is {maxMinOrder}");
            order = maxMinOrder;
        }
        else if (order < minOrder)
        {
            Debug.LogWarning($"Requested sorting layer {order} is too low. Will increase to minimum, which is {minOrder}");
            order = minOrder;
        }

        return $"{LIVE2D_SORTING_LAYER_PREFIX_ITEM_MODE}_{order}";
    }
	public static string GetItemDragSortingLayer()
	{
		return LIVE2D_SORTING_LAYER_DRAGGING_ITEMS;
	}

	public static bool IsExpressionFile(string fileName)
	{
		return StringHelper.EndsWithTrimmedCaseInsensitive(fileName, ".exp3.json");
	}
	public static bool IsVTSModelFile(string fileName)
	{
		return StringHelper.EndsWithTrimmedCaseInsensitive(fileName, ".vtube.json");
	}
	public static bool IsAnimationFile(string fileName)
	{
		return StringHelper.EndsWithTrimmedCaseInsensitive(fileName, ".motion3.json");
	}
	public static bool IsModelSourceFile(string fileName)
	{
		return StringHelper.EndsWithTrimmedCaseInsensitive(fileName, ".cmo3");
	}

	public static bool IsPngOrJpgImageFile(string fileName)
	{
		return StringHelper.EndsWithTrimmedCaseInsensitive(fileName, ".jpg") ||
				StringHelper.EndsWithTrimmedCaseInsensitive(fileName, ".jpeg") ||
				StringHelper.EndsWithTrimmedCaseInsensitive(fileName, ".png");
	}

	public static bool IsAllowedFileForVNet(string filePath)
    {
		// Null or whitespace-only paths are rejected before any extension check.
		if(filePath == null || StringHelper.IsNullOrEmptyOrWhitespace(filePath))
        {
			return false;
        }

		string lower = StringHelper.TrimAndLower(filePath);
		// These suffixes are rejected even if the whitelist would accept them. The checks run on
		// the trimmed, lower-cased path.
		if (lower.EndsWith(".meta") || lower.EndsWith(".asset") || lower.EndsWith(".controller") || lower.EndsWith("items_pinned_to_model.json"))
		{
			return false;
		}

        if (WorkshopHelper.HasWhitelistedFileExtension_Strict(lower))
        {
			return true;
        }


        return false;
    }

	public static bool CouldPotentiallyBeLive2DTexture(string assetFileNameWithPathRelative)
	{
		// True only when the relative path contains "texture_" anywhere, ignoring case, and ends
		// in .png, .jpg or .jpeg.
		return assetFileNameWithPathRelative != null && 
			StringHelper.ContainsCaseInsensitive(assetFileNameWithPathRelative, LIVE2D_TEXTURE_FILE_PREFIX) &&
			IsPngOrJpgImageFile(assetFileNameWithPathRelative);
	}
}
