/*
 * Drives a draggable slider. While it is grabbed, Update reads the handle position into an integer
 * value through LeanSliderExtensions, derives a 0 to 1 fraction and raises events. When dragging
 * ends, the value is written to ConfigManager under the storage ID. Initialize must run before
 * Start, which rejects an unset name, ID, range or range type and otherwise loads the saved value
 * 4.5 seconds later. SetValueManual sets a value from code, going through the config when saving
 * is on.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Lean;
using TMPro;
using VTS.Core;

namespace VTS
{
    public class GenericSlider : MonoBehaviour
    {
        /// <summary>
        /// Set from SliderRangeType in Start; when true, the percentage formula treats values as
        /// spanning minus range to plus range.
        /// </summary>
        private bool isSymmetrical = false;
        public SliderType SliderRangeType = SliderType.Unset;
        public int SliderRange = 0;
        /// <summary>
        /// Gates every SliderValueChangedEvent call; SliderDragStateChangedEvent fires regardless
        /// of this flag.
        /// </summary>
        public bool UseSliderDraggingEvent = false;
        private bool draggingSlider = false;

        public TextMeshProUGUI text;
        public TextMeshProUGUI textMin;
        public TextMeshProUGUI textMax;
        public RectTransform slider;
        public RectTransform bar;
        
        /// <summary>
        /// Copied from SliderRange in Start, so it is zero until Start has passed its checks.
        /// </summary>
        private int range;

        [Serializable]
        public class SliderDragStateEvent : UnityEvent<string, bool, int, float> { }


        [Serializable]
        public class SliderDragEvent : UnityEvent<string, int, float> { }

        public SliderDragStateEvent SliderDragStateChangedEvent;
        public SliderDragEvent SliderValueChangedEvent;

        private int value;
        private float percentValue = 0f;
        
        private bool saveToConfig = true;

        private string storageID;
        private string sliderName;

        /// <summary>
        /// Use this to set up the slider to work and return the currently stored value.
        /// </summary>
        /// <param name="nameOfSlider">Display name in the unity callback function</param>
        /// <param name="valueStorageID">ID to store the slider value under</param>
        /// <param name="saveToDisk">Flag if the value should be saved to disk</param>
        /// <param name="allowReinit">Flag if the method can be called multiple time, or only the first time (used at different app stages)</param>
        /// <returns>The stored slider value (or 0 if ConfigManager doesn't have this stored yet)</returns>
        public int Initialize(string nameOfSlider, string valueStorageID, bool saveToDisk = true, bool allowReinit = false)
        {
            saveToConfig = saveToDisk;
            
            // Without allowReinit, only the first non-null name and ID are kept; later calls still
            // update saveToConfig.
            if (allowReinit)
            {
                storageID = valueStorageID;
                sliderName = nameOfSlider;
            }
            else
            {
                if (storageID == null)
                {
                    storageID = valueStorageID;
                }

                if (sliderName == null)
                {
                    sliderName = nameOfSlider;
                }
            }

            // With saving off, no config read happens and the caller gets 0.
            if (!saveToConfig)
            {
                return 0;
            }

            // Reads the ID passed in this call, even when storageID was kept from an earlier call.
            return ConfigManager.GetInt(valueStorageID, 0);
        }

        /// <summary>
        /// Make sure all required values are set. Otherwise log an error. Note: We need to be straight here, or people will forget to set important values in the editor!
        /// </summary>
        void Start()
        {
            // On this early return, range and isSymmetrical keep their defaults and no saved value
            // is scheduled.
            if (storageID == null || sliderName == null || SliderRange == 0 || SliderRangeType.Equals(SliderType.Unset))
            {
                Debug.LogError($"Generic slider on object \"{gameObject.name}\" has invalid setup values. (Name=\"{sliderName}\" ID=\"{storageID}\")");
                return;
            }

            isSymmetrical = SliderRangeType.Equals(SliderType.Symmetrical);
            range = SliderRange;
            
            if (saveToConfig)
            {
                Invoke("SetSavedValue", 4.5f);
            }
        }

        void Update()
        {
            //Note: Update slider if it's being grabbed
            if (draggingSlider)
            {
                // Passes value by ref, so the helper writes the value derived from the handle
                // position straight into it.
                LeanSliderExtensions.UpdateValueBySliderPos(slider, bar, text, ref value, range, isSymmetrical);
                calculatePercentageValue();
                
                if (SliderValueChangedEvent != null && UseSliderDraggingEvent)
                {
                    SliderValueChangedEvent.Invoke(sliderName, value, percentValue);
                }
            }
        }

        public bool IsBeingDragged()
        {
            return draggingSlider;
        }
        
        
        public void SliderDragStarted()
        {
            SliderDragStateChanged(true);
        }

        public void SliderDragEnded()
        {
            SliderDragStateChanged(false);
            // Saving comes after the drag-state events, so listeners see the final value before it
            // is stored.
            SaveCurrentValue();
        }

        private void SliderDragStateChanged(bool newDragState)
        {
            draggingSlider = newDragState;
            calculatePercentageValue();
            
            if (SliderDragStateChangedEvent != null)
            {
                SliderDragStateChangedEvent.Invoke(sliderName, draggingSlider, value, percentValue);
            }
            
            if (SliderValueChangedEvent != null && UseSliderDraggingEvent)
            {
                SliderValueChangedEvent.Invoke(sliderName, value, percentValue);
            }
        }

        public void SetValueManual(int? value = null)
        {
            // With no argument, the slider goes to its middle: 0 when symmetrical, otherwise half
            // the range, e.g. SliderRange 10 gives 5.
            int defaultValue = isSymmetrical ? 0 : (SliderRange / 2);
            int valueToSave = value ?? defaultValue;

            if (saveToConfig)
            {
                // Writes first and then reloads, so the shown value is whatever ConfigManager
                // returns for the ID.
                ConfigManager.SetInt(storageID, valueToSave);
                SetSavedValue();
            }
            else
            {
                SetValue(valueToSave);
            }
        }

        private void SetSavedValue()
        {
            int newValue = ConfigManager.GetInt(storageID, 0);

            LeanSliderExtensions.SetValueTo(slider, bar, text, ref value, newValue, range, isSymmetrical);
            // Overwrites whatever SetValueTo wrote through ref, so value ends as exactly the
            // loaded number.
            value = newValue;

            calculatePercentageValue();
                
            if (SliderValueChangedEvent != null && UseSliderDraggingEvent)
            {
                SliderValueChangedEvent.Invoke(sliderName, value, percentValue);
            }
        }

        private void SetValue(int valueToSave)
        {
            LeanSliderExtensions.SetValueTo(slider, bar, text, ref value, valueToSave, range, isSymmetrical);

            value = valueToSave;

            calculatePercentageValue();
                
            if (SliderValueChangedEvent != null && UseSliderDraggingEvent)
            {
                SliderValueChangedEvent.Invoke(sliderName, value, percentValue);
            }
        }

        private void calculatePercentageValue()
        {
            if (isSymmetrical)
            {
                // Symmetrical example: range 100, value -50 gives 50/200 = 0.25; otherwise value
                // 30 with range 100 gives 0.3.
                percentValue = (value + range) / (float) (2 * range);
            }
            else
            {
                percentValue = value / (float)range;
            }
        }

        private void SaveCurrentValue()
        {
            if (saveToConfig)
            {
                ConfigManager.SetInt(storageID, value);
            }
        }

        public int GetValue()
        {
            return value;
        }

        public float GetPercentage()
        {
            return percentValue;
        }

        public void SetTextMin(string newMinText)
        {
            if (textMin != null)
            {
                textMin.text = newMinText;
            }
        }
        
        public void SetTextMax(string newMaxText)
        {
            if (textMax != null)
            {
                textMax.text = newMaxText;
            }
        }
    }
}
