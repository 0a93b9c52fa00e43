/*
 * Backs an asset gallery screen. It builds one item model per entry in the game data's asset
 * dictionary and marks an entry unlocked when the bag's unlock dictionary holds its key. The
 * selected item's details are exposed as read-only bound properties, and a supplied collection
 * view is filtered by CurrentState, so each category toggle changes the state and refreshes that
 * view. Selecting an item swaps currentItemModel and re-raises every detail property. Unlocking
 * runs its checks, sends the server request and marks the item locally; the server's outcome later
 * arrives through ReplyUnlockItemsEvent.
 */
using UnityEngine;
using Gravity.DataBinding;
using Gravity.ColorRoad;
using Gravity.Platform.Android;

public class GameAssetsViewModel : BindableMonoBehaviour
{
    public const string BindName = "GameAssetsViewModel";

    /// <summary>
    /// FilterItem reads this category, so changes made after a view is attached should go through
    /// CurrentState to trigger a refresh.
    /// </summary>
    GameAssetState currentState;

    /// <summary>
    /// 当前选中的GameAsstesItem.
    /// </summary>
    GameAsstesItemModel currentItemModel;

    ICollectionView collectionView;

    ObservableList<GameAsstesItemModel> gameAssetsList;

    private static GameAssetsViewModel instance;

    public GameAssetState CurrentState
    {
        get
        {
            return this.currentState;
        }
        set
        {
            // The refresh runs only when SetProperty reports a change, so choosing the category
            // already shown does not refilter.
            if (SetProperty(ref this.currentState, value, "CurrentState"))
            {
                if (collectionView != null)
                {
                    this.collectionView.Refresh ();
                }
            }
        }
    }

    /// <summary>
    /// The detail getters read through currentItemModel and yield null, or false, while nothing is
    /// selected. They have no setters, so bindings learn of changes from
    /// NotifyRelatedPropertyChanged and the unlock reply handler.
    /// </summary>
    public string AssetName
    {
        get
        {
            if (this.currentItemModel == null)
            {
                return null;
            }
            return this.currentItemModel.AssetName;
        }
    }

    public string BigAssetImageName
    {
        get
        {
            if (this.currentItemModel == null)
            {
                return null;
            }
            return this.currentItemModel.BigImageName;
        }
    }

    public string AssetInfo
    {
        get
        {
            if (this.currentItemModel == null)
            {
                return null;
            }
            return this.currentItemModel.AssetInfo;
        }
    }

    public string ShadowAssetName
    {
        get
        {
            if (this.currentItemModel == null)
            {
                return null;
            }
            return this.currentItemModel.ShadowImageName;
        }
    }

    public string UnlockDiamond
    {
        get
        {
            if (this.currentItemModel == null)
            {
                return null;
            }

            // Looks up the diamond price by the item's unlock ID and appends the unlock label; for
            // example, a price of 30 becomes "30" followed by a space and the label.
            return GetDiamondByUnlockItemID(this.currentItemModel.UnlockItemID) + " 解锁";
        }
    }

    public bool IsAssetUnlock
    {
        get
        {
            if (this.currentItemModel == null)
            {
                return false;
            }
            return this.currentItemModel.IsUnlock;
        }
    }

    public ObservableList<GameAsstesItemModel> GameAssetsList
    {
        get
        {
            return this.gameAssetsList;
        }

        set
        {
            this.SetProperty(ref this.gameAssetsList, value, "GameAssetsList");
        }
    }

    /// <summary>
    /// The setter is write-only: the view hands in its collection view, and
    /// SetGameAssetsCollectionView moves the filter over to it.
    /// </summary>
    public ICollectionView CollectionView
    {
        set
        {
            SetGameAssetsCollectionView(value);
        }
    }

    public ICommand UnlockAssets
    {
        get;
        set;
    }

    public ICommand BackMainMenu 
    { 
        get; 
        set; 
    }

