/*
 * Holds a prompt's answer, timeout flag, elapsed time and source request.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class YesNoImageResult
{
    public YesNoResult Result;
    public YesNoImageRequest OriginalRequest;
    public bool HadTimeout;
    public float TimeTaken;
}
