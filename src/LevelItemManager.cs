using System.Collections.Generic;
using Gravity.ColorRoad;
using UnityEngine;

/// <summary>
/// The level's manager: its mode, the holes and the items in play. It sets up the holes at the
/// start (the hole tagged Player is the player) and in Solo mode reports the share of the items
/// eaten as the progress.
/// </summary>
public class LevelItemManager : MonoBehaviour
{
    private const string VirtualNameFormat = "玩家{0:000}";

    public LevelMode levelMode;

    public int tornadoStartLevel = 1;
    public string defaultPlayerName = "我";

    internal List<PlayerController> holesContainer = new List<PlayerController>();

    internal List<ItemInfo> elementsContainer = new List<ItemInfo>();

    private int elementCount;

    private int eatenCount;

    private static LevelItemManager instance;

    public LevelMode LevelMode
    {
        get
        {
            return levelMode;
        }
    }

    public static LevelItemManager Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(LevelItemManager)) as LevelItemManager;
                if (!instance)
                {
                    Debug.Log("Can not find LevelItemManager instance");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Runs before the holes start: they read isPlayer and their names in their own Start.
    /// </summary>
    void Start()
    {
        PlayerMessage playerData = PlayerCharacter.Instance.PlayerMsg;
        foreach (var hole in FindObjectsOfType<PlayerController>())
        {
            if (hole is Tornado)
            {
                ((Tornado)hole).startLevel = tornadoStartLevel;
            }
            else if (hole.CompareTag("Player"))
            {
                hole.isPlayer = true;
                // A player who has set no name yet is ranked under the default one.
                hole.playerName = string.IsNullOrEmpty(playerData.Username) ? defaultPlayerName : playerData.Username;
                hole.headIcon = playerData.FlagName;
                hole.isFlagHead = true;
                // A new player has chosen no avatar yet and plays with the plain hole.
                if (!string.IsNullOrEmpty(playerData.CurrentAvatar))
                {
                    hole.InstantiateBlackHoleAvatar(GameDataSet.Instance.GetAvatarData(playerData.CurrentAvatar));
                }
                ScoreViewModel.Instance.player = hole;
            }
        }

        // The service answers with the virtual opponents drawn for this player (the same four
        // until they are drawn again); solo games have none.
        if (levelMode != LevelMode.Solo)
        {
            ClientService.Instance.ReplyRandomVirtualHeadEvent += NameVirtualOpponents;
            ClientService.Instance.ServerService.RandomVirtualHead();
        }
    }

    void OnDestroy()
    {
        ClientService.Instance.ReplyRandomVirtualHeadEvent -= NameVirtualOpponents;
    }

    /// <summary>
    /// Each AI hole takes one virtual opponent's name and head.
    /// </summary>
    private void NameVirtualOpponents(InventoryResult result, VirtualHeadData heads)
    {
        ClientService.Instance.ReplyRandomVirtualHeadEvent -= NameVirtualOpponents;
        int index = 0;
        foreach (var hole in FindObjectsOfType<PlayerController>())
        {
            if (hole.isPlayer || hole is Tornado || index >= heads.headIconsIndex.Count)
            {
                continue;
            }
            hole.playerName = string.Format(VirtualNameFormat, heads.headIconsIndex[index]);
            hole.headIcon = heads.headIconsIndex[index].ToString();
            index++;
        }
    }

    void OnDisable()
    {
        instance = null;
    }

    public void RegisterHole(PlayerController hole)
    {
        if (!holesContainer.Contains(hole))
        {
            holesContainer.Add(hole);
        }
    }

    public void UnregisterHole(PlayerController hole)
    {
        holesContainer.Remove(hole);
    }

    public void RegisterElement(ItemInfo item)
    {
        elementsContainer.Add(item);
        elementCount++;
    }

    public void UnregisterElement(ItemInfo item, PlayerController eater = null)
    {
        if (!elementsContainer.Remove(item))
        {
            return;
        }
        eatenCount++;
        if (levelMode == LevelMode.Solo)
        {
            SoloGameViewModel soloGame = FindObjectOfType<SoloGameViewModel>();
            if (soloGame != null)
            {
                soloGame.UpdateProgress((float)eatenCount / elementCount);
            }
        }
    }
}
