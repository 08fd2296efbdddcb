/*
 * Validates a plugin's request to open the ArtMesh selection window and hands it to the selector
 * component, together with a callback that later sends the result. ExecuteInternal sends an error
 * to the session if no model is loaded, any window is open, a listed ArtMesh ID is missing from
 * the model, the list exceeds 2048 entries or an ID exceeds 128 characters. Otherwise it builds
 * the localized explanation text, which sanitized override text can replace, and packs everything
 * into APIArtMeshSelectionRequestData. The model reference comes from ModelLoaded.
 */
using System.Collections.Generic;

using UnityEngine;
using Lean.Gui;
using Live2D.Cubism.Core;

public class Executor_ArtMeshSelectionRequest : IAPIRequestExecutor<ArtMeshSelectionRequest>
{
    public ArtMeshDataAdder ArtMeshSelector;
    private VTubeStudioModel vtsModel = null;
    private int ARTMESH_ID_MAX_COUNT = 2048;
    private int ARTMESH_ID_LEN_LIMIT = 128;

    protected override void ExecuteInternal(APIBaseMessage<ArtMeshSelectionRequest> payload)
    {
        // Clamps the requested count into -1..65536, so 100000 becomes 65536 and -5 becomes -1.
        // Only values above zero add the count sentence to the text.
        int requestedCount = MathExtensions.ClampBetween(payload.data.requestedArtMeshCount, -1, 65536);
        string[] initialOn = payload.data.activeArtMeshes;

        if (vtsModel == null)
        {
            string noModelLoadedMessage = "Could not show ArtMesh selection window because no model is currently loaded.";
            VTubeStudioAPI.APIDebugError(noModelLoadedMessage);
            VTubeStudioAPI.SendError<ArtMeshSelectionRequest>(payload, ErrorID.ArtMeshSelectionRequestNoModelLoaded, noModelLoadedMessage);
            return;
        }

        if (!LeanWindow.NoWindowActive(LeanWindowType.Any))
        {
            string noWindowOpenMessage = "Could not show ArtMesh selection window because other windows are currently open.";
            VTubeStudioAPI.APIDebugError(noWindowOpenMessage);
            VTubeStudioAPI.SendError<ArtMeshSelectionRequest>(payload, ErrorID.ArtMeshSelectionRequestOtherWindowsOpen, noWindowOpenMessage);
            return;
        }


        // A missing list is treated as empty, so every later check and the selector receive a
        // non-null array.
        if(initialOn == null)
        {
            initialOn = new string[0];
        }

        // Make sure the ArtMeshes exist in this model:
        string nonExistingArtMeshID = checkAllArtMeshesAvailable(initialOn, vtsModel);
        if (nonExistingArtMeshID != null)
        {
            string idError = "One or more of the ArtMesh IDs you provided are not present in current model: " + nonExistingArtMeshID;
            VTubeStudioAPI.SendError<ArtMeshSelectionRequest>(payload, ErrorID.ArtMeshSelectionRequestModelDoesNotHaveArtMesh, idError);
            return;
        }

        // Check valid request:
        if (initialOn.Length > ARTMESH_ID_MAX_COUNT)
        {
            string artMeshError = string.Format("Provided ArtMesh list is too long. Cannot be longer than {0} ArtMeshes.", ARTMESH_ID_MAX_COUNT);
            VTubeStudioAPI.SendError<ArtMeshSelectionRequest>(payload, ErrorID.ArtMeshSelectionRequestArtMeshIDListError, artMeshError);
            return;
        }
        // Null entries pass this check; a null ID is skipped, never rejected.
        foreach (string s in initialOn)
        {
            if (s != null && s.Length > ARTMESH_ID_LEN_LIMIT)
            {
                string artMeshLenError = string.Format("One if the provided ArtMesh IDs is too long ({0} characters, limit is {1}).", s.Length, ARTMESH_ID_LEN_LIMIT);
                VTubeStudioAPI.SendError<ArtMeshSelectionRequest>(payload, ErrorID.ArtMeshSelectionRequestArtMeshIDListError, artMeshLenError);
                return;
            }
        }

        string listText = string.Format(L.GetString("artm_fa_custom_api_expl_1"), payload.sessionAuthInfo.pluginName);
        string requestedCountAdd = string.Format(L.GetString("artm_fa_custom_api_expl_2"), requestedCount);

        if(requestedCount > 0)
        {
            listText = listText + " " + requestedCountAdd;
        }
        string listHelp = listText;

        // Override text is used only when it has non-whitespace content and a length from 4 to
        // 1023 characters; otherwise the localized default stays.
        if (payload.data.textOverride != null &&
            !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.textOverride) &&
            payload.data.textOverride.Length < 1024 &&
            payload.data.textOverride.Length > 3)
        {
            listText = StringHelper.SanitizeTMPInputFromAPI(payload.data.textOverride);
        }

