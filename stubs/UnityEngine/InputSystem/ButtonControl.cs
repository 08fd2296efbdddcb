// Stand-in for the input package's ButtonControl (UnityEngine.InputSystem.Controls): a button read from the Input stand-in's state.
namespace UnityEngine.InputSystem.Controls
{
    public partial class ButtonControl
    {
        private readonly KeyCode key;

        public ButtonControl(KeyCode key)
        {
            this.key = key;
        }

        public bool wasPressedThisFrame
        {
            get { return Input.GetKeyDown(key); }
        }
    }
}
