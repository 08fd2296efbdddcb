/*
 * Runs Live2D physics for one model, either on Unity's main thread in each LateUpdate or on a
 * background thread paced to 30, 60 or 120 evaluations per second. Awake links the rig to this
 * controller, initializes it and starts the background thread, which idles while multithreading is
 * off; SetPhysicsFPSSetting switches between the two modes. In both modes FPS samples go into a
 * concurrent queue, which a timed Invoke loop averages and logs during a measurement window. The
 * thread stops when a volatile flag is cleared: on destroy, on quit, when the main model's loader
 * starts a new load, or on request for items.
 */
using Live2D.Cubism.Core;
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

namespace Live2D.Cubism.Framework.Physics
{
    /// <summary>
    /// Component that handles Live2D MOC physics.
    /// </summary>
    [CubismMoveOnReimportCopyComponentsOnly]
    public class CubismPhysicsController
        : MonoBehaviour, ICubismUpdatable
    {
        /// <summary>
        /// Counts the averages logged in the current measurement window, from 1 up to measurements.
        /// </summary>
        private int currentMesasurement = 0;
        private const int measurements = 5;
        /// <summary>
        /// Seconds between two averaging passes, and also the delay before the first one.
        /// </summary>
        private const int measurementTimeSeconds = 3;

        [SerializeField]
        private int physicsTargetFPS = 60;
        /// <summary>
        /// Measures the milliseconds since the last threaded evaluation and is restarted after each
        /// one.
        /// </summary>
        private volatile Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Filled by the physics thread in threaded mode or by OnLateUpdate otherwise, and drained
        /// on the main thread, so it must stay a concurrent collection.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<float> measuredFPSValues = new System.Collections.Concurrent.ConcurrentQueue<float>();

        private VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption currentFPSSetting;

        private VTubeStudioModel vtsModel;

        private Thread physicsThread;
        /// <summary>
        /// The thread loop keeps running only while this is true, so it must be set before the
        /// thread starts and cleared to make it exit.
        /// </summary>
        private volatile bool physicsControllerInitialized = false; // Thread is not running initially.
        /// <summary>
        /// Read by the physics thread on every pass, so a change takes effect on its next loop
        /// without a restart.
        /// </summary>
        [SerializeField]
        private volatile bool useMultithreadedPhysics = false;
        /// <summary>
        /// Makes the first averaging pass of a window throw its result away.
        /// </summary>
        private volatile bool initialFPSCapture = false;

        public AnimationWindowLive2DParameterOverride paramOverride;
        /// <summary>
        /// FPS_SAME_AS_GAME keeps evaluation in LateUpdate; the other options turn on the thread
        /// and set its rate. Every call restarts the FPS measurement window.
        /// </summary>
        public void SetPhysicsFPSSetting(VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption FPSSetting) 
        {
            bool isSameAsGame = (FPSSetting == VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_SAME_AS_GAME);

            currentFPSSetting = FPSSetting;

            if (isSameAsGame)
            {
                useMultithreadedPhysics = false;
            }
            else 
            {
                useMultithreadedPhysics = true;
                switch (FPSSetting) 
                {
                    case VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_SAME_AS_GAME: break;

                    case VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_30:
                        physicsTargetFPS = 30;
                        break;
                    case VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_60:
                        physicsTargetFPS = 60;
                        break;
                    case VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption.FPS_120:
                        physicsTargetFPS = 120;
                        break;
                }
            }            

            startPhysicsFPSMeasurement();
        }

        public VTubeStudioPhysicsConfig.Live2DPhysicsFPSOption GetPhysicsFPSSetting() 
        {
            return currentFPSSetting;
        }

        /// <summary>
        /// Empties old samples and reschedules the passes. With 3-second intervals and 5
        /// measurements, passes run at 3, 6, 9, 12, 15 and 18 s, the first is discarded, and the
        /// stop at 5*3+4 = 19 s comes after the fifth logged average.
        /// </summary>
        private void startPhysicsFPSMeasurement() 
        {
            while (!measuredFPSValues.IsEmpty) 
            {
                measuredFPSValues.TryDequeue(out float result);
            }

            // Measuring only happens on objects that have a VTubeStudioModel, and cancelling first
            // stops an earlier window from running alongside this one.
            if (gameObject.GetComponent<VTubeStudioModel>() != null) 
            {
                CancelInvoke("capturePhysicsFramerate");
                CancelInvoke("stopCapturingPhysicsFramerate");

                InvokeRepeating("capturePhysicsFramerate", measurementTimeSeconds, measurementTimeSeconds);
                Invoke("stopCapturingPhysicsFramerate", (measurements * measurementTimeSeconds) + 4);

                currentMesasurement = 0;
                currentlyCapturingPhysicsFramerate = true;
                initialFPSCapture = true;
            }
        }

        private void stopCapturingPhysicsFramerate() 
        {
            currentlyCapturingPhysicsFramerate = false;
            CancelInvoke("capturePhysicsFramerate");
        }

        /// <summary>
        /// Averages every sample queued since the last pass, e.g. samples 59, 60 and 61 give 60.
        /// </summary>
        private void capturePhysicsFramerate() 
        {
            float sum = 0;
            int   samples = 0;
            while (!measuredFPSValues.IsEmpty) 
            {
                measuredFPSValues.TryDequeue(out float result);
                sum += result;
                samples++;
            }
            float averageFPS = sum / (float)samples;
            if (initialFPSCapture)
            {
                initialFPSCapture = false;
                return;
            }
            else
                averageFPS += 0.01f;

            currentMesasurement++;
            UnityEngine.Debug.Log("[Live2DPhysics] Measured average physics FPS for model \"" + gameObject.name + "\"" + " (" + currentMesasurement + "/" + measurements + "): " + averageFPS.ToString("0.000"));
        }

        /// <summary>
        /// Uses Time.fixedDeltaTime instead of the frame delta when CubismPhysics.UseFixedDeltaTime
        /// is set. The rig is skipped while an animation-window override says it is driving
        /// physics.
        /// </summary>
        public void OnLateUpdate() {
            float deltaTime = Time.deltaTime;
            if (CubismPhysics.UseFixedDeltaTime) 
                deltaTime = Time.fixedDeltaTime;

            if (paramOverride == null || !paramOverride.PhysicsOverrideActive())
                Rig.EvaluateLateUpdate(deltaTime, useMultithreadedPhysics);

            if (currentlyCapturingPhysicsFramerate) 
            {
                // In threaded mode samples come from runPhysicsUpdateAtConstantFPS instead, so the
                // game frame rate is only recorded when it is also the physics rate.
                if (!useMultithreadedPhysics)
                    measuredFPSValues.Enqueue(1f / Time.deltaTime);
            }
        }

        /// <summary>
        /// Rig.
        /// </summary>
        public CubismPhysicsRig Rig
        {
            get { return _rig; }
            set { _rig = value; }
        }
        [SerializeField] private CubismPhysicsRig        _rig;




        /// <summary>
        /// Associated <see cref="CubismParameter"/>s.
        /// </summary>
        public CubismParameter[] Parameters { get; private set; }




        /// <summary>
        /// Whether or not <see cref="CubismUpdateController"/> exists on the same GameObject.
        /// </summary>
        [HideInInspector]
        public bool HasUpdateController { get; set; }




        /// <summary>
        /// <see cref="ICubismUpdatable.ExecutionOrder"/>
        /// </summary>
        public Int32 ExecutionOrder
        {
            get { return CubismUpdateExecutionOrder.CubismPhysicsController; }
        }




        /// <summary>
        /// Whether or not the <see cref="ICubismUpdatable"/> be updated on edit.
        /// Examples include <see cref="CubismParameter"/> and MOC3 itself.
        /// </summary>
        public Boolean NeedsUpdateOnEditing
        {
            get { return false; }
        }




        /// <summary>
        /// Initializes instance.
        /// </summary>
        public void Initialize(CubismPhysicsRig rig)
        {
            // Assigns the rig before running the same setup that Unity's Awake does.
            Rig = rig;
            Awake();
        }

        [SerializeField]
        private volatile bool currentlyCapturingPhysicsFramerate = false;
        /// <summary>
        /// Requires Rig to be set; gives every sub-rig the same tracker.
        /// </summary>
        public void SetMovementTracker(ItemMovementTracker tracker) 
        {
            for (int i = 0; i < Rig.SubRigs.Length; i++) 
            {
                Rig.SubRigs[i].MovementTracker = tracker;
            }
        }

        /// <summary>
        /// The model kept here is also what OnUnloadingModel checks to decide whether to stop the
        /// thread.
        /// </summary>
        public void SetVTubeStudioModel(VTubeStudioModel model) 
        {
            this.vtsModel = model;
            for (int i = 0; i < Rig.SubRigs.Length; i++) {
                Rig.SubRigs[i].VTSModel = model;
            }
        }

        /// <summary>
        /// Called by Unity. Searches associated <see cref="CubismParameter"/>s.
        /// </summary>
        public void Awake()
        {
            // Without a rig nothing is linked and no physics thread is started.
            if (Rig == null)
            {
                return;
            }

            // Back-references are set before Rig.Initialize so the rig and its sub-rigs can reach
            // the controller and each other during initialization.
            Rig.Controller       = this;

            for (int i = 0; i < Rig.SubRigs.Length; ++i)
            {
                Rig.SubRigs[i].Rig       = Rig;
            }

            Parameters           = this.FindCubismModel().Parameters;
            
            Rig.Initialize();


            
            physicsControllerInitialized = true;

            // On quit the thread is joined so it is not evaluating while the application shuts
            // down.
            Application.wantsToQuit += stopPhysicsThreadAndJoin;

            VTubeStudioModelLoader modelLoader = GameObject.FindFirstObjectByType<VTubeStudioModelLoader>();
            modelLoader.modelLoadStarted.AddListener(OnUnloadingModel);

            physicsThread = new Thread(PhysicsThreadLoop);
            physicsThread.Start();

            startPhysicsFPSMeasurement();
        }

        public void OnDestroy() 
        {
            stopPhysicsThread();
        }

        /// <summary>
        /// Only a main model stops its thread here, and without joining, so the main thread does
        /// not wait for the loop to end.
        /// </summary>
        public void OnUnloadingModel(ModelDefinitionJSON modelThatWasUnloaded) 
        {
            if (vtsModel != null) 
            {
                if (vtsModel.ModelType == VTubeStudioModelType.MainModel)
                    stopPhysicsThread(joinThread: false);
            }
        }

        public void StopPhysicsForLive2DItem() 
        {
            stopPhysicsThread(joinThread: false);
        }

        private bool stopPhysicsThreadAndJoin() 
        {
            return stopPhysicsThread(joinThread: true);
        }

        /// <summary>
        /// Clearing the flag makes the loop exit after its current sleep or evaluation; joining
        /// then blocks until it has. Any exception is swallowed, and true is always returned so
        /// Application.wantsToQuit lets the quit proceed.
        /// </summary>
        private bool stopPhysicsThread(bool joinThread = true) 
        {
            try
            {
                if (GameObject.FindFirstObjectByType<VTubeStudioModelLoader>() != null) // If the loader got destroyed, this causes an error. The actual quit may take a while, and the loader could be destroyed by then. So we'll just bunch it up in a try-catch.
                    GameObject.FindFirstObjectByType<VTubeStudioModelLoader>().modelLoadStarted.RemoveListener(OnUnloadingModel);

                if (physicsThread != null) 
                {
                    UnityEngine.Debug.Log("[Live2DPhysics] Stopping Live2D physics thread (\"" + gameObject.name + "\").");

                    physicsControllerInitialized = false; // Stop this thread before unloading.
                    if (joinThread)
                        physicsThread.Join();

                    physicsThread = null;
                }
            }
            catch
            {
            }

            return true;
        }

        /// <summary>
        /// Runs on the physics thread. Evaluates physics at the target FPS
        /// while multithreaded physics is enabled.
        /// </summary>
        private void PhysicsThreadLoop()
        {
            stopwatch.Start();

            while (physicsControllerInitialized)
            {
                if (useMultithreadedPhysics)
                {
                    // At 60 FPS the frame time is 16.667 ms: the thread sleeps (int)16.667 - 1 =
                    // 15 ms, then spins with Sleep(0) until the stopwatch passes 16.667 ms. At 120
                    // FPS it sleeps 7 ms, and at 30 FPS 32 ms.
                    float desiredFrametime = (1000f / (float)physicsTargetFPS);

                    Thread.Sleep((int)desiredFrametime - 1); // -1 because we measure the time it takes to execute physics, too. :)

                    bool keepRunning = true;
                    int rounds = 0;
                    do
                    {
                        rounds++;
                        double currentTime = stopwatch.Elapsed.TotalMilliseconds;
                        if (currentTime > desiredFrametime)
                        {
                            // The elapsed milliseconds, not the target frame time, are passed as
                            // the step, so a late wake-up gives a longer physics step.
                            runPhysicsUpdateAtConstantFPS(rounds, currentTime - desiredFrametime, (float)currentTime);

                            // Restarting right after evaluation makes the next elapsed time count
                            // from the end of this one.
                            stopwatch.Stop();
                            stopwatch.Reset();
                            stopwatch.Start();

                            keepRunning = false;
                        }

                        Thread.Sleep(0);

                        if (!keepRunning) 
                            break;
                    }
                    while (physicsControllerInitialized);
                }
                else 
                {
                    // While multithreading is off the thread only polls the flags, four times a
                    // second.
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// The step arrives in milliseconds. For example, 16.9 ms gives a sample of 1000/16.9 ≈
        /// 59.17 FPS and a Rig.Evaluate step of 0.0169 s.
        /// </summary>
        private void runPhysicsUpdateAtConstantFPS(int rounds, double millisecondsTooLate, float physicsThreadDeltaTime) {
            if (currentlyCapturingPhysicsFramerate) 
            {
                measuredFPSValues.Enqueue(1000f / physicsThreadDeltaTime);
            }

            float deltaTime = physicsThreadDeltaTime / 1000f;

            Rig.Evaluate(deltaTime);
        }

        /// <summary>
        /// Called by Unity. Initializes <see cref="HasUpdateController"/>.
        /// </summary>
        public void Start()
        {
            // Checked once at Start, so adding or removing an update controller later is not
            // noticed.
            HasUpdateController = (GetComponent<CubismUpdateController>() != null);
        }

        /// <summary>
        /// Called by Unity. Updates Live2D physics.
        /// </summary>
        private void LateUpdate()
        {
            ProfileNVTX.Start("CubismPhysicsController_LateUpdate");
            // When a CubismUpdateController is present, OnLateUpdate is not called from here,
            // which stops physics from being evaluated twice in one frame.
            if (!HasUpdateController)
            {
                OnLateUpdate();
            }
            ProfileNVTX.Stop();
        }
    }
}
