/*
 * Singleton that manages at most six image Yes/No prompts on desktop. Ask validates a request,
 * picks the lowest vertical slot no live entry holds, clones the hidden template into EntryHolder
 * and hands the request to the new entry. Entries report back through Remove when they finish.
 * shownEntries tracks the list size and gates new asks. The cancel helpers select entries by
 * session, by group or all at once, and either animate them out or drop them immediately.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ImageYesNo : SingletonMonoBehaviour<ImageYesNo>
{
    /// <summary>
    /// Kept in step with entriesUI.Count: it is incremented in Ask and decremented only when Remove
    /// or StopAsk actually removes an entry.
    /// </summary>
    int shownEntries = 0;
    public GameObject EntryTemplate;
    public GameObject EntryHolder;
    public Texture2D TestTexture;

    List<ImageYesNoUIEntry> entriesUI = new List<ImageYesNoUIEntry>();
    int maxEntries = 6;
    
    void Awake()
    {
        InitializeSingleton(this);
        // The template stays inactive so it never shows; each clone is activated by its own
        // Initialize.
        EntryTemplate.SetActive(false);
    }

    /// <summary>
    /// Asks the user a Yes/No question with a source image to the API.
    /// Request will be canceled if an API session ends.
    /// Due to UI space reasons, not every request can have its own pop-up.
    /// Return false if request is null or invalid.
    /// Return false if not enough free space on the UI.
    /// Returns true if the request has started.
    /// </summary>
    public bool Ask(YesNoImageRequest request)
    {
        if (!PlatformHelper.IsDesktop) 
        {
            return false; // Just in case somehow.
        }

        if (!ReadyToAsk())
        {
            return false;
        }
        else
        {
            if (request == null || !request.IsValid())
            {
                return false;
            }
            else
            {
                // Scans slots 0 to maxEntries−1 and takes the first one that no entry claims. With
                // entries at slots 0 and 2, the new prompt gets slot 1.
                int uiSpot = -1;
                for (int i = 0; i < maxEntries; i++)
                {
                    bool noConflictHere = true;
                    foreach (ImageYesNoUIEntry entry in entriesUI)
                    {
                        if (entry.GetSpotOnUI() == i)
                        {
                            noConflictHere = false;
                            break;
                        }
                    }

                    if (noConflictHere)
                    {
                        uiSpot = i;
                        break;
                    }
                }

                if (uiSpot < 0)
                {
                    // Hold on. We COULD replace but let's not unless needed.
                    return false;
                }

                // The request itself is valid, create a yes/no question
                GameObject newObj = Instantiate(EntryTemplate, EntryHolder.transform);
                ImageYesNoUIEntry newUIEntry = newObj.GetComponent<ImageYesNoUIEntry>();
                // The request keeps a reference to its UI entry. The entry is registered before
                // Initialize positions it by slot.
                request.UIEntry = newUIEntry;
                entriesUI.Add(newUIEntry);
                shownEntries++;
                
                newUIEntry.Initialize(request, uiSpot);
                
                return true;
            }
        }
    }    

    public void CancelActiveFromSession(string sessionID)
    {
        // Iterates over a copy so that entries leaving entriesUI during the loop do not break the
        // enumeration; matching entries cancel with their close animation.
        foreach (ImageYesNoUIEntry e in entriesUI.ToArray())
        {
            if (e != null)
                e.CancelIfStartedDuringSession(sessionID);
        }
    }

    public void Remove(ImageYesNoUIEntry imageYesNoEntry)
    {
        if (imageYesNoEntry != null && entriesUI.Contains(imageYesNoEntry))
        {
            entriesUI.Remove(imageYesNoEntry);
            shownEntries--;
        }
    }

    /// <summary>
    /// Does the same removal as Remove but reports whether the entry was found; it does not close
    /// or destroy the entry.
    /// </summary>
    public bool StopAsk(ImageYesNoUIEntry imageYesNoEntry)
    {
        bool foundAndRemoved = false;
        
        if (imageYesNoEntry != null && entriesUI.Contains(imageYesNoEntry))
        {
            entriesUI.Remove(imageYesNoEntry);
            shownEntries--;
            foundAndRemoved = true;
        }

        return foundAndRemoved;
    }

    /// <summary>
    /// Returns true if not prompting at max capacity.
    /// </summary>
    public bool ReadyToAsk()
    {
        // Based on the counter, not on which slots are free.
        return shownEntries < maxEntries;
    }

    public int MaxPrompts()
    {
        return maxEntries;
    }
    
    
    // Cancels a group of requests immediately.
    // If cancelImmediate is false, will start the close animation.
    public int CancelAnyRequestsOfGroup(string groupID, bool cancelImmediate, bool ignoreGroupCancelAll = false)
    {
        if (entriesUI == null || entriesUI.Count <= 0)
            return 0;

        // If ignoreGroupCancelAll is set, every entry is selected whatever groupID is. Otherwise a
        // null groupID selects nothing and the method returns 0.
        List<ImageYesNoUIEntry> entriesHighlight = new List<ImageYesNoUIEntry>();
        if (ignoreGroupCancelAll)
        {
            foreach (ImageYesNoUIEntry entry in entriesUI)
                entriesHighlight.Add(entry);
        }
        else if (groupID != null)
        {
            foreach (ImageYesNoUIEntry entry in entriesUI)
                if (entry.HasGroupID(groupID))
                    entriesHighlight.Add(entry);
        }

        int foundAndCanceled = 0;
        if (entriesHighlight.Count > 0)
        {
            // Immediate cancels call deleteEntry, which removes the entry from entriesUI, so the
            // loop runs over a separate array. The returned count includes every selected entry.
            foreach (ImageYesNoUIEntry entry in entriesHighlight.ToArray())
            {
                foundAndCanceled++;
                
                if (cancelImmediate)
                    entry.CancelImmediatelyNoAnimation();
                else
                    entry.ClickedCancel();
            }
        }

        return foundAndCanceled;
    }
    
    public bool IsRequestActive(string requestID)
    {
        if (requestID != null)
        {
            foreach (ImageYesNoUIEntry entry in entriesUI)
                if (entry.HasID(requestID))
                    return true;
        }

        return false;
    }
    
    #region Test

    [EditorCools.Button()]
    public void Test1()
    {
        // Editor-only test prompts: the first has no time limit and no frame, and the second has a
        // frame and a visible 7.1 s countdown.
        if (!Application.isEditor || !Application.isPlaying)
            return;
        
        string text = StringHelper.EmphasisNonBold("\"Test Plugin\"") + " wants to load this image as item. Allow?";

        YesNoImageRequest request = new YesNoImageRequest();
        request.CopyAndPrepareTextures(TestTexture);
        request.MainText = text;
        request.SecondaryText = "bbb";
        request.TimeLimit = -1;
        request.ResultCallback = testDone;
        request.HasFrame = false;
        
        Instance().Ask(request);
    }
    
    [EditorCools.Button()]
    public void Test2()
    {
        if (!Application.isEditor || !Application.isPlaying)
            return;
        
        string text = StringHelper.EmphasisNonBold("\"Test Plugin\"") + " wants to load this image as item. Allow?";

        YesNoImageRequest request = new YesNoImageRequest();
        request.CopyAndPrepareTextures(TestTexture);
        request.MainText = text;
        request.SecondaryText = "bbb";
        request.TimeLimit = 7.1f;
        request.ResultCallback = testDone;
        
        request.HasFrame = true;
        request.TimeLimitVisible = true;
        
        Instance().Ask(request);
    }

    void testDone(YesNoImageResult testResult)
    {
        Debug.Log(string.Format("Test done. Result: {0}, took {1} seconds. Timeout: {2}.", testResult.Result, testResult.TimeTaken, testResult.HadTimeout));
    }
    #endregion
}
