/*
 * Reports itself as the Controller text widget type, returns its own GameObject and shows or hides
 * itself through a CanvasGroup; the ten SimpleTextWidgetSection references it exposes are not
 * written by this class.
 */
using TMPro;
using UnityEngine;

public class SimpleTextWidget_Controller : ISimpleTextWidgetType
{
    public CanvasGroup VisibilityCanvas;

    public SimpleTextWidgetSection Section_Info;
    public SimpleTextWidgetSection Section_Sticks;

    public SimpleTextWidgetSection Section_DPad;
    public SimpleTextWidgetSection Section_FaceButtons;

    public SimpleTextWidgetSection Section_ShoulderButtons;
    public SimpleTextWidgetSection Section_Triggers;

    public SimpleTextWidgetSection Section_OptionButtons;

    public SimpleTextWidgetSection Section_ExtraValues;
    public SimpleTextWidgetSection Section_FingerPositions;
    public SimpleTextWidgetSection Section_DualSense;


    public override GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public override void SetVisible(bool shouldBeVisible)
    {
        if (VisibilityCanvas != null)
        {
            // Only alpha changes; interactable and blocksRaycasts stay as they were, and with no
            // CanvasGroup assigned nothing happens.
            VisibilityCanvas.alpha = shouldBeVisible ? 1 : 0;
        }
    }

    public override SimpleTextWidgetTypes GetTextWidgetType()
    {
        return SimpleTextWidgetTypes.Controller;
    }
}
