/*
 * Draws the curve y = boost·(1 − max(0, 1 − max(x − a, 0)·b)^c) for x in 0..1 into a 512×512
 * texture and marks a current input with a dot. PlotGraph must run first: it enables the
 * component, stores a, b, c and boost, and sets a lifetime that SetCurrentValue's dot and texts
 * rely on. Update counts that lifetime down, fading in and then out, and HideImmediatelyIfShown
 * disables the component and destroys the texture, which PlotGraph recreates.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MultiSelectionWindowGraphPlotter : SingletonMonoBehaviour<MultiSelectionWindowGraphPlotter> {
    private const string LOG_TAG = "[MSWGraphPlotter]";

    private const int GraphSize = 512;

    private const int TEXTURE_WIDTH = GraphSize;
    private const int TEXTURE_HEIGHT = GraphSize;
    private const TextureFormat TEXTURE_FORMAT = TextureFormat.ARGB32;

    private const int CIRCLE_STEP_COUNT = 256;

    /// <summary>
    /// Fade-out lasts 1/3 s and its inverse, 3, maps the remaining time to alpha 1..0; fade-in adds
    /// 5.7 per second, reaching full alpha in about 0.18 s.
    /// </summary>
    private const float graphFadeOutTime = 0.3333333f;
    private const float graphFadeOutScaleInv = 3f;
    private const float graphFadeoutInScaleBecauseFadeinTimeIsHardcoded = 5.7f;

    private float showForSeconds = 0f;

    private Color[] pixels = null;

    private float circleWidth = 0.022f;

    /// <summary>
    /// Pixels of margin taken from the 512 plotting range, so samples land between about pixel 15
    /// and 496 and a whole dot fits inside.
    /// </summary>
    private int squishAmount = 30;

    /// <summary>
    /// Parameters of the last PlotGraph call, reused by SetCurrentValue so the dot follows the
    /// drawn curve.
    /// </summary>
    private float currentA_Offset = 0f;
    private float currentB_Scale = 1f;
    private float currentC_Exponent = 1f;
    private float currentBoost = 1f;

    [SerializeField]
    private Texture2D texture = null;

    public Color MainColor = Color.white;

    public RawImage GraphImage = null;

    public CanvasGroup GraphMainCanvas = null;
    public GameObject GraphMainObject = null;

    public TextMeshProUGUI TitleText = null;

    public TextMeshProUGUI InValText = null;

    public TextMeshProUGUI OutValText = null;

    public RectTransform GraphMovementArea = null;
    public RectTransform GraphMovmentDot = null;

    #region Unity Events

    private void Awake() {
        SingletonMonoBehaviour<MultiSelectionWindowGraphPlotter>.InitializeSingleton(this);
    }

    private void Start() {
        Debug.Log($"{LOG_TAG} Preparing graph plotter resources.");

        HideImmediatelyIfShown();
    }

    private void Update() {
        if (enabled) {
            if (showForSeconds > 0f) {
                showForSeconds -= Time.deltaTime;
                if (showForSeconds <= 0f) {
                    HideImmediatelyIfShown();
                } else {
                    // In the last third of a second alpha falls linearly, e.g. 0.1 s left gives
                    // 0.3.
                    if (showForSeconds <= graphFadeOutTime) {
                        GraphMainCanvas.alpha = showForSeconds * graphFadeOutScaleInv;
                    } else {
                        if (GraphMainCanvas.alpha < 1f) {
                            GraphMainCanvas.alpha += Time.deltaTime * graphFadeoutInScaleBecauseFadeinTimeIsHardcoded;
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Public Functions

    public void StartFadeOutNowThenClose() {
        if (enabled) {
            // Only shortens the countdown; a graph already fading keeps its remaining time.
            if (showForSeconds > graphFadeOutTime) {
                showForSeconds = graphFadeOutTime;
            }
        }
    }

    public void HideImmediatelyIfShown() {
        if (enabled) {
            showForSeconds = 0f;
            GraphMainCanvas.alpha = 0f;

            GraphImage.gameObject.SetActive(false);
            GraphMainObject.SetActive(false);

            TitleText.text = string.Empty;
            InValText.text = string.Empty;
            OutValText.text = string.Empty;

            // Disabling the component stops Unity calling Update and makes SetCurrentValue ignore
            // calls until PlotGraph runs again.
            enabled = false;

            destroyTextureIfItWasCreated();
        }
    }

    private void OnDestroy() {
        destroyTextureIfItWasCreated();
    }

    private void destroyTextureIfItWasCreated() {
        if (texture != null) {
            Destroy(texture);
            texture = null;
        }
    }

    #endregion

    private void updateDot(float x, float y) {
        float movementWidth = GraphMovementArea.rect.size.x;
        float movementHeight = GraphMovementArea.rect.size.y;

        // Maps 0..1 to an offset of plus or minus half the area, e.g. x = 0.75 in a 200-wide area
        // gives 50.
        float savex = Mathf.Clamp01(x).MapAndClamp(0f, 1f, -0.5f, 0.5f);
        float savey = Mathf.Clamp01(y).MapAndClamp(0f, 1f, -0.5f, 0.5f);

        Vector2 anchoredPosition = new Vector2(savex * movementWidth, savey * movementHeight);

        GraphMovmentDot.anchoredPosition = anchoredPosition;
    }

    public void PlotGraph(float a_Offset, float b_Scale, float c_Exponent, float boost, float showForSeconds) {
        if (texture == null) {
            texture = new Texture2D(TEXTURE_WIDTH, TEXTURE_HEIGHT, TEXTURE_FORMAT, true);
            GraphImage.texture = texture;
        }

        if (pixels == null) {
            pixels = new Color[TEXTURE_WIDTH * TEXTURE_HEIGHT];
        }

        if (!enabled) {
            enabled = true;

            GraphMainCanvas.alpha = 0f;
            GraphMainObject.SetActive(true);
            GraphImage.gameObject.SetActive(true);
        }

        // Lifetime is clamped, so a zero or negative request still shows the graph for one second.
        this.showForSeconds = showForSeconds.ClampBetween(1f, 100000f);

        Color clearPixelColor = MainColor.WithAlpha(0f);
        for (int i = 0; i < pixels.Length; i++) {
            pixels[i] = clearPixelColor;
        }

        currentA_Offset = a_Offset;
        currentB_Scale = b_Scale;
        currentC_Exponent = c_Exponent;
        currentBoost = boost;

        // 256 samples at x = i/255 cover 0..1 including both ends.
        for (int i = 0; i < CIRCLE_STEP_COUNT; i++) {
            float stepX = i / (float)(CIRCLE_STEP_COUNT - 1);
            float stepY = computeFunction(stepX, a_Offset, b_Scale, c_Exponent, boost);

            //Squish on the x axis... so the first axis of the array is squished.
            stepX = (stepX - 0.5f) * (1f - squishAmount / (float)GraphSize) + 0.5f;

            // y is clamped before squishing, so curve values above 1 or below 0 draw along the top
            // or bottom margin.
            float squishY = (stepY.Clamp01() - 0.5f) * (1f - squishAmount / (float)GraphSize) + 0.5f;

            int drawCenterX = Mathf.RoundToInt(stepX * (float)(TEXTURE_WIDTH - 1));
            drawCenterX = Mathf.Clamp(drawCenterX, 0, TEXTURE_WIDTH - 1);

            int drawCenterY = Mathf.RoundToInt(squishY * (float)(TEXTURE_HEIGHT - 1));
            drawCenterY = Mathf.Clamp(drawCenterY, 0, TEXTURE_HEIGHT - 1);

            drawCircle(pixels, drawCenterX, drawCenterY);
        }

        texture.SetPixels(pixels);
        texture.Apply();
    }

    public void SetCurrentValue(float xVal, string graphText) {
        if (!enabled) {
            return;
        }

        // y is computed from the unclamped x; only the displayed values and the dot are clamped to
        // 0..1.
        float yval = computeFunction(xVal, currentA_Offset, currentB_Scale, currentC_Exponent, currentBoost);
        xVal = xVal.Clamp01();
        yval = yval.Clamp01();

        updateDot(xVal, yval);

        TitleText.text = graphText == null ? string.Empty : graphText;

        InValText.text = xVal.ToString("F3");
        OutValText.text = yval.ToString("F3");
    }

    private void drawCircle(Color[] pixels, int centerX, int centerY) {
        // Radius is round(0.022 × 512 / 2) = 6, so each stamp scans a 13×13 square.
        int radius = Mathf.RoundToInt(circleWidth * GraphSize / 2f);

        for (int y = -radius; y <= radius; y++) {
            for (int x = -radius; x <= radius; x++) {
                int dx = centerX + x;
                int dy = centerY + y;

                if (dx >= 0 && dx < TEXTURE_WIDTH && dy >= 0 && dy < TEXTURE_HEIGHT) {
                    float distance = Mathf.Sqrt(x * x + y * y) / radius; // Normalize distance between 0 and 1

                    if (distance <= 1f) {
                        // Opacity is 1 at the center and exp(−4), about 0.02, at the rim.
                        float alpha = Mathf.Exp(-distance * distance * 4f); // Increased peak at the center

                        int index = dy * TEXTURE_WIDTH + dx;
                        // Lerping toward MainColor makes overlapping stamps from neighboring
                        // samples build up rather than overwrite.
                        pixels[index] = Color.Lerp(pixels[index], MainColor, alpha);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: a = 0.2, b = 2, c = 1, boost = 1, x = 0.5 gives first term 0.6, second 0.4, result
    /// 0.6; any x ≤ a gives 0.
    /// </summary>
    private float computeFunction(float x, float a, float b, float c, float boost) {
        float firstTerm = Mathf.Max(x - a, 0f) * b;
        float secondTerm = Mathf.Pow(Mathf.Max(0f, 1f - firstTerm), c);
        float result = 1f - secondTerm;

        float outVal = boost * result;

        return outVal;
    }
}
