/*
 * Runs curve fitting on a dedicated background thread and shows the progress of the initial
 * fitting on the main thread. InitializeFitter loads a store into the shared
 * BezierFitterThreadData and opens the progress window. Fit queues a smoothing request, and the
 * thread fits queued entries while the graph area is shown. Update polls progress each frame and
 * closes the window near completion, and OnDestroy stops the thread and joins it.
 */
using burningmime.curves;
using System.Threading;
using UnityEngine;

// note: not using Tasks

public class BezierFitter : MonoBehaviour
{
    public AnimationGraphArea GraphArea;

    /// <summary>
    /// volatile, so the background loop sees the stop request made in OnDestroy.
    /// </summary>
    private volatile bool runFitterThread = true;

    private BezierFitterThreadData fitterThreadData;
    private Thread fitterThread;

    private static ProgressWindow progressWindow;

    private bool initialFittingActive = false;

    void Start()
    {
        BezierSettings.RestrictBeziers = true;

        Debug.Log("[AnimationRecorder] Starting bezier fitter thread.");
        initialFittingActive = false;

        fitterThreadData = new BezierFitterThreadData();

        runFitterThread = true;
        fitterThread = new Thread(fitterThreadLoop);
        fitterThread.Start();

        progressWindow = ProgressWindow.Instance();
    }

    public void InitializeFitter(CubismParamTimeSeriesStore store)
    {
        int paramCount = store.parameterCount;
        Debug.Log("[AnimationRecorder] Initializing bezier fitter for " + paramCount + " parameter" + StringHelper.Plural(paramCount) + ".");
        progressWindow.StartProgressWindow();

        fitterThreadData.LoadDataFromStore(store);
        initialFittingActive = true;
    }
    
    public void Fit(CubismParamTimeSeries dataToFit)
    {
        fitterThreadData.RequestSmoothing(dataToFit);
    }

    private void fitterThreadLoop()
    {
        while(runFitterThread)
        {
            // Nothing is fitted while the graph is hidden; queued requests wait.
            bool areVisible = GraphArea.GetShown();

            if (areVisible)
            {
                // Each pass fits at most one entry before sleeping.
                fitterThreadData.RunAsyncFittingLoop();
            }

            // Sleeps 8 ms between fits during initial fitting, 16 ms when visible and 333 ms when
            // hidden. Once stopping it sleeps 16 ms, so Join returns sooner.
            int loopTime = (areVisible ? (initialFittingActive ? 8 : 16) : (runFitterThread ? 333 : 16));

            Thread.Sleep(loopTime);
        }
    }

    public BezierFitterThreadData GetFitterThreadData()
    {
        return fitterThreadData;
    }

    void Update()
    {
        if (initialFittingActive)
        {
            float fittingProgress = fitterThreadData.GetPercentDoneFitting();
            progressWindow.SetProgress(fittingProgress);

            // Progress reaches 1 once the queue is empty, which can happen before the last popped
            // entry has finished fitting.
            if (fittingProgress >= 0.9999f)
            {
                progressWindow.QuitProgressWindow();
                initialFittingActive = false;
            }
        }
    }

    void OnDestroy()
    {
        Debug.Log("[AnimationRecorder] Shutting down bezier fitter thread.");
        runFitterThread = false;

        if (fitterThread != null)
        {
            // Blocks the main thread until the current sleep and any fit in progress end.
            fitterThread.Join();
        }

        Debug.Log("[AnimationRecorder] Shut down bezier fitter thread.");
    }
}
