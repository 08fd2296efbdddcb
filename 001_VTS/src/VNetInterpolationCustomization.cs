/*
 * Builds an on/off list of the loaded model's Live2D parameters for the multi-selection window,
 * where each parameter switched off is stored in the model JSON's list of parameters excluded from
 * VNet smoothing. ModelLoaded must supply the model before the window can open. Opening hides the
 * config window, fills values and initialValues from the current exclusion list, and shows the
 * selection window. Each toggle rewrites the exclusion list in memory from values. Done writes it
 * to disk through the model loader, while Cancel rebuilds it from initialValues and writes that
 * instead.
 */
using Live2D.Cubism.Core;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generates and analyzes the window for the VNet interpolation opt-out parameters customization config window.
/// </summary>
public class VNetInterpolationCustomization : MonoBehaviour, IMultiSelectionWindowResultReceiver
{
    public const string LOG_TAG = "[VNetParamCustomization]";

    public VTubeStudioModelLoader ModelLoader;
    public ConfigWindowController ConfigWindowBase;
    public InfoWindowNamespace.InfoWindow InfoShowWindow;

    private VTubeStudioModel vtsModel;

    private MultiSelectionWindowRequest vNetParamCustomizationRequest;
    private MultiSelectionWindow multiSelectionWindow;
    /// <summary>
    /// Keeps the window from being rebuilt while it is open; set after showing, cleared again on
    /// Done or Cancel.
    /// </summary>
    private bool windowActive;
    /// <summary>
    /// Current on/off state keyed by parameter ID: true means the parameter stays smoothed, false
    /// means it is excluded.
    /// </summary>
    private Dictionary<string, bool> values = new Dictionary<string, bool>();
    /// <summary>
    /// Snapshot of the state when the window opened, used by Cancel to roll back toggles already
    /// applied in memory.
    /// </summary>
    private Dictionary<string, bool> initialValues = new Dictionary<string, bool>();

    void Start()
    {
        multiSelectionWindow = MultiSelectionWindow.GetInstance();
    }

    public void ShowWindowForResult_CustomizeVNetParamInterpolation()
    {
        if (!windowActive)
        {
            initializeWindowBasedOnCurrentModel();
        }
    }

    /// <summary>
    /// Initializes the window with the current model's parameters.
    /// 
    /// Call this when the parameter customization window opens to refresh its options with the
    /// latest state of the model.
    /// </summary>
    private void initializeWindowBasedOnCurrentModel()
    {
        // Nothing opens until ModelLoaded has supplied a model.
        if (vtsModel == null || windowActive) { return; }

        Debug.Log($"[VNet] Initializing VNet interpolation customization window for model: {vtsModel.ModelJSON.Name}");

        //Hide config window
        ConfigWindowBase.Hide();

        //Initialize the parameter window
        vNetParamCustomizationRequest = new MultiSelectionWindowRequest();
        vNetParamCustomizationRequest.AllowedItems = -1;
        vNetParamCustomizationRequest.ShowHelp = true;
        vNetParamCustomizationRequest.ShowFreezeModelButton = false; //Don't want this
        vNetParamCustomizationRequest.ReSortMode = MultiSelectionRequestSortMode.ReSortInactiveOnTop;
        vNetParamCustomizationRequest.ExplanationString = L.GetString("vnet_custom_param_interpolate_exp");
        vNetParamCustomizationRequest.HelpString = L.GetString("vnet_custom_param_interpolate_help");

        //Build it
        values.Clear();
        initialValues.Clear();

        CubismParameter[] parameters = vtsModel.Live2DModel.Parameters;
        // A missing customization block or missing list counts as no exclusions, so every
        // parameter starts switched on.
        List<string> excludedParameters = vtsModel.ModelJSON.ParameterCustomization != null
            && vtsModel.ModelJSON.ParameterCustomization.ParametersExcludedFromVNetSmoothing != null
            ? vtsModel.ModelJSON.ParameterCustomization.ParametersExcludedFromVNetSmoothing
            : new List<string>();

        for (int i = 0; i < parameters.Length; i++)
        {
            // A parameter starts off only when its ID is in the exclusion list; with the list
            // holding just A, parameter A starts off and every other parameter starts on.
            bool isOn = !(parameters[i] != null && parameters[i].Id != null && excludedParameters != null && excludedParameters.Contains(parameters[i].Id));
            string paramID = parameters[i].Id;
            string paramName = CubismHelper.TryToGetParameterName(parameters[i], false);
            string firstLine;
            string secondLine = paramID;

            // With a display name, the name is the first line and the ID the second; without one,
            // the ID moves to the first line and the second line is four spaces.
            if (paramName != null)
            {
                firstLine = paramName;
                secondLine = paramID;
            }
            else
            {
                firstLine = paramID;
                secondLine = "    ";
            }
            
            // Generic data carries the parameter ID so Item_Toggled can find the matching
            // dictionary key.
            vNetParamCustomizationRequest.AddNewItemWithIDFromBuilder()
                .SetRequestType(MultiSelectionRequestUIEntryType.OnOff)
                .SetCurrentlyOn(isOn)
                .SetInitiallyOn(isOn)
                .SetInfoType(MultiSelectionRequestUIInfoType.None)
                .SetFirstLine(firstLine)
                .SetSecondLine(secondLine)
                .SetGenericData(parameters[i].Id);

            //Set init values
            values.Add(parameters[i].Id, isOn);
            // Parameter IDs must be unique here, since Dictionary.Add throws on a repeated key.
            initialValues.Add(parameters[i].Id, isOn);
        }

        //Show window
        multiSelectionWindow.ShowForResult(vNetParamCustomizationRequest);
        windowActive = true;
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }

