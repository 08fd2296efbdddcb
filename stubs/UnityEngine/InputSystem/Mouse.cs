// Stand-in for the input package's Mouse (UnityEngine.InputSystem): the one mouse, read from the Input stand-in's state.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public partial class Mouse
    {
        public static Mouse current { get; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl(KeyCode.Mouse0);
    }
}
