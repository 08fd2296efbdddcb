using System;

namespace VTS.Core
{
    /// <summary>
    /// The editor's active view (edit mode).
    /// </summary>
    [Serializable]
    public class CubismGetCurrentViewTypeResponse : Live2DEditorMessageWithData<Live2DEditorMessage.EditModeData>
    {
        public CubismGetCurrentViewTypeResponse()
        {
            Method = "GetEditMode";
            Type = TYPE_RESPONSE;
        }
    }
}
