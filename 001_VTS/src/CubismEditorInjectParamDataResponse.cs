using System;

namespace VTS.Core
{
    /// <summary>
    /// The editor's answer to sent parameter values.
    /// </summary>
    [Serializable]
    public class CubismEditorInjectParamDataResponse : Live2DEditorMessageWithData<Live2DEditorMessage.NoData>
    {
        public CubismEditorInjectParamDataResponse()
        {
            Method = "SetParameterValues";
            Type = TYPE_RESPONSE;
        }
    }
}
