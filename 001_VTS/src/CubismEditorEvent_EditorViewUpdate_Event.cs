using System;

namespace VTS.Core
{
    /// <summary>
    /// Sent by the editor when its view changes.
    /// </summary>
    [Serializable]
    public class CubismEditorEvent_EditorViewUpdate_Event : Live2DEditorMessageWithData<Live2DEditorMessage.EditModeData>
    {
        public CubismEditorEvent_EditorViewUpdate_Event()
        {
            Method = "NotifyChangeEditMode";
            Type = TYPE_EVENT;
        }
    }
}
