/*
 * Shares fitting work between the main thread and the fitter thread through a concurrent map from
 * parameter name to entry and a concurrent stack of names waiting to be fitted. The main thread
 * loads entries and pushes requests, the fitter thread pops names and fits them, and the main
 * thread reads finished splines and progress. The stack is last-in first-out, so the newest
 * request is fitted first.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using burningmime.curves;

public class BezierFitterThreadData
{
    // data access dictionary, used by both the threaded bezier fitter and main Unity thread
    private ConcurrentDictionary<string, BezierFitterThreadDataEntry> dataEntries = 
        new ConcurrentDictionary<string, BezierFitterThreadDataEntry>();

    // calculation priority queue, used by both the threaded bezier fitter and main Unity thread
    private ConcurrentStack<string> calculationPriorityStack = new ConcurrentStack<string>();

    public BezierFitterThreadData() { }

    public void LoadDataFromStore(CubismParamTimeSeriesStore storeToLoad)
    {
        dataEntries.Clear();
        calculationPriorityStack.Clear();

        foreach (CubismParamTimeSeries entryToLoad in storeToLoad.parameters)
        {
            // Entries are keyed by parameter name, so with duplicate names only the first series
            // gets one.
            dataEntries.TryAdd(entryToLoad.paramName, new BezierFitterThreadDataEntry(entryToLoad));
        }
    }

    public void RequestSmoothing(CubismParamTimeSeries timeSeries)
    {
        string identifier = timeSeries.paramName;
        float smoothing = timeSeries.smoothingFactor;

        BezierFitterThreadDataEntry entry;

        if (!dataEntries.TryGetValue(identifier, out entry))
        {
            return;
        }

        entry.IsActiveSmoothingFactor(smoothing);

        // Nothing is queued when a spline for this factor is already cached, and the entry's
        // active factor changes only when work is queued.
        if (!entry.HasSmoothingFactor(smoothing))
        {
            // add calculation request with highest priority
            entry.SetActiveSmoothingFactor(smoothing);
            // A name can be pushed several times; RunAsyncFittingLoop drops the extra copies once
            // the entry has no work left.
            calculationPriorityStack.Push(identifier);
        }
    }

    public Spline RequestSpline(CubismParamTimeSeries timeSeries)
    {
        if (timeSeries != null)
        {
            BezierFitterThreadDataEntry entry;

            if (dataEntries.TryGetValue(timeSeries.paramName, out entry))
            {
                // May return a spline for a different factor while the requested one is still
                // being fitted.
                return entry.TryGetWithSmoothingFactor(timeSeries.smoothingFactor);
            }
        }

        return null;
    }

    public bool RunAsyncFittingLoop()
    {
        // Pops until it finds an entry whose active factor is not fitted yet, fits that one and
        // returns true. Names with nothing to do are discarded on the way.
        while(!calculationPriorityStack.IsEmpty)
        {
            string identifier;
            BezierFitterThreadDataEntry entry;

            if (calculationPriorityStack.TryPop(out identifier) && dataEntries.TryGetValue(identifier, out entry) && entry.HasWorkToDo())
            {
                entry.Fit();
                return true;
            }
        }

        return false;
    }

    public bool DoneFitting()
    {
        return calculationPriorityStack.IsEmpty;
    }

    public int GetQueuedEntryCount()
    {
        return calculationPriorityStack.Count;
    }

    public float GetPercentDoneFitting()
    {
        // An empty queue counts as done, even while the last popped entry is still fitting.
        if (DoneFitting() || dataEntries == null || dataEntries.IsEmpty)
        {
            return 1f;
        }

        int queuedEntries = calculationPriorityStack.Count;
        int totalEntries = dataEntries.Count.ClampBetween(1, int.MaxValue);
        // E.g. 40 entries with 10 names queued gives 0.75. Duplicate names can make queued exceed
        // total, and the clamp then yields 0.
        int relevantConsumedEntryCount = (totalEntries - queuedEntries).ClampBetween(0, totalEntries);

        return ((float)relevantConsumedEntryCount / (float)totalEntries);
    }
}
