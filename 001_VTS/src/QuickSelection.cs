/*
 * Spawns timed yes/no prompts at the mouse position and tracks each live one in a static list.
 * ShowQuickSelection validates the request, refuses IDs already listed, instantiates the prefab
 * and calls its Init. Init registers the prompt through AddRequest_Internal. The prompt removes
 * itself through RemoveRequest_Internal once its done callback has run. The other methods search
 * that list by ID or group to count, slow down or cancel prompts, and the list is shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class QuickSelection : SingletonMonoBehaviour<QuickSelection>
{
    public const string LOG_TAG = "[QuickSelection]";

    /// <summary>
    /// Holds prompts whose done callback has not yet run; every loop below skips null entries.
    /// </summary>
    private static List<QuickSelectionYesNo> activeRequests = new List<QuickSelectionYesNo>();

    public Camera FrontUICamera;
    public RectTransform QuickSelectionContainer;

    public GameObject QuickInputPrefab;

    private CanvasGroup mainCanvasGroup;

    #region Init

    void Awake()
    {
        InitializeSingleton(this);
    }

    void Start()
    {
    }

    public bool ShowQuickSelection(string ID, string group, string question, float showForSeconds, bool showYes, bool showNo, Action<string, string, QuickSelectResult, float, object> doneCallback, object genericObjectCanBeNul)
    {
        // The mouse is converted to the container's local space first, and the new prompt is
        // placed at that point.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(QuickSelectionContainer, Input.mousePosition, FrontUICamera, out Vector2 localPoint);

        if(ID == null) { ID = string.Empty; }
        if(group == null) { group = string.Empty; }
        if(question == null) { question = string.Empty; }
        // Any finite time passes here. Init clamps it to 0.4..60, and a value below -0.001 gives a
        // prompt with no timeout and no bar.
        if(doneCallback == null || float.IsNaN(showForSeconds) == true || float.IsInfinity(showForSeconds) == true)
        {
            Debug.LogError(LOG_TAG + " Failed to start quick selection: callback was null or invalid time.");
            return false;
        }
        // The ID must contain a non-whitespace character and be at most 10000 characters long.
        if(ID == null || StringHelper.IsNullOrEmptyOrWhitespace(ID) == true || ID.Length <= 0 || ID.Length > 10000)
        {
            Debug.LogError(LOG_TAG + " Failed to start quick selection: request ID is invalid.");
            return false;
        }
        // Only listed prompts count, so an ID can be reused once the earlier prompt's callback has
        // run, even while that prompt is still fading out.
        if(RequestWithIDActive(ID) == true)
        {
            Debug.LogError(LOG_TAG + " Failed to start quick selection: request with the given ID \"" + ID + "\" is already active.");
            return false;
        }

        GameObject qGO = Instantiate(QuickInputPrefab, QuickSelectionContainer);
        RectTransform qRT = qGO.GetComponent<RectTransform>();
        QuickSelectionYesNo currentQuickSelection = qGO.GetComponent<QuickSelectionYesNo>();
        // Init runs before positioning and activation, and it adds the prompt to activeRequests.
        currentQuickSelection.Init(ID, group, question, showForSeconds, showYes, showNo, doneCallback, genericObjectCanBeNul);
        qRT.anchoredPosition = localPoint;
        qRT.gameObject.SetActive(true);

        if(group == null || StringHelper.IsNullOrEmptyOrWhitespace(group) == true)
        {
            Debug.Log(LOG_TAG + " Started quick selection with ID \"" + ID + "\".");
        }
        else
        {
            Debug.Log(LOG_TAG + " Started quick selection with ID \"" + ID + "\" and group \"" + group + "\".");
        }

        return true;
    }

    #endregion

    #region Active Requests

    public void AddRequest_Internal(QuickSelectionYesNo request)
    {
        List<QuickSelectionYesNo> info = activeRequests;
        if(info == null) { return; }

        info.AddIfNotNull(request);
    }
    public void RemoveRequest_Internal(QuickSelectionYesNo request)
    {
        List<QuickSelectionYesNo> info = activeRequests;
        if(info == null) { return; }

        info.RemoveIfContained(request, true);
    }

    public void SlowDownRequestWithID(string requestID)
    {
        // Slows every matching prompt, but each call lowers its time scale only once. Called every
        // frame, the net drop is 1.6 × deltaTime per frame until the scale stops at 0.21.
        foreach(QuickSelectionYesNo req in activeRequests)
        {
            if(req != null && StringHelper.EQ(req.GetID(), requestID) == true)
            {
                req.SlowDown();
            }
        }
    }

    public bool RequestWithIDActive(string requestID)
    {
        if(requestID == null) { requestID = string.Empty; }
        foreach(QuickSelectionYesNo req in activeRequests)
        {
            if(req != null && StringHelper.EQ(req.GetID(), requestID) == true)
            {
                return true;
            }
        }

        return false;
    }

    public int RequestsActiveCount()
    {
        int count = 0;

        foreach(QuickSelectionYesNo reqInfo in activeRequests)
        {
            // Counts entries still ongoing, meaning not answered, timed out or cancelled.
            if(reqInfo != null && reqInfo.GetIsOngoing() == true)
            {
                count += 1;
            }
        }

        return count;
    }
    public int RequestsWithGroupActiveCount(string groupID)
    {
        // Blank groups return 0, because Init stores ungrouped prompts with an empty group and
        // they would otherwise all match.
        if(groupID == null || StringHelper.IsNullOrEmptyOrWhitespace(groupID) == true) { return 0; }

        int count = 0;

        foreach(QuickSelectionYesNo reqInfo in activeRequests)
        {
            if(reqInfo != null && reqInfo.GetIsOngoing() == true && reqInfo.GetGroup() != null && StringHelper.EQ(reqInfo.GetGroup(), groupID) == true)
            {
                count += 1;
            }
        }

        return count;
    }

    public bool CancelIfARequestHasThisID(string cancelThisID)
    {
        if(cancelThisID == null) { cancelThisID = string.Empty; }

        foreach(QuickSelectionYesNo reqInfo in activeRequests)
        {
            // The loop returns right after a cancel, because cancelling removes the entry from the
            // list being iterated.
            if(reqInfo != null && reqInfo.GetIsOngoing() == true && reqInfo.CancelIfID(cancelThisID) == true)
            {
                return true;
            }
        }

        return false;
    }
    public int CancelAllRequestsWithThisGroup(string cancelAllOfThisGroup)
    {
        if(cancelAllOfThisGroup == null || StringHelper.IsNullOrEmptyOrWhitespace(cancelAllOfThisGroup) == true) { return 0; }

        int count = 0;

        // Iterates a copy because each cancel removes its prompt from activeRequests during the
        // loop.
        foreach(QuickSelectionYesNo reqInfo in activeRequests.ToList())
        {
            if(reqInfo != null && reqInfo.GetIsOngoing() == true && reqInfo.CancelIfGroup(cancelAllOfThisGroup) == true)
            {
                count += 1;
            }
        }

        return count;
    }

    public int CancelAll()
    {
        int count = 0;

        foreach(QuickSelectionYesNo reqInfo in activeRequests.ToList())
        {
            // Each cancelled prompt gets a Canceled callback, and the return value counts them.
            if(reqInfo != null && reqInfo.GetIsOngoing() == true && reqInfo.Cancel() == true)
            {
                count += 1;
            }
        }

        return count;
    }

    #endregion
}
