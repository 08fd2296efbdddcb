/*
 * Launches and supervises an external face-tracking executable on Windows, and only when RTX is
 * supported. A start builds command-line arguments from clamped camera settings, 53 calibration
 * values and stored config, then launches the process with redirected output and adds it to a
 * reusable job. The process's output events run on other threads and append to a shared buffer
 * under a lock; each frame, Update drains that buffer into the Unity log and the startup log list,
 * then polls for exit to keep the running flag and the tracker status current. A check scheduled
 * for ten seconds after start scans the collected lines and shows an error window, and
 * quitTrackerProcess clears all of this state again. The preview-window toggle, the stored setting
 * and the tracker are kept in step, with a short debounce between user and tracker changes.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text;

using UnityEngine;
using Debug = UnityEngine.Debug;

using OpenSee;

using Lean.Gui;
using InfoWindowNamespace;

public class MXStarter : SingletonMonoBehaviour<MXStarter>
{
	// Windows only fields
	private const int STARTUP_TRACK_TIME_SECS = 10;
	/// <summary>
	/// Reference to the watched tracker process; null when none is watched, set back to null by
	/// checkExited once the process exits and by quitTrackerProcess.
	/// </summary>
	private Process trackerProcess;
	/// <summary>
	/// Shared between the process's output event handlers and the main thread; a new instance is
	/// created for each launch.
	/// </summary>
	private StringBuilder trackerOutputStringBuilder;
	private readonly object trackerOutputLock = new object();
	private static MXParamFinetuning finetuningButton;
	private bool trackerRunning = false;
	private bool allowToggleShowTrackerWindow = true;
	private bool showWindowWhenStarting = false;
	/// <summary>
	/// Created on the first successful start and reused; each later live process handle is added to
	/// it until quitTrackerProcess disposes it.
	/// </summary>
	private Job trackerJob;
	private bool usingLegacyDSHOW;
	/// <summary>
	/// Localized prefix for every startup error message; it stays empty when Start returns early on
	/// unsupported hardware.
	/// </summary>
	private string errorString = string.Empty;
	private bool hasShownStartupWarning = false;
	private bool hasShownNVIDIABroadcastCameraWarning = false;

	private int currentCameraID = -1;
	/// <summary>
	/// -1 means no exit has been recorded; it is reset on each start and on quit, and the value
	/// -100000 gets special handling in several methods.
	/// </summary>
	private int lastTrackerExitCode = -1;

	// Facial tracker interface
	public MXTracker tracker;

	// Toggle to show or hide the tracker preview window
	public LeanToggle		ShowTrackerPreviewToggle;
	public GameObject		ShowTrackerPreviewToggleClickBlocker;

	// List of logs (Windows only for now)
	public List<string> StartupLogs;

	// Activate a faster, non-conformist OpenCl path if available
	public bool useOpenCL;

	// Activate fine tuning button
	public GameObject ConfigButton;
	public WebcamTrackingConfigItem WebcamConfigItem;

	// On awakening, register the singleton instance
	void Awake()
	{
		SingletonMonoBehaviour<MXStarter>.InitializeSingleton(this);
	}

	// On startup, load the stored settings and prepare the tracker UI.
	void Start()
	{
		hideConfigButton();

		// Without RTX support Start stops here, so the finetuning button and the error prefix are
		// never set; Update and the public entry points make the same check and return early.
		if (!PlatformHelper.SupportsRTX) return;

		finetuningButton = SingletonMonoBehaviour<MXParamFinetuning>.Instance();

		useOpenCL = false;

		errorString =
		StringHelper.SizePercent(
			StringHelper.EmphasisNonBold(
				L.GetString("error_general_rm")), 120) + "\n\n"
				+ L.GetString("error_tracker_start_fail") + "\n\n";

		// Get stored value for toggle
		showWindowWhenStarting = ConfigManager.GetBool(ConfigManager.C_SHOW_MX_IMAGE, true);
		// The blocker only becomes active during the 0.333 s debounce after a toggle change, so it
		// starts inactive.
		ShowTrackerPreviewToggleClickBlocker.SetActive(false);
		if(ShowTrackerPreviewToggle.On != showWindowWhenStarting)
			ShowTrackerPreviewToggle.On = showWindowWhenStarting;

		// One second after Start this disables the whole GameObject on non-Windows platforms,
		// which also stops Update from running.
		Invoke(nameof(deactivateIfNotWindows), 1);

		Invoke(nameof(TriggerFirewall), 1.8f);
	}

	private void deactivateIfNotWindows()
	{
		if (!PlatformHelper.IsWindows)
			gameObject.SetActive(false);
	}

	// On update, check if the tracker has closed
	public void Update()
	{
		if (!PlatformHelper.SupportsRTX) return;

		if (PlatformHelper.IsWindows)
		{
			if (trackerProcess != null)
			{
				// Output is drained before the exit check, so lines buffered by this frame are
				// logged before checkExited drops the process reference; later lines stay in the
				// buffer until the next launch replaces it.
				checkOutput();
				checkExited();
			}
			else
			{
				trackerRunning = false;
			}
		}
		else // Linux
		{
			trackerRunning = false;
		}
	}

	private void checkExited()
	{
		if (trackerProcess != null)
		{
			if (trackerProcess.HasExited)
			{
				Debug.Log(string.Format("{0} Tracker has exited with code {1}.", MXConfig.TAG, trackerProcess.ExitCode));

				// Pre-read exit code because it is not available
				// outside this thread.
				lastTrackerExitCode = trackerProcess.ExitCode;
				// Exit code -100000 leaves the tracker status unchanged; every other exit code
				// marks the tracker as stopped.
				if (lastTrackerExitCode != -100000) // ignore this exitcode
					tracker.SetTrackerStatus(false);
				trackerRunning = false;
				trackerProcess = null;
			}
			else
			{
				trackerRunning = true;
			}
		}
		else
		{
			trackerRunning = false;
		}
	}


	/// <summary>
	/// Launches the executable with only the firewall-trigger flag, using the same process fields
	/// as a real start, so afterwards Update watches and logs it like any tracker. It returns true
	/// only if the process has already exited right after Start; early returns and a still-running
	/// process give false. No startup error check is scheduled here.
	/// </summary>
	public bool TriggerFirewall()
	{
		if (!PlatformHelper.SupportsRTX)
		{
			return false;
		}

		if (!PlatformHelper.IsWindows)
		{
			Debug.LogError(MXConfig.TAG + " This tracker only works on Windows.");
			return false;
		}

		string trackerBasePath = getTrackerBasePath();
		string trackerExePath = getTrackerExePath();

		// Quitting also stops the receiver thread and clears StartupLogs and the last exit code.
		if (trackerProcess != null)
			quitTrackerProcess();

		if (!File.Exists(trackerExePath))
		{
			Debug.Log(MXConfig.TAG + " NVIDIA Broadcast tracker executable was not found at expected path: \"" + trackerExePath + "\".");
			return false;
		}

		List<string> trackerArguments = new List<string>();

		trackerArguments.Add(MXArguments.BuildArgument("--trigger_firewall", 	true	));

		string comboArguments = ArgumentHelper.EscapeArguments(trackerArguments.ToArray());

		Debug.Log(MXConfig.TAG + " Triggering firewall popup for NVIDIA Broadcast tracker. Arguments: \"" + comboArguments + "\".");

		ProcessStartInfo trackerStartInfo = new ProcessStartInfo();
		trackerStartInfo.CreateNoWindow = true;
		trackerStartInfo.RedirectStandardOutput = true;
		trackerStartInfo.RedirectStandardInput = true;
		trackerStartInfo.RedirectStandardError = true;
		trackerStartInfo.UseShellExecute = false;
		trackerStartInfo.FileName = trackerExePath;
		trackerStartInfo.WorkingDirectory = trackerBasePath;
		trackerStartInfo.Arguments = comboArguments;
		trackerOutputStringBuilder = new StringBuilder();
		trackerProcess = new Process();
		trackerProcess.StartInfo = trackerStartInfo;
		trackerProcess.EnableRaisingEvents = true;
		// Each callback delivers one line without its newline, so the newline is re-added for
		// checkOutput to split on. A null line at end of stream appends nothing and only leaves an
		// empty entry, which the split drops.
		trackerProcess.OutputDataReceived += new DataReceivedEventHandler
		(
			delegate (object sender, DataReceivedEventArgs e)
			{
				lock (trackerOutputLock)
				{
					trackerOutputStringBuilder.Append(e.Data);
					trackerOutputStringBuilder.Append("\n");
				}
			}
		);
		trackerProcess.ErrorDataReceived += new DataReceivedEventHandler
		(
			delegate (object sender, DataReceivedEventArgs e)
			{
				lock (trackerOutputLock)
				{
					trackerOutputStringBuilder.Append(e.Data);
					trackerOutputStringBuilder.Append("\n");
				}
			}
		);

		StartupLogs = new List<string>();

		trackerProcess.Start();
		// Asynchronous reading can only begin on a live process.
		if (!trackerProcess.HasExited)
		{
			trackerProcess.BeginOutputReadLine();
			trackerProcess.BeginErrorReadLine();
		}
		return trackerProcess.HasExited;
    }

	/// <summary>
	/// Returns true when the tracker exited immediately after launch; false means it is still
	/// running or was never launched because of an early return.
	/// </summary>
	public bool StartTrackerWithArguments(int cameraID, int capabilityID, int resX, int resY, int fpsMax, bool legacy)
	{
		if (!PlatformHelper.SupportsRTX)
		{
			return false;
		}

		checkForV3FaceModelAndShowOrHideFinetuningButton();

		// Clears the exit code from a previous run so the checks below only see this launch.
		lastTrackerExitCode = -1;
		// The unclamped value goes to --cam_fps, while fpsMax is clamped, capped and passed as
		// --fps_limit.
		int fpsMaxCam = fpsMax;
		usingLegacyDSHOW = legacy;

		// The status is cleared before the platform check, so it reads false even when the method
		// bails out.
		tracker.SetTrackerStatus(false);

		if (!PlatformHelper.IsWindows)
		{
			Debug.LogError(MXConfig.TAG + " This tracker only works on Windows.");
			return false;
		}


		// The minimum frame rate shares the value of the startup timeout constant, 10.
		int MINIMUM_FPS_SUPPORTED = STARTUP_TRACK_TIME_SECS;

		// Clamp
		cameraID = MathExtensions.ClampBetween(cameraID, 0, 1024);
		resX = MathExtensions.ClampBetween(resX, 64, 3840);
		resY = MathExtensions.ClampBetween(resY, 64, 3840);
		// For example, a requested 5 fps becomes 10 and a requested 240 becomes 120.
		fpsMax = MathExtensions.ClampBetween(fpsMax, MINIMUM_FPS_SUPPORTED, 120);

		// Store
		currentCameraID = cameraID;

		string trackerBasePath = getTrackerBasePath();
		string trackerExePath = getTrackerExePath();

		if (trackerProcess != null)
			quitTrackerProcess();

		if (!File.Exists(trackerExePath))
		{
			Debug.LogError(MXConfig.TAG + " MXTracker executable was not found at expected path: \"" + trackerExePath + "\".");
			return false;
		}

		// The tracker does not support webcam framerates greater than what the webcam tracking config limit is set to.
		// Cameras may pretend to support a higher frame rate while not meeting the minimum framerate requested.
		// The MXTracker will always do a second pass to determine a suitable framerate that works for tracking to avoid freezes.
		int fpsLimit = ConfigManager.GetInt(ConfigManager.C_WEBCAM_FPS_LIMIT, 60);
		// With a limit of 60, a clamped 120 becomes 60; with a limit of 5, a clamped 30 becomes
		// Math.Max(5, 10) = 10.
		if (fpsMax > fpsLimit)
			fpsMax = Math.Max(fpsLimit, MINIMUM_FPS_SUPPORTED);

		List<float> blendshapeValues = tracker.GetBlendshapeCalibrationData();
		string blendshapeCalibration = "";

		// Joins the first 53 calibration values with semicolons and no trailing separator. The
		// list must hold at least 53 entries, or indexing throws.
		for( int i = 0; i < 53; i++)
		{
			blendshapeCalibration += blendshapeValues[i].ToString() + (i == 52 ? "" : ";" );
		}

		// The same file goes to both --face_model and --render_model, and the same selection picks
		// the v2 tracker folder in getTrackerBasePath.
		string faceModelFile = WebcamConfigItem.NewV3MaxineTrackerSelected() ? "face_model3.nvf" : "face_model2.nvf";

		List<string> trackerArguments = new List<string>
		{
			MXArguments.BuildArgument("--show", showWindowWhenStarting),
			MXArguments.BuildArgument("--landmarks", true),
			MXArguments.BuildArgument("--model_path", 	"."+@"\"+"models"),
			MXArguments.BuildArgument("--cam_res", 		MXArguments.ResolutionString(resX,resY)	),
			MXArguments.BuildArgument("--expr_mode", 	2),
			MXArguments.BuildArgument("--camera", 		cameraID),
			MXArguments.BuildArgument("--camera_cap", 	capabilityID),
			MXArguments.BuildArgument("--cam_fps", 		fpsMaxCam),
			MXArguments.BuildArgument("--fps_limit", 	fpsMax),
			MXArguments.BuildArgument("--use_opencl", 	useOpenCL),
			MXArguments.BuildArgument("--cam_api", 		usingLegacyDSHOW ? 1 : 0),
			MXArguments.BuildArgument("--pose_mode", 	2),
			MXArguments.BuildArgument("--face_model", 	faceModelFile),
			MXArguments.BuildArgument("--render_model", faceModelFile),
			MXArguments.BuildArgument("--filter", 		55),
			MXArguments.BuildArgument("--expr_calibration", 	blendshapeCalibration)

		};

		string comboArguments = ArgumentHelper.EscapeArguments(trackerArguments.ToArray());

		Debug.Log(MXConfig.TAG + " Starting tracker with arguments: \"" + comboArguments + "\".");

		string usedWebcamName = ConfigManager.GetString(ConfigManager.C_WEBCAM_NAME);
		Debug.Log(MXConfig.TAG + " Used webcam: \"" + (usedWebcamName == null ? "NULL" : usedWebcamName) + "\".");

		ProcessStartInfo trackerStartInfo = new ProcessStartInfo();
		trackerStartInfo.CreateNoWindow = true;
		trackerStartInfo.RedirectStandardOutput = true;
		trackerStartInfo.RedirectStandardInput = true;
		trackerStartInfo.RedirectStandardError = true;
		trackerStartInfo.UseShellExecute = false;
		trackerStartInfo.FileName = trackerExePath;
		trackerStartInfo.WorkingDirectory = trackerBasePath;
		trackerStartInfo.Arguments = comboArguments;
		trackerOutputStringBuilder = new StringBuilder();
		trackerProcess = new Process();
		trackerProcess.StartInfo = trackerStartInfo;
		trackerProcess.EnableRaisingEvents = true;
		trackerProcess.OutputDataReceived += new DataReceivedEventHandler
		(
			delegate (object sender, DataReceivedEventArgs e)
			{
				lock (trackerOutputLock)
				{
					trackerOutputStringBuilder.Append(e.Data);
					trackerOutputStringBuilder.Append("\n");
				}
			}
		);
		trackerProcess.ErrorDataReceived += new DataReceivedEventHandler
		(
			delegate (object sender, DataReceivedEventArgs e)
			{
				lock (trackerOutputLock)
				{
					trackerOutputStringBuilder.Append(e.Data);
					trackerOutputStringBuilder.Append("\n");
				}
			}
		);

		// A fresh list makes checkOutput collect this launch's lines for checkForStartupErrors.
		StartupLogs = new List<string>();

		// Add a few seconds to the startup time before
		// invoking the error check in case that this function
		// is manually called multiple times. This way the clock
		// is always reset.
		CancelInvoke(nameof(checkForStartupErrors));
		// Cancelling first means that calling this method repeatedly leaves only one pending
		// check, timed from the latest call.
		Invoke(nameof(checkForStartupErrors), STARTUP_TRACK_TIME_SECS);

		// The receiver thread starts before the process does; quitTrackerProcess stops it again.
		tracker.StartReceiverThread();

		trackerProcess.Start();

		if (!trackerProcess.HasExited)
		{
			trackerProcess.BeginOutputReadLine();
			trackerProcess.BeginErrorReadLine();
		}
		else
		{
			// A process that has already exited gets an immediate error window, in addition to the
			// delayed check.
			InfoWindow.Instance().ShowInfo(
				errorString +
				L.GetString("mx_error_mxe_general") + "\n\n"
				+ getExitCodeString(trackerProcess)
			);
		}

		if (!trackerProcess.HasExited)
		{
			if (trackerJob == null)
				trackerJob = new Job();
			trackerJob.AddProcess(trackerProcess.Handle);
			SingletonMonoBehaviour<MXLandmarkVisualizer>.Instance().TrackerStarted();
		}
		else
		{
			// Recording the exit code lets the status line below and the later checks see it.
			lastTrackerExitCode = trackerProcess.ExitCode;
		}

		// Activate tracker flag of the tracker
		if (lastTrackerExitCode != -100000) // Ignore this exit code
			tracker.SetTrackerStatus(!trackerProcess.HasExited);

		Invoke(nameof(showStartupTimeWarning), 1.1f);

		// The match works on the trimmed, lowercased name, so "  NVIDIA Broadcast Camera" matches.
		if (usedWebcamName != null && !StringHelper.IsNullOrEmptyOrWhitespace(usedWebcamName) && StringHelper.TrimAndLower(usedWebcamName).Contains("nvidia broadcast"))
		{
			Invoke(nameof(showNVIDIABroadcastCameraWarning), 0.3f);
		}

		return trackerProcess.HasExited;
	}

	private void showNVIDIABroadcastCameraWarning()
	{
		// The flag limits this warning to once for the lifetime of the component.
		if(!hasShownNVIDIABroadcastCameraWarning)
		{
			hasShownNVIDIABroadcastCameraWarning = true;
			InfoWindow.Instance().ShowInfo(L.GetString("warning_broadcast_virtual_webcam"), null, true, false);
		}
	}

	private void showStartupTimeWarning()
	{
		if (!hasShownStartupWarning)
		{
			hasShownStartupWarning = true;
		}
	}

	private string getExitCodeString(Process processToCheck)
	{
		return "";
	}

	/// <summary>
	/// Runs ten seconds after a start and scans the collected lines case-insensitively. A line
	/// containing "error", a camera-pattern hit, or a stopped tracker counts as a failure. A
	/// model-load pattern alone does not, but it decides the message once some failure is found.
	/// The messages are tried in this order: model, then unsupported, then camera busy, then
	/// general. When no lines were collected, nothing is shown.
	/// </summary>
	private void checkForStartupErrors()
	{
		if (lastTrackerExitCode == -100000) // ignore this code
		{
			Debug.Log(MXConfig.TAG + " Failed to start UDP listener, most likely because the tracker is already running for this camera. You can ignore this error in that case.");
			return;
		}

		if (StartupLogs != null && StartupLogs.Count > 0)
		{
			bool startupErrorFlag		= false;
			// Error causes
			bool rtxErrorDetected   	= false;
			bool cameraErrorDetected   	= false;
			bool modelErrorDetected   	= false;

			foreach (string logLine in StartupLogs)
			{
				string lineTrimmedLower = logLine.ToLowerInvariant();
				if (lineTrimmedLower.Contains("error"))
				{
					startupErrorFlag = true;
				}

				if( lineTrimmedLower.Contains("loading trtmodel failed") || lineTrimmedLower.Contains("no kernel image"))
				{
					modelErrorDetected = true;
				}

				// Any one of these three substrings marks a camera problem, which by itself is
				// enough to report a failure.
				if( lineTrimmedLower.Contains("1072875772") || lineTrimmedLower.Contains("grab frame")
                || lineTrimmedLower.Contains("camera might be in use"))
				{
					cameraErrorDetected = true;
				}

				if(lineTrimmedLower.Contains("todo: find out what rtx errors look like"))
				{
					rtxErrorDetected = true;
				}
			}

			if(rtxErrorDetected || cameraErrorDetected)
			{
				startupErrorFlag = true;
			}

			// Lastly, check if the process is running. If not, then
			// just make sure the flag is true.
			if(!startupErrorFlag && !IsTrackerRunning())
			{
				startupErrorFlag = true;
			}

			if(startupErrorFlag)
			{
				string endOfErrorReport = "\n\n" + L.GetString("mx_error_device_unsupported");

				if(modelErrorDetected) // Model didn't load, e.g. no kernel image
				{
					InfoWindow.Instance().ShowInfo(
						errorString +
						L.GetString("mx_error_driver_error") + endOfErrorReport + "\n"
					);
				}
				else if (rtxErrorDetected) // Not found
				{
					InfoWindow.Instance().ShowInfo(
						errorString +
						L.GetString("mx_error_unsupported") + endOfErrorReport + "\n\n"
						+ getExitCodeString(trackerProcess)
					);
				}
				else if (cameraErrorDetected)
				{
					InfoWindow.Instance().ShowInfo(
						errorString +
						L.GetString("mx_error_camera_busy") + "\n\n"
						+ getExitCodeString(trackerProcess)
					);
				}
				else // Other error
				{
					InfoWindow.Instance().ShowInfo(
						errorString +
						L.GetString("mx_error_mxe_general") + endOfErrorReport + "\n\n"
						+ getExitCodeString(trackerProcess)
					);
				}
			}
		}
		// Setting the list to null stops checkOutput from collecting any further lines.
		StartupLogs = null;
	}

	/// <summary>
	/// Takes the buffer under the lock, splits it on CR or LF and drops empty pieces, then trims
	/// and logs each line. While collection is active, each line is also added to StartupLogs, and
	/// the buffer is cleared at the end. Because the lock is held the whole time, the output
	/// handlers wait while this runs.
	/// </summary>
	private void checkOutput()
	{
		if (trackerOutputStringBuilder == null)
			return;

		lock (trackerOutputLock)
		if (trackerOutputStringBuilder.Length > 0)
		{
			string trackerOutput = trackerOutputStringBuilder.ToString();
		if (trackerOutput == null || trackerOutput == string.Empty)
			{
				Debug.Log(MXConfig.TAG + " " + MXConfig.TAG_REMOTE + ": Received empty message from tracker.");
			}
			else
			{
				string[] sarray = trackerOutput.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

				// Write retreived output preserving newlines and in correct sequence
				if (sarray != null && sarray.Length > 0)
				{
					foreach (string line in sarray)
					{
						string lineTrimmed = line.Trim();

						Debug.Log(MXConfig.TAG + " " + MXConfig.TAG_REMOTE + ": " + lineTrimmed);

						if(StartupLogs != null)
							StartupLogs.Add(lineTrimmed);
					}
				}
			}
			trackerOutputStringBuilder.Clear();
		}
	}

	/// <summary>
	/// quitTrackerProcess checks each field for null, so calling it from both OnDestroy and
	/// OnApplicationQuit causes no problem.
	/// </summary>
	public void OnDestroy()
	{
		quitTrackerProcess();
	}

	public void OnApplicationQuit()
	{
		quitTrackerProcess();
	}

	public void StopTrackerNow()
	{
		checkForV3FaceModelAndShowOrHideFinetuningButton();
		hideConfigButton();
		quitTrackerProcess();
	}

	private void hideConfigButton()
	{
		if (ConfigButton != null)
			ConfigButton.SetActive(false);
	}

	public void ShowConfigButton()
	{
		if (ConfigButton != null)
			ConfigButton.SetActive(true);
	}

	/// <summary>
	/// Clearing the logs and cancelling the pending check come first, so a deliberate stop is never
	/// reported as a failed start.
	/// </summary>
	private void quitTrackerProcess()
	{
		if (!PlatformHelper.SupportsRTX) return;

		if (PlatformHelper.IsWindows)
		{
			StartupLogs = null;
			CancelInvoke(nameof(checkForStartupErrors)); // Cancel startup error check
			lastTrackerExitCode = -1;
			if (trackerProcess != null)
			{
				// An exited process is not closed here; its reference is simply dropped below.
				if (!trackerProcess.HasExited)
				{
					Debug.Log(MXConfig.TAG + " Attempting to quit currently running tracker process.");
					trackerRunning = false;
					trackerProcess.CloseMainWindow(); // Asks the tracker to quit
					trackerProcess.Close(); // Disconnects OS-resources from the process, does not kill it as it might still be useful!
					tracker.SetTrackerStatus(false);
				}
			}

			if (trackerJob != null)
			{
				Debug.Log(MXConfig.TAG + " Attempting to dispose tracker job.");
				trackerJob.Dispose();
				trackerJob = null;
			}

			// Stop UDP connection
			tracker.StopReceiverThread();

			trackerProcess = null;
		}
	}

	/// <summary>
	/// An exit code of -100000 counts as running; otherwise the flag maintained by Update decides.
	/// </summary>
	public bool IsTrackerRunning()
	{
		if (!PlatformHelper.SupportsRTX)
			return false;

		if (lastTrackerExitCode == -100000) // ignore this code
			return true;
		return trackerRunning;
	}

	public int GetCameraID()
	{
		return currentCameraID;
	}


	/// <summary>
	/// A user-driven change: for 0.333 s the click blocker is shown and TrackerHasUpdatedShowState
	/// ignores reports, so the tracker echoing this change cannot flip the toggle back.
	/// </summary>
	public void SetShowTrackerWindow(bool newShowState)
	{
		Debug.Log(MXConfig.TAG + " Will" + (newShowState ? " " : " not ") + "show tracker window (requested by user).");
		allowToggleShowTrackerWindow = false;
		ShowTrackerPreviewToggleClickBlocker.SetActive(true);
		showWindowWhenStarting = newShowState;
		ConfigManager.SetBool(ConfigManager.C_SHOW_MX_IMAGE, newShowState);
		tracker.ShowTrackerWindow(newShowState);
		Invoke(nameof(allowTrackerWindowToggle), 0.333f);
	}

	private void allowTrackerWindowToggle()
	{
		allowToggleShowTrackerWindow = true;
		ShowTrackerPreviewToggleClickBlocker.SetActive(false);
	}

	/// <summary>
	/// A tracker-driven change is applied only outside the debounce window and only when it differs
	/// from the stored state; it updates the toggle and the config, and when the window closes it
	/// also notifies the finetuning component.
	/// </summary>
	public void TrackerHasUpdatedShowState(bool newShowState)
	{
		if (allowToggleShowTrackerWindow)
		if (showWindowWhenStarting != newShowState)
		{
			allowToggleShowTrackerWindow = false;
			ShowTrackerPreviewToggleClickBlocker.SetActive(true);
			showWindowWhenStarting = newShowState;
			ConfigManager.SetBool(ConfigManager.C_SHOW_MX_IMAGE, newShowState);
			ShowTrackerPreviewToggle.On = newShowState;
			if(!newShowState){
				SingletonMonoBehaviour<MXParamFinetuning>.Instance().TrackerWindowClosed();
			}
			Invoke(nameof(allowTrackerWindowToggle), 0.333f);
		}
	}

	private void checkForV3FaceModelAndShowOrHideFinetuningButton()
	{
		// The static field is only assigned in Start on RTX-capable systems, hence the
		// null-conditional call.
		finetuningButton?.ShowHideFinetuningButtonDependingOnV3ModelAvailabilityAndSelectedTracker();
	}

	/// <summary>
	/// Picks the v2 folder under StreamingAssets/MXTracker when the V3 tracker is selected and the
	/// v1 folder otherwise; the executable path is built from the same choice.
	/// </summary>
	private string getTrackerBasePath()
	{
		string streamingAssetsPath = Application.streamingAssetsPath;
		string trackerV1Path = Path.Combine(streamingAssetsPath, "MXTracker", "v1");
		string trackerV2Path = Path.Combine(streamingAssetsPath, "MXTracker", "v2");
		return WebcamConfigItem.NewV3MaxineTrackerSelected() ? trackerV2Path : trackerV1Path;
	}

	private string getTrackerExePath()
	{
		return Path.Combine(getTrackerBasePath(), "ExpressionApp.exe");
	}
}
