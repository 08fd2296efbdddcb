using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 
/// A class to serialize the state of post processing effects to a MultipleSerializedConfigLists.NamedConfigList (contains pairs with ID, value as string).
/// 
/// It uses a dictionary (if used properly) to lookup the values in the config item lists to write the values to the MultipleSerializedConfigLists.NamedConfigList.
/// 
/// </summary>
[Serializable]
public class PostProcessingEffectState
{
    public const string PP_STRENGTH_CONFIG_LIST_NAME = "strength";
    public const string PP_STRENGTH_PROPERTY_NAME = "post_processing";

    public List<ConfigItemList> CurrentConfigs; // contains config for current (strength basically stored in PostProcessingController strength variables)

    public Dictionary<string, ConfigItemList> currentConfigsDictionary;
    private ConfigItemList strengthItem;
    private BaseConfigItem_Float strength;

    public void Initialize()
    {
        // The call order matters: SetDefault last sets Value and Target to 0; AddItem turns the ID
        // into "post_processing-strength".
        this.strength = BaseConfigItem_Float.Create(PP_STRENGTH_CONFIG_LIST_NAME).SetMin(0).SetMax(1).SetDefault(0);
        this.strengthItem = new ConfigItemList(true, null, PP_STRENGTH_PROPERTY_NAME);
        this.strengthItem.AddItem<BaseConfigItem_Float>(this.strength);

        this.CurrentConfigs = new();
        this.currentConfigsDictionary = new();
    }

    public MultipleSerializedConfigLists Serialize(bool includeEffectsEvenIfPostProcessingIsOff)
    {
        MultipleSerializedConfigLists serializedConfigLists = new();

        // current strength val 
        this.strength.Target = SingletonMonoBehaviour<PostProcessingController>.Instance().GetTargetStrength();

        serializedConfigLists.Add(this.strengthItem);

        // if post processing completely on or includeEffectsEvenIfPostProcessingIsOff is set to true
        if (this.strength.Target == 1 | includeEffectsEvenIfPostProcessingIsOff)
        {
            // for each registered effect 
            this.CurrentConfigs.ForEach(item =>
            {
                // if effect enabled 
                if (item.EntityConfiguredByThisConfigList.GetActive() > 0)
                {
                    // add to serializedConfigLists
                    serializedConfigLists.Add(item);
                }
            });
        }

        return serializedConfigLists;
    }

    public void Add(ConfigItemList effectConfig)
    {
        // Disabled lists and duplicate IDs are ignored without a message, and the first list added
        // under an ID stays.
        if (effectConfig != null && effectConfig.ID != null && !this.currentConfigsDictionary.ContainsKey(effectConfig.ID) && effectConfig.Enabled)
        {
            this.currentConfigsDictionary.Add(effectConfig.ID, effectConfig);
            this.CurrentConfigs.Add(effectConfig);
        }
    }

    public ConfigItemList GetConfigItemListByID(string idToLookFor)
    {
        if(idToLookFor == null)
        {
            return null;
        }

        // The strength list is kept outside the dictionary, so it is matched by name before the
        // lookup.
        if (idToLookFor.Equals(PP_STRENGTH_PROPERTY_NAME))
        {
            return this.strengthItem;
        }

        ConfigItemList result;
        if (currentConfigsDictionary.TryGetValue(idToLookFor, out result) && result != null)
        {
            return result;
        }
        else
        {
            return null;
        }
    }

    public int ActiveEffectCount()
    {
        int count = 0;
        CurrentConfigs.ForEach(configItemList =>
        {
            if (configItemList.EntityConfiguredByThisConfigList != null && configItemList.EntityConfiguredByThisConfigList.GetActive() > 0)
            {
                count++;
            }
        });

        return count;
    }
}
