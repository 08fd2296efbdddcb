/*
 * Lets the user tune per-subrig multipliers of the loaded Live2D model for physics strength, wind
 * strength or world-space (dragging) physics. A ShowWindowForResult method builds a
 * multi-selection request with one slider per subrig, seeded from the model's stored multipliers.
 * MultiSelectWindowEvent routes slider changes and the done or cancel result to save. save applies
 * the values to the live subrigs, writes the non-neutral ones into the model JSON and rebuilds the
 * model's lookup dictionaries. ModelLoaded must run first so that vtsModel and physicsRig are set.
 */
using System.Collections.Generic;
using UnityEngine;
using Live2D.Cubism.Framework.Physics;

/// <summary>
/// Slider range and neutral value for one customization type.
/// </summary>
public struct MinMaxDefault
{
    public float Min;
    public float Max;
    public float Default;

    public MinMaxDefault(float min, float max, float defaultValue)
    {
        this.Min = min;
        this.Max = max;
        this.Default = defaultValue;
    }
}

public class PhysicsCustomization : MonoBehaviour, IMultiSelectionWindowResultReceiver {
    public const string LOG_TAG = "[PhysicsCustomization]";

    public VTubeStudioModelLoader ModelLoader;
    public ConfigWindowController ConfigWindowBase;
    public InfoWindowNamespace.InfoWindow InfoShowWindow;
    public ItemSelectionWindow    SelectionWindow;
    private VTubeStudioModel vtsModel;
    private CubismPhysicsRig physicsRig;
    /// <summary>
    /// values holds the current slider value per subrig ID and initialValues the value the window
    /// opened with, so cancel can restore it; subrigs maps the same IDs to the rig objects that
    /// receive the values.
    /// </summary>
    private Dictionary<string, float> values = new Dictionary<string, float>();
    private Dictionary<string, float> initialValues = new Dictionary<string, float>();
    private Dictionary<string, CubismPhysicsSubRig> subrigs = new Dictionary<string, CubismPhysicsSubRig>();
    private MultiSelectionWindowRequest physicsCustomizationRequest;
    private MultiSelectionWindow multiSelectionWindow;
    /// <summary>
    /// Set when a window is shown and cleared on done or cancel; while it is set, new window
    /// requests are ignored.
    /// </summary>
    private bool windowActive;
    private PhysicsCustomizationType currentCustomizationType;

    void Start(){
        multiSelectionWindow = MultiSelectionWindow.GetInstance();
    }

    /// <summary>
    /// Opens the window only if none is active; otherwise the call does nothing.
    /// </summary>
    public void ShowWindowForResult_CustomizePhysicsStrength(){
        if (!windowActive){
            initializeWindowBasedOnCurrentModel(PhysicsCustomizationType.PhysicsStrength);
            return;
        }
    }

    public void ShowWindowForResult_CustomizeWindStrength(){
        if (!windowActive){
            initializeWindowBasedOnCurrentModel(PhysicsCustomizationType.PhysicsWind);
            return;
        }
    }

    public void ShowWindowForResult_CustomizeWorldSpacePhysics(){
        if (!windowActive){
            initializeWindowBasedOnCurrentModel(PhysicsCustomizationType.WorldSpacePhysics);
            return;
        }
    }

