// Stand-in for the Live2D Cubism SDK's CubismDisplayInfo3Json (Live2D.Cubism.Framework.Json): a .cdi3.json
// display-info file (parameter, group and part names; the stand-in's extra fields are described in CubismModel3Json.cs).
using System;
using Newtonsoft.Json;

namespace Live2D.Cubism.Framework.Json
{
    [Serializable]
    public sealed partial class CubismDisplayInfo3Json
    {
        public int Version;

        public SerializableParameters[] Parameters = new SerializableParameters[0];

        public SerializableParameterGroups[] ParameterGroups = new SerializableParameterGroups[0];

        public SerializableParts[] Parts = new SerializableParts[0];

        public SerializableDrawables[] Drawables = new SerializableDrawables[0];

        public static CubismDisplayInfo3Json LoadFrom(string displayInfo3Json)
        {
            if (string.IsNullOrEmpty(displayInfo3Json))
            {
                return null;
            }

            CubismDisplayInfo3Json json = JsonConvert.DeserializeObject<CubismDisplayInfo3Json>(displayInfo3Json);
            json.Parameters ??= new SerializableParameters[0];
            json.ParameterGroups ??= new SerializableParameterGroups[0];
            json.Parts ??= new SerializableParts[0];
            json.Drawables ??= new SerializableDrawables[0];
            return json;
        }

        [Serializable]
        public struct SerializableParameters
        {
            public string Id;

            public string GroupId;

            public string Name;

            public float? Minimum;

            public float? Maximum;

            public float? Default;
        }

        [Serializable]
        public struct SerializableParameterGroups
        {
            public string Id;

            public string GroupId;

            public string Name;
        }

        [Serializable]
        public struct SerializableParts
        {
            public string Id;

            public string Name;
        }

        [Serializable]
        public struct SerializableDrawables
        {
            public string Id;

            public int TextureIndex;
        }
    }
}
