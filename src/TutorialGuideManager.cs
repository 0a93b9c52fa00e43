/*
 * Runs the stage-based tutorial. Stage nodes are shown only while their stage is current.
 * Condition nodes are shown until their condition stage is completed, as long as their check
 * passes when refreshed. On Start it asks the service for the saved state and flag; the replies
 * can only move currentStage forward, and every advance re-evaluates all registered stage nodes.
 * Completing the current stage sets its bit, saves the flag and advances one stage, and reaching
 * Completed also saves state 1.
 */
using System.Collections.Generic;
using Gravity.ColorRoad;
using UnityEngine;

/// <summary>
/// Drives the tutorial nodes: the nodes of the current stage show their tutorial, completing one
/// moves on to the next stage. Shown views are lifted under guidePanel, above the guide overlay.
/// Progress is kept by the game service: a flag bit per completed stage, state 1 once all are done.
/// </summary>
public class TutorialGuideManager : MonoBehaviour
{
    /// <summary>
    /// Set in the Inspector as the starting stage; the scan of saved progress begins from this
    /// stage.
    /// </summary>
    public GuideStageType currentStage;

    public Transform guidePanel;

    public GameObject hand;

    public GameObject transparentMask;

    private List<ITutorialItem> nodes = new List<ITutorialItem>();

    /// <summary>
    /// Holds condition stages completed in this session only; they are never sent to the service.
    /// </summary>
    private List<ConditionTutorialStage> completedConditions = new List<ConditionTutorialStage>();

    /// <summary>
    /// Bit n is set once the stage with value n is completed; it is replaced by the service's
    /// reply.
    /// </summary>
    private uint tutorialFlag;

    private static TutorialGuideManager instance;
    public static TutorialGuideManager Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(TutorialGuideManager)) as TutorialGuideManager;
            }
            return instance;
        }
    }

    public GuideStageType CurrentStage
    {
        get { return currentStage; }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        ClientService.Instance.ReplyGetTutorialStateEvent += Instance_ReplyGetTutorialStateEvent;
        ClientService.Instance.ReplyGetTutorialFlagEvent += Instance_ReplyGetTutorialFlagEvent;
        ClientService.Instance.ServerService.GetTutorialState();
        ClientService.Instance.ServerService.GetTutorialFlag();
    }

    void OnDestroy()
    {
        ClientService.Instance.ReplyGetTutorialStateEvent -= Instance_ReplyGetTutorialStateEvent;
        ClientService.Instance.ReplyGetTutorialFlagEvent -= Instance_ReplyGetTutorialFlagEvent;
    }

    void Instance_ReplyGetTutorialStateEvent(int state)
    {
        // Any positive state jumps straight to Completed, which hides every stage node.
        if (state > 0)
            ResumeAt(GuideStageType.Completed);
    }

    void Instance_ReplyGetTutorialFlagEvent(uint flag)
    {
        tutorialFlag = flag;
        var stage = currentStage;
        // Skips over consecutive completed stages. For example, starting at stage value 0 with
        // flag 0b011, the tutorial resumes at stage 2; a cleared bit stops the scan.
        while (stage != GuideStageType.Completed && (flag & (1u << (int)stage)) != 0)
            stage++;
        ResumeAt(stage);
    }

    void ResumeAt(GuideStageType stage)
    {
        // The stage never moves backwards, so a late reply cannot undo progress made in this
        // session.
        if (stage <= currentStage)
            return;

        currentStage = stage;
        Debug.Log("Tutorial stage: " + currentStage);
        // Iterates over a copy, so nodes added or removed during the refresh do not break the
        // loop.
        foreach (ITutorialItem node in nodes.ToArray())
        {
            // Condition nodes do not depend on the stage and keep their state.
            if (!node.IsConditionTutorial)
                RefreshTutorialStageState(node);
        }
    }

    public bool RegisterTutorialChildNode(ITutorialItem item)
    {
        // Registering the same node twice is refused and returns false.
        if (nodes.Contains(item))
            return false;

        nodes.Add(item);
        if (item.IsConditionTutorial)
            RefreshConditionTutorialState(item);
        else
            RefreshTutorialStageState(item);
        return true;
    }

    public void UnRegisterTutorialChildNode(ITutorialItem item)
    {
        nodes.Remove(item);
        // Hidden on unregistering so the node is not left showing.
        item.EnableTutorial = false;
    }

    public void RefreshTutorialStageState(ITutorialItem item)
    {
        item.EnableTutorial = item.Stage == currentStage;
    }

    public void RefreshConditionTutorialState(ITutorialItem item)
    {
        // A null ConditionFunc counts as met; the check runs only on registration or when this
        // method is called again.
        item.EnableTutorial = !completedConditions.Contains(item.ConditionStage)
            && (item.ConditionFunc == null || item.ConditionFunc());
    }

    /// <summary>
    /// Completes the item's stage if its tutorial is shown; force completes it anyway.
    /// </summary>
    public void CompleteTutorialStageState(ITutorialItem item, bool force)
    {
        if (!item.EnableTutorial && !force)
            return;

        if (item.IsConditionTutorial)
        {
            // Condition nodes complete without touching currentStage or the saved flag.
            completedConditions.Add(item.ConditionStage);
            item.EnableTutorial = false;
            return;
        }

        // Completions for any stage other than the current one are ignored.
        if (item.Stage != currentStage || currentStage == GuideStageType.Completed)
            return;

        // For example, completing stage value 2 with flag 0b011 saves 0b111 and moves on to stage
        // 3.
        tutorialFlag |= 1u << (int)currentStage;
        ClientService.Instance.ServerService.SetTutorialFlag(tutorialFlag);
        ResumeAt(currentStage + 1);
        // This is true only when the stage just completed was the last one before Completed.
        if (currentStage == GuideStageType.Completed)
            ClientService.Instance.ServerService.SetTutorialState(1);
    }

    /// <summary>
    /// The guide overlay shares the views' canvas space, so a world position maps to itself.
    /// </summary>
    public Vector3 TransformPosition(Vector3 worldPos, Camera canvasCamera)
    {
        return worldPos;
    }

    public void SetPositionData(Vector3 pos, Transform view)
    {
        // Keeps the view's world position while reparenting, then moves both the view and the hand
        // to pos.
        SetPositionIgnoreHand(pos, view, true);
        hand.SetActive(true);
        hand.transform.position = pos;
    }

    public void SetPositionIgnoreHand(Vector3 pos, Transform view, bool worldPositionStays)
    {
        view.SetParent(guidePanel, worldPositionStays);
        view.position = pos;
        foreach (Transform subview in view.GetComponentsInChildren<Transform>(true))
        {
            // Every descendant, inactive ones included, takes guidePanel's layer so the whole view
            // renders on that layer.
            subview.gameObject.layer = guidePanel.gameObject.layer;
        }
    }

    public void DisableHand()
    {
        hand.SetActive(false);
    }

    public void EnableTransparenMask(bool flag)
    {
        transparentMask.SetActive(flag);
    }
}
