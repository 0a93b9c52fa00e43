using System.Collections.Generic;
using Gravity.ColorRoad;
using Gravity.DataBinding;
using UnityEngine;

/// <summary>
/// Scores of the round by hole name and the player's rank among them.
/// </summary>
public class ScoreViewModel : BindableMonoBehaviour
{
    private const string BindName = "ScoreViewModel";

    private static ScoreViewModel instance;

    /// <summary>
    /// The player's hole, set by the level when it sets up its holes.
    /// </summary>
    [HideInInspector]
    public PlayerController player;

    private Dictionary<string, int> scores = new Dictionary<string, int>();

    private int playerRank = 1;

    public int PlayerRank
    {
        get { return playerRank; }
        private set { SetProperty(ref playerRank, value, "PlayerRank"); }
    }

    public static ScoreViewModel Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(ScoreViewModel)) as ScoreViewModel;
                if (!instance)
                {
                    Debug.Log("Can not find ScoreViewModel instance");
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

    private int GetScore(string name)
    {
        int score;
        scores.TryGetValue(name, out score);
        return score;
    }

    public void UpdateBalckHoleInfo(string name, int addExp, int level)
    {
        // Holes without a name are not ranked.
        if (name == null)
        {
            return;
        }
        scores[name] = GetScore(name) + addExp;
        PlayerRank = RankPlayer();
    }

    /// <summary>
    /// Ranks the player by score (ties share a rank); in Normal mode the rank is settled with the
    /// game service and its reward shown.
    /// </summary>
    public int GetSettlementRank(LevelMode mode)
    {
        PlayerRank = RankPlayer();
        if (mode == LevelMode.Normal)
        {
            ClientService.Instance.ServerService.GameOverSettlement(playerRank);
            GameRewardData reward;
            if (GameDataSet.Instance.gameRewardDataDictionary.TryGetValue(playerRank, out reward))
            {
                RewardGetter.Instance.SetRankRewardInfo(playerRank, reward.ExperienceReward, reward.CurrencyReward);
            }
        }
        return playerRank;
    }

    private int RankPlayer()
    {
        int playerScore = player != null && player.playerName != null ? GetScore(player.playerName) : 0;
        int rank = 1;
        foreach (var score in scores)
        {
            if (score.Value > playerScore)
            {
                rank++;
            }
        }
        return rank;
    }
}
