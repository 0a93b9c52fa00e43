/*
 * Holds the bound state of one selectable icon entry: its icon name, whether it is selected and
 * whether it is the head icon. Each setter goes through SetProperty with the property's name so
 * that views bound to it are notified.
 */
using Gravity.ColorRoad;
using Gravity.DataBinding;

public class FlagItemModel : BindableObject
{
    private string iconName;

    private bool selected;

    private bool isHeadIcon;

    public string IconName
    {
        get
        {
            return this.iconName;
        }

        set
        {
            this.SetProperty(ref this.iconName, value, "IconName");
        }
    }

    public bool Selected
    {
        get
        {
            return this.selected;
        }

        set
        {
            this.SetProperty(ref this.selected, value, "Selected");
        }
    }

    public bool IsHeadIcon
    {
        get
        {
            return this.isHeadIcon;
        }

        set
        {                                           
            this.SetProperty(ref this.isHeadIcon, value, "IsHeadIcon");
        }
    }

    /// <summary>
    /// Unlike the other properties, this one raises no change notification when it is reassigned.
    /// </summary>
    public ICommand SelectCommand
    {
        get;
        set;
    }
}
