// Stand-in for Unity's scene loading (UnityEngine.SceneManagement). Not Unity: loading a scene
// only announces it; the host builds what the scene would hold.
using System;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode
{
    Single,
    Additive,
}

public struct Scene
{
    public string name { get; internal set; }
}

public static class SceneManager
{
    public static event Action<Scene, LoadSceneMode> sceneLoaded;

    public static void LoadScene(string sceneName)
    {
        sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
