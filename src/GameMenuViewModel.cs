/*
 * Drives the in-game overlay. One MenuSwitcher value selects which menu is shown (ready, death,
 * alarm, game over or winner effect), and game code pushes timers and counts in through public
 * Update, Show and Hide methods. When SetProperty reports a change, the death, ready and alarm
 * setters restart their particle effect, so each new tick replays it. Pause and continue stop and
 * restore Time.timeScale and toggle uiCamera. The banner, pause and level-end ads are opened or
 * closed using ad IDs from the game data. Start builds the commands, registers the bindings and
 * opens the banner.
 */
using UnityEngine;
using System.Text;
using Gravity.DataBinding;
using Gravity.ColorRoad;
using Gravity.Platform.Android;

public class GameMenuViewModel : BindableMonoBehaviour
{
    private const string BindName = "GameMenuViewModel";

    /// <summary>
    /// Formats zero-padded two-digit minutes and seconds; for example, minute 3 and second 7 give
    /// "03:07".
    /// </summary>
    private const string TimeFormat = "{0:00}:{1:00}";

    /// <summary>
    /// Disabled while the pause box or the death menu shows, and re-enabled by ContinueGame and
    /// HideDeathMenu.
    /// </summary>
    public GameObject uiCamera;

    /// <summary>
    /// 角色吃掉的食物的个数.
    /// </summary>
    int eatCount;

    /// <summary>
    /// 游戏时间：用于倒计时.
    /// </summary>
    string roundTime;

    /// <summary>
    /// 角色死亡倒计时时间.
    /// </summary>
    int deathTime;

    /// <summary>
    /// 角色死亡对应的击杀者名称.
    /// </summary>
    string killerName;

    /// <summary>
    /// 准备状态倒计时.
    /// </summary>
    int readyTime;

    /// <summary>
    /// 角色是否在观察状态.
    /// </summary>
    bool isReady = false;

    /// <summary>
    /// 提示倒计时.
    /// </summary>
    string alarmTime;

    /// <summary>
    /// 菜单控制器.
    /// </summary>
    MenuSwitch menuSwitcher;

    /// <summary>
    /// 倒计时闪效果.
    /// </summary>
    bool countDownEffect;

    /// <summary>
    /// 显示倒计时菜单.
    /// </summary>
    bool showCountDown;

    /// <summary>
    /// 倒计时动效变量记录.
    /// </summary>
    int preCountDown;

    public ParticleSystem readyParticle;

    public ParticleSystem deathParticle;

    public ParticleSystem alarmParticle;

    private static GameMenuViewModel instance;

    /// <summary>
    /// Reused by UpdateRoundTime so that a builder is not allocated on every tick.
    /// </summary>
    private StringBuilder timerBuilder = new StringBuilder();

    /// <summary>
    /// ShowCountDownMenu fires this once for each new second value to play the countdown animation.
    /// </summary>
    private AnimatorTrigger countDownTrigger = new AnimatorTrigger();

    /// <summary>
    /// Captured in Start; because CloseBanner checks it for null, closing the banner does nothing
    /// if Start has not run.
    /// </summary>
    private WBServiceProvider wbProvider;

    public AnimatorTrigger CountDownTrigger
    {
        get
        {
            return this.countDownTrigger;
        }
        set
        {
            this.SetProperty(ref this.countDownTrigger, value, "CountDownTrigger");
        }
    }

    public bool CountDownEffect
    {
        get
        {
            return this.countDownEffect;
        }
        set
        {
            this.SetProperty(ref this.countDownEffect, value, "CountDownEffect");
        }
    }

    public bool ShowCountDown
    {
        get
        {
            return this.showCountDown;
        }
        set
        {
            this.SetProperty(ref this.showCountDown, value, "ShowCountDown");
        }
    }

    public bool IsReady
    {
        get
        {
            return this.isReady;
        }
        set
        {
            this.SetProperty(ref this.isReady, value, "IsReady");
        }
    }

    public MenuSwitch MenuSwitcher
    {
        get
        {
            return this.menuSwitcher;
        }
        set
        {
            this.SetProperty(ref this.menuSwitcher, value, "MenuSwitcher");
        }
    }

    public int EatCount
    {
        get
        {
            return this.eatCount;
        }
        set
        {
            this.SetProperty(ref this.eatCount, value, "EatCount");
        }
    }

