// Stand-in for BetterUIPolygon's UIPolygon (BetterUIPolygon): a graphic that keeps filled polygons,
// each a list of points with a colour; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace BetterUIPolygon
{
    public partial class UIPolygon : MaskableGraphic
    {
        [System.Serializable]
        public partial class Polygon
        {
            public Vector2[] Points = new Vector2[0];

            public Color Color = Color.white;
        }

        public Polygon[] PathList = new Polygon[0];
    }
}
