/*
 * Adapts an Action<float> to IProgress<float> and forwards only values strictly above the last
 * forwarded one: reports of 0.2, 0.1, 0.2 and 0.5 forward only 0.2 and 0.5. A first report of 0,
 * or any report while the callback is null, is dropped.
 */
using System;
using Steamworks.Data;
using UnityEngine;

public class WorkshopProgressCallbackClass : IProgress<float>
{
    private float lastProgressValue;
    
    private Action<float> progressCallback;

    public WorkshopProgressCallbackClass(Action<float> progressCallback)
    {
        this.progressCallback = progressCallback;
    }

    public void Report(float value)
    {
        if ((value > lastProgressValue) && (progressCallback != null))
        {
            lastProgressValue = value;
            progressCallback(value);
        }
    }

    public float GetCurrentProgress()
    {
        return lastProgressValue;
    }
}
