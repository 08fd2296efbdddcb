// Stand-in for the engine's ParticleSystem and ParticleSystemRenderer (UnityEngine): modules are structs that read and
// write the system's kept values like the engine's do; Play/Stop/Emit only track state and a particle count.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }

    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }

    public enum ParticleSystemCullingMode { Automatic = 0, PauseAndCatchup = 1, Pause = 2, AlwaysSimulate = 3 }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12, Rectangle = 18 }

    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }

    public partial class ParticleSystem : Component
    {
        internal sealed class Values
        {
            private readonly Dictionary<string, object> kept = new Dictionary<string, object>();

            public T Get<T>(T fallback = default(T), [CallerMemberName] string key = null)
            {
                return kept.TryGetValue(key, out object v) ? (T)v : fallback;
            }

            public void Set<T>(T value, [CallerMemberName] string key = null)
            {
                kept[key] = value;
            }
        }

        public partial struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get { return constantMax; } set { constantMax = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }

            public MinMaxCurve(float constant) : this()
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this()
            {
                mode = ParticleSystemCurveMode.TwoCurves;
                curveMultiplier = multiplier;
                curveMin = min;
                curveMax = max;
            }

            public float Evaluate(float time, float lerpFactor = 1f)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants:
                        return constantMin + (constantMax - constantMin) * lerpFactor;
                    case ParticleSystemCurveMode.Curve:
                        return curve != null ? curve.Evaluate(time) * curveMultiplier : 0f;
                    case ParticleSystemCurveMode.TwoCurves:
                        float a = curveMin != null ? curveMin.Evaluate(time) : 0f;
                        float b = curveMax != null ? curveMax.Evaluate(time) : 0f;
                        return (a + (b - a) * lerpFactor) * curveMultiplier;
                    default:
                        return constantMax;
                }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public partial struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get { return colorMax; } set { colorMax = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get { return gradientMax; } set { gradientMax = value; } }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

            public MinMaxGradient(Color color) : this()
            {
                mode = ParticleSystemGradientMode.Color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                mode = ParticleSystemGradientMode.TwoColors;
                colorMin = min;
                colorMax = max;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                mode = ParticleSystemGradientMode.Gradient;
                gradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max) : this()
            {
                mode = ParticleSystemGradientMode.TwoGradients;
                gradientMin = min;
                gradientMax = max;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }

            public static implicit operator MinMaxGradient(Gradient gradient)
            {
                return new MinMaxGradient(gradient);
            }
        }

        public partial struct MainModule
        {
            private readonly Values v;
            internal MainModule(Values v) { this.v = v; }
            public float duration { get { return v.Get(5f); } set { v.Set(value); } }
            public bool loop { get { return v.Get(true); } set { v.Set(value); } }
            public bool prewarm { get { return v.Get(false); } set { v.Set(value); } }
            public bool playOnAwake { get { return v.Get(true); } set { v.Set(value); } }
            public MinMaxCurve startDelay { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public MinMaxCurve startLifetime { get { return v.Get<MinMaxCurve>(5f); } set { v.Set(value); } }
            public MinMaxCurve startSpeed { get { return v.Get<MinMaxCurve>(5f); } set { v.Set(value); } }
            public bool startSize3D { get { return v.Get(false); } set { v.Set(value); } }
            public MinMaxCurve startSize { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public MinMaxCurve startSizeX { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public MinMaxCurve startSizeY { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public MinMaxCurve startSizeZ { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public bool startRotation3D { get { return v.Get(false); } set { v.Set(value); } }
            public MinMaxCurve startRotation { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public MinMaxGradient startColor { get { return v.Get<MinMaxGradient>(new Color(1f, 1f, 1f, 1f)); } set { v.Set(value); } }
            public MinMaxCurve gravityModifier { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public float gravityModifierMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public ParticleSystemSimulationSpace simulationSpace { get { return v.Get(ParticleSystemSimulationSpace.Local); } set { v.Set(value); } }
            public float simulationSpeed { get { return v.Get(1f); } set { v.Set(value); } }
            public bool useUnscaledTime { get { return v.Get(false); } set { v.Set(value); } }
            public ParticleSystemScalingMode scalingMode { get { return v.Get(ParticleSystemScalingMode.Local); } set { v.Set(value); } }
            public int maxParticles { get { return v.Get(1000); } set { v.Set(value); } }
            public ParticleSystemCullingMode cullingMode { get { return v.Get(ParticleSystemCullingMode.Automatic); } set { v.Set(value); } }
            public ParticleSystemStopAction stopAction { get { return v.Get(ParticleSystemStopAction.None); } set { v.Set(value); } }
        }

        public partial struct EmissionModule
        {
            private readonly Values v;
            internal EmissionModule(Values v) { this.v = v; }
            public bool enabled { get { return v.Get(true); } set { v.Set(value); } }
            public MinMaxCurve rateOverTime { get { return v.Get<MinMaxCurve>(10f); } set { v.Set(value); } }
            public float rateOverTimeMultiplier { get { return rateOverTime.constant; } set { rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public int burstCount { get { return v.Get(0); } set { v.Set(value); } }
        }

        public partial struct ShapeModule
        {
            private readonly Values v;
            internal ShapeModule(Values v) { this.v = v; }
            public bool enabled { get { return v.Get(true); } set { v.Set(value); } }
            public ParticleSystemShapeType shapeType { get { return v.Get(ParticleSystemShapeType.Cone); } set { v.Set(value); } }
            public float radius { get { return v.Get(1f); } set { v.Set(value); } }
            public float radiusThickness { get { return v.Get(1f); } set { v.Set(value); } }
            public float angle { get { return v.Get(25f); } set { v.Set(value); } }
            public float arc { get { return v.Get(360f); } set { v.Set(value); } }
            public Vector3 position { get { return v.Get(Vector3.zero); } set { v.Set(value); } }
            public Vector3 rotation { get { return v.Get(Vector3.zero); } set { v.Set(value); } }
            public Vector3 scale { get { return v.Get(Vector3.one); } set { v.Set(value); } }
            public Vector3 boxThickness { get { return v.Get(Vector3.zero); } set { v.Set(value); } }
        }

        public partial struct SizeOverLifetimeModule
        {
            private readonly Values v;
            internal SizeOverLifetimeModule(Values v) { this.v = v; }
            public bool enabled { get { return v.Get(false); } set { v.Set(value); } }
            public MinMaxCurve size { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public float sizeMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public MinMaxCurve x { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public MinMaxCurve y { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public MinMaxCurve z { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public float xMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public float yMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public float zMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public bool separateAxes { get { return v.Get(false); } set { v.Set(value); } }
        }

        public partial struct RotationOverLifetimeModule
        {
            private readonly Values v;
            internal RotationOverLifetimeModule(Values v) { this.v = v; }
            public bool enabled { get { return v.Get(false); } set { v.Set(value); } }
            public MinMaxCurve x { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public MinMaxCurve y { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public MinMaxCurve z { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public bool separateAxes { get { return v.Get(false); } set { v.Set(value); } }
        }

        public partial struct ForceOverLifetimeModule
        {
            private readonly Values v;
            internal ForceOverLifetimeModule(Values v) { this.v = v; }
            public bool enabled { get { return v.Get(false); } set { v.Set(value); } }
            public MinMaxCurve x { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public MinMaxCurve y { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public MinMaxCurve z { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public float xMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public float yMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public float zMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public ParticleSystemSimulationSpace space { get { return v.Get(ParticleSystemSimulationSpace.Local); } set { v.Set(value); } }
        }

        public partial struct NoiseModule
        {
            private readonly Values v;
            internal NoiseModule(Values v) { this.v = v; }
            public bool enabled { get { return v.Get(false); } set { v.Set(value); } }
            public MinMaxCurve strength { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public float strengthMultiplier { get { return v.Get(1f); } set { v.Set(value); } }
            public MinMaxCurve strengthX { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public MinMaxCurve strengthY { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public MinMaxCurve strengthZ { get { return v.Get<MinMaxCurve>(1f); } set { v.Set(value); } }
            public bool separateAxes { get { return v.Get(false); } set { v.Set(value); } }
            public float frequency { get { return v.Get(0.5f); } set { v.Set(value); } }
            public MinMaxCurve scrollSpeed { get { return v.Get<MinMaxCurve>(0f); } set { v.Set(value); } }
            public bool damping { get { return v.Get(true); } set { v.Set(value); } }
            public int octaveCount { get { return v.Get(1); } set { v.Set(value); } }
        }

        public partial struct ColorOverLifetimeModule
        {
            private readonly Values v;
            internal ColorOverLifetimeModule(Values v) { this.v = v; }
            public bool enabled { get { return v.Get(false); } set { v.Set(value); } }
            public MinMaxGradient color { get { return v.Get<MinMaxGradient>(new Color(1f, 1f, 1f, 1f)); } set { v.Set(value); } }
        }

        public partial struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        private readonly Values mainValues = new Values();
        private readonly Values emissionValues = new Values();
        private readonly Values shapeValues = new Values();
        private readonly Values sizeValues = new Values();
        private readonly Values rotationValues = new Values();
        private readonly Values forceValues = new Values();
        private readonly Values noiseValues = new Values();
        private readonly Values colorValues = new Values();
        private bool playing;
        private bool paused;
        private int count;

        public MainModule main { get { return new MainModule(mainValues); } }
        public EmissionModule emission { get { return new EmissionModule(emissionValues); } }
        public ShapeModule shape { get { return new ShapeModule(shapeValues); } }
        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(sizeValues); } }
        public RotationOverLifetimeModule rotationOverLifetime { get { return new RotationOverLifetimeModule(rotationValues); } }
        public ForceOverLifetimeModule forceOverLifetime { get { return new ForceOverLifetimeModule(forceValues); } }
        public NoiseModule noise { get { return new NoiseModule(noiseValues); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(colorValues); } }

        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return !playing; } }
        public bool isEmitting { get { return playing && !paused; } }
        public bool IsAlive(bool withChildren = true) { return playing || count > 0; }
        public int particleCount { get { return count; } }
        public float time { get; set; }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;

        public void Play(bool withChildren = true)
        {
            playing = true;
            paused = false;
        }

        public void Pause(bool withChildren = true)
        {
            paused = true;
        }

        public void Stop(bool withChildren = true)
        {
            Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            playing = false;
            paused = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                count = 0;
            }
        }

        public void Clear(bool withChildren = true)
        {
            count = 0;
        }

        public void Emit(int emitCount)
        {
            count = System.Math.Min(count + System.Math.Max(0, emitCount), main.maxParticles);
        }

        public void Emit(EmitParams emitParams, int emitCount)
        {
            Emit(emitCount);
        }

        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            time = restart ? t : time + t;
        }
    }

    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }

    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float sortingFudge { get; set; }
        public Vector3 pivot { get; set; }
        public bool allowRoll { get; set; } = true;
    }
}
