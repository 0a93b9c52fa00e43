using UnityEngine;

/// <summary>
/// What a hole needs to know of anything it can eat: level, reward and where it is.
/// </summary>
public interface IItemsDataInfo
{
    Vector3 TargetPosition { get; }

    int GetItemLevel();

    int GetRewardExp();

    void Kill();
}
