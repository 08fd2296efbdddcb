// Stand-in for FlexibleColorPicker: keeps the picked colour; nothing is drawn.
using UnityEngine;

public partial class FlexibleColorPicker : MonoBehaviour
{
    public Color color = Color.white;

    public void SetAlpha(float alpha)
    {
        color.a = alpha;
    }
}
