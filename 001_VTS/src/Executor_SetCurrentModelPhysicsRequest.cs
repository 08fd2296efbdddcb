/*
 * Lets one plugin at a time override Live2D physics strength and wind, either as a base value or
 * for a single physics group, for a limited number of seconds. ExecuteInternal validates a whole
 * request before touching any state, then records the plugin as owner and stores or refreshes
 * timed entries in two dictionaries keyed by group ID or a base-value key. Update clears every
 * override, reapplies the stored entries, counts their timers down and drops expired ones,
 * releasing ownership once both dictionaries are empty. ModelLoaded and ModelLoadStarted rebuild
 * or discard the group lookup and both dictionaries, so stored entries never carry over from one
 * model to the next.
 */
using Live2D.Cubism.Framework.Physics;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Executor_SetCurrentModelPhysicsRequest : IAPIRequestExecutor<SetCurrentModelPhysicsRequest>
{
    /// <summary>
    /// modelValid is true only between a non-null ModelLoaded call and the next ModelLoadStarted or
    /// null ModelLoaded call.
    /// </summary>
    private VTubeStudioModel vtsModel = null;
    private bool modelValid = false;

    private CubismPhysicsController physicsController = null;
    private bool modelHasPhysics = false;
    private CubismPhysicsRig physicsRig = null;
    /// <summary>
    /// Created together with allSubRigs only when the model has a physics rig, and nulled
    /// otherwise, so a non-null dictionary implies modelHasPhysics.
    /// </summary>
    private Dictionary<string, PhysicsAPIOverrideEntry> subRigOverridesStrength = null;
    private Dictionary<string, PhysicsAPIOverrideEntry> subRigOverridesWind = null;

    /// <summary>
    /// Maps SubRig_ID to its sub rig; when IDs repeat, the first sub rig in the rig's list is kept.
    /// </summary>
    private Dictionary<string, CubismPhysicsSubRig> allSubRigs = null;

    /// <summary>
    /// Static, so every instance of this executor shares it; it holds the owning plugin's name, or
    /// null when no plugin controls physics.
    /// </summary>
    private static string physicsControllingPlugin = null;

    protected override void ExecuteInternal(APIBaseMessage<SetCurrentModelPhysicsRequest> payload)
    {
        APIBaseMessage<SetCurrentModelPhysicsResponse> Response = VTubeStudioAPI.GetBasicResponse<SetCurrentModelPhysicsResponse>(payload.websocketSessionID, payload.requestID, SetCurrentModelPhysicsResponse.NAME);
        Response.data = new SetCurrentModelPhysicsResponse();

        // Perform the basic "no" checks
        bool isModelLoaded = modelValid;
        // Short-circuits on isModelLoaded, so vtsModel is never dereferenced while it may be null.
        bool doesModelHavePhysics = isModelLoaded && vtsModel.ValidPhysicsFile && modelHasPhysics;

        // Make sure the request includes "something"
        bool hasStrengthOverrides = payload.data.strengthOverrides != null && payload.data.strengthOverrides.Count() > 0;
        bool hasWindOverrides = payload.data.windOverrides != null && payload.data.windOverrides.Count() > 0;
        // Null and empty arrays both count as absent, so a request whose two arrays are both empty
        // is rejected below.
        bool hasNoOverridesAtAll = !hasStrengthOverrides && !hasWindOverrides;

        // Return an error that someone else has access to physics if that's the case
        bool somebodyElseHasControl = physicsControllingPlugin != null && !physicsControllingPlugin.Equals(payload.sessionAuthInfo.pluginName, StringComparison.InvariantCultureIgnoreCase);

        // If somebody attempts to set physics when there is no model, or how has no physics, or we have no permission to reset physics, return an error
        if (!isModelLoaded)
        {
            // The checks run in this fixed order, so a request failing several of them reports
            // only the first; for example, another plugin's ownership is reported before the
            // missing-overrides error.
            VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestNoModelLoaded, "Can't set physics if no model is loaded.");
            return;
        }
        if (!doesModelHavePhysics)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestModelHasNoPhysics, "The loaded model has no physics setup or an invalid physics file.");
            return;
        }
        if (somebodyElseHasControl)
        {
            // The owner test compares plugin names ignoring case, so any session whose plugin name
            // matches the owner's apart from case passes and may refresh the overrides.
            VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestPhysicsControlledByOtherPlugin, "Another plugin session is already controlling physics.");
            return;
        }
        if (hasNoOverridesAtAll)
        {
            VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestNoOverridesProvided, "Provide at least one physics override.");
            return;
        }

        // Just to be sure things are set
        payload.data.strengthOverrides = payload.data.strengthOverrides ?? new SetCurrentModelPhysicsRequest.PhysicsCustomizationAPIOverridePayload[0];
        payload.data.windOverrides = payload.data.windOverrides ?? new SetCurrentModelPhysicsRequest.PhysicsCustomizationAPIOverridePayload[0];

        // Check if everything is in order
        List<string> overrideGroupsIdsProcessedStrength = new List<string>();
        List<string> overrideGroupsIdsProcessedWind = new List<string>();
        bool baseValueProcessedStrength = false;
        bool baseValueProcessedWind = false;


        // This pass only validates: every error returns before the owner or either dictionary
        // changes, so a rejected request leaves the current overrides in place.
        foreach (SetCurrentModelPhysicsRequest.PhysicsCustomizationAPIOverridePayload data in payload.data.strengthOverrides)
        {
            // Make sure the ID is there, even for base values
            data.id = data.id == null ? string.Empty : data.id;

            // If the ID refers to a non-existant subrig, abort the process and return the corresponding error. Base value doesn't count
            if (!data.setBaseValue && !allSubRigs.ContainsKey(data.id))
            {
                VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestPhysicsGroupIDNotFound, $"Physics group ID \"{data.id}\" not found in currently loaded model.");
                return;
            }

            // Values below -100000 are rejected as not provided; this runs after the ID check, so
            // an unknown group ID is reported first.
            if (data.value < -100000)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestNoOverrideValueProvided, $"You did not provide an override value for at least one of the physics system overrides.");
                return;
            }

            if (data.setBaseValue)
            {
                // If it's the base value, only one can exist
                if(baseValueProcessedStrength)
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestDuplicatePhysicsGroupID, "You provided two or more overrides for the base physics strength value in the same request.");
                    return;
                }
                
                baseValueProcessedStrength = true;
            } else
            {
                // If it's not the base value, we can only have one of each per group
                if (overrideGroupsIdsProcessedStrength.Contains(data.id))
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestDuplicatePhysicsGroupID, $"You provided two or more overrides for physics group ID \"{data.id}\" in the same request.");
                    return;
                }


                overrideGroupsIdsProcessedStrength.Add(data.id);
            }
        }

        // Wind is tracked separately from strength, so the same group ID, or a base value, may
        // appear once in each list.
        foreach (SetCurrentModelPhysicsRequest.PhysicsCustomizationAPIOverridePayload data in payload.data.windOverrides)
        {
            // Make sure the ID is there, even for base values
            data.id = data.id == null ? string.Empty : data.id;

            // If the ID refers to a non-existant subrig, abort the process and return the corresponding error. Base value doesn't count
            if (!data.setBaseValue && !allSubRigs.ContainsKey(data.id))
            {
                VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestPhysicsGroupIDNotFound, $"Physics group ID \"{data.id}\" not found in currently loaded model.");
                return;
            }

            if (data.value < -100000)
            {
                VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestNoOverrideValueProvided, $"You did not provide an override value for at least one of the physics system overrides.");
                return;
            }

            if (data.setBaseValue)
            {
                // If it's the base value, only one can exist
                if (baseValueProcessedWind)
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestDuplicatePhysicsGroupID, "You provided two or more overrides for the base wind strength value in the same request.");
                    return;
                }

                baseValueProcessedWind = true;
            }
            else
            {
                // If it's not the base value, we can only have one of each per group
                if (overrideGroupsIdsProcessedWind.Contains(data.id))
                {
                    VTubeStudioAPI.SendError(payload, ErrorID.SetCurrentModelPhysicsRequestDuplicatePhysicsGroupID, $"You provided two or more overrides for physics group ID \"{data.id}\" in the same request.");
                    return;
                }


                overrideGroupsIdsProcessedWind.Add(data.id);
            }
        }



        // Permission check / override
        physicsControllingPlugin = payload.sessionAuthInfo.pluginName;

        // It seems like all the physics customization override values are legit. Apply them.
        foreach (SetCurrentModelPhysicsRequest.PhysicsCustomizationAPIOverridePayload data in payload.data.strengthOverrides)
        {
            bool baseValue = data.setBaseValue;
            string entryKey = baseValue ? PhysicsAPIOverrideEntry.BASE_VALUE_ENTRY_ID_STRENGTH_KEY : data.id;
            float conf_floatValue = data.value;
            // Duration is bounded to 0.5..5 seconds and the float value to 0..2, and the int value
            // is rounded half away from zero and bounded to 0..100; for example, 1.5 gives
            // floatValue 1.5 and intValue 2, and 50 gives floatValue 2 and intValue 50.
            float duration = MathExtensions.ClampBetween(data.overrideSeconds, 0.5f, 5);

            // An existing entry only gets a new timer and new values, so repeating a request
            // extends an override rather than adding a second one.
            bool existedAlready = subRigOverridesStrength.TryGetValue(entryKey, out PhysicsAPIOverrideEntry entry);
            if (entry == null)
            {
                entry = new PhysicsAPIOverrideEntry();
            }
            entry.overrideTime = duration;
            entry.floatValue = MathExtensions.ClampBetween(conf_floatValue, 0, 2);
            entry.intValue = MathExtensions.ClampBetween((int)Math.Round(conf_floatValue, MidpointRounding.AwayFromZero), 0, 100);

            if (!existedAlready)
            {
                entry.isBaseValue = baseValue;
                entry.isWind = false;
                entry.subrigID = entryKey;
                // allSubRigs[entryKey] cannot throw here, because validation already confirmed
                // that every non-base ID is in allSubRigs.
                entry.subrig = baseValue ? null : allSubRigs[entryKey];
                subRigOverridesStrength.Add(entryKey, entry);
            }
        }

        // Same as the strength pass, except that entries are flagged as wind and a base value uses
        // the wind key.
        foreach (SetCurrentModelPhysicsRequest.PhysicsCustomizationAPIOverridePayload data in payload.data.windOverrides)
        {
            bool baseValue = data.setBaseValue;
            string entryKey = baseValue ? PhysicsAPIOverrideEntry.BASE_VALUE_ENTRY_ID_WIND_KEY : data.id;
            float conf_floatValue = data.value;
            float duration = MathExtensions.ClampBetween(data.overrideSeconds, 0.5f, 5);

            bool existedAlready = subRigOverridesWind.TryGetValue(entryKey, out PhysicsAPIOverrideEntry entry);
            if (entry == null)
            {
                entry = new PhysicsAPIOverrideEntry();
            }
            entry.overrideTime = duration;
            entry.floatValue = MathExtensions.ClampBetween(conf_floatValue, 0, 2);
            entry.intValue = MathExtensions.ClampBetween((int)Math.Round(conf_floatValue, MidpointRounding.AwayFromZero), 0, 100);

            if (!existedAlready)
            {
                entry.isBaseValue = baseValue;
                entry.isWind = true;
                entry.subrigID = entryKey;
                entry.subrig = baseValue ? null : allSubRigs[entryKey];
                subRigOverridesWind.Add(entryKey, entry);
            }
        }



        // The response is sent only after all entries are stored; every error path above returns
        // before this point.
        VTubeStudioAPI.sendToSession(Response);
    }

    /// <summary>
    /// Returns at once while no plugin owns physics. Off desktop, or without a physics model,
    /// entries are neither applied nor counted down, but the release check at the end still runs.
    /// </summary>
    private void Update()
    {
        if (physicsControllingPlugin == null)
        {
            // Nobody controls physics, no point in running the loop
            return;
        }

        // Everything is cleared first and then the stored entries are reapplied, so an entry
        // removed on an earlier call has no effect anymore.
        if (PlatformHelper.IsDesktop && modelValid && vtsModel.ValidPhysicsFile && modelHasPhysics && subRigOverridesStrength != null && subRigOverridesWind != null)
        {
            // Reset all overrides
            resetPhysicsOverrides();

            // Apply all strength overrides
            foreach (PhysicsAPIOverrideEntry entry in subRigOverridesStrength.Values.ToList())
            {
                // Base strength is (intValue/50) squared, bounded to 0.05..4: intValue 50 gives 1,
                // 100 gives 4, 25 gives 0.25 and 0 gives 0.05. Group entries use floatValue
                // directly.
                if (entry.isBaseValue)
                {
                    // Apply base value
                    CubismPhysics.PhysicsStrength_API_Override = MathExtensions.ClampBetween(((entry.intValue / 50f) * (entry.intValue / 50f)), 0.05f, 4f);
                } else
                {
                    // Apply subrig specific value
                    entry.subrig.Customization_PhysicsStrength_Override = entry.floatValue;
                }

                // Handle the timer
                if (entry.overrideTime < 0)
                {
                    // The timer is checked before this call's decrement, so an entry is still
                    // applied on the call that removes it and lasts slightly longer than
                    // overrideTime. Iterating a ToList copy lets Remove run inside the loop, and
                    // subrigID equals the key the entry was stored under.
                    subRigOverridesStrength.Remove(entry.subrigID);
                }

                // Subtract the runtime
                entry.overrideTime -= Time.deltaTime;
            }

            // Apply all wind overrides
            foreach (PhysicsAPIOverrideEntry entry in subRigOverridesWind.Values.ToList())
            {
                // Base wind takes intValue unchanged, in 0..100, unlike base strength, which is
                // scaled and squared.
                if (entry.isBaseValue)
                {
                    // Apply base value
                    CubismPhysics.PhysicsWind_API_Override = entry.intValue;
                }
                else
                {
                    // Apply subrig specific value
                    entry.subrig.Customization_WindStrength_Override = entry.floatValue;
                }

                // Handle the timer
                if (entry.overrideTime < 0)
                {
                    subRigOverridesWind.Remove(entry.subrigID);
                }

                // Subtract the runtime
                entry.overrideTime -= Time.deltaTime;
            }
        }

        // Remove the controlling plugin if possible again and reset physicsd
        if (subRigOverridesWind == null || subRigOverridesWind.Count == 0)
        {
            // Ownership is released only when both dictionaries are empty or null; null covers a
            // model that was unloaded or that has no physics.
            if (subRigOverridesStrength == null || subRigOverridesStrength.Count == 0)
            {
                if (physicsControllingPlugin != null)
                {
                    // Clears the values before giving up ownership, because once the owner is null
                    // Update returns early and would leave the last applied overrides in place.
                    resetPhysicsOverrides();
                    physicsControllingPlugin = null;
                }
            }
        }
    }

    /// <summary>
    /// Writes -1 to the global wind and strength overrides and to both overrides on every known sub
    /// rig; -1 is the value this executor uses to clear them.
    /// </summary>
    private void resetPhysicsOverrides()
    {
        CubismPhysics.PhysicsWind_API_Override = -1;
        CubismPhysics.PhysicsStrength_API_Override = -1;
        if (allSubRigs != null)
        {
            foreach (CubismPhysicsSubRig physicsSubRig in allSubRigs.Values)
            {
                physicsSubRig.Customization_PhysicsStrength_Override = -1;
                physicsSubRig.Customization_WindStrength_Override = -1;
            }
        }
    }

    /// <summary>
    /// Needs no scene lookup; model and physics state arrive later through ModelLoaded.
    /// </summary>
    protected override bool InitializeInternal()
    {
        return true;
    }

    protected override string GetExecutorRequestName()
    {
        return SetCurrentModelPhysicsRequest.NAME;
    }

    /// <summary>
    /// Dropping both dictionaries discards pending entries; the next Update then finds them null
    /// and releases ownership.
    /// </summary>
    private void setModelHasNoPhysics()
    {
        modelHasPhysics = false;
        physicsController = null;
        allSubRigs = null;
        physicsRig = null;

        subRigOverridesStrength = null;
        subRigOverridesWind = null;
    }

    /// <summary>
    /// A null model marks the executor as unloaded. A non-null model stays valid even without a
    /// physics controller or rig, and requests then fail with the no-physics error.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;

        if (loadedModel != null)
        {
            modelValid = true;

            physicsController = vtsModel.GetComponent<CubismPhysicsController>();
            if(physicsController != null && physicsController.Rig != null)
            {
                physicsRig = physicsController.Rig;
                modelHasPhysics = true;

                // New dictionaries are made for every model, so entries from an earlier model are
                // discarded even when the new one also has physics.
                allSubRigs = new Dictionary<string, CubismPhysicsSubRig>();
                subRigOverridesStrength = new Dictionary<string, PhysicsAPIOverrideEntry>();
                subRigOverridesWind = new Dictionary<string, PhysicsAPIOverrideEntry>();

                if (physicsRig != null && physicsRig.SubRigs != null)
                {
                    foreach (CubismPhysicsSubRig subRig in physicsRig.SubRigs)
                    {
                        if (!allSubRigs.ContainsKey(subRig.SubRig_ID))
                        {
                            allSubRigs.Add(subRig.SubRig_ID, subRig);
                        }
                    }
                }
            } else
            {
                setModelHasNoPhysics();
            }
        }
        else
        {
            modelValid = false;
            vtsModel = null;

            setModelHasNoPhysics();
        }
    }

    /// <summary>
    /// Returns null when no plugin controls physics.
    /// </summary>
    public static string GetControllingPluginName()
    {
        return physicsControllingPlugin;
    }

    /// <summary>
    /// Invalidates all state while a model loads, so requests that arrive before ModelLoaded runs
    /// get the no-model error.
    /// </summary>
    public void ModelLoadStarted(ModelDefinitionJSON currentlyLoadingModel)
    {
        modelValid = false;
        vtsModel = null;

        setModelHasNoPhysics();
    }
}
