/*
 * Keeps the one text-widget layout that matches a requested type. InitializeTextWidgetType makes
 * its selection only once: it shows each listed layout of that type, destroys the GameObjects of
 * every other non-null entry, and caches the result. The load and unload overrides only log.
 */
using System.Collections.Generic;
using UnityEngine;

public class SimpleTextWidget : IVTSWidgetMainScript
{
    #region Private Variables
    private const string LOG_TAG = "[SimpleTextWidget]";
    #endregion

    public RectTransform WidgetMainTransformForResizing;
    public List<ISimpleTextWidgetType> TextWidgetUIs;

    #region Private Vars
    private bool isInitialized = false;
    ISimpleTextWidgetType SelectedWidgetType = null;
    #endregion

    #region Functions
    /// <summary>
    /// Later calls return the cached choice whatever type they pass, since the other layouts are
    /// gone. If several entries match, all are shown and the last one is returned. If none match,
    /// null is returned and cached.
    /// </summary>
    public ISimpleTextWidgetType InitializeTextWidgetType(SimpleTextWidgetTypes type)
    {
        if (isInitialized)
            return SelectedWidgetType;

        isInitialized = true;

        ISimpleTextWidgetType toReturn = null;
        
        foreach (ISimpleTextWidgetType widgetUI in TextWidgetUIs)
        {
            if(widgetUI != null)
            {
                if(widgetUI.GetTextWidgetType() == type)
                {
                    toReturn = widgetUI;
                    toReturn.SetVisible(true);
                }
                else
                {
                    Destroy(widgetUI.GetGameObject());
                }
            }
        }

        SelectedWidgetType = toReturn;
        return toReturn;
    }
    #endregion

    #region Overrides
    public override void WidgetLoadStarted(VTSWidgetStartOptions startOptions)
    {
        Debug.Log($"{LOG_TAG} Loading text widget.");
    }
    public override void WidgetUnloadStarted()
    {
        Debug.Log($"{LOG_TAG} Unloading text widget.");
    }
    public override void WidgetFadedOutWillDeleteWidgetNow()
    {

    }
    #endregion
}
