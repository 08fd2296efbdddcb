// Stand-in for the engine's Material, Shader and MaterialPropertyBlock (UnityEngine): property values kept by name id,
// keywords kept as a set; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        internal static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        private static readonly HashSet<string> globalKeywords = new HashSet<string>();

        static Shader()
        {
            EngineHost.Resetting += () =>
            {
                globals.Clear();
                globalKeywords.Clear();
            };
        }

        public int maximumLOD { get; set; } = -1;
        public int renderQueue { get; set; } = 2000;
        public bool isSupported { get { return true; } }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }
                return id;
            }
        }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            if (!shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader();
                shader.name = name;
                shaders[name] = shader;
            }
            return shader;
        }

        public static void SetGlobalFloat(string name, float value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { globals[nameID] = value; }
        public static void SetGlobalInt(string name, int value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalInt(int nameID, int value) { globals[nameID] = value; }
        public static void SetGlobalColor(string name, Color value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(int nameID, Color value) { globals[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { globals[nameID] = value; }
        public static void SetGlobalTexture(string name, Texture value) { globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { globals[nameID] = value; }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals[PropertyToID(name)] = value; }
        public static float GetGlobalFloat(string name) { return globals.TryGetValue(PropertyToID(name), out object v) && v is float f ? f : 0f; }
        public static Vector4 GetGlobalVector(string name) { return globals.TryGetValue(PropertyToID(name), out object v) && v is Vector4 f ? f : Vector4.zero; }
        public static void EnableKeyword(string keyword) { globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return globalKeywords.Contains(keyword); }
        public static void WarmupAllShaders() { }
    }

    public partial class Material : Object
    {
        private Dictionary<int, object> valueStore = new Dictionary<int, object>();
        private HashSet<string> keywordStore = new HashSet<string>();
        private Material storeOwner;

        // Instantiate copies a material member-wise; the copy takes its own property tables on first use.
        private Dictionary<int, object> values
        {
            get
            {
                Own();
                return valueStore;
            }
        }

        private HashSet<string> keywords
        {
            get
            {
                Own();
                return keywordStore;
            }
        }

        private void Own()
        {
            if (!ReferenceEquals(storeOwner, this))
            {
                valueStore = new Dictionary<int, object>(valueStore);
                keywordStore = new HashSet<string>(keywordStore);
                storeOwner = this;
            }
        }
        private int queue = -1;

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public int passCount { get { return 1; } }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            if (source == null)
            {
                return;
            }
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public int renderQueue
        {
            get { return queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; }
            set { queue = value; }
        }

        public string[] shaderKeywords
        {
            get { return new List<string>(keywords).ToArray(); }
            set
            {
                keywords.Clear();
                if (value != null)
                {
                    keywords.UnionWith(value);
                }
            }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        private T Get<T>(int id, T fallback)
        {
            return values.TryGetValue(id, out object v) && v is T t ? t : fallback;
        }

        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return values.ContainsKey(nameID) || shader != null; }
        public bool HasFloat(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object v) && v is float; }
        public bool HasColor(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color; }
        public bool HasTexture(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object v) && v is Texture; }

        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get(nameID, 0f); }
        public void SetInt(string name, int value) { values[Shader.PropertyToID(name)] = (float)value; }
        public void SetInt(int nameID, int value) { values[nameID] = (float)value; }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetInteger(string name, int value) { SetInt(name, value); }
        public void SetInteger(int nameID, int value) { SetInt(nameID, value); }
        public int GetInteger(string name) { return GetInt(name); }
        public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get(nameID, new Color(1f, 1f, 1f, 1f)); }
        public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Get(nameID, Vector4.zero); }
        public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID, null); }
        public void SetMatrix(string name, Matrix4x4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { values[nameID] = value; }
        public Matrix4x4 GetMatrix(string name) { return Get(Shader.PropertyToID(name), Matrix4x4.identity); }
        public Matrix4x4 GetMatrix(int nameID) { return Get(nameID, Matrix4x4.identity); }
        public void SetFloatArray(string name, float[] value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloatArray(int nameID, float[] value) { values[nameID] = value; }
        public void SetVectorArray(string name, Vector4[] value) { values[Shader.PropertyToID(name)] = value; }
        public void SetColorArray(string name, Color[] value) { values[Shader.PropertyToID(name)] = value; }
        public void SetBuffer(string name, object value) { values[Shader.PropertyToID(name)] = value; }

        public void SetTextureOffset(string name, Vector2 value) { values[Shader.PropertyToID(name + "_ST.offset")] = value; }
        public Vector2 GetTextureOffset(string name) { return Get(Shader.PropertyToID(name + "_ST.offset"), Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { values[Shader.PropertyToID(name + "_ST.scale")] = value; }
        public Vector2 GetTextureScale(string name) { return Get(Shader.PropertyToID(name + "_ST.scale"), Vector2.one); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
        public void SetOverrideTag(string tag, string val) { }
        public void SetShaderPassEnabled(string passName, bool enabled) { }
        public bool SetPass(int pass) { return true; }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
            {
                return;
            }
            foreach (KeyValuePair<int, object> kv in mat.values)
            {
                values[kv.Key] = kv.Value;
            }
            keywords.Clear();
            keywords.UnionWith(mat.keywords);
            queue = mat.queue;
        }

        public void Lerp(Material start, Material end, float t)
        {
        }
    }

    [System.Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4 }

    public sealed partial class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public bool isEmpty { get { return values.Count == 0; } }

        public void Clear() { values.Clear(); }
        public void SetFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { values[nameID] = value; }
        public float GetFloat(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object v) && v is float f ? f : 0f; }
        public float GetFloat(int nameID) { return values.TryGetValue(nameID, out object v) && v is float f ? f : 0f; }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { values[nameID] = value; }
        public Color GetColor(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object v) && v is Color c ? c : new Color(0, 0, 0, 0); }
        public void SetVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { values[nameID] = value; }
        public Vector4 GetVector(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object v) && v is Vector4 c ? c : Vector4.zero; }
        public void SetTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { values[nameID] = value; }
        public Texture GetTexture(string name) { return values.TryGetValue(Shader.PropertyToID(name), out object v) ? v as Texture : null; }
        public void SetMatrix(string name, Matrix4x4 value) { values[Shader.PropertyToID(name)] = value; }
        public void SetFloatArray(string name, float[] value) { values[Shader.PropertyToID(name)] = value; }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (KeyValuePair<int, object> kv in other.values)
            {
                values[kv.Key] = kv.Value;
            }
        }
    }
}
