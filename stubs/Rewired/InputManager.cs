// Stand-in for the controller input library's scene manager component (Rewired.InputManager): the library counts
// as ready while an enabled one exists, and it runs the listening input mappers each frame.
using UnityEngine;

namespace Rewired
{
    public partial class InputManager : MonoBehaviour
    {
        internal static bool IsEnabled;

        private void OnEnable() => IsEnabled = true;

        private void OnDisable() => IsEnabled = false;

        private void Update() => InputMapper.MapMovedElements();
    }
}
