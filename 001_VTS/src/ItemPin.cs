using System;

/// <summary>
/// A plugin has requested an item to be pinned.
/// </summary>
[Serializable]
public class ItemPinRequest : IAPIMessage
{
    /// <summary>
    /// Each string pin field has a matching Check method that parses it into a private enum. Call
    /// Check before the matching Get, otherwise Get returns the enum's default.
    /// </summary>
    [NonSerialized]
    public const string NAME = "ItemPinRequest";

    /// <summary>
    /// True if the item should be pinned.
    /// </summary>
    public bool pin = true;

    /// <summary>
    /// Get by using the <see cref="ItemListRequest"/> with <see cref="ItemListRequest.includeItemInstancesInScene"/> to true.
    /// You can leave this empty if you specify something in the <see cref="pinInfo"/> part.
    /// </summary>
    public string itemInstanceID;

    /// <summary>
    /// What angle reference type should be used.
    /// Cubism Raycast will use this if <see cref="vertexPinType"/> is not null.
    /// </summary>
    public string angleRelativeTo;
    /// <summary>
    /// This field is not serialized, so it is only filled in by CheckPinAngleType on this instance.
    /// </summary>
    [NonSerialized]
    ItemPinRequest_AngleType _pinAngleType;

    /// <summary>
    /// What size reference type should be used.
    /// Cubism Raycast will use this if <see cref="vertexPinType"/> is not null.
    /// </summary>
    public string sizeRelativeTo;
    [NonSerialized]
    ItemPinRequest_SizeType _pinSizeType;

    /// <summary>
    /// Can be null or defined.
    /// 
    /// Null if you only want to use angle and size relative modes.
    /// 
    /// Lets plugins set an item to be pinned on a three-vertex triangle within a model.
    /// You can get this using the deforming CAPI (see our CAPI sample website on how to do this)
    /// </summary>
    public string vertexPinType;
    [NonSerialized]
    ItemPinRequest_VertexPinType _pinVertexType;

    /// <summary>
    /// If you don't want to supply <see cref="angleRelativeTo"/>, <see cref="sizeRelativeTo"/> and <see cref="vertexPinType"/>,
    /// supply this value, whch is a CubismRaycastBarycentricHitInfo object.
    /// 
    /// All other values are ignored if this one contains a <see cref="CubismRaycastBarycentricHitInfo.Hitting"/> instance.
    /// </summary>
    public Live2D.Cubism.Framework.Raycasting.CubismRaycaster.CubismRaycastBarycentricHitInfo pinInfo = new Live2D.Cubism.Framework.Raycasting.CubismRaycaster.CubismRaycastBarycentricHitInfo();

    /// <summary>
    /// if true, will mute these messages. Otherwise, make some debug logs of what happens.
    /// </summary>
    public bool log = true;

    /// <summary>
    /// This trims and lowercases angleRelativeTo in place, then parses it without regard to case.
    /// It returns false for null or an unknown name. After a failed parse, _pinAngleType holds the
    /// enum default.
    /// </summary>
    public bool CheckPinAngleType()
    {
        if (angleRelativeTo != null)
        {
            angleRelativeTo = StringHelper.TrimAndLower(angleRelativeTo);

            return Enum.TryParse(angleRelativeTo, true, out _pinAngleType);
        }

        return false;
    }

    /// <summary>
    /// This follows the same rules as CheckPinAngleType, for sizeRelativeTo.
    /// </summary>
    public bool CheckPinSizeType()
    {
        if (sizeRelativeTo != null)
        {
            sizeRelativeTo = StringHelper.TrimAndLower(sizeRelativeTo);

            return Enum.TryParse(sizeRelativeTo, true, out _pinSizeType);
        }

        return false;
    }

    /// <summary>
    /// This follows the same rules as CheckPinAngleType, for vertexPinType. A null value returns
    /// false, which means no vertex pin.
    /// </summary>
    public bool CheckVertexPinType()
    {
        if (vertexPinType != null)
        {
            vertexPinType = StringHelper.TrimAndLower(vertexPinType);

            return Enum.TryParse(vertexPinType, true, out _pinVertexType);
        }

        return false;
    }

    public ItemPinRequest_AngleType GetPinAngleType()
    {
        return _pinAngleType;
    }

    public ItemPinRequest_SizeType GetPinSizeType()
    {
        return _pinSizeType;
    }

    public ItemPinRequest_VertexPinType GetVertexPinType()
    {
        return _pinVertexType;
    }
}

/// <summary>
/// Server responds with info about pin action.
/// </summary>
[Serializable]
public class ItemPinResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "ItemPinResponse";

    /// <summary>
    /// The reply gives the item's file name and its pin state after the request was applied.
    /// </summary>
    public string itemInstanceID;
    public string itemFileName;
    public bool isPinned;
}
