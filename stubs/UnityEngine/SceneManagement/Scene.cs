// Stand-in for the engine's Scene (UnityEngine.SceneManagement): the one scene the start builds; its roots are the live top-level objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            foreach (Transform transform in Object.FindObjectsOfType<Transform>(true))
            {
                if (transform.parent == null)
                {
                    rootGameObjects.Add(transform.gameObject);
                }
            }
        }
    }
}
