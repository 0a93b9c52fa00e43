using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Leaves the level for a single scene such as MainMenu.
/// </summary>
public class SceneLoaderManager
{
    public static void LoadScene(string sceneName)
    {
        // The pause menu leaves time stopped; the next scene starts with it running.
        Time.timeScale = 1f;
        SceneManager.LoadScene(sceneName);
    }
}
