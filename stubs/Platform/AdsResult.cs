// Stand-in for the ad SDK's show result (the ad network plug-in of the mobile build).
public enum AdsResult
{
    Finished,
    Skipped,
    Failed,
}
