/// <summary>
/// Three tutorial steps, Step1 to Step3; Step1 is the default value.
/// </summary>
public enum GuideStepType
{
    Step1,
    Step2,
    Step3,
}