    public void MultiSelectWindowEvent(GenericRequestEventID id, MultiSelectionRequestUIEntryInteraction interaction)
    {
        // Events that arrive before a model is loaded are ignored.
        if (vtsModel == null) { return; }

        //Param customization window
        if (vNetParamCustomizationRequest != null && vNetParamCustomizationRequest.TryGetData(id, out MultiSelectionItemData itemData))
        {
            switch (interaction.InteractionType)
            {
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Success:
                    {
                        Debug.Log($"[VNet] Closing VNet interpolation customization window and saving.");

                        // Builds the exclusion list from the current values and writes the model
                        // JSON to disk.
                        save(true, false, true);

                        //Dispose request
                        vNetParamCustomizationRequest.Dispose();
                        windowActive = false;

                        //Show config window
                        ConfigWindowBase.Show();

                        break;
                    }
                case MultiSelectionRequestUIEntryInteractionType.Window_Done_Cancel:
                    {
                        // Rebuilds the exclusion list from initialValues and writes it to disk,
                        // undoing in-memory changes made by earlier toggles.
                        Debug.Log($"[VNet] Closing VNet interpolation customization window. Process canceled.");

                        //Cancel, so rollback changes to init
                        save(true, true, true);

                        //Dispose request
                        vNetParamCustomizationRequest.Dispose();
                        windowActive = false;

                        //Show config window
                        ConfigWindowBase.Show();

                        break;
                    }
                case MultiSelectionRequestUIEntryInteractionType.Item_Toggled:
                    {
                        // Records the new state under the parameter ID carried in the item's
                        // generic data.
                        values[(string)itemData.GenericData] = itemData.CurrentlyOn;

                        //Save on the go, but don't write to disk
                        save(false);

                        break;
                    }
                default: break;
            }
        }
    }

    private void save(bool saveToDisk, bool resetToInitialState = false, bool hideWindowAfter = false)
    {
        if (vtsModel != null && vtsModel.ModelJSON != null)
        {
            // The list is replaced on every call and holds only IDs whose value is false; values
            // {A: true, B: false} yields [B].
            vtsModel.ModelJSON.ParameterCustomization.ParametersExcludedFromVNetSmoothing = new List<string>();
            foreach (KeyValuePair<string, bool> parameter in resetToInitialState ? initialValues : values)
            {
                if (parameter.Value == false)
                {
                    vtsModel.ModelJSON.ParameterCustomization.ParametersExcludedFromVNetSmoothing.Add(parameter.Key);
                }
            }

            // Without saveToDisk the change lives only in the in-memory model JSON.
            if (saveToDisk)
            {
                ModelLoader.SaveModel(vtsModel.ModelJSON);
            }
        }

        if (hideWindowAfter)
        {
            //Show config window
            ConfigWindowBase.Show();
        }
    }
}
