/*
 * One entry of the setup sequence: prompt, target action, axis range and release-step countdown.
 */
using Rewired;
using System;

[Serializable]
public class ControllerSetupStepDetails
{
    public int StepCount;
    public ControllerSetupStep Step;
    public string ActionName;
    public AxisRange AxisInfo;
    public float WaitTimeInSecondsForThisStep; 
}
