using System;

namespace VTS.Core
{
    /// <summary>
    /// Asks the editor which view (edit mode) is active.
    /// </summary>
    [Serializable]
    public class CubismGetCurrentViewTypeRequest : Live2DEditorMessageWithData<Live2DEditorMessage.NoData>
    {
        public CubismGetCurrentViewTypeRequest()
        {
            Method = "GetEditMode";
            Type = TYPE_REQUEST;
        }
    }
}
