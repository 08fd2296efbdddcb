// Stand-in for the Live2D Cubism SDK's CubismModel3Json (Live2D.Cubism.Framework.Json): reads a .model3.json and
// builds the model. The .moc3 is a closed binary format: it is read (so a missing one fails the load) but not
// parsed; parameters, parts and drawables come from the display-info file (.cdi3.json), whose entries may carry
// the stand-in's extra fields Minimum/Maximum/Default (parameters) and a "Drawables" list of art mesh IDs.
using System;
using System.Collections.Generic;
using System.IO;
using Live2D.Cubism.Core;
using Live2D.Cubism.Framework.UserData;
using Live2D.Cubism.Rendering;
using Newtonsoft.Json;
using UnityEngine;

namespace Live2D.Cubism.Framework.Json
{
    [Serializable]
    public sealed partial class CubismModel3Json
    {
        public delegate object LoadAssetAtPathHandler(Type assetType, string assetPath);

        public int Version;

        public SerializableFileReferences FileReferences = new SerializableFileReferences();

        public SerializableGroup[] Groups = new SerializableGroup[0];

        [JsonIgnore]
        public string AssetPath { get; private set; }

        [JsonIgnore]
        public LoadAssetAtPathHandler LoadAssetAtPath { get; private set; }

        private byte[] moc3;

        private Texture2D[] textures;

        [JsonIgnore]
        public byte[] Moc3
        {
            get { return moc3 ??= (byte[])LoadReferencedAsset(typeof(byte[]), FileReferences.Moc); }
        }

        [JsonIgnore]
        public Texture2D[] Textures
        {
            get
            {
                if (textures == null)
                {
                    string[] files = FileReferences.Textures ?? new string[0];
                    textures = new Texture2D[files.Length];
                    for (int i = 0; i < files.Length; i++)
                    {
                        textures[i] = (Texture2D)LoadReferencedAsset(typeof(Texture2D), files[i]);
                    }
                }

                return textures;
            }
        }

        [JsonIgnore]
        public CubismDisplayInfo3Json DisplayInfo3Json
        {
            get { return displayInfo ??= CubismDisplayInfo3Json.LoadFrom(LoadReferencedAsset(typeof(string), FileReferences.DisplayInfo) as string) ?? new CubismDisplayInfo3Json(); }
        }

        private CubismDisplayInfo3Json displayInfo;

        private string physics3Json;

        [JsonIgnore]
        public string Physics3Json
        {
            get { return physics3Json ??= LoadReferencedAsset(typeof(string), FileReferences.Physics) as string; }
        }

        public static CubismModel3Json LoadAtPath(string assetPath, LoadAssetAtPathHandler loadAssetAtPath)
        {
            string text = loadAssetAtPath(typeof(string), assetPath) as string;
            CubismModel3Json json = JsonConvert.DeserializeObject<CubismModel3Json>(text);
            json.AssetPath = assetPath;
            json.LoadAssetAtPath = loadAssetAtPath;
            json.FileReferences ??= new SerializableFileReferences();
            json.Groups ??= new SerializableGroup[0];
            return json;
        }

        private object LoadReferencedAsset(Type type, string relativePath)
        {
            if (string.IsNullOrEmpty(relativePath))
            {
                return null;
            }

            return LoadAssetAtPath(type, Path.Combine(Path.GetDirectoryName(AssetPath), relativePath));
        }

