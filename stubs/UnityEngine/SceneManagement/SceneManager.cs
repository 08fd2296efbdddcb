// Stand-in for the engine's SceneManager (UnityEngine.SceneManagement): one scene, always active.
namespace UnityEngine.SceneManagement
{
    public static partial class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene();
        }
    }
}
