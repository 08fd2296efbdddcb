using System;
using UnityEngine;
using System.Text.RegularExpressions;

/// <summary>
/// Contains lists of config items with identifiers. Used for: 
///   - Post processing effects
/// </summary>
[Serializable]
public class ConfigItemList
{
    public bool Enabled;

    /// <summary>
    /// Joins list ID and item ID into the full item ID, so neither part may contain it or the split
    /// would be ambiguous.
    /// </summary>
    public const string EFFECT_PROPERTY_SEPARATOR = "-";

    public string ID;

    public string Name;
    public string Expl;
    public string Help;

    public bool IsRestricted;

    [SerializeReference]
    public System.Collections.Generic.List<BaseConfigItem> ConfigItems = new();
    /// <summary>
    /// The dictionary is not serialized; after a Unity deserialization it is empty until items are
    /// added again through AddItem.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, BaseConfigItem> configItemDictionary = new();

    public IConfigurableEntity EntityConfiguredByThisConfigList;

    /// <summary>
    /// 
    /// Create a ConfigItemList for use in Post Processing. 
    /// Config item list has a boolean toggle and name + explanation + help that can be set.
    /// 
    /// After instatiation ConfigItems that you want to be part of the list can be instantiated and these objects can be added by invoking AddItem
    /// 
    /// </summary>
    /// <param name="_Enabled"></param>
    /// <param name="_EntityConfiguredByThisConfigList"></param>
    /// <param name="_ID"></param>
    public ConfigItemList(bool _Enabled, IConfigurableEntity _EntityConfiguredByThisConfigList, string _ID)
    {
        this.Enabled = _Enabled;
        this.ID = _ID;

        // Fields start null here, so these checks always run and set empty strings for the text
        // lookups.
        if(this.Name == null)
        {
            this.Name = string.Empty;
        }
        if (this.Expl == null)
        {
            this.Expl = string.Empty;
        }
        if (this.Help == null)
        {
            this.Help = string.Empty;
        }

        this.EntityConfiguredByThisConfigList = _EntityConfiguredByThisConfigList;
    }

    /// <summary>
    /// Set an explanation for the top line in the list of post processing settings
    /// </summary>
    /// <param name="line"></param>
    public ConfigItemList SetListEntryLine(string line)
    {
        this.Name = line; return this;
    }

    /// <summary>
    /// Set an explanation that appears in the lines below the top line
    /// </summary>
    /// <param name="line"></param>
    public ConfigItemList SetExplanationLine(string line)
    {
        this.Expl = line; return this;
    }

    /// <summary>
    /// Set an help message that appears in the lines below the top line
    /// </summary>
    /// <param name="line"></param>
    public ConfigItemList SetHelpLine(string line)
    {
        this.Help = line; return this;
    }

    /// <summary>
    /// Sets if the config item should be configurable to the user. If set to false config item is hidden.
    /// </summary>
    /// <param name="restricted"></param>
    public ConfigItemList SetIsRestricted(bool restricted)
    {
        this.IsRestricted = restricted; return this;
    }

    /// <summary>
    /// 
    /// Looks up ConfigItem in a dictionary over 0(1)
    /// 
    /// After lookup returns ConfigItem or null (if config item not found).
    /// </summary>
    /// <param name="idToLookFor"></param>
    /// <returns></returns>
    public BaseConfigItem GetByID(string idToLookFor)
    {
        BaseConfigItem result;
        // Keys must be full prefixed IDs such as "bloom-x", not the short ID passed to AddItem.
        if (idToLookFor != null && configItemDictionary.TryGetValue(idToLookFor, out result) && result != null && result.ID != null)
        {
            return result;
        }
        else
        {
            Debug.LogError("[PostProcessing] Config ID not found or null: " + idToLookFor);
            return null;
        }
    }

    /// <summary>
    /// 
    /// Add ConfigItem to list of config items. 
    /// 
    /// Prepends the ID with the ID of the ConfigItemList.
    ///     e.g.: BloomItem.ID="non_infected" gets set to: BloomItem.ID = "bloom-non_infected"
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="configItem"></param>
    public dynamic AddItem(BaseConfigItem configItem) => AddItem<BaseConfigItem>(configItem);

