// Stand-in for the engine's immediate-mode GUI, GUIStyle and GUIStyleState (UnityEngine): styles keep their values; nothing is drawn.
namespace UnityEngine
{
    public partial class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; }
    }

    public partial class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public int fontSize { get; set; }
    }

    public static partial class GUI
    {
        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
        }
    }
}
