using System;
using UnityEngine;

namespace Melrirex.Utility
{
    public static partial class UniDragAndDrop
    {
        private delegate void callback_delegate(string val);

        public static Action<string> onDragAndDropFilePath;

        public static void Initialize()
        {
#if UNITY_WEBGL
            DragDrop_InitFunc(new callback_delegate((list) => { onDragAndDropFilePath(list); }));
#endif
        }
    }
}
