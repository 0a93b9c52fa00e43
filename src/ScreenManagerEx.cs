/*
 * Drives which UI panels are shown from a stack of named screen states, each state listing the
 * panels it shows. Awake builds name lookups and a PanelItem per panel, hides every panel and
 * enters startState. ChangeState replaces the top state name, PushState moves a name to the top
 * and PopState returns to the one below. Each of these ends in DoChangeState, which fires exit and
 * enter events, opens the new state's panels, closes the rest and reorders them. ApplySortingOrder
 * then gives open panels rising sorting orders by sibling index, and the back action pops a state
 * or exits the topmost exit-capable panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// 为什么自己写ScreenManager
// 既存在呈递性功能，又存在栈的功能
// 要有B呈递命令的时候要考虑A要不要Open，要不要Push进栈。
// Open不当且Push进栈在 栈上浅层 深层都已经存在的时候，要Remove，
// Might be I have some misunderstanding of current "ScreenManager"
// To be compatible with the original function (The ExecutePhysicExit), 
// we has to write this script to replace this.

public class ScreenManagerEx : MonoBehaviour
{
    // 用来开启某个状态时的状态，我们可以理解为默认状态
    public string startState;
    // 所有能被呈递的panel都加在这里
    public GameObject[] panels;
    // 所有的状态都加到下面这里
    public ScreenState[] screenStates;
    // Debugging
    public bool enableDebug;

    // 当前状态
    private ScreenState currentState;
    // 面板及其名字的字典
    private Dictionary<string, GameObject> panelNameDictionary;
    // 状态名以及状态的字典
    private Dictionary<string, ScreenState> stateDictionary;
    // 面板及面板附加项信息
    private Dictionary<GameObject, PanelItem> panelItemDictionary;
    // 正在呈递的panel列表，会动态排序
    private List<PanelItem> openList;
    // 状态栈（这里的栈相对于呈递不是一致的）
    private ListStack<string> stateStack;

    private static ScreenManagerEx instance;
    /// <summary>
    /// Falls back to searching the scene when no instance is set, such as after OnDisable cleared
    /// it or before Awake ran.
    /// </summary>
    public static ScreenManagerEx Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(ScreenManagerEx)) as ScreenManagerEx;
            }

            return instance;
        }
    }

    void OnDisable()
    {
        instance = null;
    }

    void Awake()
    {
        instance = this;

        // 初始化panel名字到Panel的映射
        panelNameDictionary = new Dictionary<string, GameObject>();
        foreach (var panel in panels)
        {
            // Add throws on a repeated key, so every panel needs a distinct GameObject name;
            // GetPanel looks panels up by this name.
            panelNameDictionary.Add(panel.name, panel.gameObject);
        }

        // 初始化panel到panelItems的映射
        panelItemDictionary = new Dictionary<GameObject, PanelItem>();
        foreach (var panel in panels)
        {
            // Either component may be missing; null is stored, and sorting and physic-exit checks
            // skip it.
            var sortingGroup = panel.GetComponent<SortingGroup>();
            var menuPanelItem = panel.GetComponent<MenuPanelItem>();

            var item = new PanelItem {
                panel = panel,
                opened = false,
                sortingGroup = sortingGroup,
                menuPanelItem = menuPanelItem
            };
            panelItemDictionary.Add(panel, item);
        }

        // 初始化openList和stateStack
        openList = new List<PanelItem>();
        stateStack = new ListStack<string>();

        // 一开始关闭所有panel
        foreach (var panel in panels)
        {
            // Every panel starts hidden with opened false, so after ChangeState only the start
            // state's panels are shown.
            panel.SetActive(false);
        }

        // 初始化state字典
        stateDictionary = new Dictionary<string, ScreenState>();
        foreach (var state in screenStates)
        {
            // State names must be unique for the same reason.
            stateDictionary.Add(state.name, state);
        }

        // Runs last because DoChangeState needs the state and panel dictionaries built above; it
        // leaves startState as the only stack entry.
        ChangeState(startState);
    }

    public int StateStackCount
    {
        get
        {
            return stateStack.Count;
        }
    }

    ///** 呈递相关 Runtime使用 **///
    // => 开启某个panel
    void OpenPanel(GameObject panel)
    {
        if (enableDebug)
        {
            Debug.LogFormat("Open panel: {0}", panel.name);
        }

        EnablePanel(panel, true);
    }

    // => 关闭某个panel
    void ClosePanel(GameObject panel)
    {
        if (enableDebug)
        {
            Debug.LogFormat("Close panel: {0}", panel.name);
        }

        EnablePanel(panel, false);
    }

    // => 检查panel是否开启
    bool IsPanelOpened(GameObject panel)
    {
        var item = GetPanelItem(panel);
        if (item == null)
        {
            Debug.LogErrorFormat("Invalid panel item {0}", item);
            return false;
        }

        return item.opened;
    }

    // => 开启关闭panel功能的实现
    void EnablePanel(GameObject panel, bool enable)
    {
        // The indexer throws for a GameObject not listed in panels. RefreshOpenList reads the
        // opened flag, not activeSelf.
        var panelItem = panelItemDictionary[panel];
        panelItem.opened = enable;

        if (enable)
        {
            panel.SetActive(true);

            // open the last forward
            panel.transform.SetAsLastSibling();

            // An enabled Animator is stepped by zero time and then has its Open bool set; a panel
            // without one is only activated.
            var animator = panel.GetComponent<Animator>();
            if (animator != null && animator.enabled)
            {
                animator.Update(0.0f);
                animator.SetBool("Open", true);
            } 
        }
        else
        {
            // Closing deactivates the panel at once, with no close animation.
            panel.SetActive(false);
        }
    }

    /// <summary>
    /// Coroutine that hides a panel after it closes. Each end of frame it stops if the panel was
    /// reopened. It deactivates the panel when the timer built from maxWaitTime reports IsEnd, or
    /// when layer 0 is out of transition and in a state tagged Closed.
    /// </summary>
    IEnumerator DisablePanel(GameObject panel)
    {
        var animator = panel.GetComponent<Animator>();
        var timer = new Timer(maxWaitTime, false);
        var isEnd = false;
        while (true)
        {
            timer.Update();

            if (IsPanelOpened(panel))
            {
                if (enableDebug)
                {
                    Debug.Log("Cancel disable panel " + panel + ", panel opened.", panel);
                }
                yield break;
            }

            if (timer.IsEnd)
            {
                panel.SetActive(false);
                yield break;
            }

            if (!animator.IsInTransition(0))
            {
                isEnd = animator.GetCurrentAnimatorStateInfo(0).IsTag("Closed");
            }

            if (isEnd)
            {
                if (enableDebug)
                {
                    Debug.Log("DisablePanel " + panel, panel);
                }

                panel.SetActive(false);
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /** 对外呈递相关 **/
    // => 开启panel
    public void OpenPanel(string panelName)
    {
        var panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogErrorFormat("Invalid panel name {0}", panelName);
            return;
        }

        // Opening a single panel leaves the state stack and currentState alone; a later
        // DoChangeState closes it if the new state doesn't list it.
        OpenPanel(panel);

        ApplySortingOrder();
    }

    // => 关闭panel
    public void ClosePanel(string panelName)
    {
        var panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogErrorFormat("Invalid panel name {0}", panelName);
            return;
        }

        ClosePanel(panel);

        ApplySortingOrder();
    }

    // => 检查panel是否开启
    public bool IsPanelOpened(string panelName)
    {
        var panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogErrorFormat("Invalid panel name {0}", panelName);
            return false;
        }

        var item = GetPanelItem(panel);
        if (item == null)
        {
            Debug.LogErrorFormat("Invalid panel item {0}", item);
            return false;
        }

        return item.opened;
    }

    public void TogglePanel(string panelName)
    {
        var panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogError("Invalid panel name " + panelName);
            return;
        }

        // Chooses by the GameObject's activeSelf rather than the opened flag, so a panel activated
        // elsewhere counts as open here.
        if(panel.activeSelf)
        {
            ClosePanel(panel);
        }
        else
        {
            OpenPanel(panel);
        }

        ApplySortingOrder();
    }

    // => Is the panel can support physic exit
    public bool CheckPanelSupportPhysicExit(string panelName)
    {
        var panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogError("Invalid panel name " + panelName);
            return false;
        }

        // The panel came from the name lookup, so it is a key here; a panel with no MenuPanelItem
        // reports no physic exit.
        var item = panelItemDictionary[panel];
        if (item.menuPanelItem == null)
        {
            return false;
        }

        return item.menuPanelItem.supportPhysicExit;
    }

    // => Is the panel can support physic exit
    public bool TryDoPhysicExit(string panelName)
    {
        var panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogError("Invalid panel name " + panelName);
            return false;
        }

        // Returns true whenever the panel has a MenuPanelItem, whatever its supportPhysicExit
        // value, after calling OnPhysicExit.
        var item = panelItemDictionary[panel];
        if (item.menuPanelItem == null)
        {
            return false;
        }

        item.menuPanelItem.OnPhysicExit();
        return true;
    }

    /** 状态机管理相关的功能，独立于呈递 **/
    // => 恢复状态
    public void RestoreMementoState(string stateName)
    {
        ScreenState state;
        if (!stateDictionary.TryGetValue(stateName, out state))
        {
            Debug.LogWarningFormat("Invalid state name {0}", stateName);
            return;
        }

        // Only raises the state's MementoState event; the stack, currentState and panels stay as
        // they are.
        state.OnMementoState();
    }

    // => 改变状态(替换当前面板信息并替换这个栈里面所有的面板信息)
    public void ChangeState(string stateName)
    {
        // For example, with stack [A, B], ChangeState(C) pops B and gives [A, C]; on an empty
        // stack it just pushes, and the log shows an empty current.
        string current = null;
        if (stateStack.Count > 0)
        {
            current = stateStack.Pop();
        }

        stateStack.Push(stateName);

        if (enableDebug)
        {
            Debug.LogFormat("ChangeState: {0} => {1}", current, stateName);
        }

        DoChangeState(stateName);
    }

    // => 推一个状态入栈
    public void PushState(string stateName)
    {
        if (enableDebug)
        {
            Debug.LogFormat("PushState: {0} => {1}", currentState.name, stateName);
        }

        // For example, with stack [A, T] where T is Temporary, PushState(B) drops T and gives [A,
        // B]. With stack [A, B, C] where C is Storable, PushState(B) moves B to the top, giving
        // [A, C, B]. Pushing the name already on top leaves the stack unchanged but still
        // re-applies the state.
        var peekState = stateStack.Peek();
        if (stateName != peekState)
        {
            ScreenState peekScreen;
            if(stateDictionary.TryGetValue(peekState, out peekScreen))
            {
                if(peekScreen.tag == ScreenStateTag.Temporary)
                {
                    stateStack.Pop();
                }
            }

            if (stateStack.Contains(stateName))
            {
                stateStack.Remove(stateName);
            }
            stateStack.Push(stateName);
        }

        DoChangeState(stateName);
    }

    // => 从栈中移除一个状态(替换当前面板信息)
    public void PopState()
    {
        // The bottom entry is never popped, so at least one state stays on the stack.
        if (stateStack.Count < 2)
        {
            Debug.LogWarningFormat("Invalid operation. current state stack count {0}", stateStack.Count);
            return;
        }

        string current = stateStack.Pop();
        var target = stateStack.Peek();

        if (enableDebug)
        {
            Debug.LogFormat("PopState: {0} => {1}", current, target);
        }

        DoChangeState(target);
    }

    public string GetPeekStateName()
    {
        // Returns an empty string, not null, when the stack is empty.
        var stateName = string.Empty;
        if (stateStack.Count > 0)
        {
            stateName = stateStack.Peek();
        }

        return stateName;
    }

    // => 实际的状态改变逻辑，在ChangeState，PushState，PopState中调用
    void DoChangeState(string stateName)
    {
        ScreenState screenState;
        // An unknown name stops here with no events and no panel change, but the stack edit the
        // caller already made remains.
        if (!stateDictionary.TryGetValue(stateName, out screenState))
        {
            Debug.LogWarningFormat("Invalid state name {0}", stateName);
            return;
        }
        
        // 老状态调用OnExitState
        if (currentState != null)
        {
            currentState.OnExitState();
        }
        // 替换状态
        currentState = screenState;
        currentState.OnEnterState();

        // 刷新呈递panel列表
        RefreshOpenList();
        
        // to open all panels
        foreach (var panel in screenState.panels)
        {
            // openList still holds the panels that were open before this change, so already-open
            // panels are not reopened.
            var panelItem = GetPanelItem(panel);
            if (!openList.Contains(panelItem))
            {
                OpenPanel(panel);
            }
        }
        // to close all panels
        foreach (var panelItem in openList)
        {
            // Iterates the pre-change snapshot, so the panels just opened are not checked;
            // ClosePanel doesn't modify openList during the loop.
            if (!screenState.panels.Contains(panelItem.panel))
            {
                ClosePanel(panelItem.panel);
            }
        }

        // relocate the sibling index
        foreach(var panel in currentState.panels)
        {
            // Moves the state's panels to the end in the order listed, so the last listed panel
            // ends up topmost and gets the highest sorting order; for example, panels [P, Q] put Q
            // above P.
            panel.transform.SetAsLastSibling();
        }

        ApplySortingOrder();
    }

    public StateMemento GetStateMemento()
    {
        var memento = new StateMemento();
        // Copies the stack's live list before Reverse, so the stack itself isn't flipped; the
        // memento lists the top state first, so stack [A, B] becomes [B, A].
        var stateList = new List<string>(stateStack.ToList());
        stateList.Reverse();
        memento.stateList = stateList;
        return memento;
    }

    public void SetStateStackMemento(StateMemento memento)
    {
        // The memento list has the top state first (GetStateMemento reversed it), so it is pushed
        // from its end to rebuild the same stack.
        stateStack.Clear();
        for (int i = memento.stateList.Count - 1; i >= 0; i--)
        {
            stateStack.Push(memento.stateList[i]);
        }


        // ChangeState pops this top name and pushes it back, so the rebuilt stack is kept and only
        // the state's panels and events are applied.
        var peekState = stateStack.Peek();
        ChangeState(peekState);
    }

    public void RegisterStateEvent(string name, System.Action enter, System.Action exit)
    {
        ScreenState state;
        if( !stateDictionary.TryGetValue(name, out state) )
        {
            Debug.LogErrorFormat("Unknown panel state {0}", name);
            return;
        }

        // Handlers are combined with +=; a handler registered twice runs twice until it is removed
        // twice.
        state.EnterState += enter;
        state.ExitState += exit;
    }

    public void UnregisterStateEvent(string name, System.Action enter, System.Action exit)
    {
        ScreenState state;
        if (!stateDictionary.TryGetValue(name, out state))
        {
            Debug.LogErrorFormat("Unknown panel state {0}", name);
            return;
        }

        state.EnterState -= enter;
        state.ExitState -= exit;
    }

    public void RegisterMementoStateEvent(string name, System.Action memento)
    {
        ScreenState state;
        if (!stateDictionary.TryGetValue(name, out state))
        {
            Debug.LogErrorFormat("Unknown panel state {0}", name);
            return;
        }

        state.MementoState += memento;
    }

    public void UnregisterMementoStateEvent(string name, System.Action memento)
    {
        ScreenState state;
        if (!stateDictionary.TryGetValue(name, out state))
        {
            Debug.LogErrorFormat("Unknown panel state {0}", name);
            return;
        }

        state.MementoState -= memento;
    }

    /** 退出功能 堆栈管理 **/
    bool PhysicExitCurrentMenu()
    {
        // Returns false with one state or none, so the back action never leaves the bottom state;
        // false means the back action was not handled.
        if (stateStack.Count <= 1)
        {
            // dont exit app now.
            return false;
        }

        var peekState = stateStack.Peek();
        ScreenState screenState;
        if (!stateDictionary.TryGetValue(peekState, out screenState))
        {
            Debug.LogWarningFormat("Invalid state name {0}", peekState);
            return false;
        }

        var menuCheck = false;
        // The top state must list at least one panel whose MenuPanelItem supports physic exit;
        // otherwise the back action is not handled.
        foreach (var panel in screenState.panels)
        {
            var panelItem = GetPanelItem(panel);
            if (panelItem.menuPanelItem == null)
                continue;

            if(panelItem.menuPanelItem.supportPhysicExit)
            {
                menuCheck = true;
                break;
            }
        }

        if (!menuCheck)
            return false;

        MenuPanelItem exitItem = null;
        // Physic exit the openList, from the top panel down
        for (int i = openList.Count - 1; i >= 0; i--)
        {
            // openList is sorted by sibling index, so walking from its end reaches the topmost
            // open panel first; it reflects the last refresh.
            var item = openList[i];
            if (item.menuPanelItem == null)
                continue;

            if(item.menuPanelItem.supportPhysicExit)
            {
                exitItem = item.menuPanelItem;
                break;
            }
        }

        // If such a panel was found, it handles the exit itself and the stack stays; if none was
        // found, the state is popped. Either way the result is true.
        if (exitItem != null)
        {
            exitItem.OnPhysicExit();
        }
        else
        {
            PopState();
        }
        return true;
    }

    /**************************** 状态机相关 ****************************/
    public enum ScreenStateTag
    {
        /// <summary>
        /// Temporary states are dropped from the top of the stack when another state is pushed;
        /// Storable ones stay beneath it.
        /// </summary>
        Storable,
        Temporary
    }

    /// <summary>
    /// Serializable so states can be filled in from the inspector; the events are internal and
    /// raised only through the On methods, which skip them when no handler is attached.
    /// </summary>
    [Serializable]
    public class ScreenState
    {
        public string name;
        public ScreenStateTag tag;
        public List<GameObject> panels;

        public void OnEnterState()
        {
            if (EnterState != null)
                EnterState();
        }

        public void OnExitState()
        {
            if (ExitState != null)
                ExitState();
        }

        public void OnMementoState()
        {
            if (MementoState != null)
                MementoState();
        }

        internal event System.Action EnterState;
        internal event System.Action ExitState;
        internal event System.Action MementoState;
    }

    // 状态栈的存档
    public class StateMemento
    {
        /// <summary>
        /// Ordered with the top state first, as GetStateMemento writes it and SetStateStackMemento
        /// reads it.
        /// </summary>
        public List<string> stateList;
        public string messageBox;

        public StateMemento()
        {
            stateList = new List<string>();
        }

        public void Reset()
        {
            stateList.Clear();
            messageBox = string.Empty;
        }

        /// <summary>
        /// Copies the entries rather than sharing the list; messageBox stays empty when the other
        /// one is null or empty.
        /// </summary>
        public void SetData(StateMemento other)
        {
            Reset();
            stateList.AddRange(other.stateList);
            if (!string.IsNullOrEmpty(other.messageBox))
            {
                messageBox = other.messageBox;
            }
        }
    }

    // 可以按元素移除的栈
    public class ListStack<T>
    {
        /// <summary>
        /// The end of the list is the top of the stack.
        /// </summary>
        private List<T> contentList;

        public ListStack()
        {
            contentList = new List<T>();
        }

        public int Count
        {
            get
            {
                return contentList.Count;
            }
        }

        public bool Contains(T t)
        {
            return contentList.Contains(t);
        }

        /// <summary>
        /// Pop and Peek return default(T), which is null for strings, on an empty stack instead of
        /// throwing.
        /// </summary>
        public T Pop()
        {
            if (Count > 0)
            {
                var top = contentList[Count - 1];
                contentList.RemoveAt(Count - 1);
                return top;
            }

            return default(T);
        }

        public void Push(T t)
        {
            contentList.Add(t);
        }

        public T Peek()
        {
            if (Count > 0)
            {
                return contentList[Count - 1];
            }

            return default(T);
        }

        /// <summary>
        /// Removes only the first match, the one nearest the bottom, so a later duplicate stays.
        /// </summary>
        public void Remove(T t)
        {
            if (contentList.Contains(t))
            {
                contentList.Remove(t);
            }
        }

        public void Clear()
        {
            contentList.Clear();
        }

        /// <summary>
        /// Returns the live list, bottom first, not a copy; changing it changes the stack.
        /// </summary>
        public List<T> ToList()
        {
            return contentList;
        }
    }

    /**************************** Panel相关 ****************************/
    // 附加属性存在这里
    public class PanelItem
    {
        public GameObject panel;
        public SortingGroup sortingGroup;
        public MenuPanelItem menuPanelItem;
        public bool opened;

        /// <summary>
        /// Read live from the transform on each access; RefreshOpenList sorts by it.
        /// </summary>
        public int siblingIndex
        {
            get
            {
                return panel.transform.GetSiblingIndex();
            }
        }
    }
    // 根据名字获取panel
    public GameObject GetPanel(string name)
    {
        // Returns null for an unknown name; the public callers log an error and return.
        GameObject panel;
        panelNameDictionary.TryGetValue(name, out panel);
        return panel;
    }
    // 根据panel获取panelItem
    public PanelItem GetPanelItem(GameObject panel)
    {
        // Returns null for a GameObject not listed in panels.
        PanelItem panelItem;
        panelItemDictionary.TryGetValue(panel, out panelItem);
        return panelItem;
    }

    // 片段
    // Ensures a constant sorting order with a constant increment between all of the main menu panel canvases.
    public int panelOrderStep = 10;
    /// <summary>
    /// The max wait time for enable or disable the panel
    /// </summary>
    public float maxWaitTime = 10.0f;
    // 应用当前order
    public void ApplySortingOrder()
    {
        // Rebuilds openList first, then numbers only the open panels that have a SortingGroup.
        // With step 10 and three such panels from bottom to top, they get 0, 10 and 20; a panel
        // without one is skipped and uses no slot.
        RefreshOpenList();

        int cnt = 0;
        
        foreach (var item in openList)
        {
            if(item.sortingGroup == null)
            {
                continue;
            }

            int nextValue = cnt * panelOrderStep;

            item.sortingGroup.ApplySortingOrder(nextValue);

            ++cnt;
        }
    }

    // 刷新openList，理解为zorder重排
    void RefreshOpenList()
    {
        // Rebuilt from the opened flags on every call. Dictionary order doesn't matter because the
        // list is then sorted ascending by sibling index, so the last item is the topmost panel.
        openList.Clear();
        foreach (var item in panelItemDictionary.Values)
        {
            if (item.opened)
            {
                openList.Add(item);
            }
        }
        openList.Sort((lhs, rhs) => lhs.siblingIndex.CompareTo(rhs.siblingIndex));
    }

    // 暴露调用退出函数(clicked back button)
    public bool OnExecutePhysicExit()
    {
        // WalkAround: return the original control. check the state managanger lock for showing the message box later.
        var result = MessageBoxManager.Instance.PhysicExitCurrentMessageBox();
        // Any result other than NoMessageBox returns false and leaves the menus alone.
        if (result != MessageBoxExitResult.NoMessageBox)
        {
            return false;
        }

        return PhysicExitCurrentMenu();
    }

    /// <summary>
    /// Runs from the component's context menu in the inspector and replaces panels and screenStates
    /// with data from ScreenManager.Instance.
    /// </summary>
    [ContextMenu("Copy Data From ScreenManager")]
    public void CopyDataFromScreenManager()
    {
        var sm = ScreenManager.Instance;

        this.startState = sm.startState;

        panels = new GameObject[sm.panels.Length];
        for (int i = 0; i < sm.panels.Length; i++)
        {
            panels[i] = sm.panels[i];
        }

        screenStates = new ScreenState[sm.screenStates.Length];
        for (int i = 0; i < sm.screenStates.Length; i++)
        {
            var state = sm.screenStates[i];
            var newState = new ScreenState();
            newState.panels = new List<GameObject>();
            newState.name = state.name;
            // Only name and panels are copied, so every copied state keeps the default tag,
            // Storable; each panel list is a new list holding the same GameObject references.
            newState.panels.AddRange(state.panels);
            screenStates[i] = newState;
        }
    }
}
