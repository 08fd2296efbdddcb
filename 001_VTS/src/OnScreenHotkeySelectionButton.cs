/*
 * Drives how one on-screen hotkey selection button looks from one of three states. SetState stores
 * the state and sets the button's opacity and colour together: both unselected states are dimmed
 * and differ only in colour, while the selected state is nearly opaque. GetState returns the last
 * stored state.
 */
using UnityEngine;
using UnityEngine.UI;
using Colors;

public class OnScreenHotkeySelectionButton : MonoBehaviour
{
    public enum OnScreenHotkeySelectionButtonState
    {
        Deselected,
        NotSelectable,
        Selected
    }

    /// <summary>
    /// Defaults to Deselected, the enum's first member, but no visuals are applied until SetState
    /// is called.
    /// </summary>
    OnScreenHotkeySelectionButtonState currentState;

    public RawImage ButtonImage;
    public CanvasGroup AlphaGroup;

    public int ButtonID;

    /// <summary>
    /// Deselected and NotSelectable share alpha 0.42 and differ only in the image colour; Selected
    /// uses alpha 0.97 with the selectable colour.
    /// </summary>
    public void SetState(OnScreenHotkeySelectionButtonState state)
    {
        currentState = state;
        if(currentState == OnScreenHotkeySelectionButtonState.Deselected)
        {
            AlphaGroup.alpha = 0.42f;
            ButtonImage.color = Colors.Color.OnScreenHotkeySelectionButtonSelectableColor;
        }
        else if(currentState == OnScreenHotkeySelectionButtonState.NotSelectable)
        {
            AlphaGroup.alpha = 0.42f;
            ButtonImage.color = Colors.Color.OnScreenHotkeySelectionButtonNotSelectableColor;
        }
        else if (currentState == OnScreenHotkeySelectionButtonState.Selected)
        {
            AlphaGroup.alpha = 0.97f;
            ButtonImage.color = Colors.Color.OnScreenHotkeySelectionButtonSelectableColor;
        }
    }

    public OnScreenHotkeySelectionButtonState GetState()
    {
        return currentState;
    }
}
