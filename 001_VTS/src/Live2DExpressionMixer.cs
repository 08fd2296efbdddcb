/*
 * Blends the currently active Live2D expressions into per-parameter values and keeps the saved
 * list of active expression names in step with them. Each change to the active list calls
 * updateExpressionState, which rebuilds the blending state. Add and Overwrite parameters get a
 * target and a start value, and Update ramps them linearly. Multiply and VTS_Add parameters are
 * gathered into multiplyParameters and addParameters, and Update eases them toward a product or a
 * sum. A repeating timer started by LoadPreviouslyActiveExpressions writes the model file when a
 * dirty flag is set, and InitializeForModel must store a model before expressions are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Live2D.Cubism.Core;
using UnityEngine;

public class Live2DExpressionMixer : MonoBehaviour
{
    private const String LOG_TAG = "[ExpressionMixer]";
    /// <summary>
    /// Divides a parameter's FadeTime to give the SmoothTime of the multiply and add fades.
    /// </summary>
    private const float SMOOTH_FADE_DIVIDER_VAL = 2.1f;
    VTubeStudioModel vtsModel;
    /// <summary>
    /// Update reads a FadeTime from this controller's ParamStateDictionary for every driven
    /// parameter, so each one needs an entry there.
    /// </summary>
    ModelParamStateController paramStateController;
    /// <summary>
    /// Lets several changes between timer ticks end in a single save.
    /// </summary>
    bool expressionsChangedNeedSaving;

    /// <summary>
    /// Active means some active expression drives the parameter, FadeValue eases toward the
    /// combined target, Value holds the latest faded result, and TargetReached stops easing until
    /// the target changes.
    /// </summary>
    [Serializable]
    public class ValueAndTarget
    {
        public bool Active;
        public FadeFloat FadeValue = new FadeFloat(0.5f, 0f);
        public float Value = 1f;
        public bool TargetReached;
    }

    Dictionary<CubismParameter, float> parameterTargetValues = new Dictionary<CubismParameter, float>();
    /// <summary>
    /// Seeded with every model parameter and never pruned, so it still holds the last ramp value of
    /// parameters that left their expression.
    /// </summary>
    Dictionary<CubismParameter, float> parameterCurrentExpressionValues = new Dictionary<CubismParameter, float>();
    /// <summary>
    /// Whole distance from the ramp start to the target, captured at the last rebuild; Update takes
    /// an equal fraction of it each frame.
    /// </summary>
    Dictionary<CubismParameter, float> parameterDeltasOnLastUpdate = new Dictionary<CubismParameter, float>();
    List<Live2DExpression> activeExpressions = new List<Live2DExpression>();
    /// <summary>
    /// Every member also has entries in the three dictionaries above, which Update reads without
    /// checking.
    /// </summary>
    HashSet<CubismParameter> parametersInActiveExpressions = new HashSet<CubismParameter>();
    List<CubismParameter> tempListOfParamsToDelete = new List<CubismParameter>();
    /// <summary>
    /// Inactive entries fade back to 1, the neutral factor, and are then removed.
    /// </summary>
    public Dictionary<CubismParameter, ValueAndTarget> multiplyParameters = new Dictionary<CubismParameter, ValueAndTarget>();
    /// <summary>
    /// Inactive entries fade back to 0, the neutral offset, and are then removed.
    /// </summary>
    public Dictionary<CubismParameter, ValueAndTarget> addParameters = new Dictionary<CubismParameter, ValueAndTarget>();
    private void Update() {
        if (vtsModel != null) {
            foreach (var kvp in parametersInActiveExpressions) {
                float currExpressionValue = parameterCurrentExpressionValues[kvp];
                float targetValue = parameterTargetValues[kvp];
                // Example: a FadeTime of 0.58 gives 1 / 0.5, and at a deltaTime of 0.02 each step
                // covers 0.04 of the delta, so the target is reached in about 25 frames; the clamp
                // keeps the divisor positive.
                float deltaVal = 1 / (paramStateController.ParamStateDictionary[kvp].FadeTime - 0.08f).ClampBetween(0.0001f, 1000f) * (Time.deltaTime);
                float deltaDelta = parameterDeltasOnLastUpdate[kvp];

                // Mathf.Sign gives 1 for zero, so a zero delta takes the rising branch, fails the
                // comparison and snaps to the target.
                float deltaSign = Mathf.Sign(deltaDelta);
                deltaVal *= deltaDelta;
                float finalValue = (currExpressionValue + deltaVal);
                // Step only while the new value is still short of the target in the direction of
                // travel; otherwise snap, so the ramp never overshoots.
                if (deltaSign >= 0f && targetValue > finalValue || deltaSign < 0f && targetValue < finalValue) {
                    parameterCurrentExpressionValues[kvp] = finalValue.ClampBetween(kvp.MinimumValue, kvp.MaximumValue);
                } else {
                    parameterCurrentExpressionValues[kvp] = targetValue;
                }
            }

            //also update the multiply/add parameters's values
            foreach (var kvp in multiplyParameters) {
                var id = kvp.Key;
                var paramData = kvp.Value;
                // An entry that no expression drives any more is sent back to neutral and made to
                // ease again.
                if (!paramData.Active) {
                    paramData.TargetReached = false;
                    paramData.FadeValue.Target = 1f;
                }

                if (!paramData.TargetReached) {
                    paramData.FadeValue.SmoothTime = paramStateController.ParamStateDictionary[id].FadeTime / SMOOTH_FADE_DIVIDER_VAL;
                    paramData.FadeValue.Update();
                    // A fade counts as finished once it is within 0.0001 of the target; the value
                    // is then set to the target exactly.
                    paramData.TargetReached = paramData.FadeValue.Value.FloatEquals(paramData.FadeValue.Target, 0.0001f);
                    paramData.Value = paramData.FadeValue.Value;
                    if (paramData.TargetReached) {
                        paramData.FadeValue.Value = paramData.Value = paramData.FadeValue.Target;
                        // Only inactive entries that reached neutral are queued.
                        if (!paramData.Active) tempListOfParamsToDelete.Add(id);
                    }
                }
            }

            foreach (var kvp in addParameters) {
                var id = kvp.Key;
                var paramData = kvp.Value;
                // Same steps as the multiply loop, with 0 as the neutral value.
                if (!paramData.Active) {
                    paramData.TargetReached = false;
                    paramData.FadeValue.Target = 0;
                }

                if (!paramData.TargetReached) {
                    paramData.FadeValue.SmoothTime = paramStateController.ParamStateDictionary[id].FadeTime / SMOOTH_FADE_DIVIDER_VAL;
                    paramData.FadeValue.Update();
                    paramData.TargetReached = paramData.FadeValue.Value.FloatEquals(paramData.FadeValue.Target, 0.0001f);
                    paramData.Value = paramData.FadeValue.Value;
                    if (paramData.TargetReached) {
                        paramData.FadeValue.Value = paramData.Value = paramData.FadeValue.Target;
                        if (!paramData.Active) tempListOfParamsToDelete.Add(id);
                    }
                }
            }
            // The removal list is filled by both the multiply and the add loops. Removal is deferred
            // until after both loops because a dictionary cannot be changed while it is being enumerated.
            tempListOfParamsToDelete.ForEach(id => {
                // An id queued by one loop may still be active or fading in the other dictionary,
                // so each removal re-checks that entry's own state.
                if (multiplyParameters.TryGetValue(id, out var mul) && !mul.Active && mul.TargetReached) multiplyParameters.Remove(id);
                if (addParameters.TryGetValue(id, out var add) && !add.Active && add.TargetReached) addParameters.Remove(id);
            });
            tempListOfParamsToDelete.Clear();
        }
    }
    /// <summary>
    /// Returns true for the same instance, or for equal names with matching parameter sets whose
    /// target values agree within 0.0001. Equal counts plus every key of the first being found in
    /// the second means the key sets are identical, so one direction is enough.
    /// </summary>
    bool compareExpressions(Live2DExpression activeExpression, Live2DExpression expression) {
        // duplicate identical expression if added or activated twice
        // first parsing is less strict, prioritising slightly to add a duplicate expression 
        if (activeExpression == null
            || expression == null
            || !activeExpression.name.Equals(expression.name)
            || activeExpression.expressionData == null
            || expression.expressionData == null
            || activeExpression.expressionData.Count != expression.expressionData.Count) {
            return false;
        } else if (activeExpression == expression) {
            return true;
        }  else if (activeExpression.expressionData.Count == 0 && expression.expressionData.Count == 0) {
            return true;
        }
        else {
            // compare params and values
            return activeExpression.expressionData.Keys.All(k => expression.expressionData.ContainsKey(k) && activeExpression.expressionData[k].TargetValue.FloatEquals(expression.expressionData[k].TargetValue, 0.0001f));
        }
    }

    /// <summary>
    /// Animation system driven events
    /// </summary>
    public void AnimationFinished() {
        updateExpressionState();
    }

    void updateExpressionState() {
        if (Application.isEditor) Debug.Log("[Editor-Only] Updating Expression System state....");
        // update staged parameters
        var prevParametersInActiveExpressions = new HashSet<CubismParameter>(parametersInActiveExpressions);
        parameterTargetValues.Clear();
        parametersInActiveExpressions.Clear();
        parameterDeltasOnLastUpdate.Clear();
        // All existing entries start inactive at their neutral target, and the loop below
        // re-activates those still driven, folding each expression's value into that neutral
        // start.
        foreach (KeyValuePair<CubismParameter, ValueAndTarget> kvp in multiplyParameters) {
            ValueAndTarget param = kvp.Value;
            param.Active = false;
            param.FadeValue.Target = 1;
        }
        foreach (KeyValuePair<CubismParameter, ValueAndTarget> kvp in addParameters) {
            ValueAndTarget param = kvp.Value;
            param.Active = false;
            param.FadeValue.Target = 0;
        }
        foreach (Live2DExpression expression in activeExpressions) {
            foreach (KeyValuePair<CubismParameter, Live2DExpressionParameter> dataPair in expression.expressionData) {
                Live2DExpressionParameter param = dataPair.Value;
                // A later expression in the list overwrites the target of an earlier one for the
                // same parameter.
                if (param.BlendMode == Live2DExpressionParamBlendMode.Add || param.BlendMode == Live2DExpressionParamBlendMode.Overwrite) {
                    //both default and overwrite will use VTS approach
                    CubismParameter id = param.Parameter;
                    float newParamVal = param.TargetValue;
                    float defaultValue = id.Value; //is value before any expressions
                    // A parameter entering an expression starts from its live Value, while one
                    // already in an expression keeps its ramp value, which the snapshot guarantees
                    // exists.
                    bool shouldSaveCurrentVal = !prevParametersInActiveExpressions.Contains(id);
                    parameterTargetValues[id] = newParamVal;
                    parameterCurrentExpressionValues[id] = shouldSaveCurrentVal ? defaultValue : parameterCurrentExpressionValues[id];
                    // Example: current 0.2 and target 1 give a delta of 0.8.
                    parameterDeltasOnLastUpdate[id] = newParamVal - parameterCurrentExpressionValues[id];
                    parametersInActiveExpressions.Add(id);
                }
                else if (param.BlendMode == Live2DExpressionParamBlendMode.Multiply) {
                    if (multiplyParameters.TryGetValue(param.Parameter, out var expressionValue)) {
                        // Targets combine by product: from the reset target of 1, expressions at
                        // 0.5 and 0.8 give 0.4.
                        expressionValue.FadeValue.Target *= param.TargetValue;
                        expressionValue.Active = true;
                        expressionValue.TargetReached = false;
                    }
                    else {
                        // A new entry fades from 1 toward the expression's value.
                        multiplyParameters[param.Parameter] = new ValueAndTarget() {
                            Active = true,
                            FadeValue = {
                                Target = param.TargetValue,
                                Value = 1,
                            },
                            Value = 1,
                            TargetReached = false,
                        };
                    }
                }
                else if (param.BlendMode == Live2DExpressionParamBlendMode.VTS_Add) {
                    if (addParameters.TryGetValue(param.Parameter, out var expressionValue)) {
                        // Targets combine by sum: from the reset target of 0, expressions at 0.3
                        // and 0.2 give 0.5.
                        expressionValue.FadeValue.Target += param.TargetValue;
                        expressionValue.Active = true;
                        expressionValue.TargetReached = false;
                    }
                    else {
                        addParameters[param.Parameter] = new ValueAndTarget() {
                            Active = true,
                            FadeValue = {
                                Target = param.TargetValue,
                                Value = 0,
                            },
                            Value = 0,
                            TargetReached = false,
                        };
                    }
                }
            }
        }
        if (vtsModel != null && vtsModel.ParamStateController != null) {
            vtsModel.ParamStateController.ExpressionsUpdated();
        }
        if(vtsModel != null && vtsModel.VNetSyncFlags != null) {
            vtsModel.VNetSyncFlags.Required_ExpressionSync = true;
        }
    }

    /// <summary>
    /// Changes to the activeExpressions list
    /// </summary>
    public void AddExpression(Live2DExpression onExpression, bool canSaveExpression = true) {
        // Flags are set even if the instance is already active, so re-adding changes saveable and
        // still rebuilds state.
        onExpression.saveable = canSaveExpression;
        onExpression.active = true;
        if (!activeExpressions.Contains(onExpression)) {
            activeExpressions.Add(onExpression);
        }
        // Requires a model stored by InitializeForModel, since vtsModel is used here without a
        // check.
        vtsModel.ParamStateController.NewExpressionAdded(onExpression);
        updateExpressionState();
        updateSavedActiveExpressions();
        if (PlatformHelper.SupportsTwitch) {
            TwitchHotkeyTriggerConfig.Instance().CooldownRelevant_ExpressionWasToggled(vtsModel,onExpression);
        }
    }

    public void RemoveExpression(Live2DExpression offExpression) {
        offExpression.active = false;
        if (activeExpressions.Contains(offExpression)) {
            activeExpressions.Remove(offExpression);
        }
        updateExpressionState();
        updateSavedActiveExpressions();
        if (PlatformHelper.SupportsTwitch) {
            TwitchHotkeyTriggerConfig.Instance().CooldownRelevant_ExpressionWasToggled(vtsModel,offExpression);
        }
    }

    public void RemoveAllExpressions() {
        // Runs backwards so RemoveAt never shifts entries still to be visited; model customization
        // expressions stay active.
        for (int i = activeExpressions.Count - 1; i >= 0; i--) {
            if (activeExpressions != null && !activeExpressions[i].isModelCustomizationExpression) {
                activeExpressions[i].active = false;
                activeExpressions.RemoveAt(i);
            }
        }
        updateExpressionState();
        updateSavedActiveExpressions();
    }

    public void ExpressionsForModelWereUpdated() {
        if (vtsModel != null && activeExpressions != null && !activeExpressions.IsEmpty() && vtsModel.Expressions != null) {
            //replace the active expressions to share the instance in vts model
            int index = 0;
            // Runs over a copy because entries are removed from the live list inside the loop.
            foreach (var active in activeExpressions.ToArray()) {
                // An expression the model no longer has, or whose parameters differ, is switched
                // off and dropped; a match is swapped for the model's instance, which inherits the
                // saveable flag.
                if (vtsModel.Expressions.TryGetValue(active.name, out var newExpressionInstance)) {
                    //check for specific param data before replacing
                    if (!compareExpressions(active, newExpressionInstance))
                    {
                        active.active = false;
                        activeExpressions.Remove(active);
                    }
                    else {
                        newExpressionInstance.active = true;
                        newExpressionInstance.saveable = active.saveable;
                        // The index only advances for kept entries because removals shift later
                        // ones down: with A, B, C and A dropped, B is replaced at position 0.
                        activeExpressions[index] = newExpressionInstance;
                        index++;
                    }
                } else {
                    active.active = false;
                    activeExpressions.Remove(active);
                }
            }
            updateExpressionState();
            updateSavedActiveExpressions();
        }
    }

    public bool CheckExpressionActive(Live2DExpression expressionToCheck) {
        if (expressionToCheck == null) return false;
        return activeExpressions.Contains(expressionToCheck);
    }

    public void InitializeForModel(VTubeStudioModel loadedModel) {
        activeExpressions.Clear();
        parameterTargetValues.Clear();
        parameterCurrentExpressionValues.Clear();
        multiplyParameters.Clear();
        addParameters.Clear();
        // Runs while vtsModel still holds the previous model; it also clears
        // parametersInActiveExpressions and parameterDeltasOnLastUpdate, so the Add calls below
        // meet no existing keys.
        updateExpressionState();
        vtsModel = loadedModel;
        paramStateController = vtsModel == null ? null : vtsModel.ParamStateController;
        if (vtsModel != null) {
            foreach (CubismParameter param in vtsModel.Live2DModel.Parameters) {
                // Each model parameter is seeded with its default, so later lookups find an entry.
                parameterCurrentExpressionValues.Add(param, param.DefaultValue);
                parameterDeltasOnLastUpdate.Add(param, param.DefaultValue);
            }
        }
        updateExpressionState();
    }

    public Dictionary<CubismParameter, float> GetExpressionTargetValues() {
        // These getters return the live collections, so callers see later changes.
        return parameterTargetValues;
    }

    public Dictionary<CubismParameter, float> GetCurrentRegularExpressionValues() {
        return parameterCurrentExpressionValues;
    }

    public HashSet<CubismParameter> GetRegularParametersInExpression() {
        return parametersInActiveExpressions;
    }

    public void RemoveAllExpressionsIfSetByPluginSessionID(String sessionID, APISessionEvent openedOrClosed) {
        // Acts only when an API session closes, has a non-blank ID and some expressions are
        // active.
        if (openedOrClosed != APISessionEvent.Closed || sessionID == null || sessionID.IsNullOrEmptyOrWhitespace() || activeExpressions == null || activeExpressions.IsEmpty()) {
            return;
        }

        bool expressionsChanged = false;
        foreach (var activeExpression in activeExpressions.ToArray()) {
            // Removes expressions whose lastSetByAPI matches the closed session, ignoring case.
            if (!activeExpression.lastSetByAPI.IsNullOrEmptyOrWhitespace() && activeExpression.lastSetByAPI.Equals(sessionID, StringComparison.OrdinalIgnoreCase)) {
                activeExpression.active = false;
                activeExpressions.Remove(activeExpression);
                expressionsChanged = true;
            }   
        }

        if (expressionsChanged) {
            updateExpressionState();
            updateSavedActiveExpressions();
        }
    }

    void updateSavedActiveExpressions() {
        if (vtsModel == null) return;
        List<string> allActiveExpressions = getAllActiveSaveableExpressions();
        // The names go into the model data at once; saveExpressionStates writes the file later.
        vtsModel.ModelJSON.SavedActiveExpressions = allActiveExpressions;
        expressionsChangedNeedSaving = true;
    }

    List<string> getAllActiveSaveableExpressions() {
        List<string> expressions = new List<string>();
        // With saving off the list stays empty, so the saved names are cleared.
        if (vtsModel == null || vtsModel.ModelJSON == null || vtsModel.ModelJSON.GeneralSettings == null || !vtsModel.ModelJSON.GeneralSettings.EnableExpressionSaving || activeExpressions == null || activeExpressions.IsEmpty()) {
            return expressions;
        }
        foreach (var activeExpression in activeExpressions) {
            if (activeExpression != null && activeExpression.active && activeExpression.saveable) {
                if (activeExpression.name != null && !activeExpression.name.IsNullOrEmptyOrWhitespace()) {
                    expressions.Add(activeExpression.name);
                }
            }
        }
        return expressions;
    }

    void initializeFromSavedExpressions(VTubeStudioModel loadedModel, bool loadedAsItem) {
        // The setting is read from the stored model, while the names come from loadedModel.
        bool isEnabledForModel = vtsModel.ModelJSON.GeneralSettings != null && vtsModel.ModelJSON.GeneralSettings.EnableExpressionSaving;
        if (!isEnabledForModel) {
            loadedModel.ModelJSON.SavedActiveExpressions = new List<string>();
        }
        List<string> activeExpressionsOnLoad = new List<string>();
        foreach (var expressionName in loadedModel != null && loadedModel.ModelJSON != null && loadedModel.ModelJSON.SavedActiveExpressions != null ? loadedModel.ModelJSON.SavedActiveExpressions : new List<string>()) {
            // Saved names missing from the model are skipped; each found one goes through
            // AddExpression, which rebuilds state and rewrites the saved list.
            if (loadedModel.Expressions.TryGetValue(expressionName, out var expression)) {
                activeExpressionsOnLoad.Add("\"" + expressionName + "\"");
                AddExpression(expression,true);
            }
        }
        string itemOrModel = loadedAsItem ? "Loaded Live2D Item." : "Loaded Live2D Model.";
        if (isEnabledForModel) {
            int activeExpCount = activeExpressionsOnLoad.Count;
            if (activeExpCount >= 1) {
                string activeExpToLoad = activeExpressionsOnLoad.Aggregate((a,b) => a +", "+b);
                string logStr = activeExpCount == 1 ? " was left on last time and will now be loaded:" : "s were left on last time and will now be loaded:";
                Debug.Log(LOG_TAG + " " + itemOrModel + " Expression saving turned on for this model. The following expression" + logStr + " " + activeExpToLoad);
            }
            else {
                Debug.Log(LOG_TAG + " " + itemOrModel + " Expression saving turned on for this model but no expressions were left on last time. No expressions will be initially loaded.");
            }
        }
        else {
            Debug.Log(LOG_TAG + " " + itemOrModel + " Expression saving turned off for this model, so no expressions will be loaded initially.");
        }
        // Rewrites the saved list from what actually loaded, dropping names that no longer exist.
        updateSavedActiveExpressions();
        // The first call comes after 1 second.
        InvokeRepeating(nameof(saveExpressionStates), 1f, 0.431f);
    }

    private void saveExpressionStates() {
        if (expressionsChangedNeedSaving) {
            // The flag is cleared before the setting is checked, so changes made while saving is
            // off are not written later.
            expressionsChangedNeedSaving = false;
            if (vtsModel.ModelJSON.GeneralSettings != null && vtsModel.ModelJSON.GeneralSettings.EnableExpressionSaving) {
                VTubeStudioModelLoader.Instance().SaveModelNoLog(vtsModel.ModelJSON);
            }
        }
    }


    /// <summary>
    /// public interface for this class
    /// </summary>
    /// <param name="loadedModel"></param>
    public void LoadPreviouslyActiveExpressions(VTubeStudioModel loadedModel, bool loadedAsItem) {
        initializeFromSavedExpressions(loadedModel, loadedAsItem);
    }

    public void ToggledSaveExpressions() {
        updateSavedActiveExpressions();
    }

    public List<string> GetActiveExpressionNames() {
        return activeExpressions.Select(x => x.name).ToList();
    }

}
