// Stand-in for Lean Transition's LeanPlayer (Lean.Transition): the list of transitions a component
// plays; nothing is animated here, so Begin has no effect.
namespace Lean.Transition
{
    [System.Serializable]
    public partial class LeanPlayer
    {
        public void Begin()
        {
        }
    }
}
