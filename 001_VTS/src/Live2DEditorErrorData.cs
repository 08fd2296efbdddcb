using System;

namespace VTS.Core
{
    /// <summary>
    /// An error the editor sends in place of a response; ErrorType names a Live2DAPIErrorID.
    /// </summary>
    [Serializable]
    public class Live2DEditorErrorData : Live2DEditorMessageWithData<Live2DEditorErrorData.ErrorData>
    {
        public Live2DEditorErrorData()
        {
            Type = TYPE_ERROR;
        }

        [Serializable]
        public class ErrorData
        {
            public string ErrorType;
            public string Message;
        }
    }
}
