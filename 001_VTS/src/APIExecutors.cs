/*
 * Gathers one reference per API request type to its executor component in a single MonoBehaviour,
 * so other code can reach any request handler through this one object. The thirty-nine public
 * fields are serialized by Unity, so they can be assigned in the Inspector; nothing in this class
 * fills, checks or calls them.
 */
using UnityEngine;

public class APIExecutors : MonoBehaviour
{
    /// <summary>
    /// Field names follow ExecutorInstance_ plus the executor type name without its Executor_
    /// prefix, a pattern every field here keeps; keep it when adding a request type.
    /// </summary>
    public Executor_APIStateRequest ExecutorInstance_APIStateRequest;
    public Executor_StatisticsRequest ExecutorInstance_StatisticsRequest;
    public Executor_CurrentModelRequest ExecutorInstance_CurrentModelRequest;
    public Executor_AuthenticationTokenRequest ExecutorInstance_AuthenticationTokenRequest;
    public Executor_AuthenticationRequest ExecutorInstance_AuthenticationRequest;
    public Executor_ModelLoadRequest ExecutorInstance_ModelLoadRequest;
    public Executor_AvailableModelsRequest ExecutorInstance_AvailableModelsRequest;
    public Executor_HotkeysInCurrentModelRequest ExecutorInstance_HotkeysInCurrentModelRequest;
    public Executor_HotkeyTriggerRequest ExecutorInstance_HotkeyTriggerRequest;
    public Executor_Live2DParameterListRequest ExecutorInstance_Live2DParameterListRequest;
    public Executor_InputParameterListRequest ExecutorInstance_InputParameterListRequest;
    public Executor_VTSFolderInfoRequest ExecutorInstance_VTSFolderInfoRequest;
    public Executor_ColorTintRequest ExecutorInstance_ColorTintRequest;
    public Executor_ArtMeshListRequest ExecutorInstance_ArtMeshListRequest;
    public Executor_MoveModelRequest ExecutorInstance_MoveModelRequest;
    public Executor_ParameterCreationRequest ExecutorInstance_ParameterCreationRequest;
    public Executor_ParameterDeletionRequest ExecutorInstance_ParameterDeletionRequest;
    public Executor_InjectParameterDataRequest ExecutorInstance_InjectParameterDataRequest;
    public Executor_ParameterValueRequest ExecutorInstance_ParameterValueRequest;
    public Executor_FaceFoundRequest ExecutorInstance_FaceFoundRequest;
    public Executor_SceneColorOverlayInfoRequest ExecutorInstance_SceneColorOverlayInfoRequest;
    public Executor_NDIConfigRequest ExecutorInstance_NDIConfigRequest;
    public Executor_ExpressionStateRequest ExecutorInstance_ExpressionStateRequest;
    public Executor_ExpressionActivationRequest ExecutorInstance_ExpressionActivationRequest;
    public Executor_GetCurrentModelPhysicsRequest ExecutorInstance_GetCurrentModelPhysicsRequest;
    public Executor_SetCurrentModelPhysicsRequest ExecutorInstance_SetCurrentModelPhysicsRequest;
    public Executor_ItemListRequest ExecutorInstance_ItemListRequest;
    public Executor_ItemLoadRequest ExecutorInstance_ItemLoadRequest;
    public Executor_ItemUnloadRequest ExecutorInstance_ItemUnloadRequest;
    public Executor_ItemAnimationControlRequest ExecutorInstance_ItemAnimationControlRequest;
    public Executor_ItemMoveRequest ExecutorInstance_ItemMoveRequest;
    public Executor_EventSubscriptionRequest ExecutorInstance_EventSubscriptionRequest;
    public Executor_ArtMeshSelectionRequest ExecutorInstance_ArtMeshSelectionRequest;
    public Executor_ItemPinRequest ExecutorInstance_ItemPinRequest;
    public Executor_PermissionRequest ExecutorInstance_PermissionRequest;
    public Executor_LoadModelFromURLRequest ExecutorInstance_LoadModelFromURLRequest;
    public Executor_PostProcessingListRequest ExecutorInstance_PostProcessingListRequest;
    public Executor_PostProcessingUpdateRequest ExecutorInstance_PostProcessingUpdateRequest;
    public Executor_ItemSortRequest ExecutorInstance_ItemSortRequest;
}
