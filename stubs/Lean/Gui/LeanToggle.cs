// Stand-in for Lean GUI's LeanToggle (Lean.Gui): an on/off state; turning it on or off plays the
// on/off transitions and raises OnOn/OnOff. SetWithoutNotify changes the state and plays the
// transitions without raising the events.
using Lean.Transition;
using UnityEngine;
using UnityEngine.Events;

namespace Lean.Gui
{
    public partial class LeanToggle : MonoBehaviour
    {
        [SerializeField]
        private bool on;

        [SerializeField]
        private LeanPlayer onTransitions = new LeanPlayer();

        [SerializeField]
        private LeanPlayer offTransitions = new LeanPlayer();

        [SerializeField]
        private UnityEvent onOn = new UnityEvent();

        [SerializeField]
        private UnityEvent onOff = new UnityEvent();

        public bool On
        {
            get { return on; }
            set { Set(value); }
        }

        public LeanPlayer OnTransitions => onTransitions ??= new LeanPlayer();

        public LeanPlayer OffTransitions => offTransitions ??= new LeanPlayer();

        public UnityEvent OnOn => onOn ??= new UnityEvent();

        public UnityEvent OnOff => onOff ??= new UnityEvent();

        public void Set(bool value)
        {
            if (value)
            {
                TurnOn();
            }
            else
            {
                TurnOff();
            }
        }

        public void SetWithoutNotify(bool value)
        {
            if (on != value)
            {
                on = value;
                (value ? OnTransitions : OffTransitions).Begin();
            }
        }

        public void Toggle()
        {
            On = !on;
        }

        public void TurnOn()
        {
            if (!on)
            {
                TurnOnNow();
            }
        }

        public void TurnOff()
        {
            if (on)
            {
                TurnOffNow();
            }
        }

        protected virtual void TurnOnNow()
        {
            on = true;
            OnTransitions.Begin();
            OnOn.Invoke();
        }

        protected virtual void TurnOffNow()
        {
            on = false;
            OffTransitions.Begin();
            OnOff.Invoke();
        }
    }
}
