using System;
using UnityEngine;
using Live2D.Cubism.Framework.Physics;


/// <summary>
/// API Messages for Live2D Physics Customization
///
/// - SetCurrentModelPhysicsRequest
/// - SetCurrentModelPhysicsResponse
///
/// </summary>

public class PhysicsAPIOverrideEntry
{
    public const string BASE_VALUE_ENTRY_ID_STRENGTH_KEY = "BaseValue_Strength";
    public const string BASE_VALUE_ENTRY_ID_WIND_KEY = "BaseValue_Wind";

    /// <summary>
    /// Identifier used to look up the subrig; subrig holds the resolved object.
    /// </summary>
    public string subrigID;
    public CubismPhysicsSubRig subrig;
    public bool isBaseValue;
    /// <summary>
    /// Distinguishes a wind override from a strength override for the same subrig.
    /// </summary>
    public bool isWind;
    public float floatValue;
    public int intValue;
    /// <summary>
    /// A negative value means no override duration has been set yet.
    /// </summary>
    public float overrideTime = -1;
}


[Serializable]
public class SetCurrentModelPhysicsRequest : IAPIMessage
{
    [Serializable]
    public class PhysicsCustomizationAPIOverridePayload
    {
        // internal identifier of the physics subrig
        public string id;

        // should this change the strength or the wind?
        public bool setBaseValue;

        // how long should the value be applied 
        public float overrideSeconds = 0.5f;

        // new value
        public float value = float.MinValue;
    }


    [NonSerialized]
    public const string NAME = "SetCurrentModelPhysicsRequest";

    // Allows overriding physics strengths and returning them to normal afterwards.
    public PhysicsCustomizationAPIOverridePayload[] strengthOverrides;

    // Allows overriding wind FX and returning them to normal afterwards
    public PhysicsCustomizationAPIOverridePayload[] windOverrides;
}

/// <summary>
/// Response to a physics override request.
/// </summary>
[Serializable]
public class SetCurrentModelPhysicsResponse : IAPIMessage
{
    [NonSerialized]
    public const string NAME = "SetCurrentModelPhysicsResponse";
}
