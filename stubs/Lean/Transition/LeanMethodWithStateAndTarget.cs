// Stand-in for Lean Transition's method components (Lean.Transition.Method): each transition
// component keeps the target object it animates in Data.Target.
using UnityEngine;

namespace Lean.Transition.Method
{
    public abstract partial class LeanMethodWithStateAndTarget<T> : MonoBehaviour where T : Object
    {
        [System.Serializable]
        public partial class State
        {
            public T Target;
        }

        public State Data = new State();
    }
}