        // Same rule as for the text override. The help defaults to the final list text, which
        // includes the count sentence when one was added.
        if (payload.data.helpOverride != null &&
            !StringHelper.IsNullOrEmptyOrWhitespace(payload.data.helpOverride) &&
            payload.data.helpOverride.Length < 1024 &&
            payload.data.helpOverride.Length > 3)
        {
            listHelp = StringHelper.SanitizeTMPInputFromAPI(payload.data.helpOverride);
        }

        // Callback Delegate
        System.Action<bool, string[], string[]> OnChoiceDone = (bool success, string[] artMeshActive, string[] artMeshInactive) =>
        {
            APIBaseMessage<ArtMeshSelectionResponse> response =
            VTubeStudioAPI.GetBasicResponse<ArtMeshSelectionResponse>(payload.websocketSessionID,
                                                                      payload.requestID,
                                                                      APIMessageType.ArtMeshSelectionResponse);

            response.data = new ArtMeshSelectionResponse();
            response.data.success = success;
            response.data.activeArtMeshes = artMeshActive;
            response.data.inactiveArtMeshes = artMeshInactive;

            VTubeStudioAPI.sendToSession(response);
        };

        Executor_ArtMeshSelectionRequest.APIArtMeshSelectionRequestData requestData = new Executor_ArtMeshSelectionRequest.APIArtMeshSelectionRequestData();
        requestData.RequestedCount = requestedCount;
        requestData.InitialOnArtMeshes = initialOn;
        requestData.ListText = listText;
        requestData.ListHelp = listHelp;
        requestData.ResponseDelegate = OnChoiceDone;

        ArtMeshSelector.ArtMeshRequest(requestData);
    }

    /// <summary>
    /// Everything the selector needs to show the window and report back; ResponseDelegate receives
    /// success plus the active and inactive ID lists.
    /// </summary>
    public struct APIArtMeshSelectionRequestData
    {
        public int RequestedCount;
        public string[] InitialOnArtMeshes;
        public string ListText;
        public string ListHelp;
        public System.Action<bool, string[], string[]> ResponseDelegate;
    }

    /// <summary>
    /// Returns the first requested ID, exactly as given, whose trimmed lower-case form matches no
    /// drawable ID of the model, or null when all match. The comparison ignores case and
    /// surrounding whitespace, so " Face " matches "face". Null entries are skipped, and a missing
    /// model, missing drawables or an empty list count as all present.
    /// </summary>
    private string checkAllArtMeshesAvailable(string[] activeArtMeshes, VTubeStudioModel vtsModel)
    {
        if(vtsModel == null || vtsModel.Live2DModel == null || vtsModel.Live2DModel.Drawables == null || activeArtMeshes == null || activeArtMeshes.Length == 0)
        {
            return null;
        }

        List<string> artMeshIDs = new List<string>();
        foreach (CubismDrawable d in vtsModel.Live2DModel.Drawables)
        {
            string a = StringHelper.TrimAndLower(d.Id);
            artMeshIDs.Add(a);
        }

        foreach(string m in activeArtMeshes)
        {
            if(m != null)
            {
                string a = StringHelper.TrimAndLower(m);
                if (!artMeshIDs.Contains(a))
                {
                    return m;
                }
            }
        }

        return null;
    }

    protected override bool InitializeInternal()
    {
        // Initialization depends only on the selector being assigned, since ExecuteInternal passes
        // every accepted request to it.
        return (ArtMeshSelector != null);
    }

    protected override string GetExecutorRequestName()
    {
        return APIMessageType.ArtMeshSelectionRequest;
    }

    public void ModelLoaded(VTubeStudioModel loadedModel)
    {
        vtsModel = loadedModel;
    }
}
