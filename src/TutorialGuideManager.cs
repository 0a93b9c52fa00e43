using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives the tutorial nodes: the nodes of the current stage show their tutorial, completing one
/// moves on to the next stage. Shown views are lifted under guidePanel, above the guide overlay.
/// </summary>
public class TutorialGuideManager : MonoBehaviour
{
    public GuideStageType currentStage;

    public Transform guidePanel;

    public GameObject hand;

    public GameObject transparentMask;

    private List<ITutorialItem> nodes = new List<ITutorialItem>();

    private List<ConditionTutorialStage> completedConditions = new List<ConditionTutorialStage>();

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

    public bool RegisterTutorialChildNode(ITutorialItem item)
    {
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
        item.EnableTutorial = false;
    }

    public void RefreshTutorialStageState(ITutorialItem item)
    {
        item.EnableTutorial = item.Stage == currentStage;
    }

    public void RefreshConditionTutorialState(ITutorialItem item)
    {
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
            completedConditions.Add(item.ConditionStage);
            item.EnableTutorial = false;
            return;
        }

        if (item.Stage != currentStage || currentStage == GuideStageType.Completed)
            return;

        currentStage++;
        Debug.Log("Tutorial stage: " + currentStage);
        foreach (ITutorialItem node in nodes.ToArray())
        {
            if (!node.IsConditionTutorial)
                RefreshTutorialStageState(node);
        }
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
