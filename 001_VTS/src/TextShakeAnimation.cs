using TMPro;
using UnityEngine;

/// <summary>
/// Shakes a chat message's text while enabled, by moving the text a little around its resting place each frame.
/// </summary>
public class TextShakeAnimation : MonoBehaviour
{
    public TMP_Text Text;
    public float Strength = 0.05f;
    public float Speed = 25f;

    private Vector3 restingPosition;

    private void OnEnable()
    {
        restingPosition = transform.localPosition;
    }

    private void Update()
    {
        float t = Time.time * Speed;
        transform.localPosition = restingPosition + new Vector3(Mathf.PerlinNoise(t, 0f) - 0.5f, Mathf.PerlinNoise(0f, t) - 0.5f, 0f) * 2f * Strength;
    }

    private void OnDisable()
    {
        transform.localPosition = restingPosition;
    }
}
