// Stand-in for the engine's Animator, AnimatorStateInfo, RuntimeAnimatorController, AnimatorOverrideController and
// StateMachineBehaviour (UnityEngine): parameters are kept by name, Play sets the current state and Update(dt)
// advances its normalized time. A controller may hold a state graph (what the editor's controller asset holds): named
// states with their clip length and behaviours, moved along each frame by bool-parameter or end-of-clip transitions.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public partial class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public partial struct AnimatorStateInfo
    {
        internal int stateHash;

        public int fullPathHash { get { return stateHash; } }
        public int shortNameHash { get { return stateHash; } }
        public int nameHash { get { return stateHash; } }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public float speedMultiplier { get; internal set; }
        public int tagHash { get; internal set; }
        public bool loop { get; internal set; }

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == stateHash;
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == tagHash;
        }
    }

    public partial struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public partial class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            internal string name;
            internal float length;
            internal StateMachineBehaviour[] behaviours;
            internal readonly List<(string parameter, bool value, State to)> transitions = new List<(string, bool, State)>();
        }

        internal readonly List<State> states = new List<State>();

        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];

        // The first state added is the default state.
        public void AddState(string name, float length, params StateMachineBehaviour[] behaviours)
        {
            states.Add(new State { name = name, length = length, behaviours = behaviours });
        }

        // Taken when the bool parameter has the value; without a parameter, when the state's clip has played to its end.
        public void AddTransition(string from, string to, string boolParameter = null, bool value = true)
        {
            states.Find(s => s.name == from).transitions.Add((boolParameter, value, states.Find(s => s.name == to)));
        }
    }

    public partial class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        public AnimationClip this[string name]
        {
            get { return overrides.TryGetValue(name, out AnimationClip c) ? c : null; }
            set { overrides[name] = value; }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get { return clip != null && overrides.TryGetValue(clip.name, out AnimationClip c) ? c : clip; }
            set { overrides[clip.name] = value; }
        }

        public int overridesCount { get { return overrides.Count; } }
    }

    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }

        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
        }
    }

    public partial class Animator : Behaviour
    {
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, AnimatorStateInfo> layers = new Dictionary<int, AnimatorStateInfo>();
        private static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();
        [SerializeField] private RuntimeAnimatorController controller;
        private RuntimeAnimatorController.State state;
        private float stateTime;

        public RuntimeAnimatorController runtimeAnimatorController { get { return controller; } set { controller = value; } }
        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public bool isInitialized { get { return true; } }
        public bool hasBoundPlayables { get { return runtimeAnimatorController != null; } }
        public int layerCount { get { return 1; } }
        public Avatar avatar { get; set; }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                List<AnimatorControllerParameter> list = new List<AnimatorControllerParameter>();
                foreach (KeyValuePair<int, float> kv in floats)
                {
                    list.Add(new AnimatorControllerParameter { name = NameOf(kv.Key), type = AnimatorControllerParameterType.Float, defaultFloat = kv.Value });
                }
                foreach (KeyValuePair<int, int> kv in ints)
                {
                    list.Add(new AnimatorControllerParameter { name = NameOf(kv.Key), type = AnimatorControllerParameterType.Int, defaultInt = kv.Value });
                }
                foreach (KeyValuePair<int, bool> kv in bools)
                {
                    list.Add(new AnimatorControllerParameter { name = NameOf(kv.Key), type = AnimatorControllerParameterType.Bool, defaultBool = kv.Value });
                }
                return list.ToArray();
            }
        }

        public int parameterCount { get { return floats.Count + ints.Count + bools.Count; } }

        private static string NameOf(int hash)
        {
            lock (hashNames)
            {
                return hashNames.TryGetValue(hash, out string n) ? n : hash.ToString();
            }
        }

        public static int StringToHash(string name)
        {
            if (name == null)
            {
                return 0;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte ch in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= ch;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            int hash = (int)~crc;
            lock (hashNames)
            {
                hashNames[hash] = name;
            }
            return hash;
        }

        public void SetFloat(string name, float value) { floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return floats.TryGetValue(id, out float v) ? v : 0f; }
        public void SetInteger(string name, int value) { ints[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return ints.TryGetValue(id, out int v) ? v : 0; }
        public void SetBool(string name, bool value) { bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return bools.TryGetValue(id, out bool v) && v; }
        public void SetTrigger(string name) { bools[StringToHash(name)] = true; }
        public void SetTrigger(int id) { bools[id] = true; }
        public void ResetTrigger(string name) { bools[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { bools[id] = false; }

        public bool IsParameterControlledByCurve(string name)
        {
            return false;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int l = layer < 0 ? 0 : layer;
            layers[l] = new AnimatorStateInfo
            {
                stateHash = stateNameHash,
                normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime,
                length = 1f,
                speed = 1f,
                speedMultiplier = 1f
            };
        }

        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            Play(stateName, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : fixedTime);
        }

        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            Play(stateName, layer, normalizedTimeOffset);
        }

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f)
        {
            Play(stateName, layer, fixedTimeOffset);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return layers.TryGetValue(layerIndex, out AnimatorStateInfo info) ? info : new AnimatorStateInfo { length = 1f, speed = 1f, speedMultiplier = 1f };
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            return default(AnimatorStateInfo);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return new AnimatorClipInfo[0];
        }

        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return layers.TryGetValue(layerIndex, out AnimatorStateInfo info) && info.stateHash == stateID;
        }

        public string GetLayerName(int layerIndex)
        {
            return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
        }

        public int GetLayerIndex(string layerName)
        {
            return layerName == "Base Layer" ? 0 : -1;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerIndex == 0 ? 1f : 0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
        }

        public void Rebind()
        {
            layers.Clear();
        }

        public void Update(float deltaTime)
        {
            foreach (int l in new List<int>(layers.Keys))
            {
                AnimatorStateInfo info = layers[l];
                info.normalizedTime += deltaTime * speed / (info.length > 0f ? info.length : 1f);
                layers[l] = info;
            }
        }

        // The engine's animation step each frame: the controller's state graph starts in its default state and follows the
        // first transition that holds; the behaviours of a state get OnStateExit as it is left and OnStateEnter as it is entered.
        private void Update()
        {
            if (controller == null || controller.states.Count == 0)
            {
                return;
            }
            if (state == null)
            {
                Enter(controller.states[0]);
            }
            else
            {
                stateTime += Time.deltaTime * speed;
            }
            RuntimeAnimatorController.State from = state;
            RuntimeAnimatorController.State to = from.transitions.Find(t => t.parameter == null ? stateTime >= from.length : GetBool(t.parameter) == t.value).to;
            if (to != null)
            {
                foreach (StateMachineBehaviour behaviour in from.behaviours)
                {
                    behaviour.OnStateExit(this, StateInfo(from), 0);
                }
                Enter(to);
            }
        }

        private void Enter(RuntimeAnimatorController.State entered)
        {
            state = entered;
            stateTime = 0f;
            foreach (StateMachineBehaviour behaviour in entered.behaviours)
            {
                behaviour.OnStateEnter(this, StateInfo(entered), 0);
            }
        }

        private AnimatorStateInfo StateInfo(RuntimeAnimatorController.State s)
        {
            return new AnimatorStateInfo { stateHash = StringToHash(s.name), normalizedTime = s.length > 0f ? stateTime / s.length : 1f, length = s.length, speed = 1f, speedMultiplier = 1f };
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            return null;
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            return new T[0];
        }
    }

    public partial class Avatar : Object
    {
        public bool isValid { get { return false; } }
        public bool isHuman { get { return false; } }
    }
}
