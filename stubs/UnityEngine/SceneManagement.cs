// Stand-in for Unity's engine: scenes. No scene is built here: loading one destroys every root object that
// was not kept with DontDestroyOnLoad.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad) Object.Destroy(go);
        }
    }
}
