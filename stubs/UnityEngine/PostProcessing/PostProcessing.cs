// Stand-in for the engine's post-processing package (UnityEngine.Rendering.PostProcessing): volumes, layers and
// profiles keep their effect settings; parameters keep value and override state; renderers are plain base classes
// (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent { BeforeTransparent = 0, BeforeStack = 1, AfterStack = 2 }

    [Serializable]
    public abstract partial class ParameterOverride
    {
        public bool overrideState;

        internal abstract void CopyFrom(ParameterOverride other);
    }

    [Serializable]
    public partial class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() : this(default(T), false)
        {
        }

        public ParameterOverride(T value) : this(value, false)
        {
        }

        public ParameterOverride(T value, bool overrideState)
        {
            this.value = value;
            this.overrideState = overrideState;
        }

        public virtual void Interp(T from, T to, float t)
        {
            value = t > 0f ? to : from;
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        internal override void CopyFrom(ParameterOverride other)
        {
            if (other is ParameterOverride<T> p)
            {
                value = p.value;
                overrideState = p.overrideState;
            }
        }

        public static implicit operator T(ParameterOverride<T> prop)
        {
            return prop.value;
        }
    }

    [Serializable]
    public sealed partial class FloatParameter : ParameterOverride<float>
    {
        public override void Interp(float from, float to, float t)
        {
            value = from + (to - from) * t;
        }
    }

    [Serializable]
    public sealed partial class IntParameter : ParameterOverride<int>
    {
    }

    [Serializable]
    public sealed partial class BoolParameter : ParameterOverride<bool>
    {
    }

    [Serializable]
    public sealed partial class ColorParameter : ParameterOverride<Color>
    {
    }

    [Serializable]
    public sealed partial class Vector2Parameter : ParameterOverride<Vector2>
    {
    }

    [Serializable]
    public sealed partial class Vector3Parameter : ParameterOverride<Vector3>
    {
    }

    [Serializable]
    public sealed partial class Vector4Parameter : ParameterOverride<Vector4>
    {
    }

    [Serializable]
    public sealed partial class TextureParameter : ParameterOverride<Texture>
    {
    }

    [Serializable]
    public sealed partial class SplineParameter : ParameterOverride<Spline>
    {
    }

    [Serializable]
    public sealed partial class Spline
    {
        public AnimationCurve curve;
        public float zeroValue;
        public float range;

        public Spline(AnimationCurve curve, float zeroValue, bool loop, Vector2 bounds)
        {
            this.curve = curve;
            this.zeroValue = zeroValue;
            range = bounds.magnitude;
        }

        public float Evaluate(float t)
        {
            return curve == null || curve.length == 0 ? zeroValue : curve.Evaluate(t);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed partial class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    [Serializable]
    public partial class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        public BoolParameter enabled = new BoolParameter { value = false };

        public IReadOnlyList<ParameterOverride> parameters
        {
            get
            {
                List<ParameterOverride> list = new List<ParameterOverride>();
                foreach (System.Reflection.FieldInfo f in GetType().GetFields())
                {
                    if (typeof(ParameterOverride).IsAssignableFrom(f.FieldType) && f.GetValue(this) is ParameterOverride p)
                    {
                        list.Add(p);
                    }
                }
                return list;
            }
        }

        public void SetAllOverridesTo(bool state, bool excludeEnabled = true)
        {
            foreach (ParameterOverride p in parameters)
            {
                if (!excludeEnabled || p != enabled)
                {
                    p.overrideState = state;
                }
            }
        }

        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            return enabled.value;
        }
    }

    public sealed partial class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        [NonSerialized]
        public bool isDirty = true;

        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            return (T)AddSettings(typeof(T));
        }

        public PostProcessEffectSettings AddSettings(Type type)
        {
            if (HasSettings(type))
            {
                throw new InvalidOperationException("Effect already exists in the stack");
            }
            PostProcessEffectSettings effect = (PostProcessEffectSettings)CreateInstance(type);
            effect.name = type.Name;
            effect.enabled.value = true;
            settings.Add(effect);
            isDirty = true;
            return effect;
        }

        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (HasSettings(effect.GetType()))
            {
                throw new InvalidOperationException("Effect already exists in the stack");
            }
            settings.Add(effect);
            isDirty = true;
            return effect;
        }

        public void RemoveSettings<T>() where T : PostProcessEffectSettings
        {
            RemoveSettings(typeof(T));
        }

        public void RemoveSettings(Type type)
        {
            if (settings.RemoveAll(s => s != null && s.GetType() == type) == 0)
            {
                throw new InvalidOperationException("Effect doesn't exist in the profile");
            }
            isDirty = true;
        }

        public bool HasSettings<T>() where T : PostProcessEffectSettings
        {
            return HasSettings(typeof(T));
        }

        public bool HasSettings(Type type)
        {
            return settings.Exists(s => s != null && s.GetType() == type);
        }

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            return (T)settings.Find(s => s is T);
        }

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }
    }

    public sealed partial class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal = false;
        public float blendDistance = 0f;
        public float weight = 1f;
        public float priority = 0f;
        private PostProcessProfile instance;

        public PostProcessProfile profile
        {
            get
            {
                if (instance == null && sharedProfile != null)
                {
                    instance = ScriptableObject.CreateInstance<PostProcessProfile>();
                    instance.name = sharedProfile.name;
                    foreach (PostProcessEffectSettings s in sharedProfile.settings)
                    {
                        PostProcessEffectSettings copy = (PostProcessEffectSettings)ScriptableObject.CreateInstance(s.GetType());
                        copy.name = s.name;
                        copy.active = s.active;
                        List<ParameterOverride> from = new List<ParameterOverride>(s.parameters);
                        List<ParameterOverride> to = new List<ParameterOverride>(copy.parameters);
                        for (int i = 0; i < from.Count && i < to.Count; i++)
                        {
                            to[i].CopyFrom(from[i]);
                        }
                        instance.settings.Add(copy);
                    }
                }
                return instance;
            }
            set { instance = value; }
        }

        public bool HasInstantiatedProfile()
        {
            return instance != null;
        }
    }

    public sealed partial class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntialiasing = 2, TemporalAntialiasing = 3 }

        public Transform volumeTrigger;
        public LayerMask volumeLayer;
        public bool stopNaNPropagation = true;
        public bool finalBlitToCameraTarget = false;
        public Antialiasing antialiasingMode = Antialiasing.None;
        public bool breakBeforeColorGrading = false;

        public void Init(PostProcessResources resources)
        {
        }

        public void ResetHistory()
        {
        }

        public T GetSettings<T>() where T : PostProcessEffectSettings
        {
            foreach (PostProcessVolume v in FindObjectsOfType<PostProcessVolume>())
            {
                if (v.isActiveAndEnabled && v.profile != null && v.profile.TryGetSettings(out T s))
                {
                    return s;
                }
            }
            return null;
        }
    }

    public sealed partial class PostProcessResources : ScriptableObject
    {
    }

    public sealed partial class PropertySheet
    {
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
        public Material material { get; internal set; }

        public void ClearKeywords()
        {
            if (material != null)
            {
                material.shaderKeywords = new string[0];
            }
        }

        public void EnableKeyword(string keyword)
        {
            if (material != null)
            {
                material.EnableKeyword(keyword);
            }
        }

        public void DisableKeyword(string keyword)
        {
            if (material != null)
            {
                material.DisableKeyword(keyword);
            }
        }
    }

    public sealed partial class PropertySheetFactory
    {
        private readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();

        public PropertySheet Get(string shaderName)
        {
            return Get(Shader.Find(shaderName));
        }

        public PropertySheet Get(Shader shader)
        {
            if (shader == null)
            {
                throw new ArgumentException("Invalid shader (null)");
            }
            if (!sheets.TryGetValue(shader, out PropertySheet sheet))
            {
                sheet = new PropertySheet { material = new Material(shader) };
                sheets[shader] = sheet;
            }
            return sheet;
        }

        public void Release()
        {
            sheets.Clear();
        }
    }

    public sealed partial class PostProcessRenderContext
    {
        public Camera camera { get; set; }
        public CommandBuffer command { get; set; } = new CommandBuffer();
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public RenderTextureFormat sourceFormat { get; set; }
        public bool flip { get; set; }
        public PostProcessResources resources { get; set; }
        public PropertySheetFactory propertySheets { get; } = new PropertySheetFactory();
        public int width { get; set; }
        public int height { get; set; }
        public bool isSceneView { get { return false; } }
        public bool stereoActive { get { return false; } }

        public void GetScreenSpaceTemporaryRT(CommandBuffer cmd, int nameID, int depthBufferBits = 0, RenderTextureFormat colorFormat = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, FilterMode filter = FilterMode.Bilinear, int widthOverride = 0, int heightOverride = 0)
        {
        }
    }

    public abstract partial class PostProcessEffectRenderer
    {
        protected bool m_ResetHistory = true;

        public virtual void Init()
        {
        }

        public virtual DepthTextureMode GetCameraFlags()
        {
            return DepthTextureMode.None;
        }

        public virtual void ResetHistory()
        {
            m_ResetHistory = true;
        }

        public virtual void Release()
        {
            ResetHistory();
        }

        public abstract void Render(PostProcessRenderContext context);

        internal abstract void SetSettings(PostProcessEffectSettings settings);
    }

    public abstract partial class PostProcessEffectRenderer<T> : PostProcessEffectRenderer where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }

        internal override void SetSettings(PostProcessEffectSettings settings)
        {
            this.settings = (T)settings;
        }
    }

    public static partial class RuntimeUtilities
    {
        public static bool isLinearColorSpace { get { return false; } }

        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false)
        {
        }

        public static void BlitFullscreenTriangle(this CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, bool clear = false)
        {
        }

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }
    }
}