        public CubismModel ToModel(bool shouldImportAsOriginalWorkflow = false)
        {
            if (Moc3 == null)
            {
                throw new FileNotFoundException("The model has no .moc3 file.");
            }

            Texture2D[] modelTextures = Textures;
            _ = Physics3Json;
            CubismDisplayInfo3Json displayInfo = DisplayInfo3Json;

            string modelName = Path.GetFileName(AssetPath);
            modelName = modelName.EndsWith(".model3.json", StringComparison.OrdinalIgnoreCase) ? modelName.Substring(0, modelName.Length - ".model3.json".Length) : modelName;
            GameObject root = new GameObject(modelName);
            CubismModel model = root.AddComponent<CubismModel>();

            Transform parameterRoot = new GameObject("Parameters").transform;
            parameterRoot.SetParent(root.transform, false);
            List<CubismParameter> parameters = new List<CubismParameter>();
            foreach (CubismDisplayInfo3Json.SerializableParameters info in displayInfo.Parameters)
            {
                GameObject go = new GameObject(info.Id);
                go.transform.SetParent(parameterRoot, false);
                CubismParameter parameter = go.AddComponent<CubismParameter>();
                parameter.Id = info.Id;
                parameter.MinimumValue = info.Minimum ?? 0f;
                parameter.MaximumValue = info.Maximum ?? 1f;
                parameter.DefaultValue = info.Default ?? Mathf.Clamp(0f, parameter.MinimumValue, parameter.MaximumValue);
                parameter.Value = parameter.DefaultValue;
                go.AddComponent<CubismDisplayInfoParameterName>().Name = info.Name;
                parameters.Add(parameter);
            }

            Transform partRoot = new GameObject("Parts").transform;
            partRoot.SetParent(root.transform, false);
            List<CubismPart> parts = new List<CubismPart>();
            foreach (CubismDisplayInfo3Json.SerializableParts info in displayInfo.Parts)
            {
                GameObject go = new GameObject(info.Id);
                go.transform.SetParent(partRoot, false);
                CubismPart part = go.AddComponent<CubismPart>();
                part.Id = info.Id;
                parts.Add(part);
            }

            Transform drawableRoot = new GameObject("Drawables").transform;
            drawableRoot.SetParent(root.transform, false);
            List<CubismDrawable> drawables = new List<CubismDrawable>();
            foreach (CubismDisplayInfo3Json.SerializableDrawables info in displayInfo.Drawables)
            {
                GameObject go = new GameObject(info.Id);
                go.transform.SetParent(drawableRoot, false);
                CubismDrawable drawable = go.AddComponent<CubismDrawable>();
                drawable.Id = info.Id;
                drawable.UnmanagedIndex = drawables.Count;
                drawable.TextureIndex = info.TextureIndex;
                drawable.VertexPositions = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) };
                drawable.VertexUvs = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };
                drawable.Indices = new[] { 0, 1, 2, 0, 2, 3 };
                MeshFilter filter = go.AddComponent<MeshFilter>();
                filter.mesh = new Mesh { vertices = drawable.VertexPositions, uv = drawable.VertexUvs, triangles = drawable.Indices };
                MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
                meshRenderer.sharedMaterial = new Material(Shader.Find("Live2D Cubism/Unlit")); // the SDK's built-in drawable material
                CubismRenderer renderer = go.AddComponent<CubismRenderer>();
                renderer.Mesh = filter.mesh;
                renderer.MeshRenderer = meshRenderer;
                renderer.MainTexture = info.TextureIndex >= 0 && info.TextureIndex < modelTextures.Length ? modelTextures[info.TextureIndex] : null;
                drawables.Add(drawable);
            }

            model.Parameters = parameters.ToArray();
            model.Parts = parts.ToArray();
            model.Drawables = drawables.ToArray();
            root.AddComponent<CubismRenderController>().Init(model);
            root.AddComponent<CubismUpdateController>();

            string userData = LoadReferencedAsset(typeof(string), FileReferences.UserData) as string;
            if (userData != null)
            {
                CubismUserData3Json data = JsonConvert.DeserializeObject<CubismUserData3Json>(userData);
                foreach (CubismUserData3Json.SerializableUserData entry in data?.UserData ?? new CubismUserData3Json.SerializableUserData[0])
                {
                    CubismDrawable target = drawables.Find(d => d.Id == entry.Id);
                    if (target != null && string.Equals(entry.Target, "ArtMesh", StringComparison.OrdinalIgnoreCase))
                    {
                        target.gameObject.AddComponent<CubismUserDataTag>().Value = entry.Value;
                    }
                }
            }

            return model;
        }

        [Serializable]
        public partial class SerializableFileReferences
        {
            public string Moc;

            public string[] Textures = new string[0];

            public string Pose;

            public string Physics;

            public string UserData;

            public string DisplayInfo;
        }

        [Serializable]
        public struct SerializableGroup
        {
            public string Target;

            public string Name;

            public string[] Ids;
        }

        private sealed class CubismUserData3Json
        {
            public SerializableUserData[] UserData;

            public sealed class SerializableUserData
            {
                public string Target;

                public string Id;

                public string Value;
            }
        }
    }
}
