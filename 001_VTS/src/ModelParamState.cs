using System.Collections.Generic;
using Live2D.Cubism.Core;
using System;
using System.Linq;
using UnityEngine;
using Cubism = Live2D.Cubism;

[Serializable]
// Defines the animation state of a parameter, also has Weight and Target values that are used to determining what the parameters value should be 
public class ModelParamState
{
    /// <summary>
    /// One slot per ParameterPriority value, assuming the enum values run 0..max without gaps.
    /// </summary>
    public static readonly int MaxPrio = Enum.GetValues(typeof(ParameterPriority)).Cast<int>().Max() + 1;
    public string Name;
    public CubismParameter Parameter;
    public ParameterPriority Priority;
    /// <summary>
    /// Five slots each; the lists below must be at least MaxPrio long or indexing by priority
    /// throws.
    /// </summary>
    public List<bool> Active = new List<bool>{false, false, false, false, false};
    public List<float> Weight = new List<float>(MaxPrio){0, 0, 0, 0, 0};
    public List<float> Targets = new List<float>(MaxPrio) { 0, 0, 0, 0, 0 };
    
    // How long it takes for this parameter to fade in or out of animation
    public float FadeTime = 0.5f;
    
    public float Value;
    public void UpdateActiveState()
    {
        // Highest active priority wins; if none is active, Priority keeps its previous value.
        for (int prio = MaxPrio - 1; prio >= 0; prio--)
        {
            if (Active[prio])
            {
                Priority = (ParameterPriority) prio;
                return;
            }
        }
    }
}
