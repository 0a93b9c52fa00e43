/*
 * Bindable entry for one solo progress reward, holding its threshold, experience and currency
 * amounts, selection flag, display state and fly trigger. Every property goes through SetProperty;
 * the itemID field does not.
 */
using Gravity.ColorRoad;
using Gravity.DataBinding;

public class SoloRewardItemModel : BindableObject
{
    /// <summary>
    /// A plain field that SoloGameViewModel matches against progressID; it raises no change
    /// notification.
    /// </summary>
    internal int itemID;
    private int expCount;
    private int currencyCount;
    private bool isSelected;
    private float progressValue;

    public float ProgressValue
    {
        get
        {
            return progressValue;
        }
        set
        {
            SetProperty(ref progressValue, value);
        }
    }

    /// <summary>
    /// Next is the enum's first member, so a new model reads Next until RewardType is set.
    /// </summary>
    private SoloRewardType rewardType;

    public SoloRewardType RewardType
    {
        get { return rewardType; }
        set { SetProperty(ref rewardType, value); }
    }


    public bool IsSelected
    {
        get { return isSelected; }
        set { SetProperty(ref isSelected, value); }
    }

    public int ExpCount
    {
        get { return expCount; }
        set { SetProperty(ref expCount, value); }
    }

    public int CurrencyCount
    {
        get { return currencyCount; }
        set { SetProperty(ref currencyCount, value); }
    }

    private BooleanEvent flyTrigger = new BooleanEvent();

    public BooleanEvent FlyTrigger
    {
        get { return flyTrigger; }
        set { SetProperty(ref flyTrigger, value); }
    }

    public enum SoloRewardType
    {
        Next,
        NotReach,
        Reached
    }
}
