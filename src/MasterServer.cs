/*
 * Holds the scene's MasterServer and the Config that login code fills in before connecting. Awake
 * registers the instance with an empty Config, and OnDisable clears it.
 */
using UnityEngine;

public class MasterServer : MonoBehaviour {

    public class Config
    {
        public bool enableGameServer;
        public string gameServer;
        public int gameServerPort;

        public bool enablePatchServer;
        public int[] patchVersions;

    }

    public string cdnUrl;

    internal Config currentConfig;

    static MasterServer instance;
    public static MasterServer Instance
    {
        get
        {
            // Before Awake or after OnDisable, the getter searches the scene; if there is none, it
            // logs a message and returns null.
            if (!instance)
            {
                instance = FindObjectOfType(typeof(MasterServer)) as MasterServer;
                if (!instance)
                    Debug.Log("Can not find MasterServer instance");
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;

        currentConfig = new Config();
    }

    void OnDisable()
    {
        instance = null;
    }
}