    public ICommand OnClickBuildingToggle
    {
        get;
        set;
    }

    public ICommand OnClickPlantToggle
    {
        get;
        set;
    }

    public ICommand OnClickCarToggle
    {
        get;
        set;
    }

    public ICommand OnClickPeopleToggle 
    { 
        get; 
        set; 
    }

    /// <summary>
    /// Awake normally fills the field. When it is empty (before Awake runs, or after OnDisable), a
    /// scene search fills it instead, and the result can still be null.
    /// </summary>
    public static GameAssetsViewModel Instance
    {
        get
        {
            if(!instance)
            {
                instance = FindObjectOfType(typeof(GameAssetsViewModel)) as GameAssetsViewModel;
                if(!instance)
                {
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDisable()
    {
        // Clearing the field on disable makes the next Instance access search the scene again.
        instance = null;
    }

    void Start()
    {
        // Loading runs first, so the list and the first-item selection exist before any command is
        // created or the bindings are registered.
        LoadGameAssetsData();
        UnlockAssets = new RelayCommand(UnlockAsstesItem, CanUnlockAsstes);
        // Going back resets the category to Building, clears the current item's highlight, points
        // the details at the first item, and then pops the screen state.
        BackMainMenu = new RelayCommand(() =>{
            this.CurrentState = GameAssetState.Building;
                currentItemModel.IsSelect = false;

            ReturnInitialState();
            ScreenManagerEx.Instance.PopState();
        });

        OnClickBuildingToggle = new RelayCommand(() =>{
            this.CurrentState = GameAssetState.Building;
        });

        OnClickCarToggle = new RelayCommand(() =>{
            this.CurrentState = GameAssetState.Car;
        });

        OnClickPlantToggle = new RelayCommand(() =>{
            this.CurrentState = GameAssetState.Plant;
        });

        OnClickPeopleToggle = new RelayCommand(() =>{
            this.CurrentState = GameAssetState.People;
        });

        // The handler receives the outcome of the UnlockItems request sent by UnlockAsstesItem.
        // OnDestroy removes the subscription.
        ClientService.Instance.ReplyUnlockItemsEvent += Instance_ReplyUnlockItemsEvent;

        // Registering under BindName exposes these properties to bindings; OnDestroy removes the
        // source again.
        BindingManager.Instance.AddSource(this, BindName);
    }

    void ReturnInitialState()
    {
        // Points the details back at the first list entry without setting its IsSelect, then
        // re-raises all the detail properties.
        currentItemModel = gameAssetsList [0];
        NotifyRelatedPropertyChanged();
    }

    private void OnDestroy()
    {
        ClientService.Instance.ReplyUnlockItemsEvent -= Instance_ReplyUnlockItemsEvent;
        BindingManager.Instance.RemoveSource(this);
    }

    void Instance_ReplyUnlockItemsEvent (InventoryResult result)
    {
        // On Success, the price label and the unlock flag are re-raised and the LevelSuccess ad is
        // opened. AlreadyBought is only logged, and any other result shows the not-enough-diamonds
        // toast.
        if(result == InventoryResult.Success)
        {
            NotifyPropertyChanged("UnlockDiamond");
            NotifyPropertyChanged("IsAssetUnlock");
            WBServiceProvider provider = WBServiceProvider.Instance;
            AdvertisementItem adsItem = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.LevelSuccess);
            provider.OpenAds(adsItem.AdSceneID);
        }
        else if(result == InventoryResult.AlreadyBought)
        {
            Debug.Log("have bought.");
        }
        else
        {
            ToastViewModel.Instance.ShowText("钻石不足！",false);
        }
    }

    void LoadGameAssetsData()
    {
        // The field is written directly, so no collection-view refresh fires while the list is
        // still being built.
        this.currentState = GameAssetState.Building;
        gameAssetsList = new ObservableList<GameAsstesItemModel>();
        // Each dictionary key is also the ID that is checked against the bag's unlocked items.
        foreach(var assetsItem in GameDataSet.Instance.assetsDataDictionary)
        {
            GameAsstesItemModel itemModel = new GameAsstesItemModel(assetsItem.Value);
            if(BagManager.Instance.UnlockItemDictionary.ContainsKey(assetsItem.Key) == true)
            {
                itemModel.IsUnlock = true;
                // Unlocked items get the Unlock color name; for locked items SetColor is left
                // unchanged.
                itemModel.SetColor = AssetsSetColor.Unlock.ToString();
            }
            else
            {
                itemModel.IsUnlock = false;
            }
            itemModel.BgImageName = "Btn_tujian_weixuanzhong";
            itemModel.AssetImageName = assetsItem.Value.IconName;
            // itemModel is declared inside the loop, so each command captures its own entry and
            // selects only that entry.
            itemModel.SelectCommand = new RelayCommand(() =>{
                this.OnSelectItem(itemModel);
            });
            gameAssetsList.Add(itemModel);
            // This is reassigned on every pass, but always to index 0, which leaves the first
            // entry as the initial selection.
            currentItemModel = gameAssetsList [0];
        }
    }

    /// <summary>
    /// Clears the highlight on the previous item before switching, so this path leaves a single
    /// item with IsSelect set. It then re-raises every detail property.
    /// </summary>
    private void OnSelectItem(GameAsstesItemModel itemModel)
    {
        if (currentItemModel != null)
        {
            currentItemModel.IsSelect = false;
        }

        currentItemModel = itemModel;
        currentItemModel.IsSelect = true;

        NotifyRelatedPropertyChanged();
    }

    /// <summary>
    /// Raises all six detail properties. Any new property derived from currentItemModel needs to be
    /// added here so that selection changes reach it.
    /// </summary>
    private void NotifyRelatedPropertyChanged()
    {
        NotifyPropertyChanged("AssetName");
        NotifyPropertyChanged("AssetInfo");
        NotifyPropertyChanged("BigAssetImageName");
        NotifyPropertyChanged("ShadowAssetName");
        NotifyPropertyChanged("UnlockDiamond");
        NotifyPropertyChanged("IsAssetUnlock");
    }

    /// <summary>
    /// Maps an unlock item ID to its diamond count using currencyUnlockDataDictionary.
    /// </summary>
    private int GetDiamondByUnlockItemID(string item)
    {
        CurrencyUnlockData currencyData = null;
        GameDataSet.Instance.currencyUnlockDataDictionary.TryGetValue(item, out currencyData);
        return currencyData.count;
    }

    /// <summary>
    /// Three checks run in order, and each opens a hint box instead of unlocking: the item is not
    /// open yet, the price exceeds Gold, or the bag already lists the item. Once past them, the
    /// effect, sound and analytics event fire, the server request goes out, and the item is marked
    /// unlocked without waiting for the reply.
    /// </summary>
    void UnlockAsstesItem()
    {
        string item = this.currentItemModel.AssetItemID;
        ItemType itemType = this.currentItemModel.ItemState;
        int diamondCount = GetDiamondByUnlockItemID(currentItemModel.UnlockItemID);

        if(!this.currentItemModel.IsCanUnlock)
        {
            MessageBoxManager.MessageBoxArgs msgArgs = new MessageBoxManager.MessageBoxArgs();
            msgArgs.messageText = "该物品暂未开放！";
            msgArgs.resultCallback = OnMessageBoxResult;
            MessageBoxManager.Instance.Open("HintMessageBox", msgArgs);
            return;
        }

        // The price is compared against PlayerCharacter.Gold; for example, with 20 Gold and a
        // price of 30 the hint opens and no request is sent.
        if(PlayerCharacter.Instance.Gold < diamondCount)
        {
            MessageBoxManager.MessageBoxArgs msgArgs = new MessageBoxManager.MessageBoxArgs();
            msgArgs.messageText = "钻石不足！";
            msgArgs.resultCallback = OnMessageBoxResult;
            MessageBoxManager.Instance.Open("HintMessageBox", msgArgs);
            return;
        }

        if(BagManager.Instance.InventoryMsg.UnlockItems.ContainsKey(item))
        {
            MessageBoxManager.MessageBoxArgs msgArgs = new MessageBoxManager.MessageBoxArgs();
            msgArgs.messageText = "该物品已解锁！";
            msgArgs.resultCallback = OnMessageBoxResult;
            MessageBoxManager.Instance.Open("HintMessageBox", msgArgs);
        }
        else
        {
            ParticleController.Instance.PlayUnlockAssetsfx();
            GameAudioManager.Instance.PlaySingleAudio(GameAudioEvent.UnlockStory.ToString());

            UnlockGPE gpeEvent = new UnlockGPE(){GPEID = item};
            AnalyticsManager.Instance.SendEvent(gpeEvent);

            ClientService.Instance.ServerService.UnlockItems(item, itemType, diamondCount);

            // The item model changes here, but the panel's UnlockDiamond and IsAssetUnlock are
            // re-raised only when the Success reply arrives.
            this.currentItemModel.IsUnlock = true;
            this.currentItemModel.SetColor = AssetsSetColor.Unlock.ToString();
        }
    }

    /// <summary>
    /// Every hint box shares this callback, which closes the current box whatever result it
    /// reports.
    /// </summary>
    void OnMessageBoxResult(MessageBoxResult result)
    {
        MessageBoxManager.Instance.CloseCurrentMessagebox(true);
    }

    /// <summary>
    /// The unlock command is always allowed to run; all the restrictions live inside
    /// UnlockAsstesItem.
    /// </summary>
    bool CanUnlockAsstes()
    {
        return true;
    }

    /// <summary>
    /// 设置GameAssetsItem的CollectionView.
    /// </summary>
    /// <param name="value">Value.</param>
    void SetGameAssetsCollectionView(ICollectionView value)
    {
        // 清除旧的.
        if (this.collectionView != null)
        {
            // Detaching sort and filter from the previous view stops it from calling FilterItem
            // after it has been replaced.
            this.collectionView.Sort = null;
            this.collectionView.Filter = null;
        }

        this.collectionView = value;
        if (this.collectionView != null)
        {
            // The new view filters through FilterItem, which reads currentState on every refresh.
            this.collectionView.Filter = FilterItem;
        }
        this.RefreshCollectionView();
    }

    void RefreshCollectionView()
    {
        if (this.collectionView != null)
        {
            this.collectionView.Refresh();
        }
    }

    /// <summary>
    /// Maps each category to one ItemType: Building to Building, Car to Car, Plant to Equipment and
    /// People to Person. Any other state hides every item. For example, with CurrentState set to
    /// Plant, an item whose ItemState is Equipment passes and a Car item is hidden.
    /// </summary>
    bool FilterItem(object obj)
    {
        GameAsstesItemModel item = obj as GameAsstesItemModel;
        bool result = false;
        switch(this.currentState)
        {
        case GameAssetState.Building:
            if(item.ItemState == ItemType.Building)
            {
                result = true;
            }
            break;
        case GameAssetState.Car:
            if(item.ItemState == ItemType.Car)
            {
                result = true;
            }
            break;
        case GameAssetState.Plant:
            if(item.ItemState == ItemType.Equipment)
            {
                result = true;
            }
            break;
        case GameAssetState.People:
            if(item.ItemState == ItemType.Person)
            {
                result = true;
            }
            break;
        default:
            break;
        }
        return result;
    }

    /// <summary>
    /// Payload for the unlock analytics event, carrying the unlocked asset's item ID.
    /// </summary>
    private class UnlockGPE
    {
        public string GPEID;
    }

}
