// Stand-in for Lean Transition's AudioSource and SpriteRenderer transition components (Lean.Transition.Method).
using UnityEngine;

namespace Lean.Transition.Method
{
    public partial class LeanAudioSourceVolume : LeanMethodWithStateAndTarget<AudioSource>
    {
    }

    public partial class LeanSpriteRendererColor : LeanMethodWithStateAndTarget<SpriteRenderer>
    {
    }
}
