/*
 * Contract for a component that reports its text-widget type, toggles its visibility and exposes
 * its GameObject.
 */
using UnityEngine;

public abstract class ISimpleTextWidgetType : MonoBehaviour
{
    public abstract SimpleTextWidgetTypes GetTextWidgetType();
    public abstract void SetVisible(bool shouldBeVisible);
    public abstract GameObject GetGameObject();
}
