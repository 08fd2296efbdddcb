// Stand-in for the Live2D Cubism SDK's CubismExp3Json (Live2D.Cubism.Framework.Json): a .exp3.json expression file.
using System;
using Newtonsoft.Json;

namespace Live2D.Cubism.Framework.Json
{
    [Serializable]
    public sealed partial class CubismExp3Json
    {
        public string Type;

        public float FadeInTime = 1f;

        public float FadeOutTime = 1f;

        public bool IsModelCustomizationExpression;

        public SerializableExpressionParameter[] Parameters = new SerializableExpressionParameter[0];

        public static CubismExp3Json LoadFrom(string exp3Json)
        {
            if (string.IsNullOrEmpty(exp3Json))
            {
                return null;
            }

            CubismExp3Json json = JsonConvert.DeserializeObject<CubismExp3Json>(exp3Json);
            json.Parameters ??= new SerializableExpressionParameter[0];
            return json;
        }

        [Serializable]
        public struct SerializableExpressionParameter
        {
            public string Id;

            public float Value;

            public string Blend;
        }
    }
}
