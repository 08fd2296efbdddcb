using System;
using UnityEngine;

/// <summary>
/// Base of every Executor_* component. VTubeStudioAPI hands each parsed request to Execute on the main thread;
/// the executor finds what it needs on its first request (InitializeInternal) and answers through VTubeStudioAPI.
/// </summary>
public abstract class IAPIRequestExecutor<T> : MonoBehaviour where T : IAPIMessage
{
    protected bool initialized;
    protected VTubeStudioAPI API;

    public void Execute(APIBaseMessage<T> payload)
    {
        try
        {
            if (!initialized)
            {
                API = FindAnyObjectByType<VTubeStudioAPI>();
                initialized = API != null && InitializeInternal();
            }
            if (!initialized)
            {
                VTubeStudioAPI.APIDebugError("Executor for \"" + GetExecutorRequestName() + "\" could not be initialized.");
                VTubeStudioAPI.SendError(payload, ErrorID.InternalServerError, "Request \"" + GetExecutorRequestName() + "\" cannot be processed right now.");
                return;
            }
            ExecuteInternal(payload);
        }
        catch (Exception e)
        {
            VTubeStudioAPI.APIDebugError("Error while executing \"" + GetExecutorRequestName() + "\": " + e);
            VTubeStudioAPI.SendError(payload, ErrorID.InternalServerError, "Internal server error while processing request.");
        }
    }

    protected abstract void ExecuteInternal(APIBaseMessage<T> payload);

    protected abstract bool InitializeInternal();

    protected abstract string GetExecutorRequestName();
}
