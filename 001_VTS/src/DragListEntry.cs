/*
 * Represents one row of the drag list. Initialize binds the row to a DragListEntryData record,
 * either an existing one or a newly created one, and stores the shown order, name and color as
 * both current and initial values. Edits to order, color and name update the record and set its
 * Modified flags by comparing against those initial values. Deleting asks for confirmation through
 * YesNo when the request's callbacks call for it, tells DragList, and destroys the row 0.3 s
 * later. Each frame, LateUpdate treats the row as held when its transform has left BaseList.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DragListEntry : MonoBehaviour
{
    private const int ITEM_X_NON_DRAG = 30;
    private const int ITEM_X_DRAG = 300;

    #region Variable

    public Image ColorImage;
    public TextMeshProUGUI NumberText;
    public TextMeshProUGUI InfoText;
    public TMP_InputField EntryText;
    public TextMeshProUGUI EntryTextNonEditable;
    public Animator EntryAnimator;
    public RectTransform EntryTransform;
    public RectTransform BaseList;
    public GameObject DropShadow;
    public GameObject ColorSelectorFrame;
    public GameObject ColorSelectorContent;
    public GameObject DeleteButton;
    public RawImage ItemIcon;
    public RawImage DragIcon;
    public DragList EntryDragList;

    [SerializeField]
    private DragListEntryData entryData;

    private string newlySetText;
    private bool isTextExitable;
    private Color color;
    private bool deleted;
    private bool orderIsShown;
    private Func<DragListEntry, bool> currentTextCheckFunction;
    private Func<DragListEntry, bool> currentAskBeforeDeleteCheckFunction;
    private Func<DragListEntry, string> currentAskBeforeDeleteTextFunction;

    private int itemOrder = -1;
    private string currentText = "";
    private string currentInfo = "";
    /// <summary>
    /// isTemplate stays true until Initialize runs, so the hidden template never runs the
    /// LateUpdate logic.
    /// </summary>
    private bool isTemplate = true;

    #endregion

    public void Initialize(DragListEntryData entryDataObject, int itemNumber, string itemName, string itemInfoText, Color itemColor, Texture2D itemIconTexture, bool showOrder,
        bool allowTextChange, bool allowDelete, bool allowColorChange, bool showDragIcon, Func<DragListEntry, bool> textCheckFunction,
        Func<DragListEntry, bool> askBeforeDeleteCheckFunction, Func<DragListEntry, string> askBeforeDeleteTextFunction)
    {
        if (entryDataObject == null)
        {
            // CreateAndAdd appends the new record to the shared Entries list; the ItemOrder it
            // assigns there is overwritten with itemNumber further down.
            entryData = DragListEntryData.CreateAndAdd(itemName, itemInfoText, itemColor);
            entryData.IsNew = true;
            entryData.WasModified = false;
            entryData.WasDeleted = false;
        }
        else
        {
            entryData = entryDataObject;
            entryData.IsNew = false;
            entryData.WasModified = false;
            entryData.WasDeleted = false;
        }

        isTextExitable = allowTextChange;
        deleted = false;

        DeleteButton.SetActive(allowDelete);
        ColorSelectorFrame.SetActive(allowColorChange);
        ColorSelectorContent.SetActive(allowColorChange);
        EntryTextNonEditable.gameObject.SetActive(!allowTextChange);
        EntryText.gameObject.SetActive(allowTextChange);
        ItemIcon.texture = itemIconTexture;
        ItemIcon.color = itemIconTexture == null ? Colors.Color.TransparentWhite : Colors.Color.White;

        // Missing callbacks default to accepting any name, never asking before a delete, and a
        // generic localized question.
        currentTextCheckFunction = textCheckFunction == null ? _ => true : textCheckFunction;
        currentAskBeforeDeleteCheckFunction = askBeforeDeleteCheckFunction == null ? _ => false : askBeforeDeleteCheckFunction;
        currentAskBeforeDeleteTextFunction = askBeforeDeleteTextFunction == null ? _ => L.GetString("ask_item_delete_general_s") : askBeforeDeleteTextFunction;

        isTemplate = false;

        // Row 3, for example, is named "f_3"; the name is not updated when the order changes
        // later.
        name = "f_" + itemNumber;

        orderIsShown = showOrder;

        itemOrder = itemNumber;
        NumberText.text = itemNumber.ToString();
        NumberText.gameObject.SetActive(showOrder);

        color = itemColor;
        ColorImage.color = itemColor;

        currentInfo = itemInfoText;
        InfoText.text = itemInfoText;
        DragIcon.gameObject.SetActive(showDragIcon);

        currentText = itemName;
        EntryText.SetTextWithoutNotify(currentText);
        EntryTextNonEditable.SetText(currentText);

        // Current and initial values are set equal, so every Modified flag starts false and later
        // edits are measured against what was shown when the list opened.
        entryData.ItemOrder = itemOrder;
        entryData.ItemOrder_Initial = itemOrder;
        entryData.ItemColor = color;
        entryData.ItemColor_Initial = color;
        entryData.ItemName = currentText;
        entryData.ItemName_Initial = currentText;
    }

    public void EntryDeleteButtonClicked()
    {
        // Deletes at once unless the check asks for confirmation and the text function returns
        // non-blank text. Only in that case is YesNo shown, and deleteDecided then runs with the
        // user's answer.
        if (currentAskBeforeDeleteCheckFunction(this))
        {
            // Check request's text function
            string text = currentAskBeforeDeleteTextFunction(this);

            if (text != null && !StringHelper.IsNullOrEmptyOrWhitespace(text))
            {
                YesNo yesNoWindow = SingletonMonoBehaviour<YesNo>.Instance();
                yesNoWindow.Ask(deleteDecided, text);
            }
            else
            {
                deleteDecided(YesNoResult.Yes);
            }

        }
        else
        {
            deleteDecided(YesNoResult.Yes);
        }
    }

    private void deleteDecided(YesNoResult deleteItem)
    {
        if (deleteItem == YesNoResult.Yes)
        {
            // Hides the row by animation and lets DragList adjust the count and numbering. The
            // object is destroyed 0.3 s later, and the record stays in Entries marked WasDeleted.
            EntryAnimator.SetBool("Visible", false);
            DragList dragList = SingletonMonoBehaviour<DragList>.Instance();
            dragList.ItemDeleted(this);
            Invoke("deleteDelayed", 0.3f);
            entryData.WasDeleted = true;
        }
    }

    private void deleteDelayed()
    {
        // The deleted flag, which OnDestroy also sets, keeps Destroy from being called on a row
        // that is already destroyed.
        if (!deleted)
        {
            deleted = true;
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        deleted = true;
    }

    private void LateUpdate()
    {
        if (!isTemplate)
        {
            bool draggingItem = draggingItem_();
            DropShadow.SetActive(draggingItem);

            Vector2 entryTransformPos = EntryTransform.anchoredPosition;
            // Held rows are shifted to x 300 and all others kept at 30; this position is rewritten
            // every frame.
            entryTransformPos.x = draggingItem ? ITEM_X_DRAG : ITEM_X_NON_DRAG;

            if (draggingItem)
            {
                float speed_Y = 0.95f;
                // Column dragged into the lower or upper place that has list scrolling capabilities
                if (entryTransformPos.y < -2640)
                {
                    float mapValue = entryTransformPos.y.MapAndClamp(-2640, -3000, 0, -1 * speed_Y);
                    EntryDragList.ScrollFromDragItem(mapValue);
                }
                else if (entryTransformPos.y > -150)
                {
                    float mapValue = entryTransformPos.y.MapAndClamp(-150, 50, 0, 1 * speed_Y);
                    EntryDragList.ScrollFromDragItem(mapValue);
                }
            }

            EntryTransform.anchoredPosition = entryTransformPos;
        }
    }

    // The transform of the entry, while dragging, is not child of the Base List.
    private bool draggingItem_()
    {
        return !isTemplate && !EntryTransform.IsChildOf(BaseList);
    }

    public string GetNewlySetText()
    {
        return newlySetText;
    }

    public void SetInfo(string newInfoText)
    {
        // Null or whitespace info is stored as an empty string.
        newInfoText = newInfoText == null || StringHelper.IsNullOrEmptyOrWhitespace(newInfoText.ToString())
            ? string.Empty
            : newInfoText;

        currentInfo = newInfoText;
        InfoText.text = newInfoText;
    }

    public void OrderChanged(int newOrder)
    {
        itemOrder = newOrder;
        NumberText.text = newOrder.ToString();
        entryData.ItemOrder = newOrder;
        // Because it compares against the initial order, moving a row from 2 to 1 and back to 2
        // clears the flag again.
        entryData.ModifiedOrder = (entryData.ItemOrder != entryData.ItemOrder_Initial);
        entryData.UpdateModified();
    }

    public void ColorSelected(Color newColor)
    {
        color = newColor;
        ColorImage.color = newColor;
        entryData.ItemColor = newColor;
        entryData.ModifiedColor = !(entryData.ItemColor.Equals(entryData.ItemColor_Initial));
        entryData.UpdateModified();
    }

    public void NameTextEditChanged(string newText)
    {
        // The trimmed input is kept in newlySetText so the check function can read it through
        // GetNewlySetText before it is accepted.
        newlySetText = newText.Trim();

        // When the check rejects the text, currentText keeps the old name and the field is reset
        // to it without raising another change event.
        if (currentTextCheckFunction(this))
        {
            currentText = newlySetText;
        }

        currentText = currentText.Trim();
        EntryText.SetTextWithoutNotify(currentText);
        entryData.ItemName = currentText;
        // Uses an ordinal comparison, so a change in letter case alone counts as a modification.
        entryData.ModifiedName = !(entryData.ItemName.Equals(entryData.ItemName_Initial, StringComparison.Ordinal));
        entryData.UpdateModified();

        EntryDragList.ItemTextModified(this);
    }

    public void EntryClicked()
    {
        EntryDragList.ItemClicked(this);
    }

    #region Getter

    public int GetOrder()
    {
        return itemOrder;
    }

    public Color GetColor()
    {
        return color;
    }

    public string GetCurrentText()
    {
        return currentText;
    }

    public string GetCurrentInfo()
    {
        return currentInfo;
    }

    public DragListEntryData GetEntryData()
    {
        return entryData;
    }
    #endregion
}
