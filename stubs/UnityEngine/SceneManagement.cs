// Stand-in for Unity's engine: scenes. No scene is built here: loading one destroys every root object that
// was not kept with DontDestroyOnLoad, and names the scene as the active one.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "" };
        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad) Object.Destroy(go);
            active = new Scene { name = sceneName };
            Application.Loaded(sceneName);
        }
    }
}