    public T AddItem<T>(BaseConfigItem configItem) where T : BaseConfigItem
    {
        // These checks only log; execution continues, so a null item throws below and a duplicate
        // ID throws at the dictionary Add.
        if (configItem == null || configItem.ID == null)
        {
            Debug.LogError("[PostProcessing] Config item is NULL or has no ID set.");
        }
        if (this.ID.Contains(EFFECT_PROPERTY_SEPARATOR))
        {
            Debug.LogError("[PostProcessing] Invalid config item list ID: " + this.ID);
        }
        if (configItem.ID.Contains(EFFECT_PROPERTY_SEPARATOR))
        {
            Debug.LogError("[PostProcessing] Invalid config item property ID: " + configItem.ID);
        }
        if (this.configItemDictionary.ContainsKey(configItem.ID))
        {
            Debug.LogError("[PostProcessing] Config item list already contains item with ID \"" + configItem.ID + "\".");
        }

        // prepend ID to item 
        configItem.ID = this.ID + EFFECT_PROPERTY_SEPARATOR + configItem.ID;

        // List and dictionary are filled together so that ordered iteration and lookup by ID see
        // the same items.
        this.ConfigItems.Add(configItem);
        this.configItemDictionary.Add(configItem.ID, configItem);

        if (configItem.Name == null)
        {
            configItem.Name = string.Empty;
        }
        if (configItem.Expl == null)
        {
            configItem.Expl = string.Empty;
        }
        if (configItem.Help == null)
        {
            configItem.Help = string.Empty;
        }

        // The cast throws if T does not match the item's actual type.
        return (T)configItem;
    }
    /// <summary>
    /// Produces RRGGBBAA hex without "#"; ApplyLoadedConfig adds the "#" back before parsing.
    /// </summary>
    private static Func<Color, string> serializeColor = ColorUtility.ToHtmlStringRGBA;
    /// <summary>
    /// Serialize a ConfigItemList into a list of StringStringTuples
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.List<StringStringTuple> SerializeList()
    {
        System.Collections.Generic.List<StringStringTuple> result = new();

        // Serializes Target rather than Value, so a preset stores where the effect is heading even
        // in the middle of a fade.
        foreach (BaseConfigItem c in ConfigItems)
        {
            string ID = c.ID;
            string foundData;

            switch (c.DataType)
            {
                case ConfigItemType.Float:
                    // float.ToString uses the current culture, while TryParse on load uses the
                    // culture active at that time.
                    foundData = ((BaseConfigItem_Float)c).Target.ToString();
                    break;
                case ConfigItemType.Int:
                    foundData = ((BaseConfigItem_Int)c).Target.ToString();
                    break;
                case ConfigItemType.Bool:
                    foundData = ((BaseConfigItem_Bool)c).Target.ToString();
                    break;
                case ConfigItemType.String:
                    foundData = ((BaseConfigItem_String)c).Target.ToString();
                    break;
                case ConfigItemType.SceneItem:
                    foundData = ((BaseConfigItem_SceneItem)c).Target.ToString();
                    break;
                case ConfigItemType.Color:
                    foundData = serializeColor(((BaseConfigItem_Color)c).Target).ToString();
                    break;
                default:
                    // A new ConfigItemType must get a case here, in ApplyLoadedConfig and in
                    // SerializeList_API.
                    throw new NotImplementedException();
            }

            string foundDataCleaned = foundData;

            result.Add(new(ID ?? "", foundDataCleaned ?? ""));
        }

        return result;
    }

    /// <summary>
    /// 
    /// Apply a deserialized config (of typeby string string dictionary) to a config item list.
    /// 
    /// Does not assume that the config item to apply to the list contains all necesary config item values.
    /// 
    /// </summary>
    /// <param name="loadedConfig"></param>
    public void ApplyLoadedConfig(MultipleSerializedConfigLists.NamedConfigList loadedConfig)
    {
        foreach (System.Collections.Generic.KeyValuePair<string, string> configItem in loadedConfig.Configs)
        {
            // An unknown key logs an error from GetByID and is skipped, so presets with stale
            // entries still load the rest.
            BaseConfigItem baseF = this.GetByID(configItem.Key);

            if (baseF != null)
            {
                switch (baseF.DataType)
                {
                    // Values that fail to parse leave the previous Target unchanged rather than
                    // resetting it to the default.
                    case ConfigItemType.Bool:
                        bool resultBool;
                        if (bool.TryParse(configItem.Value, out resultBool))
                        {
                            ((BaseConfigItem_Bool)baseF).Target = resultBool;
                        }
                        break;
                    case ConfigItemType.Color:
                        Color resultColor;
                        if (ColorUtility.TryParseHtmlString("#" + configItem.Value, out resultColor))
                        {
                            ((BaseConfigItem_Color)baseF).Target = resultColor;
                        }
                        break;
                    case ConfigItemType.Float:
                        float resultFloat;
                        if (float.TryParse(configItem.Value, out resultFloat))
                        {
                            ((BaseConfigItem_Float)baseF).Target = resultFloat;
                        }
                        break;
                    case ConfigItemType.Int:
                        int resultInt;
                        if (int.TryParse(configItem.Value, out resultInt))
                        {
                            ((BaseConfigItem_Int)baseF).Target = resultInt;
                            ((BaseConfigItem_Int)baseF).Target_Float = resultInt;
                        }
                        break;
                    case ConfigItemType.String:
                        if (configItem.Value != null)
                        {
                            ((BaseConfigItem_String)baseF).Target = configItem.Value;
                        }
                        break;
                    case ConfigItemType.SceneItem:
                        if (configItem.Value != null)
                        {
                            ((BaseConfigItem_SceneItem)baseF).Target = configItem.Value;
                        }
                        break;
                    default:
                        throw new System.NotImplementedException();
                }
            }
        }
    }

