/*
 * Feeds the battle royale's kill banner and end-of-round statistic to the UI through
 * BindingManager, registered in Start and removed in OnDestroy. Instance is set in Awake, cleared
 * in OnDisable and found again with FindObjectOfType when empty. OnEnterRoyaleStatistic runs its
 * body once per component: it fills in a missing rank, reports it to the server service, looks up
 * that rank's reward, hands it to RewardGetter and opens the statistic menu.
 */
using Gravity.ColorRoad;
using Gravity.DataBinding;
using UnityEngine;

/// <summary>
/// The battle royale's kill banner and its statistic at the end of the player's round.
/// </summary>
public class BattleRoyaleViewModel : BindableMonoBehaviour
{
    private const string BindName = "BattleRoyaleViewModel";

    /// <summary>
    /// GetRandomTopHint picks one of these with equal chance.
    /// </summary>
    private static readonly string[] TopHints = new string[]
    {
        "大吉大利，你是最后的黑洞!",
        "吞噬一切，独霸全城!",
        "所向披靡，无人能挡!",
    };

    private static BattleRoyaleViewModel instance;

    private string statisticHint;

    private KillHeadInfo killInfo;

    /// <summary>
    /// This flag is only ever set in this code, so later calls are ignored for the life of the
    /// component.
    /// </summary>
    private bool statisticEntered;

    public string StatisticHint
    {
        get { return statisticHint; }
        // The name string must match the property name the bindings use.
        set { SetProperty(ref statisticHint, value, "StatisticHint"); }
    }

    public KillHeadInfo KillInfo
    {
        get { return killInfo; }
        set { SetProperty(ref killInfo, value, "KillInfo"); }
    }

    public static BattleRoyaleViewModel Instance
    {
        get
        {
            if (!instance)
            {
                // This lookup runs whenever the field is null or its object has been destroyed;
                // when none is found it logs and returns null.
                instance = FindObjectOfType(typeof(BattleRoyaleViewModel)) as BattleRoyaleViewModel;
                if (!instance)
                {
                    Debug.Log("Can not find BattleRoyaleViewModel instance");
                }
            }
            return instance;
        }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        BindingManager.Instance.AddSource(this, BindName);
    }

    void OnDisable()
    {
        instance = null;
    }

    private void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    public static string GetRandomTopHint()
    {
        return TopHints[Random.Range(0, TopHints.Length)];
    }

    /// <summary>
    /// Settles the player's rank once per round: the player's death, the last hole left and the
    /// round's end all come here. Rank 0 is the place the player leaves: one behind the holes still
    /// alive.
    /// </summary>
    public void OnEnterRoyaleStatistic(string hint, int rank)
    {
        if (statisticEntered)
        {
            return;
        }
        statisticEntered = true;

        // The rank is counted as 1 plus each living hole that is neither the player nor a Tornado.
        // With two such holes alive, the rank is 3.
        if (rank <= 0)
        {
            rank = 1;
            foreach (var hole in LevelItemManager.Instance.holesContainer)
            {
                if (hole != ScoreViewModel.Instance.player && !hole.IsDead && !(hole is Tornado))
                {
                    rank++;
                }
            }
        }

        StatisticHint = hint;
        ClientService.Instance.ServerService.BattleRoyaleStatistic(rank);
        GameRewardData reward;
        int exp = 0;
        int currency = 0;
        // A rank with no reward row still goes to RewardGetter, with 0 experience and 0 currency.
        if (GameDataSet.Instance.royaleRewardDataDictionary.TryGetValue(rank, out reward))
        {
            exp = reward.ExperienceReward;
            currency = reward.CurrencyReward;
        }
        RewardGetter.Instance.SetRankRewardInfo(rank, exp, currency);

        MessageBoxManager.Instance.Open("RoyaleStatisticMenu", ScreenPanelsContainer.DummyMsgBoxArgs);
    }

    public void ShowKillHeadInfo(string killerIcon, string victimIcon, bool killerFlagHead, bool victimFlagHead,
        bool killerIsTornado, bool victimIsTornado)
    {
        KillInfo = new KillHeadInfo
        {
            killerIcon = killerIcon,
            victimIcon = victimIcon,
            killerFlagHead = killerFlagHead,
            victimFlagHead = victimFlagHead,
            killerIsTornado = killerIsTornado,
            victimIsTornado = victimIsTornado,
        };
    }

    public class KillHeadInfo
    {
        public string killerIcon;
        public string victimIcon;
        public bool killerFlagHead;
        public bool victimFlagHead;
        public bool killerIsTornado;
        public bool victimIsTornado;
    }
}
