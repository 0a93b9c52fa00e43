/*
 * On Awake, turns on the spawn root of each config whose type equals GlobalInfoManager's current
 * scene type and turns off every other root, so several roots can stay active if they share that
 * type.
 */
using System;
using UnityEngine;

public class SceneSpawnManager : MonoBehaviour
{
    public SceneSpawnConfig[] sceneSpawnConfig;

    private void Awake()
    {
        foreach (var config in sceneSpawnConfig)
        {
            if(GlobalInfoManager.Instance.CurrentGameSceneType == config.type)
            {
                config.spawnManagerRoot.SetActive(true);
            }
            else
            {
                config.spawnManagerRoot.SetActive(false);
            }
        }
    }

    [Serializable]
    public class SceneSpawnConfig
    {
        public SceneType type;
        public GameObject spawnManagerRoot;
    }
}
