// Stand-in for the engine's renderer components (UnityEngine): Renderer, MeshRenderer, SpriteRenderer, LineRenderer,
// TrailRenderer, SortingLayer. They keep what is set on them; Renderer.material makes the per-renderer copy the engine
// makes on first access.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum SpriteMaskInteraction { None = 0, VisibleInsideMask = 1, VisibleOutsideMask = 2 }

    public enum SpriteTileMode { Continuous = 0, Adaptive = 1 }

    public enum LineTextureMode { Stretch = 0, Tile = 1, DistributePerSegment = 2, RepeatPerSegment = 3 }

    public enum LineAlignment { View = 0, TransformZ = 1 }

    public partial struct SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };

        public int id { get; private set; }
        public string name { get; private set; }
        public int value { get { return names.IndexOf(name); } }

        public static SortingLayer[] layers
        {
            get
            {
                SortingLayer[] result = new SortingLayer[names.Count];
                for (int i = 0; i < names.Count; i++)
                {
                    result[i] = new SortingLayer { id = NameToID(names[i]), name = names[i] };
                }
                return result;
            }
        }

        private static int Ensure(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return 0;
            }
            int index = names.IndexOf(layerName);
            if (index < 0)
            {
                names.Add(layerName);
                index = names.Count - 1;
            }
            return index;
        }

        public static int NameToID(string name)
        {
            return Ensure(name);
        }

        public static string IDToName(int id)
        {
            return id >= 0 && id < names.Count ? names[id] : "<unknown layer>";
        }

        public static int GetLayerValueFromName(string name)
        {
            return Ensure(name);
        }

        public static int GetLayerValueFromID(int id)
        {
            return id;
        }

        public static bool IsValid(int id)
        {
            return id >= 0 && id < names.Count;
        }
    }

    public partial class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;
        private MaterialPropertyBlock block;
        private bool rendererEnabled = true;

        public bool enabled { get { return rendererEnabled; } set { rendererEnabled = value; } }
        public bool isVisible { get { return rendererEnabled && gameObject != null && gameObject.activeInHierarchy; } }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public bool forceRenderingOff { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public int rendererPriority { get; set; }
        public uint renderingLayerMask { get; set; } = 1;
        public Bounds localBounds { get; set; }
        public LightProbeUsage lightProbeUsage { get; set; }
        public ReflectionProbeUsage reflectionProbeUsage { get; set; }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position + localBounds.center, localBounds.size); }
            set { localBounds = value; }
        }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set
            {
                if (shared.Length == 0)
                {
                    shared = new Material[1];
                }
                shared[0] = value;
                instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set
            {
                shared = value != null ? (Material[])value.Clone() : new Material[0];
                instanced = false;
            }
        }

        public Material material
        {
            get
            {
                Material[] m = materials;
                return m.Length > 0 ? m[0] : null;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < shared.Length; i++)
                    {
                        if (shared[i] != null)
                        {
                            Material copy = new Material(shared[i]);
                            copy.name = shared[i].name + " (Instance)";
                            shared[i] = copy;
                        }
                    }
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; }
        }

        public void GetSharedMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(shared);
        }

        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(materials);
        }

        public bool HasPropertyBlock()
        {
            return block != null && !block.isEmpty;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (block != null)
            {
                properties.CopyFrom(block);
            }
            else
            {
                properties.Clear();
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            GetPropertyBlock(properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                block = null;
                return;
            }
            block ??= new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            SetPropertyBlock(properties);
        }
    }

    public partial class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public partial class SpriteRenderer : Renderer
    {
        private Vector2 drawSize;

        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
        public SpriteTileMode tileMode { get; set; }
        public float adaptiveModeThreshold { get; set; } = 0.5f;

        public Vector2 size
        {
            get
            {
                if (drawMode == SpriteDrawMode.Simple && sprite != null)
                {
                    return new Vector2(sprite.bounds.size.x, sprite.bounds.size.y);
                }
                return drawSize;
            }
            set { drawSize = value; }
        }

        public override Bounds bounds
        {
            get
            {
                if (sprite == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }
                Bounds b = sprite.bounds;
                Vector3 scale = transform.lossyScale;
                return new Bounds(transform.position + Vector3.Scale(b.center, scale), Vector3.Scale(b.size, new Vector3(System.Math.Abs(scale.x), System.Math.Abs(scale.y), System.Math.Abs(scale.z))));
            }
            set { localBounds = value; }
        }
    }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] points = new Vector3[0];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; }
        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Gradient colorGradient { get; set; }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public bool generateLightingData { get; set; }

        public int positionCount
        {
            get { return points.Length; }
            set { System.Array.Resize(ref points, System.Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return points[index];
        }

        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, points, System.Math.Min(positions.Length, points.Length));
        }

        public int GetPositions(Vector3[] positions)
        {
            int n = System.Math.Min(positions.Length, points.Length);
            System.Array.Copy(points, positions, n);
            return n;
        }
    }

    public partial class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Color endColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Gradient colorGradient { get; set; }
        public bool emitting { get; set; } = true;
        public float minVertexDistance { get; set; } = 0.1f;
        public int positionCount { get { return 0; } }

        public void Clear()
        {
        }
    }
}
