/*
 * Drives one folder entry in a list: its name, a count badge, a colour marker and a vertical
 * position. Clicks are reported to the UIFolderFilter on the entry's grandparent. SetText stores
 * the name that GetRepresentedObject returns.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;


public class UIFolderEntryButton : MonoBehaviour {
    public RectTransform FolderButtonTransform;
    public TextMeshProUGUI FolderName;
    public TextMeshProUGUI FolderContent;
    public RawImage ColorIndicator;
    public Animator UIFolderEntryButtonAnimator;
    public GameObject NumberGameObject;
    public GameObject NumberGameObjectShadow;
    private int ENTRY_HEIGHT_OFFSET = 135;

    private string thisFolderName;
    private int entryCount;
    #region standardUnityMethods

    private void Awake() {
    }

    private void Start() {
    }
    #endregion


    public void SetText(string folderName) {
        this.thisFolderName = folderName;
        this.FolderName.text = folderName;
    }

    public void SetNumber(int number) {
        this.entryCount = number;
        // The stored count is the raw value, but the label shows it clamped to 0..999. The badge
        // and its shadow are hidden for zero or negative counts.
        this.FolderContent.text = number.ClampBetween(0, 999).ToString();
        this.NumberGameObject.SetActive(number > 0);
        this.NumberGameObjectShadow.SetActive(number > 0);
    }

    public void SetColor(Color folderColor) {
        this.ColorIndicator.color = folderColor;
    }

    public void SetOffset(int offset) {
        Vector2 pos = this.FolderButtonTransform.anchoredPosition;
        // The offset is added to the current position, so repeated calls accumulate. An offset of
        // 2 moves the entry 270 units on y.
        pos.y += ENTRY_HEIGHT_OFFSET * offset;
        this.FolderButtonTransform.anchoredPosition = pos;
    }

    public void DeleteEntry() {
        // Only clears the animator flag; the object itself is not destroyed here.
        this.UIFolderEntryButtonAnimator.SetBool("Visible", false);
    }

    public string GetRepresentedObject() {
        return this.thisFolderName;
    }


    public void ButtonClicked() {
        // Requires a UIFolderFilter on the grandparent. Otherwise GetComponent returns null and
        // the call throws.
        transform.parent.parent.GetComponent<UIFolderFilter>().QuickSelectedItem(this);
    }

    public void ButtonHovered() {
        transform.parent.parent.GetComponent<UIFolderFilter>();
    }
}