    /// <summary>
    /// Fade all config items to the target
    /// </summary>
    public void FadeAllValuesToTarget()
    {
        // Only moves Values towards Targets; it does not push them to the effects.
        this.ConfigItems.ForEach((BaseConfigItem config) =>
        {
            config.FadeValueToTarget();
        });
    }

    /// <summary>
    /// Get number of config items in this list
    /// </summary>
    /// <returns></returns>
    public int GetConfigItemCount()
    {
        if(this.ConfigItems != null)
        {
            return this.ConfigItems.Count;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Serialize a ConfigItemList into a list of PostProcessingConfigEntry_API
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.List<PostProcessingListResponse.PostProcessingConfigEntry_API> SerializeList_API()
    {
        System.Collections.Generic.List<PostProcessingListResponse.PostProcessingConfigEntry_API> result = new();

        foreach (BaseConfigItem baseF in this.ConfigItems)
        {
            PostProcessingListResponse.PostProcessingConfigEntry_API entry =  new();

            // Uses the enum name as the type string sent to the remote interface.
            entry.type = baseF.DataType.ToString(); // float, int, bool, string, sceneItem, color etc.
            entry.activationConfig = baseF.IsActiveStateConfig;
            entry.internalID = baseF.ID;
            entry.enumID = Executor_PostProcessingListRequest.GetAPIEnum(baseF.ID);
            // Strips anything between angle brackets, so "<b>Bloom</b>" becomes "Bloom".
            entry.explanation = baseF.Name == null ? string.Empty : Regex.Replace(baseF.Name, "<.*?>", String.Empty); // remove bbcode;

            if (baseF.Expl != null && !StringHelper.IsNullOrEmptyOrWhitespace(baseF.Expl))
            {
                entry.explanation += " - " + Regex.Replace(baseF.Expl, "<.*?>", String.Empty); // remove bbcode;
            }

            // Falls back to a fixed text when both name and explanation are empty after stripping.
            if (entry.explanation == null || StringHelper.IsNullOrEmptyOrWhitespace(entry.explanation))
            {
                entry.explanation = "Localization not found.";
            }

            switch (baseF.DataType)
            {
                case ConfigItemType.Float:
                    BaseConfigItem_Float conf_float = (BaseConfigItem_Float)baseF;

                    entry.floatMin = conf_float.Min;
                    entry.floatMax = conf_float.Max;
                    // Reports Target rather than the current faded Value, so the remote side sees
                    // the requested setting.
                    entry.floatValue = conf_float.Target;
                    entry.floatDefault = conf_float.Default;

                    break;
                case ConfigItemType.Int:
                    BaseConfigItem_Int conf_int = (BaseConfigItem_Int)baseF;

                    entry.intMin = conf_int.Min;
                    entry.intMax = conf_int.Max;
                    entry.intValue = conf_int.Target;
                    entry.intDefault = conf_int.Default;

                    break;
                case ConfigItemType.Color:
                    BaseConfigItem_Color conf_color = (BaseConfigItem_Color)baseF;

                    entry.colorDefault = serializeColor(conf_color.Default);
                    entry.colorValue = serializeColor(conf_color.Target);
                    entry.colorHasAlpha = conf_color.addAlpha;
                    break;

                case ConfigItemType.Bool:
                    BaseConfigItem_Bool conf_bool = (BaseConfigItem_Bool)baseF;

                    entry.boolDefault = conf_bool.Default;
                    entry.boolValue = conf_bool.Target;

                    break;
                case ConfigItemType.String:
                    BaseConfigItem_String conf_string = (BaseConfigItem_String)baseF;

                    // Throws if Default or Target is null; the loader never sets a null Target,
                    // but SetDefault(null) is possible.
                    entry.stringDefault = conf_string.Default.ToString();
                    entry.stringValue = conf_string.Target.ToString();

                    break;
                case ConfigItemType.SceneItem:
                    BaseConfigItem_SceneItem conf_scene = (BaseConfigItem_SceneItem)baseF;

                    entry.sceneItemDefault = conf_scene.Default.ToString();
                    entry.sceneItemValue = conf_scene.Target.ToString();

                    break;
            }

            result.Add(entry);
        }

        return result;
    }
}
