/*
 * Holds the rank, experience and gold of a finished round as bindable properties. ScoreViewModel
 * fills them through SetRankRewardInfo in Normal mode, and each setter goes through SetProperty.
 */
using Gravity.DataBinding;
using UnityEngine;

/// <summary>
/// What the results menus show: the rank and the experience and gold it brought.
/// </summary>
public class RewardGetter : BindableMonoBehaviour
{
    private static RewardGetter instance;

    private int rank;
    private int exp;
    private int currency;

    public int Rank
    {
        get { return rank; }
        set { SetProperty(ref rank, value); }
    }

    public int Exp
    {
        get { return exp; }
        set { SetProperty(ref exp, value); }
    }

    public int Currency
    {
        get { return currency; }
        set { SetProperty(ref currency, value); }
    }

    public static RewardGetter Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(RewardGetter)) as RewardGetter;
                if (!instance)
                {
                    // This only logs a message, so callers still receive null when no RewardGetter
                    // is in the scene.
                    Debug.Log("Can not find RewardGetter instance");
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
        // Clearing the instance makes the next Instance call search the scene again instead of
        // returning a disabled object.
        instance = null;
    }

    /// <summary>
    /// Sets the three values one after another through their setters.
    /// </summary>
    public void SetRankRewardInfo(int rank, int exp, int currency)
    {
        Rank = rank;
        Exp = exp;
        Currency = currency;
    }
}
