using System;
using UnityEngine;

//This keeps track of how often a value is changing.
//To use, you should call Update() once per main-thread tick and check the value of AccelerationSmoothed to see how large the change was.
//Currently, this is incorrectly the FIRST DERIVITIVE of a function, as opposed to the SECOND, but it's close enough for the uses we have.
//There is also some filtering methods to make the results more useful. Namely smoothing
[Serializable]
public class ValueAccelerationTracker {
    bool initialized = false;
    const float DEFAULT_SMOOTHING = 0.2f;
    float ValueT;           //Function output at current time
    float ValueTMinusOne;   //Function output at prev time
    float T;                //Current time
    float TMinusOne;        //Prev time

    public float Acceleration;          //this is "acceleration"
    public float AccelerationSmoothed;  //this is "acceleration", smoothed.

    //Smoothing
    float smoothingAmount = DEFAULT_SMOOTHING;
    FadeFloat fadeAcceleration = new FadeFloat(DEFAULT_SMOOTHING, 0);

    /// <summary>
    /// Smoothing is clamped to [0, 100000]; 0 makes Update return the raw rate instead of the
    /// smoothed one.
    /// </summary>
    public ValueAccelerationTracker(float smoothing) {
        SetSmoothing(smoothing);
    }

    //Sets smoothing
    public void SetSmoothing(float newSmoothing) {
        // SmoothTime is set on the existing fader, so changing smoothing keeps its current value
        // instead of restarting from 0.
        fadeAcceleration.SmoothTime = MathExtensions.ClampBetween(newSmoothing, 0, 100000);
        smoothingAmount = fadeAcceleration.SmoothTime;
    }

    //ValueTracker update, call this once per tick
    public float Update(float currentValue, float currentTime) {
        //If this is the first frime, initial all our vars and return.
        if (initialized == false) {
            ValueT          = currentValue;
            ValueTMinusOne  = currentValue;
            T               = currentTime;
            TMinusOne       = currentTime;

            initialized = true;
            return 0;
        }
        else {
            //Grab the new vals
            T       = currentTime;
            ValueT  = currentValue;

            //Calc deltas
            float deltaTime = T - TMinusOne;
            float deltaValue = ValueT - ValueTMinusOne;

            //Find accel, but avoid divide by zero
            Acceleration = deltaTime == 0 ? 0 : deltaValue / deltaTime;

            //Smooth the acceleration, if applicable
            fadeAcceleration.Target = Acceleration;
            // The fader is advanced once per call, so smoothing speed depends on how often Update
            // is called.
            fadeAcceleration.Update();
            AccelerationSmoothed = fadeAcceleration.Value;

            //Incriment prev values
            TMinusOne       = T;
            ValueTMinusOne  = ValueT;

            //Return properly smoothed value
            if (smoothingAmount == 0) {
                return Acceleration;
            }
            else {
                return AccelerationSmoothed;
            }
        }
    }
}
