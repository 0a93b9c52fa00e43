using UnityEngine;

/// <summary>
/// 游戏场景的节点，用于把所有东西都放在这个节点下
/// 然后使用LevelItemManager放在DontDestroyOnLoad节点下
/// </summary>
public class GameSceneRoot : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        // LevelItemManager.Instance must already exist when this Awake runs.
        transform.SetParent(LevelItemManager.Instance.transform);
    }

}
