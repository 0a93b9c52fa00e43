/*
 * Starts loading MainMenu as soon as it runs and publishes the load progress under the binding
 * name StartLogin. Activation is not held back, so the scene switches by itself once loaded.
 */
using Gravity;
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartLogin : BindableMonoBehaviour
{
    private const string BindName = "StartLogin";

    private float progress;
    public float Progress
    {
        get
        {
            return progress;
        }
        set
        {
            SetProperty(ref progress, value, "Progress");
        }
    }

    void Start()
    {
        // Shows 0.1 until the first Update replaces it with the load progress plus 0.1, clamped to
        // 1.
        Progress = 0.1f;
        async = SceneManager.LoadSceneAsync("MainMenu");
        InitializeCommand();
        BindingManager.Instance.AddSource(this, BindName);
    }

    void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    private AsyncOperation async;

    void Update()
    {
        Progress = (async == null) ? 0.0f : Mathf.Clamp01(async.progress + 0.1f);
    }

    private void InitializeCommand()
    {
      
    }
}