    private void initializeWindowBasedOnCurrentModel(PhysicsCustomizationType physicsCustomizationType)
    {
        // Needs ModelLoaded to have supplied a model; without a physics rig, the user gets a
        // warning instead of a window.
        if (vtsModel == null || windowActive) { return; }
        
        if (physicsRig == null){
            InfoShowWindow.ShowInfo(L.GetString("model_has_no_physics_warn", null), null, false, true);
            return;
        }
        currentCustomizationType = physicsCustomizationType;
        // The config window stays hidden while the selection window is open and is shown again on
        // done or cancel.
        ConfigWindowBase.Hide();

        physicsCustomizationRequest = new MultiSelectionWindowRequest();
        physicsCustomizationRequest.AllowedItems = -1;
        physicsCustomizationRequest.ShowHelp = true;
        physicsCustomizationRequest.ShowFreezeModelButton = true;
        physicsCustomizationRequest.ReSortMode = MultiSelectionRequestSortMode.ReSortNonDefaultValueOnTop;
        physicsCustomizationRequest.HelpString = getHelpForCurrentType();
        physicsCustomizationRequest.ExplanationString = getExplanationForCurrentType();
        MinMaxDefault minMaxDefault = getMinMaxDefaultForCurrentType();
        // All three dictionaries are rebuilt for each window, so values do not carry over between
        // customization types or models.
        values.Clear();
        initialValues.Clear();
        subrigs.Clear();
        foreach (CubismPhysicsSubRig immutableSubrig in physicsRig.SubRigs){
            // Subrigs with a null ID are skipped, and for duplicate IDs only the first subrig gets
            // a slider.
            if (immutableSubrig.SubRig_ID != null && !subrigs.ContainsKey(immutableSubrig.SubRig_ID)){
                float defaultValue = minMaxDefault.Default;
                // A stored multiplier for the current type overrides the neutral default, and the
                // result is clamped to the slider range, so a stored world-space value of -3 opens
                // as -2.
                if (physicsCustomizationType == PhysicsCustomizationType.PhysicsWind && vtsModel.WindMultipliers.TryGetValue(immutableSubrig.SubRig_ID, out float windValue)){
                    defaultValue = windValue;
                }
                else if (physicsCustomizationType == PhysicsCustomizationType.PhysicsStrength && vtsModel.PhysicsMultipliers.TryGetValue(immutableSubrig.SubRig_ID, out float physicsValue)){
                    defaultValue = physicsValue;
                }
                else if (physicsCustomizationType == PhysicsCustomizationType.WorldSpacePhysics && vtsModel.WorldSpacePhysicsMultipliers.TryGetValue(immutableSubrig.SubRig_ID, out float worldSpacePhysics)){
                    defaultValue = worldSpacePhysics;
                }
                defaultValue = MathExtensions.ClampBetween(defaultValue, minMaxDefault.Min, minMaxDefault.Max);

                // A named subrig shows its name with the ID beneath it; an unnamed one shows its
                // ID with a blank second line.
                string fl = immutableSubrig.SubRig_HasName ? immutableSubrig.SubRig_Name : immutableSubrig.SubRig_ID;
                string sl = immutableSubrig.SubRig_HasName ? immutableSubrig.SubRig_ID : " ";

                // The default value is the neutral one while initial and current values are the
                // stored ones; the subrig ID is kept as generic data so that events can be mapped
                // back to the subrig.
                MultiSelectionItemData item = physicsCustomizationRequest.AddNewItemWithIDFromBuilder()
                    .SetRequestType(MultiSelectionRequestUIEntryType.Value)
                    .SetInfoType(MultiSelectionRequestUIInfoType.None)
                    .SetMinValue(minMaxDefault.Min)
                    .SetMaxValue(minMaxDefault.Max)
                    .SetInitialValue(defaultValue)
                    .SetDefaultValue(minMaxDefault.Default)
                    .SetCurrentValue(defaultValue)
                    .SetFirstLine(fl)
                    .SetSecondLine(sl)
                    .SetGenericData(immutableSubrig.SubRig_ID)
                    .SetInitiallyOn(true);

                values.Add(immutableSubrig.SubRig_ID, defaultValue);
                initialValues.Add(immutableSubrig.SubRig_ID, defaultValue);
                subrigs.Add(immutableSubrig.SubRig_ID, immutableSubrig);
            }
        }
        multiSelectionWindow.ShowForResult(physicsCustomizationRequest);
        windowActive = true;
    }

    /// <summary>
    /// All types use 1 as the neutral value; only world-space physics accepts negative values, down
    /// to -2.
    /// </summary>
    public MinMaxDefault getMinMaxDefaultForCurrentType()
    {
        switch (currentCustomizationType)
        {
            case PhysicsCustomizationType.PhysicsStrength:
                return new MinMaxDefault(0, 2, 1);

            case PhysicsCustomizationType.PhysicsWind:
                return new MinMaxDefault(0, 2, 1);

            case PhysicsCustomizationType.WorldSpacePhysics:
                return new MinMaxDefault(-2, 2, 1);

            default:
                return new MinMaxDefault(0, 2, 1);
        }
    }

    /// <summary>
    /// Localized explanation text for the active type; an unknown type yields a dash.
    /// </summary>
    public string getExplanationForCurrentType()
    {
        switch (currentCustomizationType)
        {
            case PhysicsCustomizationType.PhysicsStrength:
                return L.GetString("custom_phys_per_subrig_expl", null);

            case PhysicsCustomizationType.PhysicsWind:
                return L.GetString("custom_wind_per_subrig_expl", null);

            case PhysicsCustomizationType.WorldSpacePhysics:
                return L.GetString("custom_drag_physics_ps_expl", null);

            default:
                return "-";
        }
    }

