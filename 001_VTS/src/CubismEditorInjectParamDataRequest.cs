using System;
using System.Collections.Generic;

namespace VTS.Core
{
    /// <summary>
    /// Sends parameter values to the model open in the editor.
    /// </summary>
    [Serializable]
    public class CubismEditorInjectParamDataRequest : Live2DEditorMessageWithData<CubismEditorInjectParamDataRequest.InjectData>
    {
        public CubismEditorInjectParamDataRequest()
        {
            Method = "SetParameterValues";
            Type = TYPE_REQUEST;
        }

        [Serializable]
        public class InjectData
        {
            public string ModelUID;
            public List<ParamData> Parameters = new List<ParamData>();
        }

        [Serializable]
        public class ParamData
        {
            public string Id;
            public float Value;
        }
    }
}
