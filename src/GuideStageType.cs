/// <summary>
/// Main tutorial stages, completed in this order.
/// </summary>
public enum GuideStageType
{
    ChooseAssetsCategory,
    UnlockAssets,
    Completed,
}
