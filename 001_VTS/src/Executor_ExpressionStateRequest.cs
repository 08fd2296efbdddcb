/*
 * Reports the loaded model's expressions to a plugin: either one expression named by file, or
 * every entry of the model's Expressions dictionary. ExecuteInternal sizes the response array up
 * front: 1 for a single file, the dictionary count otherwise, and 0 with no model.
 * addExpressionToList then fills one slot per call. For active expressions, the HotkeyManager
 * found during initialization supplies the deactivation timing. When details are requested, each
 * entry also carries its target parameter values and the model hotkeys that use the file. Only an
 * invalid or unknown filename produces an error; a missing model yields an empty list with
 * modelLoaded false.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using Live2D.Cubism.Core;

/// <summary>
/// Request executor for getting the state of the Live2D expressions of the current model.
/// </summary>
public class Executor_ExpressionStateRequest : IAPIRequestExecutor<ExpressionStateRequest>
{
    private const string EXP_FILE_EXT = ".exp3.json";
    private VTubeStudioModel vtsModel;
    private HotkeyManager hotkeyManager; // Used for checking when active expressions will be deactivated

    protected override void ExecuteInternal(APIBaseMessage<ExpressionStateRequest> payload)
    {
        APIBaseMessage<ExpressionStateResponse> response = VTubeStudioAPI.GetBasicResponse<ExpressionStateResponse>(payload.websocketSessionID, payload.requestID, nameof(ExpressionStateResponse));
        response.data = new ExpressionStateResponse();

        // Basic model data
        bool modelLoaded = vtsModel != null;
        response.data.modelLoaded = modelLoaded;
        response.data.modelName = modelLoaded ? vtsModel.name : string.Empty;
        // modelID stays empty when the model has no ModelJSON, even though modelLoaded is then
        // true.
        response.data.modelID = modelLoaded && vtsModel.ModelJSON != null ? vtsModel.ModelJSON.ModelID : string.Empty;

        // Check request
        bool requestDetails = payload.data.details;
        string requestExpressionFile = payload.data.expressionFile;

        // A blank or whitespace filename is not an error here; it switches to listing all
        // expressions.
        bool hasFileNameIndication = !StringHelper.IsNullOrEmptyOrWhitespace(requestExpressionFile);


        if (modelLoaded)
        {
            if(hasFileNameIndication)
            {
                // Check file name
                if (!StringHelper.TrimAndLower(requestExpressionFile).EndsWith(EXP_FILE_EXT))
                {
                    // The suffix test ignores case and surrounding spaces, but the lookup below
                    // uses the name exactly as sent.
                    VTubeStudioAPI.SendError<ExpressionStateRequest>(payload, ErrorID.ExpressionStateRequestInvalidFilename, "The given expression filename is invalid. It should end with .exp3.json");
                    return;
                }

                // Try to find expression
                bool expressionExists = vtsModel.Expressions.TryGetValue(requestExpressionFile, out var foundExpr);
                if (expressionExists)
                {
                    // A single-slot array keeps the response shape the same as in the
                    // all-expressions case.
                    response.data.expressions = new ExpressionStateResponse.AvailableExpressionsForModel[1];
                    addExpressionToList(response.data.expressions, 0, foundExpr, requestDetails);
                }
                else
                {
                    VTubeStudioAPI.SendError<ExpressionStateRequest>(payload, ErrorID.ExpressionStateRequestFileNotFound, "No expression found with the given expression filename.");
                    return;
                }
            }
            else
            {
                // Get real count
                int expressionCount = modelLoaded && vtsModel.Expressions != null ? vtsModel.Expressions.Count : 0;
                // Sized from the dictionary count so the loop fills every index from 0 to Count-1
                // with no gaps.
                response.data.expressions = new ExpressionStateResponse.AvailableExpressionsForModel[expressionCount];

                // Get all Live2D expressions
                // Note: The "Expressions"-dict contains the filename and expression data of all expressions.
                int expressionArrayIndex = 0;
                foreach (var expression in vtsModel.Expressions.Values)
                {

                    // Add to array
                    addExpressionToList(response.data.expressions, expressionArrayIndex, expression, requestDetails);

                    expressionArrayIndex++;
                }

            }

        }
        else // Model not loaded
        {
            response.data.expressions = new ExpressionStateResponse.AvailableExpressionsForModel[0];
        }


        // Finish
        VTubeStudioAPI.sendToSession(response);
    }

    /// <summary>
    /// Writes one entry into slot indexInList of the caller's array; the caller owns the array and
    /// its size, so the index must be below its length.
    /// </summary>
    private void addExpressionToList(ExpressionStateResponse.AvailableExpressionsForModel[] expressionListToReturn, int indexInList,  Live2DExpression expressionToAdd, bool addDetails)
    {
        // Basic data
        ExpressionStateResponse.AvailableExpressionsForModel exprToAdd = new ExpressionStateResponse.AvailableExpressionsForModel();
        // Stripping the extension twice removes the double suffix: "Smile.exp3.json" becomes
        // "Smile.exp3" and then "Smile", while file keeps the full name.
        exprToAdd.name = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(expressionToAdd.name));
        exprToAdd.file = expressionToAdd.name;
        exprToAdd.active = expressionToAdd.active;

        if(expressionToAdd.active)
        {
            // Get expression disable timing
            var expressionDisableInfo = hotkeyManager.WillThisExpressionBeDeactivatedAfterSeconds(expressionToAdd.name);
            // Both HotkeyManager lookups key on the full file name, the same value stored in file.
            exprToAdd.deactivateWhenKeyIsLetGo = hotkeyManager.WillThisExpressionBeDeactivatedAfterKeyIsLetGo(expressionToAdd.name);
            // Item1 tells whether a timed deactivation is pending and Item2 how many seconds
            // remain.
            exprToAdd.autoDeactivateAfterSeconds = expressionDisableInfo.Item1;
            exprToAdd.secondsRemaining = expressionDisableInfo.Item2;
        }
        else
        {
            // Inactive expressions report no pending deactivation, with 0 seconds remaining.
            exprToAdd.deactivateWhenKeyIsLetGo = false;
            exprToAdd.autoDeactivateAfterSeconds = false;
            exprToAdd.secondsRemaining = 0;
        }

        // Params
        if (addDetails)
        {

            // One entry per key in expressionData; Idx follows the dictionary's enumeration order.
            exprToAdd.parameters = new ExpressionStateResponse.ExpressionTargetParams[expressionToAdd.expressionData.Count];
            int Idx = 0;
            foreach (var expressionParameterAndValue in expressionToAdd.expressionData)
            {

                // Actually add
                ExpressionStateResponse.ExpressionTargetParams param = new ExpressionStateResponse.ExpressionTargetParams();
                // Each key is a parameter object whose name is reported, paired with the value the
                // expression drives it to.
                param.name = expressionParameterAndValue.Key.name;
                param.value = expressionParameterAndValue.Value.TargetValue;
                exprToAdd.parameters[Idx] = param;

                Idx++;
            }

            // Hotkeys using this expression
            if (vtsModel != null && vtsModel.ModelJSON != null && vtsModel.ModelJSON.Hotkeys != null)
            {
                // Collected in a list because the number of matching hotkeys is known only after
                // every entry is checked.
                List<ExpressionStateResponse.UsedInHotkey> hotkeys = new List<ExpressionStateResponse.UsedInHotkey>();
                foreach (HotkeyEntry entry in vtsModel.ModelJSON.Hotkeys)
                {
                    if (entry != null && entry.Hotkey != null)
                    {
                        // A hotkey counts only if its action is an expression action and its File
                        // equals the expression's file name; string.Equals is ordinal and
                        // case-sensitive, so "smile.exp3.json" would not match "Smile.exp3.json".
                        bool hotkeyIsExpression = MiscExtensions.IsExp(entry.Hotkey.Action);
                        bool hotkeyUsesThisExpression = entry.Hotkey.File != null && entry.Hotkey.File.Equals(expressionToAdd.name);
                        if (hotkeyIsExpression && hotkeyUsesThisExpression)
                        {
                            ExpressionStateResponse.UsedInHotkey hotkeyToAdd = new ExpressionStateResponse.UsedInHotkey();
                            hotkeyToAdd.id = entry.Hotkey.HotkeyID;
                            hotkeyToAdd.name = entry.Hotkey.HotkeyName;
                            hotkeys.Add(hotkeyToAdd);
                        }
                    }
                }
                // When details are requested but the model has no ModelJSON or hotkey list,
                // usedInHotkeys is left unset rather than empty.
                exprToAdd.usedInHotkeys = hotkeys.ToArray();
            }

        }

        expressionListToReturn[indexInList] = exprToAdd;
    }

    protected override bool InitializeInternal()
    {
        // Success depends only on finding a HotkeyManager, which addExpressionToList needs for
        // active expressions.
        hotkeyManager = GameObject.FindFirstObjectByType<HotkeyManager>();
        return hotkeyManager != null;
    }

    protected override string GetExecutorRequestName()
    {
        return nameof(ExpressionStateRequest);
    }

    /// <summary>
    /// Called by processor when a model was loaded.
    /// </summary>
    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        // Also read by addExpressionToList for the hotkey search.
        vtsModel = loadedModel;
    }

}
