using UnityEngine;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// The client-side data manager: on first use it starts the local game service, joins it to
    /// ClientService, and keeps PlayerCharacter and BagManager fed from the data it pushes.
    /// </summary>
    public class GameDataManager : MonoBehaviour
    {
        private static GameDataManager instance;

        private PlayerCharacter playerCharacter;
        private BagManager bagManager;

        public static GameDataManager GetInstance()
        {
            if (!instance)
            {
                var go = new GameObject("GameDataManager");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<GameDataManager>();
                instance.Init();
            }
            return instance;
        }

        private void Init()
        {
            var localServerService = LocalServerService.Instance;
            localServerService.Init();
            ClientService.Instance.ServerService = localServerService;
            ClientNetworkService.Instance.ServerService = new RemoteServerService();

            playerCharacter = new PlayerCharacter();
            bagManager = new BagManager();
            ClientService.Instance.PushPlayerDataEvent += playerCharacter.Deserialize;
            ClientService.Instance.PushInventoryDataEvent += bagManager.Deserialize;
        }

        private void OnDestroy()
        {
            ClientService.Instance.PushPlayerDataEvent -= playerCharacter.Deserialize;
            ClientService.Instance.PushInventoryDataEvent -= bagManager.Deserialize;
        }
    }
}
