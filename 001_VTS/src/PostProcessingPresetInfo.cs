/*
 * Stores the details of one post processing preset: its name, file path, state, effect count, raw
 * file text and parsed effect configs. The constructor fills every field, and PresetFileExists
 * tells whether the stored path points to a file.
 */
using System.Collections.Generic;

public class PostProcessingPresetInfo
{
    public string PresetName;
    public string FullPath;
    public float PresetActive;
    public bool PresetOn;
    public int PresetNumberOfEffects;
    public string PresetFullFileContent;
    public List<MultipleSerializedConfigLists.NamedConfigList> ListOfEffectConfigs;

    public PostProcessingPresetInfo(string _PresetName,
                                    string _FullPath,
                                    float _PresetActive,
                                    bool _PresetOn,
                                    int _PresetNumberOfEffects,
                                    string _PresetFullFileContent,
                                    List<MultipleSerializedConfigLists.NamedConfigList> _ListOfEffectConfigs)
    {
        this.PresetName = _PresetName;
        this.FullPath = _FullPath;
        this.PresetActive = _PresetActive;
        this.PresetOn = _PresetOn;
        this.PresetNumberOfEffects = _PresetNumberOfEffects;
        this.PresetFullFileContent = _PresetFullFileContent;
        this.ListOfEffectConfigs = _ListOfEffectConfigs;
    }

    public bool PresetFileExists()
    {
        // The null and whitespace checks run first, so IOHelper.CheckIfFileExists is called only
        // with a path that is not blank.
        return this.FullPath != null && !StringHelper.IsNullOrEmptyOrWhitespace(this.FullPath) && IOHelper.CheckIfFileExists(this.FullPath);
    }
}
