// Stand-in for EditorCools' ButtonAttribute (EditorCools): marks a method that the editor's
// inspector shows as a button; it has no effect at run time.
namespace EditorCools
{
    public partial class ButtonAttribute : System.Attribute
    {
        public ButtonAttribute(string name = null, string row = null, float space = 0f)
        {
        }
    }
}
