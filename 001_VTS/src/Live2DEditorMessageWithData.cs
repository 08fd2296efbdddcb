using System;

namespace VTS.Core
{
    /// <summary>
    /// A Live2D Cubism Editor message with its data object.
    /// </summary>
    [Serializable]
    public class Live2DEditorMessageWithData<TData> : Live2DEditorMessage where TData : new()
    {
        public TData Data = new TData();
    }
}