    public string RoundTime
    {
        get
        {
            return this.roundTime;
        }
        set
        {
            this.SetProperty(ref this.roundTime, value, "RoundTime");
        }
    }

    public int DeathTime
    {
        get
        {
            return this.deathTime;
        }
        set
        {
            // Stop followed by Play restarts the effect from its beginning on each changed second;
            // writing the same value again leaves it running as it is.
            if (this.SetProperty(ref this.deathTime, value, "DeathTime"))
            {
                deathParticle.Stop();
                deathParticle.Play();
            }
        }
    }

    public string KillerName
    {
        get
        {
            return this.killerName;
        }
        set
        {
            this.SetProperty(ref this.killerName, value, "KillerName");
        }
    }

    public int ReadyTime
    {
        get
        {
            return this.readyTime;
        }
        set
        {
            if (this.SetProperty(ref this.readyTime, value, "ReadyTime"))
            {
                readyParticle.Stop();
                readyParticle.Play();
            }
        }
    }

    public string AlarmTime
    {
        get
        {
            return this.alarmTime;
        }
        set
        {
            // Both ShowCountDownMenu and ShowAlarmTimeMenu write here, so a change from either one
            // replays alarmParticle.
            if (this.SetProperty(ref this.alarmTime, value, "AlarmTime"))
            {
                alarmParticle.Stop();
                alarmParticle.Play();
            }
        }
    }

    public ICommand PauseGame
    {
        get; private set;
    }

    public ICommand Continue
    {
        get; private set;
    }

    public ICommand BackMainMenu
    {
        get; private set;
    }

