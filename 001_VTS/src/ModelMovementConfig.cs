/*
 * Panel for the position-movement settings of the loaded model: a use toggle and three drag
 * sliders for X, Y and Z, each limited by MAX_MOVEMENT (20). While a slider is dragged, Update
 * moves its value every frame; only when the drag ends are all three values written to the model's
 * multiplier and its JSON and reported to the config tab. UpdateModel shows or hides the panel and
 * fills the controls at the end of the frame through a coroutine. Start hides the panel, so it
 * stays hidden until a model is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.PlayerLoop;

public class ModelMovementConfig : MonoBehaviour
{
    public ConfigTab_VTSModel configTab;
    public Image modelMovementDeactivationOverlay;
    
    private bool useModelMovement = false;

    public TextMeshProUGUI textX;
    public TextMeshProUGUI textY;
    public TextMeshProUGUI textZ;
    public RectTransform sliderX;
    public RectTransform sliderY;
    public RectTransform sliderZ;
    public RectTransform barX;
    public RectTransform barY;
    public RectTransform barZ;
    private bool draggingSliderX = false;
    private bool draggingSliderY = false;
    private bool draggingSliderZ = false;
    
    /// <summary>
    /// Limit passed to every slider helper, so all three values use the same range.
    /// </summary>
    int MAX_MOVEMENT = 20;
    public int movementValueX;
    public int movementValueY;
    public int movementValueZ;

    public Lean.Gui.LeanToggle useToggle;

    private CanvasGroup group;
    private VTubeStudioModel vtsModel;

    /// <summary>
    /// Hides the panel and stops input until UpdateModel sets a model.
    /// </summary>
    private void Start()
    {
        group = gameObject.GetComponent<CanvasGroup>();
        group.alpha = 0;
        group.interactable = false;
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Writes the flag to both the runtime model and its JSON, so the live model and the saved file
    /// stay in step, and shows the overlay when movement is off.
    /// </summary>
    public void SetUseModelMovement(bool use)
    {
        useModelMovement = use;
        vtsModel.UsePositionMovement = use;
        vtsModel.ModelJSON.ModelPositionMovement.Use = use;
        modelMovementDeactivationOverlay.gameObject.SetActive(!useModelMovement);
        ModelConfigChanged();
    }
        
    /// <summary>
    /// The UI passes "X", "Y" or "Z"; any other name is only logged and changes no state.
    /// </summary>
    public void MovementSliderDragStarted(string sliderName)
    {
        SetSliderStateByName(sliderName, true);
    }
    
    public void MovementSliderDragEnded(string sliderName)
    {
        SetSliderStateByName(sliderName, false);
        // All three values are written together, even though only one slider moved.
        vtsModel.PositionMovementMultiplier = new Vector3Int(movementValueX, movementValueY, movementValueZ);
        
        vtsModel.ModelJSON.ModelPositionMovement.X = movementValueX;
        vtsModel.ModelJSON.ModelPositionMovement.Y = movementValueY;
        vtsModel.ModelJSON.ModelPositionMovement.Z = movementValueZ;
        
        ModelConfigChanged();
    }

    private void SetSliderStateByName(string sliderName, bool setTo)
    {
        switch (sliderName)
        {
            case "X":
                draggingSliderX = setTo;
                break;
            case "Y":
                draggingSliderY = setTo;
                break;
            case "Z":
                draggingSliderZ = setTo;
                break;
            default:
                Debug.Log("Slider ID unknown: " + sliderName);
                break;
        }
    }
    
    /// <summary>
    /// Each axis is updated only while its drag flag is set; the helper receives the value by ref,
    /// so movementValueX/Y/Z hold the current slider position.
    /// </summary>
    private void Update()
    {
        if (draggingSliderX)
        {
            sliderX.UpdateValueBySliderPos(barX, textX, ref movementValueX, MAX_MOVEMENT);
        }

        if (draggingSliderY)
        {
            sliderY.UpdateValueBySliderPos(barY, textY, ref movementValueY, MAX_MOVEMENT);
        }

        if (draggingSliderZ)
        {
            sliderZ.UpdateValueBySliderPos(barZ, textZ, ref movementValueZ, MAX_MOVEMENT);
        }
    }
    
    /// <summary>
    /// A null model hides the panel and stops here; otherwise the panel is shown and the controls
    /// are filled one frame later.
    /// </summary>
    public void UpdateModel(VTubeStudioModel newModel)
    {
        vtsModel = newModel;
        if(vtsModel == null)
        {
            group.alpha = 0;
            group.interactable = false;
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        group.alpha = 1;
        group.interactable = true;
        StartCoroutine("SetUIValuesAccordingToModel");
    }
    
    /// <summary>
    /// Runs at the end of the frame and checks vtsModel again, because the model may change before
    /// then; it copies the model's runtime settings into the toggle, overlay and sliders.
    /// </summary>
    private System.Collections.IEnumerator SetUIValuesAccordingToModel()
    {
        yield return new WaitForEndOfFrame();
        if (vtsModel != null)
        {
            useModelMovement = vtsModel.UsePositionMovement;
            modelMovementDeactivationOverlay.gameObject.SetActive(!useModelMovement);
            useToggle.On = useModelMovement;
            
            sliderX.SetValueTo(barX, textX, ref movementValueX, vtsModel.PositionMovementMultiplier.x, MAX_MOVEMENT);
            sliderY.SetValueTo(barY, textY, ref movementValueY, vtsModel.PositionMovementMultiplier.y, MAX_MOVEMENT);
            sliderZ.SetValueTo(barZ, textZ, ref movementValueZ, vtsModel.PositionMovementMultiplier.z, MAX_MOVEMENT);
        }
    }

    private void ModelConfigChanged()
    {
        configTab.ModelConfigChanged();
    }
}
