/*
 * Carries one user interaction with a list entry: its type plus slots for the new toggle, slider,
 * range, text, color or drag value.
 */
using UnityEngine;

public class MultiSelectionRequestUIEntryInteraction
{
    public MultiSelectionRequestUIEntryInteractionType InteractionType;
    public bool NewToggleState;
    public float NewSliderValue;
    public MinMax NewRange;
    public string NewText;

    public Color NewColorValue = Color.white;
    public Color NewItemColor;

    public DragListEntry DragEntry;

    /// <summary>
    /// Sets only InteractionType; NewColorValue stays white and every other field keeps its type's
    /// default.
    /// </summary>
    public static MultiSelectionRequestUIEntryInteraction OfType(MultiSelectionRequestUIEntryInteractionType typeOfInteraction)
    {
        var t = new MultiSelectionRequestUIEntryInteraction();
        t.InteractionType = typeOfInteraction;

        return t;
    }

}
