/*
 * Wraps one AssetsData row for binding. The read-only properties return the row's fields directly.
 * Five state properties go through SetProperty, so a change notifies bindings. SelectCommand is a
 * plain property with no notification.
 */
using Gravity.ColorRoad;
using Gravity.DataBinding;

/// <summary>
/// Bindable model for one asset of the gallery; the fixed texts and images come from its data row.
/// </summary>
public class GameAsstesItemModel : BindableObject
{
    private AssetsData data;

    private bool isUnlock;

    private bool isSelect;

    private string setColor;

    private string bgImageName;

    private string assetImageName;

    public GameAsstesItemModel(AssetsData data)
    {
        // The row is stored without a null check, so with null every pass-through getter throws
        // NullReferenceException.
        this.data = data;
    }

    public string AssetItemID { get { return this.data.ItemID; } }

    /// <summary>
    /// This returns the row's ItemType field.
    /// </summary>
    public ItemType ItemState { get { return this.data.ItemType; } }

    public string UnlockItemID { get { return this.data.UnlockItemID; } }

    public bool IsCanUnlock { get { return this.data.IsCanUnlock; } }

    public string AssetName { get { return this.data.AssetName; } }

    public string AssetInfo { get { return this.data.AssetInfo; } }

    public string BigImageName { get { return this.data.BigImageName; } }

    public string ShadowImageName { get { return this.data.ShadowImageName; } }

    public bool IsUnlock
    {
        get
        {
            return this.isUnlock;
        }

        set
        {
            this.SetProperty(ref this.isUnlock, value, "IsUnlock");
        }
    }

    public bool IsSelect
    {
        get
        {
            return this.isSelect;
        }

        set
        {
            this.SetProperty(ref this.isSelect, value, "IsSelect");
        }
    }

    public string SetColor
    {
        get
        {
            return this.setColor;
        }

        set
        {
            this.SetProperty(ref this.setColor, value, "SetColor");
        }
    }

    public string BgImageName
    {
        get
        {
            return this.bgImageName;
        }

        set
        {
            this.SetProperty(ref this.bgImageName, value, "BgImageName");
        }
    }

    public string AssetImageName
    {
        get
        {
            return this.assetImageName;
        }

        set
        {
            this.SetProperty(ref this.assetImageName, value, "AssetImageName");
        }
    }

    /// <summary>
    /// Assigning this raises no change notification, unlike the properties above.
    /// </summary>
    public ICommand SelectCommand
    {
        get;
        set;
    }
}
