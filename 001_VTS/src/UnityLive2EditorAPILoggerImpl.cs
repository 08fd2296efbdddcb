using UnityEngine;

namespace VTS.Unity
{
    /// <summary>
    /// Logger of the Live2D Cubism Editor link: writes to the engine log with the link's tag.
    /// </summary>
    public class UnityLive2EditorAPILoggerImpl
    {
        private const string LOG_TAG = "[Live2DEditorAPI]";

        public void Log(string message)
        {
            Debug.Log($"{LOG_TAG} {message}");
        }

        public void LogWarning(string message)
        {
            Debug.LogWarning($"{LOG_TAG} {message}");
        }

        public void LogError(string message)
        {
            Debug.LogError($"{LOG_TAG} {message}");
        }
    }
}
