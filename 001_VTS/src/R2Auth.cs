using System;

/// <summary>
/// Where the collab asset storage is and how requests to it authenticate. The address comes from the
/// environment variable VTS_VNET_STORAGE_URL (or BaseURL set in code); the access key is not shipped.
/// </summary>
public static class R2Auth
{
    private const string HEADER_NAME = "X-VNet-Auth";

    public static string BaseURL;

    public static string GetBaseURL()
    {
        string url = BaseURL ?? Environment.GetEnvironmentVariable("VTS_VNET_STORAGE_URL") ?? "";
        return url.Length == 0 || url.EndsWith("/") ? url : url + "/";
    }

    public static string GetHeaderName()
    {
        return HEADER_NAME;
    }

    public static string GetKey()
    {
        return "";
    }
}
