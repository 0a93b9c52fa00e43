/// <summary>
/// A tutorial node as TutorialGuideManager drives it.
/// </summary>
public interface ITutorialItem
{
    GuideStageType Stage { get; }

    bool EnableTutorial { get; set; }

    bool IsConditionTutorial { get; }

    ConditionTutorialStage ConditionStage { get; }

    System.Func<bool> ConditionFunc { get; }
}
