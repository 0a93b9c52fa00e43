/*
 * Runs a match clock in two phases, a ready countdown and then the round countdown, and drives the
 * game menu's ready, alarm and countdown displays before opening the settlement for the current
 * mode. Update does nothing until GameLevelLoader reports the scene loaded, and it stops once
 * isGameOver is set. Both phases share roundTimer, which is zeroed when the ready phase ends so
 * the round is timed from that moment. Start chooses levelMode from whichever of soloGame or
 * royaleGame is assigned.
 */
using Gravity.ColorRoad;
using UnityEngine;

public class RoundTimer : MonoBehaviour
{
    public bool isGameOver = false;
    public bool isStart { get; private set; }
    public float oneRoundTime;
    public float readyTime;
    public float firstAlarmTime;
    public float secondAlarmTime;
    public float countDownTime;
    public float lenghtOfAlarmTimeMenuShow;
    public Animator alarmAnimator;
    private int remainingTime = 0;
    private float roundTimer = 0f;
    private bool isAlarmTimeShow = false;
    private LevelMode levelMode;
    public GameObject uiCamera;
    public SoloGameViewModel soloGame;
    public BattleRoyaleViewModel royaleGame;

    void Start()
    {
        isStart = false;
        roundTimer = 0f;
        isAlarmTimeShow = false;
        if (soloGame != null)
        {
            levelMode = LevelMode.Solo;
        }
        else if (royaleGame != null)
        {
            levelMode = LevelMode.BattleRoyale;
        }

        // Shows the full round length before play, split into minutes and seconds: oneRoundTime
        // 125 becomes 2:05, and any fraction is dropped by the cast.
        remainingTime = (int)oneRoundTime;
        GameMenuViewModel.Instance.UpdateRoundTime(remainingTime / 60, remainingTime % 60);
    }

    void Update()
    {
        if (!GameLevelLoader.SceneLoadDone)
        {
            return;
        }

        if (isGameOver)
        {
            return;
        }

        roundTimer += Time.deltaTime;

        if (!isStart)
        {
            GameMenuViewModel.Instance.ShowReadyMenu();
            // Whole seconds left in the ready phase, taken from truncated values: readyTime 3 and
            // roundTimer 1.2 show 3 - 1 = 2.
            GameMenuViewModel.Instance.UpdateReadyTime((int)readyTime - (int)roundTimer);
            if (roundTimer >= readyTime)
            {
                roundTimer = 0f;
                isStart = true;
                GameMenuViewModel.Instance.HideReadyMenu();
                GameMenuViewModel.Instance.IsReady = true;
                if (levelMode != LevelMode.Solo)
                {
                    EnemyPositionMonitor.Instance.EnableMonitor = true;
                }
                Handheld.Vibrate();
            }
            return;
        }

        // The cast truncates toward zero, so secondsLeft reads 0 until a full second past
        // oneRoundTime and only then becomes -1. With oneRoundTime 60, the game-over branch below
        // runs once roundTimer reaches 61.
        var secondsLeft = (int)(oneRoundTime - roundTimer);
        // The work below runs only on frames where the whole-second count changes, about once a
        // second. The menu is given the value held before this change.
        if (remainingTime != secondsLeft)
        {
            GameMenuViewModel.Instance.UpdateRoundTime(remainingTime / 60, remainingTime % 60);
            if (remainingTime < countDownTime && remainingTime > 0)
            {
                GameMenuViewModel.Instance.CountDownEffectState(true);
                GameMenuViewModel.Instance.ShowCountDownMenu(remainingTime);
            }
            if (remainingTime <= 0)
            {
                GameMenuViewModel.Instance.HideCountDownMenu();
            }
            remainingTime = secondsLeft;
        }
        else
        {
            return;
        }

        // Each alarm window lasts lenghtOfAlarmTimeMenuShow seconds: with firstAlarmTime 30 and
        // length 3, the menu shows at 30, 29 and 28. On those ticks the early return skips both
        // hiding the menu and the game-over check.
        if (remainingTime <= firstAlarmTime && remainingTime > (firstAlarmTime - lenghtOfAlarmTimeMenuShow))
        {
            isAlarmTimeShow = true;
            GameMenuViewModel.Instance.ShowAlarmTimeMenu((int)firstAlarmTime);
            alarmAnimator.SetInteger("State", 1);
            alarmAnimator.SetInteger("State", 2);
            return;
        }
        else if (remainingTime <= secondAlarmTime && remainingTime > (secondAlarmTime - lenghtOfAlarmTimeMenuShow))
        {
            isAlarmTimeShow = true;
            GameMenuViewModel.Instance.ShowAlarmTimeMenu((int)secondAlarmTime);
            alarmAnimator.SetInteger("State", 1);
            alarmAnimator.SetInteger("State", 2);
            return;
        }

        if (isAlarmTimeShow)
        {
            GameMenuViewModel.Instance.HideAlarmTimeMenu();
            isAlarmTimeShow = false;
        }

        // Ends the round: isGameOver stops further updates, ScoreViewModel is asked for the rank,
        // and the settlement for the current mode opens.
        if(remainingTime < 0)
        {
            GameMenuViewModel.Instance.CountDownEffectState(false);
            isGameOver = true;
            ScoreViewModel.Instance.GetSettlementRank(levelMode);
            GameMenuViewModel.Instance.IsReady = false;
            uiCamera.SetActive(false);
            if (levelMode == Gravity.ColorRoad.LevelMode.Solo)
            {
                soloGame.OnEnterSoloStatistic();
                GameMenuViewModel.Instance.ShowSettlementMenu();
            }
            else if (levelMode == Gravity.ColorRoad.LevelMode.BattleRoyale)
            {
                EnemyPositionMonitor.Instance.EnableMonitor = false;
                BattleRoyaleViewModel.Instance.OnEnterRoyaleStatistic(null, ScoreViewModel.Instance.PlayerRank);
            }
            else
            {
                EnemyPositionMonitor.Instance.EnableMonitor = false;
                GameMenuViewModel.Instance.ShowSettlementMenu();
            }
            Handheld.Vibrate();
        }

    }
}
