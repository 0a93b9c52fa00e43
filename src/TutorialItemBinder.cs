/*
 * Turns a UI element into a tutorial target that binds two integer values from the nearest data
 * context, registers itself with TutorialGuideManager, and moves or highlights its view when
 * switched on. Init runs once, on the first Update or, for first-child nodes, after AsyncInit
 * waits. ExtraValue and RecalculateCondition compare the bound extra value with
 * extraConditionValue using completeFunc, and the result gates completion reports from
 * CurrentValue. OnEnable and OnDisable register and unregister the node. EnableTutorial and
 * EnableHightLight save the view's parent, sibling index, layer and local transform, and restore
 * them when switched off.
 */
using Gravity;
using Gravity.ColorRoad;
using Gravity.DataBinding;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialItemBinder : MonoBehaviour, ITutorialItem
{
    /// <summary>
    /// Used only by IsSameExtraCondition, to compare a queried value with the last bound extra
    /// value.
    /// </summary>
    public enum ConditionCheck
    {
        Equal,
        GreaterEqual,
        LessEqual,
    }

    /// <summary>
    /// These are the frames AsyncInit waits before calling Init. With 2, Init runs two frames after
    /// the frame in which Start ran.
    /// </summary>
    public int waitFrameCount = 2;

    public GuideStageType stage;
    public GuideStepType step;

    public string valuePath;
    public string extraConditionPath;

    public Text contentText;

    public Camera canvasCamera;

    public Transform targetView;

    public GameObject[] trueTargets;

    public GameObject[] falseTargets;

    public bool disableTutorialView = false;

    public bool useTransparentMask = false;

    public bool isConditionTutorial = false;
    public ConditionTutorialStage conditionStage;
    public bool onlyContent;

    /// <summary>
    /// When set, a successful registration zeroes the local position of pivot's parent and moves
    /// pivot to the first sibling slot.
    /// </summary>
    public bool setAtFirstSlibiling;
    public Transform pivot;

    public ConditionCheck conditioncCheck;

    public bool enableHightLight;

    /// <summary>
    /// Limits registration and ExtraValue updates to the node whose pivot is sibling 0, and defers
    /// Init to AsyncInit.
    /// </summary>
    public bool onlyApplyFirstChild;

    private int currentValue;

    private bool enableTutorial;

    public GuideStageType Stage { get { return stage; } }

    public GuideStepType Step { get { return step; } }

    private string content;

    private System.Func<bool> conditionFunc;

    /// <summary>
    /// True while the extra condition holds, and CurrentValue reports completion only while it is
    /// true. Init sets it to true before any binding delivers a value.
    /// </summary>
    private bool extraCondition;
    private int extraConditionValue;

    private KPICompleteFunction completeFunc;

    private int layerIndex;

    private int fxLayerIndex;

    private int siblingIndex;

    /// <summary>
    /// Holds the last value pushed into ExtraValue. RecalculateCondition compares it with
    /// extraConditionValue, and IsSameExtraCondition compares it with queried values.
    /// </summary>
    private int runtimeExtraValue;

    private IDataContext dataContext;
    
    private List<IBinding> bindingList;

    /// <summary>
    /// SetHighLight and SetToTutorialPanel both write parentNode, the saved local transform,
    /// siblingIndex and layerIndex when switching on. Switching off and LateUpdate read them back,
    /// so whichever of the two ran last owns the saved values.
    /// </summary>
    private Transform parentNode;

    private Vector3 localPosition;
    private Vector3 localScale;

    private bool init;

    /// <summary>
    /// True while the manager holds this node. OnDisable clears it so that OnEnable registers the
    /// node again.
    /// </summary>
    private bool registerSuccess;

    private bool highLightEnabled;

    public System.Func<bool> ConditionFunc
    {
        get { return conditionFunc; }
        set { conditionFunc = value; }
    }

    public int CurrentValue
    {
        get { return currentValue; }
        set
        {
            // Only a changed value is reported, and only while extraCondition holds. For example,
            // going from 3 to 4 with the condition met calls CompleteTutorialStageState once,
            // while an unmet condition just stores the value.
            if (currentValue == value)
                return;

            currentValue = value;
            if (!extraCondition)
                return;

            TutorialGuideManager.Instance.CompleteTutorialStageState(this, false);
        }
    }

    public int ExtraValue
    {
        get { return extraConditionValue; }
        set
        {
            // Nodes that are not the first sibling under pivot's parent ignore the whole update,
            // including the stored runtime value.
            if(onlyApplyFirstChild)
            {
                if(pivot.GetSiblingIndex() != 0)
                    return;
            }

            runtimeExtraValue = value;
            extraCondition = false;

            // Records whether the node was registered before this call. A node that registers here
            // is not refreshed below; only a node that was already registered is.
            bool postRegister = registerSuccess;
            if(gameObject.activeInHierarchy)
            {
                if(!registerSuccess)
                {
                    registerSuccess = TutorialGuideManager.Instance.RegisterTutorialChildNode(this);
                    if(setAtFirstSlibiling && registerSuccess)
                    {
                        pivot.parent.localPosition = Vector3.zero;
                        pivot.SetAsFirstSibling();
                    }
                }
            }

            // Uses the same comparison as RecalculateCondition, but on the incoming value. For
            // example, Less with extraConditionValue 5 sets extraCondition for value 3 and leaves
            // it false for value 5.
            switch (completeFunc)
            {
                case KPICompleteFunction.Never:
                    extraCondition = false;
                    break;
                case KPICompleteFunction.Less:
                    if (value < extraConditionValue)
                        extraCondition = true;
                    break;
                case KPICompleteFunction.LessEqual:
                    if (value <= extraConditionValue)
                        extraCondition = true;
                    break;
                case KPICompleteFunction.Greater:
                    if (value > extraConditionValue)
                        extraCondition = true;
                    break;
                case KPICompleteFunction.GreaterEqual:
                    if (value >= extraConditionValue)
                        extraCondition = true;
                    break;
                case KPICompleteFunction.Equal:
                    if (value == extraConditionValue)
                        extraCondition = true;
                    break;
                case KPICompleteFunction.NotEqual:
                    if (value != extraConditionValue)
                        extraCondition = true;
                    break;
                case KPICompleteFunction.Always:
                    extraCondition = true;
                    break;
            }

            if(postRegister)
            {
                if (isConditionTutorial)
                    TutorialGuideManager.Instance.RefreshConditionTutorialState(this);
                else
                    TutorialGuideManager.Instance.RefreshTutorialStageState(this);
            }
        }
    }

    public bool EnableTutorial
    {
        get
        {
            return enableTutorial;
        }

        set
        {
            // The early exit makes SetToTutorialPanel run once per change, so the parent and
            // sibling index it saves come from before the view was shown.
            if (enableTutorial == value)
                return;

            enableTutorial = value;

            foreach (GameObject go in trueTargets)
                go.SetActive(enableTutorial);
            foreach (GameObject go in falseTargets)
                go.SetActive(!enableTutorial);

            SetToTutorialPanel(enableTutorial);
        }
    }

    public string Content
    {
        get { return content; }
        set
        {
            // A null or empty value is stored but not written to contentText, so the text keeps
            // its previous string.
            if (content == value)
                return;

            content = value;
            if(contentText && !string.IsNullOrEmpty(content))
                contentText.text = content;
        }
    }

    public int ExtraConditionValue
    {
        get { return extraConditionValue; }
        set { extraConditionValue = value; }
    }

    public KPICompleteFunction CompleteFunction
    {
        // Recomputes only while the condition is unmet, so setting the function never clears a
        // condition that already holds.
        set
        {
            completeFunc = value;
            if (!extraCondition)
                RecalculateCondition();
        }
    }

    public bool IsConditionTutorial { get { return isConditionTutorial; } }

    public ConditionTutorialStage ConditionStage { get { return conditionStage; } }

    public bool EnableHightLight
    {
        get
        {
            return enableHightLight;
        }

        set
        {
            // The value toggles the highlight only when the inspector flag enableHightLight is on.
            // The flag itself is never changed here.
            if (enableHightLight)
                SetHighLight(value);
        }
    }

    public bool IsSameExtraCondition(int value)
    {
        // Checks the queried value against runtimeExtraValue. GreaterEqual is true when
        // runtimeExtraValue is at least the queried value, and LessEqual when it is at most that
        // value. For example, a runtime value of 4 with GreaterEqual accepts 3 and 4 but not 5.
        switch (conditioncCheck)
        {
            case ConditionCheck.Equal:
                return (value == runtimeExtraValue);
            case ConditionCheck.GreaterEqual:
                return (value <= runtimeExtraValue);
            case ConditionCheck.LessEqual:
                return (value >= runtimeExtraValue);
        }
        return false;
    }

    public bool DisableView
    {
        get
        {
            return onlyContent;
        }
    }

    void Start()
    {
        // The data context is looked up here, before Init adds bindings to it. First-child nodes
        // wait in AsyncInit; every other node runs Init on its first Update.
        dataContext = BindingUtility.FindDataContext(transform);
        if (onlyApplyFirstChild)
            StartCoroutine(AsyncInit());
    }

    void OnDestroy()
    {
        if (dataContext != null)
            dataContext.RemoveBinding(bindingList);
        
    }

    IEnumerator AsyncInit()
    {
        int frameCount = waitFrameCount;
        while(frameCount > 0)
        {
            frameCount -= 1;
            yield return null;
        }
        Init();
    }

    void Update()
    {
        if (onlyApplyFirstChild)
            return;
        Init();
    }

    private void Init()
    {
        if (init)
            return;
        init = true;

        if (canvasCamera == null)
            canvasCamera = FindCanvasCamera(transform);

        // The condition counts as met until RecalculateCondition or an ExtraValue update says
        // otherwise.
        extraCondition = true;
        bindingList = new List<IBinding>();

        // The bindings name their target properties as strings, so renaming ExtraValue or
        // CurrentValue requires changing these strings too.
        if(!string.IsNullOrEmpty(extraConditionPath))
            bindingList.Add(new Binding(extraConditionPath, this, "ExtraValue"));
        if(!string.IsNullOrEmpty(valuePath))
            bindingList.Add(new Binding(valuePath, this, "CurrentValue"));
        
        
        if(dataContext == null)
        {
            Debug.LogError("Failed to find DataContext", gameObject);
        }else
        {
            dataContext.AddBinding(bindingList);
        }

        // ExtraValue may already have registered the node, and in that case the condition is not
        // recalculated here.
        if(!registerSuccess)
        {
            if(onlyApplyFirstChild)
            {
                if(pivot.GetSiblingIndex() != 0)
                    return;
            }

            registerSuccess = TutorialGuideManager.Instance.RegisterTutorialChildNode(this);
            if(setAtFirstSlibiling && registerSuccess)
            {
                pivot.parent.localPosition = Vector3.zero;
                pivot.SetAsFirstSibling();
            }
            // Runs after registration, so the first evaluation uses whatever runtimeExtraValue the
            // bindings have delivered.
            RecalculateCondition();
        }
    }

    void OnEnable()
    {
        // Before Init there are no bindings or camera yet, so enabling only re-registers after the
        // first initialisation; a first-child node disabled while it waited (after Start) waits again.
        if (!init)
        {
            if (onlyApplyFirstChild && dataContext != null)
                StartCoroutine(AsyncInit());
            return;
        }
        if (registerSuccess)
            return;

        if(onlyApplyFirstChild)
        {
            if(pivot.GetSiblingIndex() != 0)
                return;
        }

        // When the manager instance is absent, the node stays unregistered until a later enable.
        if (TutorialGuideManager.Instance)
        {
            registerSuccess = TutorialGuideManager.Instance.RegisterTutorialChildNode(this);

            if(setAtFirstSlibiling && registerSuccess)
            {
                pivot.parent.localPosition = Vector3.zero;
                pivot.SetAsFirstSibling();
            }
        }

        if (registerSuccess)
            RecalculateCondition();
    }

    void LateUpdate()
    {
		TutorialGuideManager guideManager = TutorialGuideManager.Instance;
        Transform targetParent = transform;
        // While the node is highlighted and sits under a different parent, its world position is
        // recomputed each frame from the saved local position in the saved parent and passed to
        // the manager.
        if(highLightEnabled && targetParent.parent != parentNode && parentNode) 
        {
            targetParent.position = parentNode.TransformPoint(localPosition);
            Vector3 pos = guideManager.TransformPosition(targetParent.position, canvasCamera);
            guideManager.SetPositionIgnoreHand(pos, targetParent, true);
        }
        
        if (!EnableTutorial)
            return;

        // Applies the same tracking to the view moved by SetToTutorialPanel, using targetView when
        // one is assigned.
        Transform panelParent = targetView ? targetView : transform;
        if(parentNode && panelParent.parent != parentNode)
        {
            panelParent.position = parentNode.TransformPoint(localPosition);
            Vector3 pos = guideManager.TransformPosition(panelParent.position, canvasCamera);
            guideManager.SetPositionData(pos, panelParent);
        }
    }

    void OnDisable()
    {
        // Only registered nodes unregister. Resetting the flag lets OnEnable or ExtraValue
        // register the node again.
        if (!registerSuccess)
            return;

        if (TutorialGuideManager.Instance)
        {
            TutorialGuideManager.Instance.UnRegisterTutorialChildNode(this);
        }

        registerSuccess = false;
    }

    private void RecalculateCondition()
    {
        // An empty extra condition path means there is no extra condition, so it is treated as
        // met.
        if (string.IsNullOrEmpty(extraConditionPath))
        {
            extraCondition = true;
            return;
        }

        // Cleared first, so a completeFunc value outside the listed cases leaves the condition
        // unmet.
        extraCondition = false;

        switch(completeFunc)
        {
            case KPICompleteFunction.Never:
                extraCondition = false;
                break;
            case KPICompleteFunction.Less:
                if (runtimeExtraValue < extraConditionValue)
                    extraCondition = true;
                break;
            case KPICompleteFunction.LessEqual:
                if (runtimeExtraValue <= extraConditionValue)
                    extraCondition = true;
                break;
            case KPICompleteFunction.Greater:
                if (runtimeExtraValue > extraConditionValue)
                    extraCondition = true;
                break;
            case KPICompleteFunction.GreaterEqual:
                if (runtimeExtraValue >= extraConditionValue)
                    extraCondition = true;
                break;
            case KPICompleteFunction.Equal:
                if (runtimeExtraValue == extraConditionValue)
                    extraCondition = true;
                break;
            case KPICompleteFunction.NotEqual:
                if (runtimeExtraValue != extraConditionValue)
                    extraCondition = true;
                break;
            case KPICompleteFunction.Always:
                extraCondition = true;
                break;
        }
    }

    private Camera FindCanvasCamera(Transform current)
    {
        Canvas canvas = null;
        // Walks up from current and stops at the first root canvas, returning its worldCamera. It
        // returns null if no root canvas is found.
        while (current != null)
        {
            canvas = current.GetComponent<Canvas>();
            if (canvas != null && canvas.isRootCanvas)
                break;

            current = current.parent;
        }

        return canvas ? canvas.worldCamera : null;
    }

    private void SetHighLight(bool flag)
    {
        TutorialGuideManager tutManager = TutorialGuideManager.Instance;
        Transform panelParent = transform;

        highLightEnabled = flag;

        // Saves the parent, sibling index, layer and local transform before the manager positions
        // the view.
        if (flag)
        {

            siblingIndex = panelParent.GetSiblingIndex();
            layerIndex = panelParent.gameObject.layer;

            parentNode = panelParent.parent;
            localPosition = panelParent.localPosition;
            localScale = panelParent.localScale;

            
            Vector3 pos = tutManager.TransformPosition(panelParent.position, canvasCamera);
            tutManager.SetPositionIgnoreHand(pos, panelParent, true);
        }
        else
        {
            // Reparents before setting the sibling index, because the saved index belongs to the
            // original parent. Layers are restored on every descendant, inactive ones included,
            // and rotation is reset to identity rather than restored.
            panelParent.SetParent(parentNode);
            panelParent.SetSiblingIndex(siblingIndex);
            Transform[] subViews = panelParent.GetComponentsInChildren<Transform>(true);
            foreach (Transform subview in subViews)
            {
                    subview.gameObject.layer = layerIndex;
            }
            panelParent.localPosition = localPosition;
            panelParent.localScale = localScale;
            panelParent.localRotation = Quaternion.identity;
        }
    }

    private void SetToTutorialPanel(bool flag)
    {
        // Views with disableTutorialView or the highlight flag set are not moved here. Highlighted
        // views are handled by SetHighLight instead.
        if (disableTutorialView)
            return;

        if (EnableHightLight)
            return;

        TutorialGuideManager guideManager = TutorialGuideManager.Instance;
        Transform panelParent = targetView ? targetView : transform;
        if (flag)
        {
            siblingIndex = panelParent.GetSiblingIndex();
            layerIndex = panelParent.gameObject.layer;

            parentNode = panelParent.parent;
            localPosition = panelParent.localPosition;
            localScale = panelParent.localScale;

            // Only the first particle system found, inactive ones included, supplies the saved
            // effect layer.
            var ps = panelParent.GetComponentInChildren<ParticleSystem>(true);
            if(ps)
            {
                fxLayerIndex = ps.gameObject.layer;
            }

            Vector3 pos = guideManager.TransformPosition(panelParent.position, canvasCamera);
            guideManager.SetPositionData(pos, panelParent);
        }
        else
        {
            // On hide, every particle system under the view gets the single saved effect layer,
            // and every other object gets the view's layer.
            guideManager.DisableHand();
            panelParent.SetParent(parentNode);
            panelParent.SetSiblingIndex(siblingIndex);
            Transform[] subViews = panelParent.GetComponentsInChildren<Transform>(true);
            foreach(Transform subview in subViews)
            {
                var ps = subview.GetComponent<ParticleSystem>();
                if (ps)
                {
                    ps.gameObject.layer = fxLayerIndex;
                }else
                {
                    subview.gameObject.layer = layerIndex;
                }
            }
            panelParent.localPosition = localPosition;
            panelParent.localScale = localScale;
            panelParent.localRotation = Quaternion.identity;
        }

        if (useTransparentMask)
            guideManager.EnableTransparenMask(flag);

        // The layout group on pivot, or on the saved parent when pivot is unset, is disabled while
        // the view is shown, so it does not rearrange the remaining children. It is re-enabled on
        // hide.
        var layoutGroup = pivot ? pivot.GetComponent<HorizontalOrVerticalLayoutGroup>() : parentNode.transform.GetComponent<HorizontalOrVerticalLayoutGroup>();
        if(layoutGroup)
            layoutGroup.enabled = !flag;
    }
}
