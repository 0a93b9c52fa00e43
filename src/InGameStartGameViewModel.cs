/*
 * Handles the step between a finished round and the next one. GameAgain maps the current level
 * mode to a game type and resets the power-up choice. It then opens the power-up picker if a
 * reward video is available and otherwise goes straight to matchmaking. A power-up pick needs one
 * finished reward video, after which PowerUpAdHide lets later picks switch without another.
 * Starting skips the virtual-player search for solo games, loads the scene pair for the chosen
 * type and hands the selected power-up to the player controller. Start also registers a callback
 * on the mode's results box that refreshes PowerUpAdAvalible.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.ColorRoad;
using Gravity.Platform.Android;

public class InGameStartGameViewModel : BindableMonoBehaviour
{
    public const string BindName = "InGameStartGameViewModel";

    /*
	 * 所选好的道具
	 */
    PowerUpType selectedPowerUp;

    /*
	 * 道具广告是否已经隐藏
	 */
    bool powerUpAdHide;

    /*
	 * 道具广告是否可用
	 */
    bool powerUpAdAvalible;

    /// <summary>
    /// Assigned only in SelectGameType within this class, and read by FindVirtualPlayer and
    /// StartGameAction.
    /// </summary>
    GameType	startGameType;

    private static InGameStartGameViewModel instance;

    public PowerUpType SelectedPowerUp
    {
        get
        {
            return selectedPowerUp;
        }
        set
        {
            this.SetProperty(ref selectedPowerUp, value, "SelectedPowerUp");
        }
    }

    public bool PowerUpAdHide
    {
        get
        {
            return this.powerUpAdHide;
        }
        set
        {
            this.SetProperty(ref this.powerUpAdHide, value, "PowerUpAdHide");
        }
    }

    public bool PowerUpAdAvalible
    {
        get
        {
            return this.powerUpAdAvalible;
        }
        set
        {
            this.SetProperty(ref this.powerUpAdAvalible, value, "PowerUpAdAvalible");
        }
    }

    public ICommand GameAgain
    {
        get;
        set;
    }

    public ICommand UnEquipPowerUp
    {
        get;
        set;
    }

    public ICommand ScaleUpPowerUp
    {
        get;
        set;
    }

    public ICommand SpeedUpPowerUp
    {
        get;
        set;
    }

    public ICommand StartGame
    {
        get;
        set;
    }

    public ICommand ExitChoosePowerUp 
    { 
        get; 
        set; 
    }

    public static InGameStartGameViewModel Instance
    {
        get
        {
            if(!instance)
            {
                instance = FindObjectOfType(typeof(InGameStartGameViewModel)) as InGameStartGameViewModel;
                if(!instance)
                {
                    Debug.Log("Can not find InGameStartGameViewModel instance");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        this.GameAgain = new RelayCommand(() =>
            {
                // Uses the mode of the level just played, so a replay keeps the same mode.
                this.SelectGameType(LevelItemManager.Instance.LevelMode);
            });

        this.UnEquipPowerUp = new RelayCommand(() =>
            {
                // Unequipping passes Nomal through the same path as a real choice, so the ad gate
                // applies unless Nomal is already selected.
                this.ChoosePowerUp(PowerUpType.Nomal);
            });

        this.ScaleUpPowerUp = new RelayCommand(() =>
            {
                this.ChoosePowerUp(PowerUpType.ScaleUp);
            });

        this.SpeedUpPowerUp = new RelayCommand(() =>
            {
                this.ChoosePowerUp(PowerUpType.SpeedUp);
            });

        this.StartGame = new RelayCommand(() =>
            {
                this.FindVirtualPlayer();
            });
        
        this.ExitChoosePowerUp = new RelayCommand(() =>
            {
                MessageBoxManager.Instance.CloseCurrentMessagebox(true);
            });
        
        // Registers a callback on that mode's results box that re-checks reward-video availability
        // into PowerUpAdAvalible; other modes register nothing.
        switch (LevelItemManager.Instance.LevelMode)
        {
            case LevelMode.BattleRoyale: 
                MessageBoxManager.Instance.RegisterStateEvent("RoyaleStatisticMenu", () =>  
                {
                    this.PowerUpAdAvalible = this.VerifyPowerUpAdAvalible();
                }, null);
                break;
            
            case LevelMode.Normal: 
                MessageBoxManager.Instance.RegisterStateEvent("GameSettlementMenu", () =>  
                    {
                        this.PowerUpAdAvalible = this.VerifyPowerUpAdAvalible();
                    }, null);
                break;

            case LevelMode.Solo: 
                MessageBoxManager.Instance.RegisterStateEvent("SoloGameSettlementMenu", () =>  
                    {
                        this.PowerUpAdAvalible = this.VerifyPowerUpAdAvalible();
                    }, null);
                break;
            default: break;
        }

        BindingManager.Instance.AddSource(this, BindName);
    }

    void OnDisable()
    {
        instance = null;
    }

    private void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    private void SelectGameType(LevelMode type)
    {
        switch (type)
        {
            case LevelMode.BattleRoyale: 
                this.startGameType = GameType.BattleGame;
                break;

            case LevelMode.Normal:
                this.startGameType = GameType.NomalGame;
                break;

            case LevelMode.Solo:
                this.startGameType = GameType.SoloGame;
                break;
        }

        // Resets the choice before the picker opens, so the previous round's power-up does not
        // carry over.
        this.SelectedPowerUp = PowerUpType.Nomal;
        MessageBoxManager.Instance.CloseCurrentMessagebox(true);

        // With no reward video available the picker is skipped, because ChoosePowerUp could not
        // apply a paid pick there.
        if (VerifyPowerUpAdAvalible())
        {
            MessageBoxManager.Instance.Open("InGameSelectPowerUpMessageBox", ScreenPanelsContainer.DummyMsgBoxArgs);
        }
        else
        {
            this.FindVirtualPlayer();
        }
    }

    private void FindVirtualPlayer()
    {
        // Solo games skip the virtual-player search box and start loading directly.
        if (startGameType == GameType.SoloGame)
        {
            this.StartGameAction();
            return;
        }

        MessageBoxManager.Instance.CloseCurrentMessagebox(true);
        MessageBoxManager.Instance.Open("InGameVirtualFindMessageBox", ScreenPanelsContainer.DummyMsgBoxArgs);

        // StartGameAction is handed to the search as its completion callback, so the scene loads
        // from there.
        VirtualFindPlayerViewModel.Instance.FindVirtualPlayer(startGameType, this.StartGameAction, true);
    }

    private bool VerifyPowerUpAdAvalible()
    {
        AdvertisementItem itemADData = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.StartGemePowerUp);
        if (!AdvertisementManager.Instance.IsRewardVideoAvailable(itemADData.AdSceneID))
        {
            return false;
        }
        return true;
    }

    private void StartGameAction()
    {
        string sceneAssets = GlobalInfoManager.Instance.CurrentSceneAssets;
        // Sends the scene-assets name as an event before the mode-specific start event.
        AnalyticsManager.Instance.SendEvent(sceneAssets);

        switch (startGameType)
        {
            case GameType.NomalGame:
                // Each mode loads its own scene together with the current scene-assets scene; for
                // example, NomalGame loads "City" plus that assets scene.
                LevelLoaderManager.LoadScene(new string[] {"City", sceneAssets});
                AnalyticsManager.Instance.SendEvent("StartGame");
                break;

            case GameType.BattleGame:
                LevelLoaderManager.LoadScene(new string[] {"BattleRoyale", sceneAssets});
                AnalyticsManager.Instance.SendEvent("StartBattleRoyale");
                break;

            case GameType.SoloGame:
                LevelLoaderManager.LoadScene(new string[] { "SoloMode", sceneAssets });
                AnalyticsManager.Instance.SendEvent("StartSoloGame");
                break;
        }

        // Hands the chosen power-up to the player controller after the scene load has been
        // requested.
        PlayerPowerUpController.Instance.AddPowerUp(this.SelectedPowerUp);
    }

    private void ChoosePowerUp(PowerUpType type)
    {
        // Picking the current choice again does nothing. After one watched video, choices switch
        // freely. Otherwise a reward video must be available and played through, and only a
        // Finished result applies the choice and opens the free-switch gate; any other result
        // leaves SelectedPowerUp unchanged.
        if (SelectedPowerUp == type)
        {
            return;
        }
        if (PowerUpAdHide)
        {
            SelectedPowerUp = type;
            return;
        }

        AdvertisementItem itemADData = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.StartGemePowerUp);
        if (!AdvertisementManager.Instance.IsRewardVideoAvailable(itemADData.AdSceneID))
        {
            return;
        }

        AdvertisementManager.Instance.Show(itemADData.AdSceneID, itemADData.ItemAdsType, (AdsResult result) =>
            {
                if (result == AdsResult.Finished)
                {
                    this.PowerUpAdHide = true;
                    SelectedPowerUp = type;

                    AnalyticsManager.Instance.SendEvent("StartGemePowerUpAD");

                    // 观看视频.
                    LocalServerService.Instance.objectiveManager.PostEvent(KPIType.ViewRewardVideo, 1);
                }
            });
    }
}
