// Stand-in for Lean GUI's LeanSwitch (Lean.Gui): holds the index of the shown state; switching to
// another state raises OnChangedState with the new index.
using UnityEngine;
using UnityEngine.Events;

namespace Lean.Gui
{
    public partial class LeanSwitch : MonoBehaviour
    {
        [System.Serializable]
        public class IntEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private int state;

        public IntEvent OnChangedState = new IntEvent();

        public int State
        {
            get { return state; }
            set { Switch(value); }
        }

        public void Switch(int newState)
        {
            if (state != newState)
            {
                state = newState;
                OnChangedState.Invoke(newState);
            }
        }
    }
}
