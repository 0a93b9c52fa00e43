/*
 * Holds the current scene type and asset bundle name in one lazily created instance. SceneType
 * lists the default scene kinds used when a scene is run directly.
 */
using UnityEngine;

/// <summary>
/// 缺省场景类型，用于一些场景直接运行时设置类型并完成模拟运行，避免从登录场景开始运行。
/// </summary>
public enum SceneType
{
    DefaultLandMap = 1, //缺省陆地场景类型
    DefaultShipmap = 2, //缺省船上上场景类型
}

// 全局的数据
public class GlobalInfoManager
{
    ///当前的游戏场景类型
    public SceneType CurrentGameSceneType { get; set; }
    ///当前的资源bundle名
    public string CurrentSceneAssets { get; set; }

    /// <summary>
    /// 仅测试功能：当通过编辑器直接运行不经过登录场景的模拟场景时，用此单件记录相关信息
    /// </summary>
    public static GlobalInfoManager Instance
    {
        get { return Nested.instance; }
    }

    private class Nested
    {
        /// <summary>
        /// Created when Nested is first accessed, which is the first read of Instance.
        /// </summary>
        internal static readonly GlobalInfoManager instance = new GlobalInfoManager();
    }
}
