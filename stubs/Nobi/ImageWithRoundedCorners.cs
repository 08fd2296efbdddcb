// Stand-in for Nobi's ImageWithRoundedCorners: keeps the corner radius and the material that would
// round the image's corners; nothing is drawn.
using UnityEngine;

public partial class ImageWithRoundedCorners : MonoBehaviour
{
    public float radius;

    public Material material;
}
