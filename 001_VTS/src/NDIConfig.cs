using System;

/// <summary>
/// Client wants to check if NDI is active, or set if so.
/// </summary>
[Serializable]
public class NDIConfigRequest : IAPIMessage
{
    /// <summary>
    /// With setNewConfig false, this is only a query and the other fields are ignored.
    /// </summary>
    [NonSerialized]
    public const string NAME = "NDIConfigRequest";

    public bool setNewConfig = false;

    /// <summary>
    /// True/false. if true, check if plugin connection had previously
    /// asked for NDI to be active, and will thus again try to be so.
    /// Answer will declare this in ndiActive too.
    /// </summary>
    public bool ndiActive = false;

    /// <summary>
    /// If false, VTS won't be able to enable NDI5.
    /// </summary>
    public bool useNDI5;

    /// <summary>
    /// Use custom resolution instead of 1280 x 720?
    /// </summary>
    public bool useCustomResolution = false;

    /// <summary>
    /// NDI custom width value.
    /// </summary>
    public int customWidthNDI = int.MinValue;

    /// <summary>
    /// NDI custom height value.
    /// </summary>
    public int customHeightNDI = int.MinValue;
}

/// <summary>
/// Server answers if about the above request.
/// </summary>
[Serializable]
public class NDIConfigResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "NDIConfigResponse";

    /// <summary>
    /// The response mirrors the request's fields, so a client can compare what it asked for with
    /// what was applied.
    /// </summary>
    public bool setNewConfig = false;

    /// <summary>
    /// True if VTS displays NDI output of currently
    /// active model/user inputs/etc.
    /// </summary>
    public bool ndiActive = false;

    /// <summary>
    /// True if VTS allows VTS to output with NDI 5 instead of NDI 3.
    /// </summary>
    public bool useNDI5;

    /// <summary>
    /// True if user overrides VTS's default 1280x720 NDI resolution with something else.
    /// </summary>
    public bool useCustomResolution;
    
    /// <summary>
    /// NDI custom width value.
    /// </summary>
    public int customWidthNDI = int.MinValue;

    /// <summary>
    /// NDI custom height value.
    /// </summary>
    public int customHeightNDI = int.MinValue;
}
