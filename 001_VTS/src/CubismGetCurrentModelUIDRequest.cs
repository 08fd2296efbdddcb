using System;

namespace VTS.Core
{
    /// <summary>
    /// Asks the editor for the ID of the model open in it.
    /// </summary>
    [Serializable]
    public class CubismGetCurrentModelUIDRequest : Live2DEditorMessageWithData<Live2DEditorMessage.NoData>
    {
        public CubismGetCurrentModelUIDRequest()
        {
            Method = "GetCurrentModelUID";
            Type = TYPE_REQUEST;
        }
    }
}
