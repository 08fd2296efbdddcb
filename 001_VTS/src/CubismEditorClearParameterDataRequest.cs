using System;

namespace VTS.Core
{
    /// <summary>
    /// Resets the parameter values this program sent to the editor's model.
    /// </summary>
    [Serializable]
    public class CubismEditorClearParameterDataRequest : Live2DEditorMessageWithData<Live2DEditorMessage.ModelUIDData>
    {
        public CubismEditorClearParameterDataRequest()
        {
            Method = "ClearParameterValues";
            Type = TYPE_REQUEST;
        }
    }
}
