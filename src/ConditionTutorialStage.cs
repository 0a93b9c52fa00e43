/// <summary>
/// One-off hints shown when their condition holds, each completed once.
/// </summary>
public enum ConditionTutorialStage
{
    None,
    UnlockAssets,
}
