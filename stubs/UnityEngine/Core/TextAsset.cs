// Stand-in for the engine's TextAsset and Resources (UnityEngine): text assets made from strings or bytes;
// Resources holds only what the start registers (there are no built-in resources).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public partial class TextAsset : Object
    {
        readonly byte[] data;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            data = Encoding.UTF8.GetBytes(text ?? "");
        }

        public TextAsset(byte[] bytes)
        {
            data = bytes ?? Array.Empty<byte>();
        }

        public string text => Encoding.UTF8.GetString(data);

        public byte[] bytes => data;

        public long dataSize => data.Length;

        public override string ToString() => text;
    }

    public static partial class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        // Stand-in only: the start registers what a scene's Resources folder would hold.
        public static void Register(string path, Object asset) => registered[path] = asset;

        internal static void Clear() => registered.Clear();

        public static Object Load(string path) => registered.TryGetValue(path, out Object o) && o != null ? o : null;

        public static Object Load(string path, Type systemTypeInstance) =>
            Load(path) is Object o && systemTypeInstance.IsInstanceOfType(o) ? o : null;

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Finish();
            return op;
        }
    }
}
