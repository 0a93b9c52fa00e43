/*
 * Backs the solo results screen. It holds a bindable reward ladder built from GameDataSet's
 * soloRewardDataList, the run's progress, the gold total, and a double-reward command paid for by
 * watching an ad. Start builds the commands, subscribes to settlement replies, loads the rewards
 * and registers with BindingManager, then marks the model initialized one frame later.
 * UpdateProgress feeds progress in during play. OnEnterSoloStatistic, called by RoundTimer, picks
 * the reward reached, sends the settlement and animates progress from zero to its final value;
 * after that, the matching reward's fly trigger fires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gravity.ColorRoad;
using Gravity.DataBinding;
using UnityEngine;

public class SoloGameViewModel : BindableMonoBehaviour
{
    private float progressTimer = 0;
    public float progressDuration = 1;
    private bool initialized = false;
    private float progress;
    private ObservableList<SoloRewardItemModel> rewardList;
    private bool doubleRewardClaim;
    private int progressID;
    private long gold;

    private BooleanEvent flyTrigger = new BooleanEvent();

    public long Gold
    {
        get { return gold; }
        set { SetProperty(ref gold, value); }
    }

    public ObservableList<SoloRewardItemModel> RewardList
    {
        get { return rewardList; }
        set { SetProperty(ref rewardList, value); }
    }

    public float Progress
    {
        get { return progress; }
        set
        {
            // Reward states update only when SetProperty returns true. Each reward at or below
            // progress becomes Reached. With thresholds in ascending order, only the first reward
            // above progress becomes Next: with 0.2, 0.5 and 0.8 and progress 0.6, the first two
            // are Reached and 0.8 is Next. States never go back to NotReach here.
            if (SetProperty(ref progress, value))
            {
                SoloRewardItemModel lastReward = null;
                foreach (var reward in RewardList)
                {
                    if (progress >= reward.ProgressValue)
                    {
                        if (reward.RewardType != SoloRewardItemModel.SoloRewardType.Reached)
                        {
                            reward.RewardType = SoloRewardItemModel.SoloRewardType.Reached;
                        }
                    }
                    if (reward.ProgressValue > progress)
                    {
                        if (lastReward == null || progress >= lastReward.ProgressValue)
                        {
                            if (reward.RewardType != SoloRewardItemModel.SoloRewardType.Next)
                            {
                                reward.RewardType = SoloRewardItemModel.SoloRewardType.Next;
                            }
                        }
                    }
                    lastReward = reward;
                }
            }
        }
    }

    public BooleanEvent FlyTrigger
    {
        get { return flyTrigger; }
        set { SetProperty(ref flyTrigger, value); }
    }

    public bool DoubleRewardClaim
    {
        get { return doubleRewardClaim; }
        set { SetProperty(ref doubleRewardClaim, value); }
    }

    public ICommand DoubleReward { get; private set; }

    public ICommand ExitGame { get; private set; }

    IEnumerator Start()
    {
        DoubleReward = new RelayCommand(DoubleRewardAction);

        ExitGame = new RelayCommand(() =>
        {
            SceneLoaderManager.LoadScene("MainMenu");
        });

        ClientService.Instance.ReplySoloGameOverSettlementEvent += Instance_ReplySoloGameOverSettlementEvent;

        LoadData();

        BindingManager.Instance.AddSource(this, "SoloGameViewModel");

        yield return null;

        initialized = true;
    }

    void OnDestroy()
    {
        ClientService.Instance.ReplySoloGameOverSettlementEvent -= Instance_ReplySoloGameOverSettlementEvent;
        BindingManager.Instance.RemoveSource(this);
    }

    void LoadData()
    {
        // Assigned to the field, so no change notification is raised; this runs before the model
        // is registered as a binding source.
        rewardList = new ObservableList<SoloRewardItemModel>();

        List<SoloRewardData> dataList = GameDataSet.Instance.soloRewardDataList;

        foreach (SoloRewardData soloData in dataList)
        {
            SoloRewardItemModel model = new SoloRewardItemModel();
            model.CurrencyCount = soloData.CurrencyReward;
            model.ExpCount = soloData.ExperienceReward;
            model.itemID = soloData.ItemID;
            model.ProgressValue = soloData.Progress;
            model.RewardType = SoloRewardItemModel.SoloRewardType.NotReach;

            rewardList.Add(model);
        }
        // The first reward starts as Next; an empty soloRewardDataList makes this index throw.
        rewardList[0].RewardType = SoloRewardItemModel.SoloRewardType.Next;

    }

    void DoubleRewardAction()
    {
        // Once set, the double reward cannot be claimed again. OnEnterSoloStatistic also sets it,
        // to block the option.
        if (doubleRewardClaim)
        {
            return;
        }

        AdvertisementItem item = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.Revive);

        AdvertisementManager.Instance.Show(item.AdSceneID, item.ItemAdsType, (result) =>
        {
            if (result == AdsResult.Finished)
            {
                AnalyticsManager.Instance.SendEvent("DoubleRewardAD");

                LocalServerService.Instance.objectiveManager.PostEvent(KPIType.ViewRewardVideo, 1);

                // Only a finished ad grants the reward: the settlement is sent again for the same
                // progressID and gold is refreshed.
                ConfirmDoubleReward();

                DoubleRewardClaim = true;
            }
        });
    }

    void ConfirmDoubleReward()
    {
        FlyTrigger.Invoke(true);
        ClientService.Instance.ServerService.SoloGameOverSettlement(progressID);
        Gold = PlayerCharacter.Instance.Gold;
    }

    IEnumerator DoProgressAnimation()
    {
        progressTimer = 0;

        // The final value is captured and the field is zeroed without notification, so progress
        // animates from 0 back up to it.
        var targetProgress = progress;

        progress = 0;

        while (true)
        {
            progressTimer += Time.deltaTime;
            // Linear ramp: with targetProgress 0.6 and duration 1, at 0.5s Progress is 0.3.
            Progress = Mathf.Lerp(0, targetProgress, progressTimer / progressDuration);
            if (progressTimer > progressDuration)
            {
                Progress = targetProgress;
                break;
            }
            yield return null;
        }

        // After the animation, gold is refreshed and the reward picked by OnEnterSoloStatistic
        // plays its fly effect.
        Gold = PlayerCharacter.Instance.Gold;

        foreach (var reward in rewardList)
        {
            if (reward.itemID == progressID)
            {
                reward.FlyTrigger.Invoke(true);
                break;
            }
        }
    }

    void Instance_ReplySoloGameOverSettlementEvent(SettlementResult arg1, int arg2)
    {
        // Refreshes gold from PlayerCharacter whenever the server replies to a solo settlement.
        Gold = PlayerCharacter.Instance.Gold;
    }

    public void OnEnterSoloStatistic()
    {
        AdvertisementItem item = GameDataSet.Instance.GetAdvertisementItemData(AdCategory.Revive);

        // The double-reward option is blocked when progress is under 0.1 or when no reward video
        // is available for the ad scene.
        if (Progress < 0.1f)
        {
            DoubleRewardClaim = true;
        }
        else
        {
            DoubleRewardClaim = !AdvertisementManager.Instance.IsRewardVideoAvailable(item.AdSceneID);
        }

        // Picks the last entry whose threshold progress has reached, assuming thresholds ascend:
        // with 0.2, 0.5 and 0.8 and progress 0.6, the 0.5 entry wins. Below the first threshold,
        // progressID keeps its previous value, which is 0 on a fresh model.
        foreach (SoloRewardData data in GameDataSet.Instance.soloRewardDataList)
        {
            if (progress < data.Progress)
            {
                break;
            }
            progressID = data.ItemID;
        }

        int exp = 0;
        int currency = 0;

        foreach (var reward in rewardList)
        {
            if (reward.itemID == progressID)
            {
                reward.IsSelected = true;

                exp = reward.ExpCount;

                currency = reward.CurrencyCount;
            }
            else
            {
                reward.IsSelected = false;
            }
        }

        StartCoroutine(DoProgressAnimation());

        ClientService.Instance.ServerService.SoloGameOverSettlement(progressID);
        // Passes rank 1 with the selected reward's experience and currency, or 0 for each when no
        // reward matched.
        RewardGetter.Instance.SetRankRewardInfo(1, exp, currency);
    }

    public void UpdateProgress(float progress)
    {
        // Truncates to hundredths: 0.678 becomes 0.67.
        progress = (int)(progress * 100) * 0.01f;

        // Until one frame after LoadData, the field is written directly. This skips the setter and
        // its reward loop.
        if (!initialized)
        {
            this.progress = progress;
            return;
        }

        Progress = progress;
    }
}
