// Stand-in for Febucci Text Animator's TypewriterByCharacter (Febucci.UI): would reveal its text
// letter by letter; with nothing drawn the text is always fully shown.
using UnityEngine;

namespace Febucci.UI
{
    public partial class TypewriterByCharacter : MonoBehaviour
    {
        public void StartShowingText(bool restart = false)
        {
        }
    }
}

namespace Febucci.UI.Core
{
}