    public string getHelpForCurrentType()
    {
        switch (currentCustomizationType)
        {
            case PhysicsCustomizationType.PhysicsStrength:
                return L.GetString("custom_phys_per_subrig_help", null);

            case PhysicsCustomizationType.PhysicsWind:
                return L.GetString("custom_wind_per_subrig_help", null);

            case PhysicsCustomizationType.WorldSpacePhysics:
                return L.GetString("custom_drag_physics_ps_help", null);

            default:
                return "-";
        }
    }

    /// <summary>
    /// Caches the model and its physics rig. The rig is null when the model has no
    /// CubismPhysicsController or the controller has no rig, and the window then shows a warning.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
        if (vtsModel != null){
            var controller = vtsModel.GetComponent<CubismPhysicsController>();
            if (controller != null && controller.Rig != null){
                physicsRig = controller.Rig;
            }
            else {
                physicsRig = null;
            }
        }
        else {
            physicsRig = null;
        }
    }
    /// <summary>
    /// Resets every subrig's three multipliers to neutral 1, then applies the multipliers stored in
    /// the model JSON, clamped to the same ranges the window uses. Stored IDs that match no subrig
    /// are ignored. For duplicate subrig IDs, only the first subrig receives stored values, though
    /// all are reset.
    /// </summary>
    public static void SetPhysicsCustomizationForModel(VTubeStudioModel loadedModelOrItem, bool isItem)
    {
        if (loadedModelOrItem == null){ return; }
        var controller = loadedModelOrItem.GetComponent<CubismPhysicsController>();
        if (controller == null || controller.Rig == null){ return; }
        // The name is only used for logging; without a ModelJSON every subrig is left neutral.
        string name = loadedModelOrItem.ModelJSON == null || loadedModelOrItem.ModelJSON.Name == null ? "" : loadedModelOrItem.ModelJSON.Name;
        Debug.Log($"{LOG_TAG} Setting up physics customization multipliers for Live2D model (this is{(isItem ? " " : " not ")}a Live2D item): \"{name}\"");
        CubismPhysicsRig rig = controller.Rig;
        Dictionary<string, CubismPhysicsSubRig> subrigs = new Dictionary<string, CubismPhysicsSubRig>();
        foreach (CubismPhysicsSubRig subrig in rig.SubRigs)
        {
            subrig.Customization_PhysicsStrength = 1f;
            subrig.Customization_WindStrength = 1f;
            subrig.Customization_WorldSpacePhysics = 1f;
            if (subrig.SubRig_ID != null && !subrigs.ContainsKey(subrig.SubRig_ID))
            {
                subrigs.Add(subrig.SubRig_ID, subrig);
            }
        }
        if (loadedModelOrItem.ModelJSON == null){ return; }
        foreach (StringFloatTuple multi in loadedModelOrItem.ModelJSON.PhysicsCustomizationSettings.PhysicsMultipliersPerPhysicsGroup)
        {
            if (subrigs.ContainsKey(multi.ID)){
                subrigs[multi.ID].Customization_PhysicsStrength = MathExtensions.ClampBetween(multi.Value, 0f, 2f);
            }
        }
        foreach (StringFloatTuple multi in loadedModelOrItem.ModelJSON.PhysicsCustomizationSettings.WindMultipliersPerPhysicsGroup)
        {
            if (subrigs.ContainsKey(multi.ID)){
                subrigs[multi.ID].Customization_WindStrength = MathExtensions.ClampBetween(multi.Value, 0f, 2f);
            }
        }
        foreach (StringFloatTuple multi in loadedModelOrItem.ModelJSON.PhysicsCustomizationSettings.DraggingPhysicsMultipliersPerPhysicsGroup)
        {
            if (subrigs.ContainsKey(multi.ID)){
                subrigs[multi.ID].Customization_WorldSpacePhysics = MathExtensions.ClampBetween(multi.Value, -2f, 2f);
            }
        }
    }

    /// <summary>
    /// Events are handled only when the open request returns data for the given id.
    /// </summary>
    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction){
        if (vtsModel == null) { return; }
        MultiSelectionItemData entry;
        if (physicsCustomizationRequest != null && physicsCustomizationRequest.TryGetData(id, out entry))
        {
            switch(interaction.InteractionType){
                case MultiSelectionRequestUIEntryInteractionType.Item_ValueChanged:{
                        // A slider change updates values and applies it to the live subrigs and
                        // the model JSON at once, without writing to disk.
                        values[(string)entry.GenericData] = entry.CurrentValue;
                        save(false, false, false);
                    }break;
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:{
                        // Done keeps the edited values and saves them to disk; cancel restores
                        // initialValues on the subrigs and the JSON and saves that state to disk.
                        save(true, false, true);
                        physicsCustomizationRequest.Dispose();
                        windowActive = false;
                        ConfigWindowBase.Show();
                    }break;
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:{
                        save(true, true, true);
                        physicsCustomizationRequest.Dispose();
                        windowActive = false;
                        ConfigWindowBase.Show();
                    }break;
            }
        }
    }

    /// <summary>
    /// Rebuilds the JSON list for the active type from values or from initialValues. Entries within
    /// 0.0001 of the neutral 1 are left out of the list but still applied to the subrig, so wind
    /// values {A: 1, B: 0.5} store only B. The model's lookup dictionary is then regenerated from
    /// that list, which keeps it in step with what the next window reads as stored values.
    /// </summary>
    private void save(bool saveToDisk, bool resetToInitialState, bool hideWindowAfter)
    {
        if (vtsModel != null && vtsModel.ModelJSON != null){
            if (currentCustomizationType == PhysicsCustomizationType.PhysicsWind){
                vtsModel.ModelJSON.PhysicsCustomizationSettings.WindMultipliersPerPhysicsGroup = new List<StringFloatTuple>();
                foreach (KeyValuePair<string, float> val in (resetToInitialState ? initialValues : values)){
                    if (!MathExtensions.FloatEquals(val.Value, 1f, 0.0001f))
                    {
                        vtsModel.ModelJSON.PhysicsCustomizationSettings.WindMultipliersPerPhysicsGroup.Add(new StringFloatTuple(val.Key, val.Value));
                    }
                    subrigs[val.Key].Customization_WindStrength = val.Value;
                }
                vtsModel.WindMultipliers = IOHelper.DictFromJSONDict(vtsModel.ModelJSON.PhysicsCustomizationSettings.WindMultipliersPerPhysicsGroup);
            }
            else if (currentCustomizationType == PhysicsCustomizationType.PhysicsStrength){
                vtsModel.ModelJSON.PhysicsCustomizationSettings.PhysicsMultipliersPerPhysicsGroup = new List<StringFloatTuple>();
                foreach (KeyValuePair<string, float> val in (resetToInitialState ? initialValues : values)){
                    if (!MathExtensions.FloatEquals(val.Value, 1f, 0.0001f))
                    {
                        vtsModel.ModelJSON.PhysicsCustomizationSettings.PhysicsMultipliersPerPhysicsGroup.Add(new StringFloatTuple(val.Key, val.Value));
                    }
                    subrigs[val.Key].Customization_PhysicsStrength = val.Value;
                }
                vtsModel.PhysicsMultipliers = IOHelper.DictFromJSONDict(vtsModel.ModelJSON.PhysicsCustomizationSettings.PhysicsMultipliersPerPhysicsGroup);
            }
            else if (currentCustomizationType == PhysicsCustomizationType.WorldSpacePhysics){
                vtsModel.ModelJSON.PhysicsCustomizationSettings.DraggingPhysicsMultipliersPerPhysicsGroup = new List<StringFloatTuple>();
                foreach (KeyValuePair<string, float> val in (resetToInitialState ? initialValues : values)){
                    if (!MathExtensions.FloatEquals(val.Value, 1f, 0.0001f))
                    {
                        vtsModel.ModelJSON.PhysicsCustomizationSettings.DraggingPhysicsMultipliersPerPhysicsGroup.Add(new StringFloatTuple(val.Key, val.Value));
                    }
                    subrigs[val.Key].Customization_WorldSpacePhysics = val.Value;
                }
                vtsModel.WorldSpacePhysicsMultipliers = IOHelper.DictFromJSONDict(vtsModel.ModelJSON.PhysicsCustomizationSettings.DraggingPhysicsMultipliersPerPhysicsGroup);
            }
            // Disk writes happen only on done or cancel; slider changes update memory only.
            if (saveToDisk){
                ModelLoader.SaveModel(vtsModel.ModelJSON);
            }
        }
        if (hideWindowAfter){
            ConfigWindowBase.Show();
        }
    }
}
