/*
 * A loading screen that additively loads the scenes named in LevelLoaderManager.sceneSequence, one
 * after another. It exposes progress, a random tip and a random tip picture index as bindable
 * properties registered with BindingManager under the name GameLevelLoader. DoLoadScene starts
 * each load with activation held back. Update turns the current operation's progress into an
 * overall fraction, allows activation once the load reaches 0.9, and starts the next scene when
 * one finishes. After the last scene the loading panel is destroyed and the static SceneLoadDone
 * flag becomes true.
 */
using Gravity.DataBinding;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static UnityEngine.Application;

/// <summary>
///  关卡加载场景负责加载场景并显示加载画面。
/// </summary>
public class GameLevelLoader : BindableMonoBehaviour
{
    /// <summary>
    /// 这只一个静态引用用于判断加载进度。因为静态环境中设置不方便。
    /// </summary>
    public static bool SceneLoadDone;

    /// <summary>
    /// 加载界面
    /// </summary>
    public GameObject loadingPanel;

    /// <summary>
    /// 场景加载提示的列表。在执行时随机显示其中的一个。
    /// </summary>
    public string[] tipsSet = new string[]
    {
        "地面上的东西都能吃哦",
        "迅速的吞食一切才能最终制霸",
        "吞食掉对手能获得跟多的分",
    };

    /// <summary>
    /// 提示信息中图片的个数
    /// </summary>
    public int tipsPictureCount = 4;

    /// <summary>
    /// Index into sceneSequence of the scene being loaded; every scene before it has finished.
    /// </summary>
    private int currentLoadIndex;
    /// <summary>
    /// Null between loads. Update returns early while it is null, so the index advances only once
    /// per scene.
    /// </summary>
    private AsyncOperation async = null;

    private bool almostDone = false;

    /// <summary>
    /// 判断场景加载是否几乎完成。
    /// </summary>
    public bool AlmostDone
    {
        get { return almostDone; }
    }

    /// <summary>
    /// 加载几乎完成时是否激活场景。
    /// </summary>
    public bool sceneActivation = true;

    /// <summary>
    /// 加载进度。
    /// </summary>
    private float progress;

    /// <summary>
    /// 实际显示的加载进度。
    /// </summary>
    public float Progress
    {
        get { return progress; }
        set
        {
            SetProperty(ref progress, value);
        }
    }


    private string tipsText;

    public string TipsText
    {
        get { return tipsText; }
        set { SetProperty(ref tipsText, value); }
    }



    private int tipsPictureIndex;

    public int TipsPictureIndex
    {
        get { return tipsPictureIndex; }
        set { SetProperty(ref tipsPictureIndex, value); }
    }



    private int progressPercent;

    public int ProgressPercent
    {
        get { return progressPercent; }
        set { SetProperty(ref progressPercent, value); }
    }

    /// <summary>
    /// 偏移差补偿
    /// 加载间隔内进度条不动对用户是不好的，于是设置些许差补偿
    /// </summary>
    public float offset = 0.1f;

    private void Awake()
    {

        // Reset here because the static flag keeps its value from an earlier load.
        SceneLoadDone = false;
        // Set on the field directly, so no change notification is raised before the source is
        // registered in Start.
        progress = 0.01f;
        progressPercent = (int)(progress * 100f);
        //避免在这个界面发生时间暂停。

        Time.timeScale = 1f;
        Resources.UnloadUnusedAssets();
        GC.Collect();

        // Literal backslash-n sequences in the tips become real line breaks.
        TipsText = tipsSet[UnityEngine.Random.Range(0, tipsSet.Length)].Replace("\\n", "\n");

    }

    // Use this for initialization
    void Start()
    {
        // sceneSequence must hold at least one name before this scene starts.
        LoadScene(LevelLoaderManager.sceneSequence[currentLoadIndex]);

        TipsPictureIndex = UnityEngine.Random.Range(0, tipsPictureCount);

        BindingManager.Instance.AddSource(this, "GameLevelLoader");
    }

    private void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    // Update is called once per frame
    void Update()
    {
        if (async == null)
        {
            return;
        }

        float count = LevelLoaderManager.sceneSequence.Length;

        // For example, with 3 scenes, loading index 1 at async.progress 0.45 gives (0.45 + 1) / 3
        // ≈ 0.483, which is shown as 0.583 after offset.
        float totalProgress = (async.progress + currentLoadIndex) / count;


        // Shows the overall progress. The clamp keeps Progress from going backwards; offset keeps
        // the bar moving while Unity holds progress at 0.9.
        Progress = Mathf.Clamp(totalProgress + offset, Progress, 1f);

        // Unity holds progress at 0.9 while allowSceneActivation is false, so reaching it means
        // only activation remains.
        almostDone = async.progress >= 0.9f;
        if (almostDone && sceneActivation)
        {
            async.allowSceneActivation = true;
        }

        if (async.isDone)
        {
            async = null;
            currentLoadIndex++;
            if (currentLoadIndex >= LevelLoaderManager.sceneSequence.Length)
            {
                Destroy(loadingPanel);
                Progress = 1f;
                SceneLoadDone = true;
            }
            else
            {
                StartCoroutine(DoLoadScene(LevelLoaderManager.sceneSequence[currentLoadIndex]));
            }

        }

        // For example, progress 0.583 becomes 58.
        ProgressPercent = (int)(progress * 100f);

    }

    IEnumerator DoLoadScene(string sceneName)
    {
        ProgressPercent = (int)(progress * 100f);
        // Waits for the end of the current frame before starting the load.
        yield return new WaitForEndOfFrame();

        backgroundLoadingPriority = ThreadPriority.High;
        async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        // Held back so that Update decides when the scene activates.
        async.allowSceneActivation = false;
        yield return async;
    }

    void LoadScene(string sceneName)
    {
        Progress = 0f;
        StartCoroutine(DoLoadScene(sceneName));
    }
}
