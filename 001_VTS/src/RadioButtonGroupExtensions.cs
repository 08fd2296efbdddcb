using Lean.Gui;
using UnityEngine;

/// <summary>
/// Toggles are looked up fresh on every call, so IDs always match the current child order.
/// </summary>
public static class RadioButtonGroupExtensions
{
    /// <summary>
    /// Activates the Radio Button in this group with the given ID. 
    /// Groups are composed of Lean Toggles, and each toggle represents a Radio Button.
    /// </summary>
    /// <param name="group">The GameObject that contains the radio button. The script will look for all the radio buttons as children of this one.</param>
    /// <param name="activateButtonId">The activate button identifier.</param>
    public static void ActivateRadioButtonChild(this GameObject group, int activateButtonId)
    {
        if (group != null)
        {
            // Without includeInactive, only toggles on active objects are returned, in hierarchy
            // order and including the group object itself, so IDs count active toggles only.
            var buttons = group.GetComponentsInChildren<LeanToggle>();
            // An ID at or beyond the toggle count falls back to the last toggle found.
            if (buttons.Length > activateButtonId)
            {
                buttons[activateButtonId].On = true;
            }
            else
            {
                Debug.LogError($"Could not set ID \"{activateButtonId}\" for radio button group \"{group.name}\". " +
                    $"Will set maximum (\"{buttons.Length - 1}\") instead.");
                if (buttons.Length > 0)
                {
                    buttons[buttons.Length - 1].On = true;
                }
            }
        }
        else
        {
            Debug.LogError("Tried to activate radio button in null group.");
        }
    }

    /// <summary>
    /// Sets LeanToggle.On to false for all LeanToggles in group and all sub-GameObjects.
    /// </summary>
    /// <param name="group">The GameObject that contains the radio buttons.</param>
    public static void DeactivateAllRadioButtonChildren(this GameObject group)
    {
        // Toggles on inactive objects are not returned and keep their current state.
        LeanToggle[] buttons = group.GetComponentsInChildren<LeanToggle>();
        foreach (var button in buttons)
        {
            button.On = false;
        }
    }
}
