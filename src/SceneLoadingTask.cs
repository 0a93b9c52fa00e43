/*
 * Loads sceneName asynchronously as a startup task but holds back activation, so the scene is
 * ready without replacing the current one. The switch happens only when
 * ActiveTheSceneLoadedJustNow is called.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class SceneLoadingTask : MonoBehaviour, ITask
{
	public bool enableDebug;
	public string sceneName;

	bool done;
    AsyncOperation async;
    public float Progress
    {
        get
        {
            if (done)
            {
                return 1.0f;
            }
            // While activation is held, Unity's load progress stops at 0.9, so adding 0.1 maps a
            // finished load to 1.0; e.g. 0.45 reads as 0.55.
            return Mathf.Clamp01(async.progress + 0.1f);
        }
    }

    public bool IsDone { get { return done; } }

    void Update()
    {
        if (async != null)
        {
            // Here done means loaded and waiting for activation, not activated.
            if(async.progress >= 0.9f && !done)
            { 
            if(enableDebug)
            {
                Debug.LogFormat("Activate scene {0}", sceneName);
            }
                    done = true;
            }
        }
    }

    public void ActiveTheSceneLoadedJustNow()
    {
        if (async == null)
            return;
        async.allowSceneActivation = true;
    }

    public void StartTask()
	{
			StartCoroutine(LoadScene());
	}

	IEnumerator LoadScene()
    {
		Application.backgroundLoadingPriority = ThreadPriority.High;
		async = SceneManager.LoadSceneAsync(sceneName);
		async.allowSceneActivation = false;
		yield return async;
    }
}
