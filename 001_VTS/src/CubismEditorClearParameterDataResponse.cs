using System;

namespace VTS.Core
{
    /// <summary>
    /// The editor's answer to the reset.
    /// </summary>
    [Serializable]
    public class CubismEditorClearParameterDataResponse : Live2DEditorMessageWithData<Live2DEditorMessage.NoData>
    {
        public CubismEditorClearParameterDataResponse()
        {
            Method = "ClearParameterValues";
            Type = TYPE_RESPONSE;
        }
    }
}
