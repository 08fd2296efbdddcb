/*
 * Shows the post-processing strength as a cat icon: a fill amount, a tint and texture that switch
 * at exactly zero, a percent or on/off label, and two animator flags. DataChanged opens a
 * six-second window, restarted on each call, during which Update reads the controller's smoothed
 * strength every frame and redraws. The localized on/off labels are loaded in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PostProcessingCatAnimator : MonoBehaviour
{

  private const float MIN_CAT_FILL_ANGLE = 0.024f;
  const float MAX_CAT_FILL_ANGLE = 0.979f;

  public TextMeshProUGUI PostProcessingStrengthText;
  public RawImage CatMain;
  public Image CatFill;
  public Texture2D CatOff;
  public Texture2D CatOn;
  public Animator CatAnimator = null;

  private PostProcessingController postProcessing = null;

  private float strength = 0;
  private bool shouldUpdate = false;

  public static string offString = "";
  public static string onString = "";

  private void Awake()
  {

  }

  private void Start()
  {
    offString = L.GetString("m_status_off");
    onString = L.GetString("m_status_on");

    postProcessing = PostProcessingController.Instance();
  }


  private void Update()
  {
    if (shouldUpdate)
    {
      updateStatus();
    }
  }

  private void updateStatus()
  {
    if (postProcessing == null)
    {
      postProcessing = PostProcessingController.Instance();
    }

    strength = postProcessing.GetRealSmoothedStrength();
    // These are exact comparisons, so they rely on the controller forcing tiny values to 0 and
    // snapping near-final values to the target.
    var off = (strength == 0);
    var on = (strength == 1);

    CatFill.fillAmount = MathExtensions.MapAndClamp(strength, 0, 1, MIN_CAT_FILL_ANGLE, MAX_CAT_FILL_ANGLE);
    var color = (off ? Colors.Color.PostProcessingCatOff : Colors.Color.PostProcessingCatOn);
    CatMain.color = color;
    CatMain.texture = (off ? CatOff : CatOn);


    // The label never shows 0 or 100 while in between: strength 0.004 rounds to 0 and becomes 1,
    // and 0.996 rounds to 100 and becomes 99. Exactly 0 or 1 is replaced by the off/on text below.
    // Single-digit values get a wider leading spacer than two-digit ones.
    int percent2 = Mathf.RoundToInt(strength * 100).ClampBetween(1, 99);
    string percent2String = ((percent2 < 10) ? "     <size=10%> </size>" : "  ") + percent2.ToString() + "<size=50%> </size>"
                                     + StringHelper.GetWithAlphaModified("%", 0.76f);
    if (off) { percent2String = offString; }
    else if (on) { percent2String = onString; }
    PostProcessingStrengthText.text = percent2String;
    PostProcessingStrengthText.color = color;

    CatAnimator.SetBool("PostProcessingActive", !off);
    CatAnimator.SetBool("DotActive", on);
  }

  private void updateDone()
  {
    shouldUpdate = false;
  }


  /// <summary>
  /// Each call restarts the six-second timer, so a burst of changes keeps the icon refreshing until
  /// six seconds after the last one.
  /// </summary>
  public void DataChanged()
  {
    strength = postProcessing.GetRealSmoothedStrength();
    shouldUpdate = true;
    CancelInvoke(nameof(updateDone));
    Invoke(nameof(updateDone), 6f);
  }
}
