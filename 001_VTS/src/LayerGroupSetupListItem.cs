/*
 * Shows one editable row in a multi-selection window. Initialize stores the window, the request
 * and the row's data, then updateUI copies the data's three text lines, button labels, color and
 * current text into the UI elements. The color button opens the shared color picker starting from
 * the swatch's current color, and each color the picker reports is written back to ColorImage
 * only, not to the data. Finished text edits are trimmed and put back into the field without
 * raising change events.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Lean.Gui;

public class LayerGroupSetupListItem : MonoBehaviour
{
    public TextMeshProUGUI ToggleText;
    public TextMeshProUGUI NextToButtonTextA;
    public TextMeshProUGUI NextToButtonTextB;
    public TextMeshProUGUI ButtonTextA;
    public TextMeshProUGUI ButtonTextB;
    public LeanToggle OnOffToggle;
    public TMP_InputField TextInput;
    public TextMeshProUGUI TextInputPlaceholder;
    public Camera UICamera;
    public RectTransform contentTransform;
    public RectTransform mainTransform;
    public Image ColorImage;

    private MultiSelectionWindow window;
    private MultiSelectionWindowRequest request;
    private MultiSelectionItemData data;

    public void ColorButtonClickedInItem()
    {
        GenericColorSelectionRequest request = new GenericColorSelectionRequest();
        request.AllowCancel = true;
        // Initial and previous color are both the swatch as currently shown, so a color picked
        // earlier in this row is the starting point.
        request.InitialColor = ColorImage.color;
        request.PreviousColor = ColorImage.color;
        request.OnSide = true;
        request.PasteButtonText = null;
        request.IncludeAlpha = false;
        request.ColorUpdateCallback = ColorUpdateDone;
        GenericColorSelectionWindow.GetInstance().ShowForResult(request);
    }
    
    public void Initialize(MultiSelectionWindow multiSelectionWindow, MultiSelectionWindowRequest currentRequest, MultiSelectionItemData newData)
    {
        // With null data nothing is stored and the UI keeps its prefab values, so later calls that
        // read data would find it unset.
        if(newData != null)
        {
            data = newData;
            request = currentRequest;
            window = multiSelectionWindow;
            updateUI();
        }
        else
        {
            MultiSelectionWindow.LogError("Tried to create group multi selection UI element based on null data.");
        }
    }

    private void updateUI()
    {
        ToggleText.text = data.FirstLine;
        NextToButtonTextA.text = data.SecondLine;
        NextToButtonTextB.text = data.ThirdLine;
        ButtonTextA.text = data.GroupSetupItemButtonTextA;
        ButtonTextB.text = data.GroupSetupItemButtonTextB;
        ColorImage.color = data.CurrentColor.WithAlpha(1);
        TextInputPlaceholder.text = data.GroupSetupItemTextInputIfEmpty;
        // Setting the text without notify keeps the input field's change handlers from running
        // while the row is being filled.
        TextInput.SetTextWithoutNotify(data.CurrentText);
    }

    public void ButtonClicked_A()
    { }

    public void ButtonClicked_B()
    { }

    public void ModifiedText(string newText)
    { }

    public void TextModificationDone(string newText)
    { 
        // Null becomes an empty string and edges are trimmed, for example "  Red " becomes "Red".
        newText = newText == null ? string.Empty : newText.Trim();
        TextInput.SetTextWithoutNotify(newText);
    }

    public void OnOffToggled(bool isOn)
    { }

    private void ColorUpdateDone(GenericColorSelectionWindowInteractionType arg1, Color arg2)
    {
        ColorImage.color = arg2;
    }
    
    
}
