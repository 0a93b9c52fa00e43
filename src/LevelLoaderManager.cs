using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// 一个单例静态的数据结构
/// 主要用于场景加载依赖控制
/// </summary>
public class LevelLoaderManager
{

    public static string[] sceneSequence;

    /// <summary>
    /// 加载一系列场景
    /// </summary>
    /// <param name="sceneNames">需要加载的场景名称</param>
    public static void LoadScene(string[] sceneNames)
    {
        // Must be set before the LevelLoader scene starts, because GameLevelLoader reads it in
        // Start.
        sceneSequence = sceneNames;
        //加载进度界面
        SceneManager.LoadScene("LevelLoader");
    }

    /// <summary>
    /// 是否使用异步操作进行场景加载
    /// </summary>
    public static bool isUseAsyn = true;

}
