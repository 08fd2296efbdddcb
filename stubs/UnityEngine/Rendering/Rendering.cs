// Stand-in for the engine's UnityEngine.Rendering module: CommandBuffer records nothing, AsyncGPUReadback requests
// copy the texture's CPU pixels (RGBA bytes) and complete when asked whether they are done or on WaitAllRequests,
// SortingGroup keeps its values.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }

    public enum GraphicsDeviceType
    {
        Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21
    }

    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6,
        DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10
    }

    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }

    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }

    public enum CameraEvent { BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20 }

    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }

    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }

    public partial struct RenderTargetIdentifier
    {
        public Texture texture;
        public BuiltinRenderTextureType type;
        public int nameID;

        public RenderTargetIdentifier(Texture tex)
        {
            texture = tex;
            type = BuiltinRenderTextureType.None;
            nameID = 0;
        }

        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            texture = null;
            this.type = type;
            nameID = 0;
        }

        public RenderTargetIdentifier(int nameID)
        {
            texture = null;
            type = BuiltinRenderTextureType.None;
            this.nameID = nameID;
        }

        public static implicit operator RenderTargetIdentifier(Texture tex)
        {
            return new RenderTargetIdentifier(tex);
        }

        public static implicit operator RenderTargetIdentifier(RenderTexture tex)
        {
            return new RenderTargetIdentifier(tex);
        }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            return new RenderTargetIdentifier(type);
        }

        public static implicit operator RenderTargetIdentifier(int nameID)
        {
            return new RenderTargetIdentifier(nameID);
        }
    }

    public partial class CommandBuffer : IDisposable
    {
        public string name { get; set; }

        public int sizeInBytes { get { return 0; } }

        public void SetRenderTarget(RenderTargetIdentifier rt)
        {
        }

        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass = -1)
        {
        }

        public void SetGlobalTexture(string name, RenderTargetIdentifier value)
        {
        }

        public void SetGlobalFloat(string name, float value)
        {
        }

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point)
        {
        }

        public void ReleaseTemporaryRT(int nameID)
        {
        }

        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1)
        {
        }

        public void Clear()
        {
        }

        public void Release()
        {
        }

        public void Dispose()
        {
        }
    }

    public partial class SortingGroup : Behaviour
    {
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public int sortingGroupID { get; set; }
    }

    public partial struct AsyncGPUReadbackRequest : IEquatable<AsyncGPUReadbackRequest>
    {
        internal sealed class State
        {
            public byte[] data;
            public object target;
            public Delegate callback;
            public bool done;
            public int width;
            public int height;
        }

        private readonly State state;

        internal AsyncGPUReadbackRequest(State state)
        {
            this.state = state;
        }

        public bool done
        {
            get
            {
                AsyncGPUReadback.Complete(state);
                return state == null || state.done;
            }
        }

        public bool hasError { get { return state == null; } }

        public int layerCount { get { return 1; } }

        public int layerDataSize { get { return state?.data.Length ?? 0; } }

        public int width { get { return state?.width ?? 0; } }

        public int height { get { return state?.height ?? 0; } }

        public int depth { get { return 1; } }

        public void Update()
        {
            AsyncGPUReadback.Complete(state);
        }

        public void WaitForCompletion()
        {
            AsyncGPUReadback.Complete(state);
        }

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            if (state?.target is NativeArray<T> target)
            {
                return target;
            }
            int size = System.Runtime.CompilerServices.Unsafe.SizeOf<T>();
            return new NativeArray<T>((state?.data.Length ?? 0) / size, Allocator.None);
        }

        public bool Equals(AsyncGPUReadbackRequest other)
        {
            return ReferenceEquals(state, other.state);
        }

        public override bool Equals(object obj)
        {
            return obj is AsyncGPUReadbackRequest other && Equals(other);
        }

        public override int GetHashCode()
        {
            return state == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(state);
        }
    }

    public static partial class AsyncGPUReadback
    {
        private static readonly List<AsyncGPUReadbackRequest.State> pending = new List<AsyncGPUReadbackRequest.State>();

        static AsyncGPUReadback()
        {
            EngineHost.Resetting += pending.Clear;
        }

        private static AsyncGPUReadbackRequest Start(Texture src, object target, Delegate callback)
        {
            int w = src != null ? src.width : 0;
            int h = src != null ? src.height : 0;
            AsyncGPUReadbackRequest.State s = new AsyncGPUReadbackRequest.State { data = new byte[w * h * 4], target = target, callback = callback, width = w, height = h };
            Color32[] px = src != null ? src.PixelData : null;
            for (int i = 0; px != null && i < px.Length && i < w * h; i++)
            {
                s.data[i * 4] = px[i].r;
                s.data[i * 4 + 1] = px[i].g;
                s.data[i * 4 + 2] = px[i].b;
                s.data[i * 4 + 3] = px[i].a;
            }
            if (target is NativeArray<byte> bytes)
            {
                s.data.AsSpan(0, Math.Min(s.data.Length, bytes.Length)).CopyTo(bytes.AsSpan());
            }
            pending.Add(s);
            return new AsyncGPUReadbackRequest(s);
        }

        internal static void Complete(AsyncGPUReadbackRequest.State s)
        {
            if (s == null || s.done)
            {
                return;
            }
            s.done = true;
            pending.Remove(s);
            if (s.callback is Action<AsyncGPUReadbackRequest> cb)
            {
                cb(new AsyncGPUReadbackRequest(s));
            }
        }

        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null)
        {
            return Start(src, null, callback);
        }

        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, TextureFormat dstFormat, Action<AsyncGPUReadbackRequest> callback = null)
        {
            return Start(src, null, callback);
        }

        public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex = 0, Action<AsyncGPUReadbackRequest> callback = null) where T : struct
        {
            return Start(src, output, callback);
        }

        public static void WaitAllRequests()
        {
            foreach (AsyncGPUReadbackRequest.State s in pending.ToArray())
            {
                Complete(s);
            }
        }
    }
}