    public static GameMenuViewModel Instance
    {
        get
        {
            // The field is refilled by a scene search when Awake has not run yet or OnDisable has
            // cleared it; if that search also fails, a message is logged and null is returned.
            if (!instance)
            {
                instance = FindObjectOfType(typeof(GameMenuViewModel)) as GameMenuViewModel;
                if (!instance)
                {
                    Debug.Log("Can not find GameMenuViewModel instance");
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
        wbProvider = WBServiceProvider.Instance;

        // The field is written directly, so no EatCount notification is raised before the source
        // is registered below.
        eatCount = 0;

        PauseGame = new RelayCommand(EnterPauseMenu);
        Continue = new RelayCommand(ContinueGame);
        BackMainMenu = new RelayCommand(ReturnHomeTown);

        BindingManager.Instance.AddSource(this, BindName);

        OpenBanner();
    }

    void OnDisable()
    {
        instance = null;
    }

    private void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    private void EnterPauseMenu()
    {
        uiCamera.SetActive(false);
        // A timeScale of 0 freezes scaled time while the pause box is open; ContinueGame sets it
        // back to 1.
        Time.timeScale = 0;
        MessageBoxManager.Instance.Open("PauseMessageBox", new MessageBoxManager.MessageBoxArgs());

        AdvertisementItem itemADData = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.PauseGame);
        // The pause ad is shown with an empty result callback, so its outcome is ignored.
        AdvertisementManager.Instance.Show(itemADData.AdSceneID, itemADData.ItemAdsType, (AdsResult result)=>{});
    }

    private void ContinueGame()
    {
        Time.timeScale = 1;
        uiCamera.SetActive(true);
        MessageBoxManager.Instance.CloseCurrentMessagebox(true);
    }

    private void ReturnHomeTown()
    {
        // Closes the banner that Start opened before the main menu scene loads.
        CloseBanner();

        SceneLoaderManager.LoadScene("MainMenu");
    }

    public void AddEatCount()
    {
        // Going through the property lets bindings see each increment.
        EatCount = eatCount + 1;
    }

    public void UpdateRoundTime(int minute, int second)
    {
        // Empties the reused builder before formatting; for example, (12, 5) yields "12:05".
        this.timerBuilder.Remove(0, timerBuilder.Length);
        this.timerBuilder.AppendFormat(TimeFormat, minute, second);
        this.RoundTime = timerBuilder.ToString();
    }

    public void ShowDeathMenu(string name)
    {
        this.MenuSwitcher = MenuSwitch.DeathMenu;
        // Wraps the name in a rich-text red color tag and appends the suffix text.
        this.KillerName = "<color=red>" + name + "</color>" + "吞食了你";
        uiCamera.SetActive(false);
    }

    public void UpdateDeathTime(int second)
    {
        this.DeathTime = second;
    }

    public void HideDeathMenu()
    {
        // Stops the effect left playing by the last DeathTime change before the menu hides.
        deathParticle.Stop();
        this.MenuSwitcher = MenuSwitch.None;
        uiCamera.SetActive(true);
    }

    public void ShowGamingMenu()
    {

    }

    public void ShowReadyMenu()
    {
        this.MenuSwitcher = MenuSwitch.ReadyMenu;
    }

    public void UpdateReadyTime(int second)
    {
        this.ReadyTime = second;
    }

    public void HideReadyMenu()
    {
        readyParticle.Stop();
        this.MenuSwitcher = MenuSwitch.None;
    }

    public void CountDownEffectState(bool state = true)
    {
        // Returns early when the effect already has the requested state.
        if (this.CountDownEffect == state)
        {
            return;
        }
        this.CountDownEffect = state;
    }

    public void ShowCountDownMenu(int second)
    {
        // The panel is shown on the first call, but the rest runs only for a new second. For
        // example, calls with 3, 3 and 2 update AlarmTime and fire the trigger for 3 and for 2.
        // Because preCountDown starts at 0, a first call with 0 shows the panel without doing
        // either.
        if (!this.ShowCountDown)
        {
            this.ShowCountDown = true;
        }
        if (this.preCountDown == second)
        {
            return;
        }
        this.preCountDown = second;

        this.AlarmTime = second.ToString();

        this.CountDownTrigger.SetTrigger();
    }

    public void HideCountDownMenu()
    {
        this.ShowCountDown = false;
    }

    public void ShowAlarmTimeMenu(int second)
    {
        // Shares AlarmTime with the countdown panel and adds a suffix; for example, 10 becomes
        // "10" followed by that suffix.
        AlarmTime = second.ToString() + "秒倒计时";
        this.MenuSwitcher = MenuSwitch.AlarmMenu;
    }

    public void HideAlarmTimeMenu()
    {
        alarmParticle.Stop();
        this.MenuSwitcher = MenuSwitch.None;
    }

    public void ShowSettlementMenu() 
    {
        // The settlement box is picked by level mode, and modes other than Normal and Solo open no
        // box here. The banner then closes and, since true is passed, the LevelFailure ad opens.
        this.MenuSwitcher = MenuSwitch.GameOverMenu;

        switch(LevelItemManager.Instance.LevelMode)
        {
            case LevelMode.Normal:
                MessageBoxManager.Instance.Open("GameSettlementMenu", ScreenPanelsContainer.DummyMsgBoxArgs);
                break;
            
            case LevelMode.Solo:
                MessageBoxManager.Instance.Open("SoloGameSettlementMenu", ScreenPanelsContainer.DummyMsgBoxArgs);
                break;
        }

        CloseBanner();

        OpenLevelAd(true);
    }

    public void ShowWinnerEffect()
    {
        this.MenuSwitcher = MenuSwitch.WinnerEffect;
    }

    /// <summary>
    /// 加载游戏横幅广告.
    /// </summary>
    private void OpenBanner()
    {
        // Opens the ad configured for the MainMenuBanner category.
        AdvertisementItem itemADData = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.MainMenuBanner);        
        wbProvider.OpenAds(itemADData.AdSceneID);
    }

    /// <summary>
    /// 关闭游戏横幅广告.
    /// </summary>
    private void CloseBanner()
    {
        if(wbProvider != null)
        {
            AdvertisementItem itemADData = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.MainMenuBanner);
            wbProvider.CloseAds(itemADData.AdSceneID);
        }
    }

    /// <summary>
    /// 暂停游戏的广告.
    /// </summary>
    private void OpenBackGameAd()
    {
        WBServiceProvider provider = WBServiceProvider.Instance;
        // Opens the ad configured for the BackGame category.
        AdvertisementItem adsItem = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.BackGame);
        provider.OpenAds(adsItem.AdSceneID);
    }

    /// <summary>
    /// 关卡结算广告.
    /// </summary>
    /// <param name="isFail">是否关卡失败.</param>
    private void OpenLevelAd(bool isFail)
    {
        WBServiceProvider provider = WBServiceProvider.Instance;
        // Selects LevelFailure when isFail is true and LevelSuccess when it is false.
        AdvertisementItem adsItem = GameDataSet.Instance.GetAdvertisementItemData(isFail ? AdCategory.LevelFailure : AdCategory.LevelSuccess);
        provider.OpenAds(adsItem.AdSceneID);
    }
}
