using System;

/// <summary>
/// The client wants to get some info about the currently loaded model's physics settings.
/// </summary>
[Serializable]
public class GetCurrentModelPhysicsRequest : IAPIMessage
{
    /// <summary>
    /// The request has no fields. Only this constant's name is used to identify the message type.
    /// </summary>
    [NonSerialized]
    public const string NAME = "GetCurrentModelPhysicsRequest";
}

/// <summary>
/// The server answers with some info about the currently loaded model's physics settings.
/// </summary>
[Serializable]
public class GetCurrentModelPhysicsResponse : IAPIMessage
{
    /// <summary>
    /// The NAME constant is static because it is const, so serializers that read instance fields
    /// never write it into the payload.
    /// </summary>
    [NonSerialized]
    public const string NAME = "GetCurrentModelPhysicsResponse";

    /// <summary>
    /// Info about a model's physics group that can be modified via the PhysicsCustomization plugin API.
    /// </summary>
    [Serializable]
    public class PhysicsCustomizationAPIPayload
    {
        /// <summary>
        /// The group's unique ID. Required when using the PhysicsCustomization plugin API!
        /// </summary>
        public string groupID;

        /// <summary>
        /// The group's name (How it is displayed in the UI)
        /// </summary>
        public string groupName;

        /// <summary>
        /// The group's strength multiplier value, set by the user via UI or API. Use this when setting the value as that should be persistent.
        /// </summary>
        public float strengthMultiplier;

        /// <summary>
        /// The group's wind multiplier value, set by the user via UI or API. Use this when setting the value as that should be persistent.
        /// </summary>
        public float windMultiplier;
    }

    /// <summary>
    /// This stays false when no model is loaded. In that case the other fields keep their defaults,
    /// and physicsGroups may be null.
    /// </summary>
    public bool modelLoaded = false;
    public string modelName;
    /// <summary>
    /// This runtime ID is only valid for the current session, so do not persist it as a stable
    /// model key.
    /// </summary>
    public string modelID; // model's temporary runtime ID

    public bool modelHasPhysics;
    public bool physicsSwitchedOn;
    /// <summary>
    /// Legacy physics is reported separately from physicsSwitchedOn. A model can have physics
    /// switched on while still using the legacy mode.
    /// </summary>
    public bool usingLegacyPhysics;

    public int physicsFPSSetting;

    /// <summary>
    /// The base values are whole numbers, while the per-group multipliers in
    /// PhysicsCustomizationAPIPayload are floats.
    /// </summary>
    public int baseStrength;
    public int baseWind;

    /// <summary>
    /// When this is true, apiPhysicsOverridePluginName names the plugin whose override is currently
    /// active.
    /// </summary>
    public bool apiPhysicsOverrideActive;
    public string apiPhysicsOverridePluginName;
    public PhysicsCustomizationAPIPayload[] physicsGroups;
}
