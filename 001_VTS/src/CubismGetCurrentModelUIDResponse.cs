using System;

namespace VTS.Core
{
    /// <summary>
    /// The ID of the model open in the editor.
    /// </summary>
    [Serializable]
    public class CubismGetCurrentModelUIDResponse : Live2DEditorMessageWithData<Live2DEditorMessage.ModelUIDData>
    {
        public CubismGetCurrentModelUIDResponse()
        {
            Method = "GetCurrentModelUID";
            Type = TYPE_RESPONSE;
        }
    }
}
