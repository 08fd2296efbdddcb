/*
 * Drives each Live2D parameter of one model through the priorities default, idle, tracking,
 * expression and animation. Hash sets record which parameters tracking, the idle animation,
 * expressions and one-shot animations currently drive; the loaders below replace or rebuild these
 * sets. Every frame, Update turns the sets into active flags and picks each parameter's highest
 * active priority. ExecuteStateStep then moves the priority weights toward that choice and
 * computes Value as the weighted sum of the targets. Initialize must run first, because it creates
 * the states and sets the model used by the other methods.
 */
using System.Collections.Generic;
using Live2D.Cubism.Core;
using System;
using System.Linq;
using Cubism = Live2D.Cubism.Core;
using UnityEngine.Events;
using Live2D.Cubism.Framework;
using UnityEngine;
using UnityEngine.Serialization;


public class ModelParamStateController : MonoBehaviour
{
    private VTubeStudioModel vtsModel;
    /// <summary>
    /// ParamStates is walked every frame. ParamStateDictionary holds the same objects keyed by
    /// parameter, and its indexer throws for a parameter that is not in the model.
    /// </summary>
    public List<ModelParamState> ParamStates = new List<ModelParamState>();
    public Dictionary<CubismParameter, ModelParamState> ParamStateDictionary = new Dictionary<CubismParameter, ModelParamState>();
    public Dictionary<CubismPart, ModelPartState> cubismPartStates = new Dictionary<CubismPart, ModelPartState>();
    /// <summary>
    /// Together these four sets decide which priorities are active for each parameter.
    /// </summary>
    public HashSet<CubismParameter> ParamsInTracking = new HashSet<CubismParameter>();
    public HashSet<CubismParameter> ParamsInIdleAnimation = new HashSet<CubismParameter>();
    public HashSet<CubismParameter> ParamsInAnimation = new HashSet<CubismParameter>();
    public HashSet<CubismParameter> ParamsInExpression = new HashSet<CubismParameter>();
        
    /// <summary>
    /// Integer copies of the ParameterPriority values, used as indices into each state's Active,
    /// Weight and Targets lists.
    /// </summary>
    public struct IntPrio {
        public static readonly int prio_0_default = (int) ParameterPriority.Default;
        public static readonly int prio_1_idle = (int) ParameterPriority.Idle;
        public static readonly int prio_2_tracking = (int) ParameterPriority.Tracking;
        public static readonly int prio_3_expression = (int) ParameterPriority.Expression;
        public static readonly int prio_4_animation = (int) ParameterPriority.Animation;
    }
    
    private ConfigTab_VTSModel modelConfigTab;

    public void Initialize(VTubeStudioModel vtsModel, CubismModel live2DModel)
    {
        this.vtsModel = vtsModel;
            
        modelConfigTab = GameObject.FindFirstObjectByType<ConfigTab_VTSModel>();
        // Keeps ParamsInTracking in step with parameter settings changed in the config tab;
        // OnDestroy removes the listener again.
        modelConfigTab.currentModelConfigUpdatedEvent.AddListener(ModelConfigWasUpdated);

        foreach (CubismParameter cubismParameter in live2DModel.Parameters)
        {
            // Define a new mode param state
            ModelParamState paramState = new ModelParamState();
            paramState.Name = cubismParameter.Id;
            paramState.Parameter = cubismParameter;
            // First param is the default state, where no input is given to the parameter, and it has a target value of its Default Value 
            paramState.Weight[IntPrio.prio_0_default] = 1;
            paramState.Targets[IntPrio.prio_0_default] = cubismParameter.DefaultValue;
            paramState.Active[IntPrio.prio_0_default] = true;
            paramState.Value = cubismParameter.DefaultValue;
            // Tracking params start at their default value until tracking says otherwise
            paramState.Targets[IntPrio.prio_2_tracking] = (cubismParameter.DefaultValue);
            ParamStates.Add(paramState);
            ParamStateDictionary.Add(cubismParameter, paramState);
        }
        foreach (CubismPart cubismPart in live2DModel.Parts)
        {
            // Opacity 1 and target -1. A negative target makes FadePartOpacities leave the part
            // alone until a target of zero or more is set.
            cubismPartStates.Add(cubismPart, new ModelPartState(1, -1, 0));
        }
        
        // Fills ParamsInTracking at once instead of waiting for the first config change.
        ModelConfigWasUpdated();
    }

    void OnDestroy() {
        modelConfigTab.currentModelConfigUpdatedEvent.RemoveListener(ModelConfigWasUpdated);
    }

    void Update()
    {
        ProfileNVTX.Start("ModelParamStateController_Update");
        
        // Update Part Opacities
        FadePartOpacities();
        
        foreach (ModelParamState paramState in ParamStates)
        {
            CubismParameter cubismParam = paramState.Parameter;
            
            // Default is forced active every frame, so UpdateActiveState always finds an active
            // priority and Priority is always set.
            paramState.Active[IntPrio.prio_0_default] = true;
            paramState.Active[IntPrio.prio_1_idle] = ParamsInIdleAnimation.Contains(cubismParam);
            paramState.Active[IntPrio.prio_2_tracking] = ParamsInTracking.Contains(cubismParam);
            paramState.Active[IntPrio.prio_3_expression] = ParamsInExpression.Contains(cubismParam);
            paramState.Active[IntPrio.prio_4_animation] = ParamsInAnimation.Contains(cubismParam);

            // UpdateActiveState scans from the top index downward, so the highest active index
            // wins. A parameter in both ParamsInTracking and ParamsInExpression resolves to the
            // higher of prio_2_tracking and prio_3_expression.
            paramState.UpdateActiveState();
        }
        
        ProfileNVTX.Stop();
    }
    
