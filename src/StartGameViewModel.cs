/*
 * Handles the main menu's start buttons. Each game-type command records the type, resets the
 * power-up to Nomal, and either opens the power-up selection box or goes straight on. From there,
 * SoloGame starts at once; the other types close the current box, open the virtual player search
 * box and pass StartGameAction as the callback to VirtualFindPlayerViewModel. StartGameAction
 * stores the scene type and assets globally, loads the level for the type and hands the chosen
 * power-up to the player power-up controller. Choosing a power-up plays a reward video first,
 * until a finished video sets PowerUpAdHide.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.ColorRoad;

/// <summary>
/// Starts a round from the main menu: picks the game type, offers a power-up unlocked by a reward
/// video, then loads the level with the scene assets set here.
/// </summary>
public class StartGameViewModel : BindableMonoBehaviour
{
    /// <summary>
    /// The name under which bindings find this view model.
    /// </summary>
    public const string BindName = "StartGameViewModel";

    public SceneType sceneType;

    /// <summary>
    /// Set in the Inspector; when a round starts it is stored in GlobalInfoManager, loaded together
    /// with the level scene and sent as an analytics event.
    /// </summary>
    public string sceneAssets;

    PowerUpType selectedPowerUp;

    /// <summary>
    /// Once true, power-up choices no longer need a reward video; nothing in this class sets it
    /// back to false.
    /// </summary>
    bool powerUpAdHide;

    GameType startGameType;

    private static StartGameViewModel instance;

    public PowerUpType SelectedPowerUp
    {
        get { return selectedPowerUp; }
        set { this.SetProperty(ref selectedPowerUp, value, "SelectedPowerUp"); }
    }

    public bool PowerUpAdHide
    {
        get { return this.powerUpAdHide; }
        set { this.SetProperty(ref this.powerUpAdHide, value, "PowerUpAdHide"); }
    }

    public ICommand NormalGame { get; set; }

    public ICommand SoloGame { get; set; }

    public ICommand BattleGame { get; set; }

    public ICommand UnEquipPowerUp { get; set; }

    public ICommand ScaleUpPowerUp { get; set; }

    public ICommand SpeedUpPowerUp { get; set; }

    public ICommand StartGame { get; set; }

    public ICommand ExitChoosePowerUp { get; set; }

    public static StartGameViewModel Instance
    {
        get
        {
            if(!instance)
            {
                instance = FindObjectOfType(typeof(StartGameViewModel)) as StartGameViewModel;
                if(!instance)
                {
                    Debug.Log("Can not find StartGameViewModel instance");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        this.NormalGame = new RelayCommand(() => this.SelectGameType(GameType.NomalGame));
        this.SoloGame = new RelayCommand(() => this.SelectGameType(GameType.SoloGame));
        this.BattleGame = new RelayCommand(() => this.SelectGameType(GameType.BattleGame));
        this.UnEquipPowerUp = new RelayCommand(() => this.ChoosePowerUp(PowerUpType.Nomal));
        this.ScaleUpPowerUp = new RelayCommand(() => this.ChoosePowerUp(PowerUpType.ScaleUp));
        this.SpeedUpPowerUp = new RelayCommand(() => this.ChoosePowerUp(PowerUpType.SpeedUp));
        // StartGame uses the game type chosen last, the same path taken when no video is ready.
        this.StartGame = new RelayCommand(this.FindVirtualPlayer);
        // Closing the power-up box does not start the round.
        this.ExitChoosePowerUp = new RelayCommand(() => MessageBoxManager.Instance.CloseCurrentMessagebox(true));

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

    private void SelectGameType(GameType type)
    {
        this.startGameType = type;
        // Each new game-type selection drops any earlier power-up choice.
        this.SelectedPowerUp = PowerUpType.Nomal;

        // With no reward video ready the selection step is skipped.
        if (GetPowerUpAd() != null)
        {
            MessageBoxManager.Instance.Open(ScreenPanelsContainer.SelectPowerUpMessageBox, ScreenPanelsContainer.DummyMsgBoxArgs);
        }
        else
        {
            this.FindVirtualPlayer();
        }
    }

    private void FindVirtualPlayer()
    {
        // Solo rounds skip the search, so no search box is opened.
        if (startGameType == GameType.SoloGame)
        {
            this.StartGameAction();
            return;
        }

        // Closes the power-up box if it is the one on top, so the search box replaces it.
        MessageBoxManager.Instance.CloseCurrentMessagebox(true);
        MessageBoxManager.Instance.Open(ScreenPanelsContainer.VirtualFindMessageBox, ScreenPanelsContainer.DummyMsgBoxArgs);

        // StartGameAction runs later, when the search calls back.
        VirtualFindPlayerViewModel.Instance.FindVirtualPlayer(startGameType, this.StartGameAction, true);
    }

    /// <summary>
    /// The power-up's ad when a reward video can be shown, else null.
    /// </summary>
    private AdvertisementItem GetPowerUpAd()
    {
        AdvertisementItem itemADData = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.StartGemePowerUp);
        // Availability is checked again on each call, so it can change between selecting a game
        // type and choosing a power-up.
        return AdvertisementManager.Instance.IsRewardVideoAvailable(itemADData.AdSceneID) ? itemADData : null;
    }

    private void StartGameAction()
    {
        // Stored before the scene load begins.
        GlobalInfoManager.Instance.CurrentGameSceneType = sceneType;
        GlobalInfoManager.Instance.CurrentSceneAssets = sceneAssets;
        AnalyticsManager.Instance.SendEvent(sceneAssets);

        switch (startGameType)
        {
            case GameType.NomalGame:
                LevelLoaderManager.LoadScene(new string[] { "City", sceneAssets });
                AnalyticsManager.Instance.SendEvent("StartGame");
                break;

            case GameType.BattleGame:
                LevelLoaderManager.LoadScene(new string[] { "BattleRoyale", sceneAssets });
                AnalyticsManager.Instance.SendEvent("StartBattleRoyale");
                break;

            case GameType.SoloGame:
                LevelLoaderManager.LoadScene(new string[] { "SoloMode", sceneAssets });
                AnalyticsManager.Instance.SendEvent("StartSoloGame");
                break;
        }

        // The power-up controller outlives the scene change.
        PlayerPowerUpController.Instance.AddPowerUp(this.SelectedPowerUp);
    }

    private void ChoosePowerUp(PowerUpType type)
    {
        // Choosing the power-up already selected does nothing, so a repeated tap never plays
        // another video.
        if (SelectedPowerUp == type)
        {
            return;
        }
        if (PowerUpAdHide)
        {
            SelectedPowerUp = type;
            return;
        }

        AdvertisementItem itemADData = GetPowerUpAd();
        // With no video ready, the choice is ignored and the selection stays as it was.
        if (itemADData == null)
        {
            return;
        }

        // The callback keeps this call's type; a video that is skipped or fails leaves the
        // selection unchanged.
        AdvertisementManager.Instance.Show(itemADData.AdSceneID, itemADData.ItemAdsType, (AdsResult result) =>
            {
                // Only a finished video grants the power-up.
                if (result == AdsResult.Finished)
                {
                    this.PowerUpAdHide = true;
                    SelectedPowerUp = type;

                    AnalyticsManager.Instance.SendEvent("StartGemePowerUpAD");

                    LocalServerService.Instance.objectiveManager.PostEvent(KPIType.ViewRewardVideo, 1);
                }
            });
    }
}
