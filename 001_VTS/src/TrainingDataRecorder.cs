/*
 * Records labelled face-tracking samples to CSV files for training. The user picks a target name
 * from a fixed list and sets a 0..1 target value with a slider, and together they form a unique
 * file name. Between start and stop, each ARCore frame with distance data appends one row of
 * distances, head angles and the target value. The first sample opens the file and writes a header
 * row. In the editor, Awake deletes old CSVs; OnDebugModeEnabled unblocks the window and creates
 * the folder.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;

/// <summary>
/// Save training data to file so we can do machine learning to train our AI =)
/// </summary>
public class TrainingDataRecorder : MonoBehaviour
{
    private readonly string TrainingEventID = ItemSelectionWindow.EventID("Training");
    private static List<string> availableTargets = new List<string>
    {
        "mouth",
        "smile",
        "brows",
    };
    /// <summary>
    /// Target name and value start at the first list entry and "0.0", and both feed the output file
    /// name.
    /// </summary>
    private string targetName = availableTargets[0];
    private string targetValue = "0.0";


    public ItemSelectionWindow ItemSelectionWindow;
    public TextMeshProUGUI     OutputCsvNameText;
    public TextMeshProUGUI     StartStopRecordingButtonText;
    public TextMeshProUGUI     TargetOverSliderText;
    public RectTransform       TargetSlider;
    public RectTransform       TargetBar;
    public GameObject          RecordWindowBlocker;
    private bool currentlyDraggingTargetSlider;

    private bool recording;
    private StreamWriter logWriter;
    private string targetFileName;
    private string previousData              = string.Empty;
    private const string CSV_FILE_EXTENSION = ".csv";
    private int samples;
    private float seconds;
    private string recordingsFolderPath;

    public void Awake()
    {
        recordingsFolderPath = IOHelper.GetRecordingsFolderPath();

        // Clear all previous recordings
        bool isFolderCreated = Directory.Exists(recordingsFolderPath);
        // Deletion happens only in the editor and also covers subfolders; built players keep
        // earlier recordings.
        if (Application.isEditor && isFolderCreated)
        {
            string searchString = $"*{CSV_FILE_EXTENSION}";
            foreach (string file in Directory.GetFiles(recordingsFolderPath, searchString, SearchOption.AllDirectories))
            {
                IOHelper.DeleteIfExists(file);
                IOHelper.DeleteIfExists(file + ".meta"); // Also delete meta files Unity created:
            }
        }
    }

    private void Update()
    {
        if (currentlyDraggingTargetSlider)
        {
            updateTargetValue();
        }
    }

    private void updateTargetFileName()
    {
        // Counts the suffix up from 0 until the path is free, so if mouth_0.5_0.csv exists the
        // name becomes mouth_0.5_1.csv and a new recording starts a fresh file.
        int i = 0;
        targetFileName = string.Empty;
        do
        {
            targetFileName = $"{targetName}_{targetValue}_{i}{CSV_FILE_EXTENSION}";
            i++;
        }
        while (IOHelper.CheckIfFileExists(Path.Combine(recordingsFolderPath, targetFileName)));
        OutputCsvNameText.text = targetFileName;
    }

    public void TargetSliderDragStarted(){
        currentlyDraggingTargetSlider = true;
    }

    public void TargetSliderDragEnded(){
        currentlyDraggingTargetSlider = false;
    }

    private void updateTargetValue()
    {
        Vector2 sliderPos = TargetSlider.anchoredPosition;
        Rect  sliderRect = TargetSlider.rect;
        Rect  barRect    = TargetBar.rect;
        // The bar's edges are adjusted by the slider's own rect extents to get the track the
        // slider's position moves along. InverseLerp clamps the result to 0..1, and it is rounded
        // to one decimal, so 0.47 becomes "0.5".
        barRect.xMin -= sliderRect.xMin;
        barRect.xMax -= sliderRect.xMax;
        targetValue = Mathf.InverseLerp(barRect.xMin, barRect.xMax, sliderPos.x).ToString("F1");
        TargetOverSliderText.text = targetValue;
        updateTargetFileName();
    }

    private void setTargetSliderToCurrentValue(){
        // Works the other way from updateTargetValue: places the slider for the stored value, then
        // refreshes the label and the file name.
        float floatValue = float.Parse(targetValue);
        Vector2 sliderPos = TargetSlider.anchoredPosition;
        Rect  sliderRect = TargetSlider.rect;
        Rect  barRect    = TargetBar.rect;
        barRect.xMin -= sliderRect.xMin;
        barRect.xMax -= sliderRect.xMax;
        sliderPos.x = Mathf.Lerp(barRect.xMin, barRect.xMax, floatValue);
        TargetSlider.anchoredPosition = sliderPos;
        TargetOverSliderText.text = targetValue;
        updateTargetFileName();
    }

    public void SelectTargetClicked(){
        List<ItemSelectionWindowEntry> items = new List<ItemSelectionWindowEntry>();
        foreach (string value in availableTargets){
            ItemSelectionWindowEntry item = new ItemSelectionWindowEntry();
            item.title = value;
            item.selectable = true;
            item.preSelected = false;
            items.Add(item);
        }
        string firstLineString = "Select training target:";
        ItemSelectionWindow.ShowForResult(
            TrainingEventID,
            firstLineString,
            items,
            ItemSelectionWindow.ItemSelectionWindowType.TYPE_SELECTION);
    }

    public void OnItemSelectionEventOver(string eventID, bool success, int selectedID, string selectedString)
    {
        if (!TrainingEventID.Equals(eventID)){
            return;
        }
        if (success)
        {
            targetName = selectedString;
            updateTargetFileName();
        }
    }

    public void OnDebugModeEnabled()
    {
        if (PlatformHelper.IsIphone)
            return;

        setTargetSliderToCurrentValue();
        RecordWindowBlocker.SetActive(false);
        IOHelper.CreateFolderIfItDoesntExist(recordingsFolderPath);
    }

    public void StartStopRecordingButtonClicked()
    {
        // Each click toggles recording; previousData is cleared so the first frame of a new run is
        // not dropped as a duplicate.
        recording = !recording;
        previousData = string.Empty;
        if (recording)
        {
            RecordWindowBlocker.SetActive(true);
            samples = 0;
            seconds = 0f;
        }
        else
        {
            RecordWindowBlocker.SetActive(false);
            StartStopRecordingButtonText.text = "Start recording training data";
            // The writer is opened only by the first recorded sample, so it is closed only when at
            // least one sample was written.
            if (samples >= 1)
            {
                logWriter.Close();
            }
            // Refreshing the name after stopping moves on to the next free suffix when a file was
            // just written.
            updateTargetFileName();
        }
    }

    public void UpdateFaceTrackingData(bool faceFound, FaceTrackingData newFace, FaceParameters newFaceParameters)
    {
        if (newFace is ARCoreFaceTrackingData)
        {
            ARCoreFaceTrackingData arCoreFace = (ARCoreFaceTrackingData)newFace;
            // Only ARCore data with at least one distance is recorded, and only while recording
            // with a face found.
            if (recording && faceFound && newFace != null && arCoreFace.distances != null && arCoreFace.distances.Count > 0){
                recordFrame(arCoreFace);
            }
        }
    }

    private void recordFrame(ARCoreFaceTrackingData faceData)
    {
        samples++;
        seconds += Time.deltaTime;
        StartStopRecordingButtonText.text = $"Stop recording training data\n({samples} samples, {(int)seconds} seconds)";
        string whatToWrite = string.Empty;
        // The first sample opens the file in append mode and prepends a header: one feature_i
        // column per distance, then x, y, z and target.
        if (samples == 1)
        {
            string filePath = Path.Combine(recordingsFolderPath, targetFileName);
            logWriter = File.AppendText(filePath);
            // Print header-line

            // First distances:
            for (int i = 0; i < faceData.distances.Count; i++)
            {
                whatToWrite += $"feature_{i},";
            }
            // Then 3d orientations:
            whatToWrite += "x,y,z,";
            // Last the checked target:
            whatToWrite += "target";
            whatToWrite += "\n";
        }

        // Print current values
        foreach (float distance in faceData.distances)
        {
            whatToWrite += $"{distance},";
        }
        // A frame whose distances match those of the previous frame is neither written nor
        // counted.
        if (previousData.Equals(whatToWrite))
        {
            samples--;
            return;
        }
        previousData = whatToWrite;
        // Head angles and the target are appended after the duplicate check, so a change in head
        // angle alone does not make a frame count as new.
        whatToWrite += $"{faceData.headAngles.x},{faceData.headAngles.y},{faceData.headAngles.z},";
        whatToWrite += targetValue;
        whatToWrite += "\n";
        logWriter.Write(whatToWrite);
    }

    public bool IsRecording()
    {
        return recording;
    }

}