    private void FadePartOpacities()
    {
        // Update Part Opacities
        foreach (KeyValuePair<CubismPart, ModelPartState> cubismPartKVP in cubismPartStates)
        {
            CubismPart cubismPart = cubismPartKVP.Key;
            ModelPartState modelPartState = cubismPartKVP.Value;

            if (modelPartState.targetValue >= 0)
            {
                // SmoothDamp uses a 0.16 s smoothing time. fadeVelocity is stored on the part
                // state so the motion carries over between frames, and Opacity is written every
                // frame while a target is set.
                modelPartState.currentValue = Mathf.SmoothDamp(modelPartState.currentValue, modelPartState.targetValue,
                    ref modelPartState.fadeVelocity, 0.16f);
                cubismPart.Opacity = modelPartState.currentValue;
            }
        }
    }
    
    
    public void ModelConfigWasUpdated()
    {
        ParamsInTracking.Clear();
        // Only settings whose OutputLive2D names a parameter in NamedParams are added; unknown
        // names are skipped.
        foreach (ParameterSetting parameterSetting in vtsModel.ModelJSON.ParameterSettings)
        {
            if (vtsModel.NamedParams.TryGetValue(parameterSetting.OutputLive2D, out CubismParameter param))
            {
                ParamsInTracking.Add(param);
            }
        }
    }
    
    public void NewAnimationLoaded(Live2DAnimation newAnimation, Live2DAnimationType animationType, Live2DAnimation activeAnimation = null)
    {
        switch (animationType)
        {
            case Live2DAnimationType.IdleAnimation:
                // An idle animation only replaces the set of active parameters; fade times stay as
                // they were.
                ParamsInIdleAnimation = AnimationTools.GetAllParams(newAnimation, vtsModel);
                break;
            case Live2DAnimationType.OneShotAnimation:
                ParamsInAnimation = AnimationTools.GetAllParams(newAnimation, vtsModel);
                // Each parameter of the new one-shot animation fades at that animation's
                // fadeSpeed.
                ParamsInAnimation.ToList().ForEach(param =>
                {
                    ParamStateDictionary[param].FadeTime = newAnimation.fadeSpeed;
                });
                if (activeAnimation != null)
                {
                    // Parameters of the animation being replaced also get the new fadeSpeed, so
                    // outgoing and incoming motion fade at the same rate.
                    AnimationTools.GetAllParams(activeAnimation, vtsModel).ToList().ForEach(param =>
                    {
                        ParamStateDictionary[param].FadeTime = newAnimation.fadeSpeed;
                    });
                }
                break;
        }
    }
    public void HoldAnimation(Live2DAnimation heldAnimation)
    {
        ParamsInAnimation = AnimationTools.GetAllParams(heldAnimation, vtsModel);
        // Parameters in ParamsInTracking are removed, so a held animation does not take them over
        // from tracking.
        ParamsInAnimation.RemoveWhere(cubismParameter => isFaceTrackingOutput(cubismParameter));
    }

    private bool isFaceTrackingOutput(CubismParameter cubismParameter)
    {
        return ParamsInTracking.Contains(cubismParameter);
    }

    public void ExpressionsUpdated()
    {
        ParamsInExpression = vtsModel.ExpressionMixer.GetRegularParametersInExpression();
    }
    public void NewExpressionAdded(Live2DExpression newExpression)
    {
        // Every parameter key in the expression data takes the expression's fadeSpeed.
        newExpression.expressionData.Keys.ToList().ForEach(paramInExpression => { 
            ParamStateDictionary[paramInExpression].FadeTime = newExpression.fadeSpeed;
        });
    }
    
    
    

    /// <summary>
    /// Uses the Priority last chosen by Update for each parameter.
    /// </summary>
    public void ExecuteStateStep()
    {
        foreach (ModelParamState paramState in ParamStates)
        {
            //reset the output
            paramState.Value = 0;
            
            //actual limit
            float adjustedFadeTime = (paramState.FadeTime - 0.08f).ClampBetween(0.01f, 1000);
            
            // For example, FadeTime 0.5 becomes 0.42 after the offset. At 60 fps, deltaTime is
            // about 0.0167, so weightChange is about 0.04 per step and a weight goes from 0 to 1
            // in about 25 steps.
            float weightChange = 1f / adjustedFadeTime * Time.deltaTime;
            
            // Value adds weight times target over all priorities, using the weights from before
            // this step. For example, default weight 0.6 with target 0 and tracking weight 0.4
            // with target 1 give Value 0.4.
            for (int prio = 0; prio < ModelParamState.MaxPrio; prio++)
            {
                //store lastWeight, so that we can lerp towards it
                float lastWeight = paramState.Weight[prio];
                
                //clear target state and set to max if this is the target state
                int addValue = prio == (int)paramState.Priority ? 1 : -1;
                
                //clamps to [0, 1]
                float clampToUnitInterval = Mathf.Clamp01(lastWeight + (weightChange * addValue));
                // The chosen priority's weight rises and every other weight falls by the same
                // amount, each clamped to [0, 1].
                paramState.Weight[prio] = clampToUnitInterval;
                
                //take the previous weight to let the param_value parameter fade
                paramState.Value += lastWeight * paramState.Targets[prio];
            }
        }
    }
}
