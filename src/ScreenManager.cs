/*
 * Groups UI panels into named screen states, keeps the matching panels active, and keeps a stack
 * of state names for back navigation. Awake builds three lookups (panel name to panel, panel to
 * open flag, state name to state), hides every panel, puts the start state at the bottom of the
 * stack and enters it. EnterMenu pushes a name and calls ChangeState, and ExitCurrentMenu pops and
 * re-enters the new top. ChangeState fires the state events, then closes open panels that are not
 * in the new state and opens or raises the ones that are. GetOpenList and IsPanelOpened read the
 * stored open flag, not the GameObject's active state. With useExVersion set, EnterMenu and
 * ExitCurrentMenu hand off to ScreenManagerEx.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
/// The Screen Manager can handle switching between multiple GUI "screens."
public class ScreenManager : MonoBehaviour
{
    public enum ScreenStateTag
    {
        BackSpace = 0, /// can use back to close panel
        OnlyForward = 1, /// hide when other panel open can not use back to open this panel
    }

    [Serializable]
    public class ScreenState
    {
        /// <summary>
        /// Key in stateDictionary and the value kept on the back stack; Add in Awake throws if two
        /// states share a name.
        /// </summary>
        public string name;
        public ScreenStateTag tag;
        /// <summary>
        /// Panels shown while this state is current, and their order; ChangeState leaves them last
        /// among their siblings in this list's order.
        /// </summary>
        public List<GameObject> panels;

        /// <summary>
        /// Listeners are added and removed only through RegisterStateEvent and
        /// UnregisterStateEvent.
        /// </summary>
        internal event Action EnterState;
        internal event Action ExitState;

        public void OnEnterState()
        {
            if (EnterState != null)
            {
                EnterState();
            }
        }

        public void OnExitState()
        {
            if (ExitState != null)
            {
                ExitState();
            }
        }
    }

    public class PanelState
    {
        /// <summary>
        /// Set only by EnablePanel, so it records the last open or close request, even if the
        /// object was activated some other way.
        /// </summary>
        public bool opened = false;
    }

    public string startState;
    public GameObject[] panels;
    public ScreenState[] screenStates;
    public bool enableDebug;
    public bool useExVersion = false;
    private ScreenState currentState = null;

    private Dictionary<string, GameObject> panelNameDictionary = null;
    private Dictionary<string, ScreenState> stateDictionary = null;
    /// <summary>
    /// Has one entry per panel in the panels array, so EnablePanel and IsPanelOpened throw
    /// KeyNotFoundException for any other GameObject.
    /// </summary>
    private Dictionary<GameObject, PanelState> panelStateDictionary = null;
    // using stack to implement back mechanism, need to maintain GUI state & transition
    private Stack<string> panelStateStack;
    /// <summary>
    /// Copy of startState taken in Awake; ResetMenuStateStack pushes it back after clearing the
    /// stack.
    /// </summary>
    private string panelStateStackRoot = null;

    /// <summary>
    /// Wait limit handed to the Timer in DisablePanel; when it runs out, the panel is hidden
    /// without waiting for the animation.
    /// </summary>
    public float maxWaitTime = 10;

    private static ScreenManager instance = null;

    /// Gets the instance of the Screen Manager.
    public static ScreenManager Instance
    {
        get
        {
            // Searches the scene only when no instance is held, which happens before Awake or
            // after OnDisable.
            if (!instance)
            {
                instance = FindObjectOfType(typeof(ScreenManager)) as ScreenManager;
            }

            return instance;
        }
    }

    void OnDisable()
    {
        instance = null;
    }

    /// Use this for initialization.
    void Awake()
    {
        instance = this;

        panelStateStack = new Stack<string>();
        // The start state stays at the bottom of the stack; ExitCurrentMenu never pops the last
        // entry.
        panelStateStackRoot = startState;

        panelStateStack.Push(panelStateStackRoot);

        // construct panel dictionary
        panelNameDictionary = new Dictionary<string, GameObject>();
        foreach (GameObject obj in panels)
        {
            // Panels are keyed by GameObject name, so two panels with the same name make Add throw
            // and stop Awake.
            panelNameDictionary.Add(obj.name, obj.gameObject);
        }

        // construct panel state info
        panelStateDictionary = new Dictionary<GameObject, PanelState>();

        foreach (GameObject screen in panels)
        {
            PanelState ps = new PanelState();
            panelStateDictionary.Add(screen, ps);
        }

        // prepare all panels and hide it
        foreach (GameObject screen in panels)
        {
            screen.SetActive(false);
        }

        stateDictionary = new Dictionary<string, ScreenState>();
        foreach (ScreenState state in screenStates)
        {
            stateDictionary.Add(state.name, state);
        }

        // currentState is still null here, so no exit event fires for the first state.
        ChangeState(startState);
    }

    internal void EnterMenuList(List<string> menuNames)
    {
        // The last name is entered fully through EnterMenu. Earlier names are only pushed, with no
        // ChangeState, so Back can walk through them. Remove deletes the first equal entry and
        // changes the caller's list.
        string enterMenuName = menuNames[menuNames.Count - 1];
        menuNames.Remove(enterMenuName);

        foreach (string tMenuName in menuNames)
        {
            if( enableDebug )
            {
                Debug.LogFormat("ChangeState {0}", tMenuName);
            }

            if (!stateDictionary.ContainsKey(tMenuName))
            {
                Debug.LogWarningFormat("Invalid menu name {0}", tMenuName);
                // Returning here keeps any names already pushed and skips entering the final menu.
                return;
            }

            string currentMenu = panelStateStack.Peek();
            if (!tMenuName.Equals(currentMenu))
            {
                ScreenState tempState;
                if (stateDictionary.TryGetValue(currentMenu, out tempState))
                {
                    if (tempState.tag == ScreenStateTag.OnlyForward)
                    {
                        panelStateStack.Pop();
                    }
                }

                panelStateStack.Push(tMenuName);
            }
        }

        EnterMenu(enterMenuName);
    }

    public void OpenPanel(GameObject panel)
    {
        if (enableDebug)
        {
            Debug.Log("Open panel: " + panel.name, panel);
        }

        EnablePanel(panel, true);
    }

    public void ClosePanel(GameObject panel)
    {
        if (enableDebug)
        {
            Debug.Log("Close panel: " + panel.name, panel);
        }

        EnablePanel(panel, false);
    }

    private void EnablePanel(GameObject panel, bool enable)
    {
        // The flag is updated before the object changes, so IsPanelOpened reports the request at
        // once.
        PanelState ps = panelStateDictionary[panel];
        ps.opened = enable;

        if (enable)
        {
            panel.SetActive(true);
            // The last sibling draws on top in Unity UI, so an opened panel appears over the
            // others.
            panel.transform.SetAsLastSibling();

            Animator anim = panel.GetComponent<Animator>();
            if (anim != null && anim.enabled)
            {
                // Evaluating the animator first lets the Open parameter act on a panel that was
                // just activated.
                anim.Update(0f);
                anim.SetBool("Open", true);
            }
        }
        else
        {
            if (panel != null)
            {
                panel.SetActive(false);
            }
        }
    }

    private IEnumerator DisablePanel(GameObject panel)
    {
        Animator anim = panel.GetComponent<Animator>();
        // The loop runs once per frame until the panel is reopened, the timer ends or the animator
        // reaches a state tagged Closed.
        Timer timer = new Timer(maxWaitTime, false);
        bool isClosed = false;
        
        while (true)
        {
            timer.Update();

            // panel has opened
            if (IsPanelOpened(panel))
            {
                if (enableDebug)
                {
                    Debug.Log("Cancel disable panel " + panel + ", panel opened.", panel);
                }
                
                break;
            }

            // try to disable panel if take too long time
            if (timer.IsEnd)
            {
                panel.SetActive(false);
                break;
            }

            // animation check
            if (!anim.IsInTransition(0))
            {                
                isClosed = anim.GetCurrentAnimatorStateInfo(0).IsTag("Closed");
            }

            if (isClosed)
            {
                if( enableDebug )
                {
                    Debug.Log("DisablePanel " + panel, panel);
                }
                panel.SetActive(false);                
                break;
            }

            yield return new WaitForEndOfFrame();
        }
    }

    public void OpenPanel(string panelName)
    {
        GameObject panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogError("Invalid panel name " + panelName);
            return;
        }

        OpenPanel(panel);
    }

    public void ClosePanel(string panelName)
    {
        GameObject panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogError("Invalid panel name " + panelName);
            return;
        }

        ClosePanel(panel);
    }

    public bool IsPanelOpened(GameObject panel)
    {
        PanelState ps = panelStateDictionary[panel];
        return ps.opened;
    }

    public void TogglePanel(string panelName)
    {
        GameObject panel = GetPanel(panelName);
        if (panel == null)
        {
            Debug.LogError("Invalid panel name " + panelName);
            return;
        }

        // Uses the active state rather than the stored flag to pick the action.
        if( panel.activeSelf )
        {
            ClosePanel(panel);
        }
        else
        {
            OpenPanel(panel);
        }
    }

    public GameObject GetPanel(string name)
    {
        GameObject panel;
        // An unknown name leaves panel null, which the string overloads log as an error.
        panelNameDictionary.TryGetValue(name, out panel);

        return panel;
    }

    void ResetMenuStateStack()
    {
        if (panelStateStack!=null)
        {
            panelStateStack.Clear();
            panelStateStack.Push(panelStateStackRoot);
        }
    }

    public void EnterMenu(string menuName)
    {
        if( useExVersion )
        {
            ScreenManagerEx.Instance.PushState(menuName);
            return;
        }

        if (enableDebug)
        {
            Debug.LogFormat("ChangeState {0}", menuName);
        }

        if (!stateDictionary.ContainsKey(menuName))
        {
            Debug.LogWarningFormat("Invalid menu name {0}", menuName);
            return;
        }

        // Example: stack [Main, Shop] with Shop tagged OnlyForward; EnterMenu("Bag") pops Shop and
        // pushes Bag, giving [Main, Bag], so Back skips Shop.
        string currentMenu = panelStateStack.Peek();
        // Entering the state already on top pushes nothing, but ChangeState still runs and fires
        // the exit and enter events again.
        if (!menuName.Equals(currentMenu))
        {
            ScreenState tempState;
            if (stateDictionary.TryGetValue(currentMenu, out tempState))
            {
                if (tempState.tag == ScreenStateTag.OnlyForward)
                {
                    panelStateStack.Pop();
                }
            }

            panelStateStack.Push(menuName);
        }

        ChangeState(menuName);
    }

    public void ExitCurrentMenu()
    {
        if (useExVersion)
        {
            ScreenManagerEx.Instance.PopState();
            return;
        }

        // Keeps the root entry, so Back at the bottom does nothing.
        if (panelStateStack.Count <= 1)
            return;

        panelStateStack.Pop();
        string enterStateName = panelStateStack.Peek();

        ChangeState(enterStateName);
    }

    public string GetCurrentMenuName()
    {
        string currentMenuName = string.Empty;
        // Returns an empty string only if the stack is empty, which ResetMenuStateStack and Awake
        // prevent.
        if (panelStateStack.Count > 0)
        {
            currentMenuName = panelStateStack.Peek();
        }

        return currentMenuName;
    }

    public bool Contains(string menuName)
    {
        if (string.IsNullOrEmpty(menuName))
        {
            return false;
        }

        // Searches the whole back stack, not only the top entry.
        return panelStateStack.Contains(menuName);
    }

    public void ChangeState(string stateName)
    {
        if (enableDebug)
        {
            Debug.LogFormat("ChangeState {0}", stateName);
        }

        ScreenState newState;
        if (!stateDictionary.TryGetValue(stateName, out newState))
        {
            Debug.LogWarningFormat("Invalid state name {0}", stateName);
            return;
        }

        // The old state's exit event fires before the new state's enter event, and both fire
        // before any panel changes.
        if (currentState != null)
        {
            currentState.OnExitState();
        }

        currentState = newState;
        currentState.OnEnterState();

        // Collected before any panel is closed or opened, so the checks below compare against the
        // panels that were open before the switch.
        List<GameObject> openedList = GetOpenList();

        foreach (GameObject panel in openedList)
        {
            if (!newState.panels.Contains(panel))
            {
                ClosePanel(panel);
            }
        }

        foreach (GameObject panel in newState.panels)
        {
            if (!openedList.Contains(panel))
            {
                OpenPanel(panel);
            }
            else
            {
                // Raising each kept panel in the new state's order, with new panels also raised
                // when opened, makes the final sibling order follow newState.panels.
                panel.transform.SetAsLastSibling();
            }
        }
    }

    public List<GameObject> GetOpenList()
    {
        List<GameObject> list = new List<GameObject>();

        foreach (var keyPair in panelStateDictionary)
        {
            if (keyPair.Value.opened)
            {
                list.Add(keyPair.Key);
            }
        }

        // Sorted from back to front by sibling index; panels with different parents are compared
        // only by their index under their own parent.
        list.Sort(delegate(GameObject lhs, GameObject rhs)
        {
            return lhs.transform.GetSiblingIndex().CompareTo(rhs.transform.GetSiblingIndex());
        });

        return list;
    }

    public void RegisterStateEvent(string name, Action enter, Action exit)
    {
        ScreenState state;
        if (!stateDictionary.TryGetValue(name, out state))
        {
            Debug.LogError("Unknown panel state " + name);
            return;
        }

        // Handlers attach to the stored ScreenState, so they fire each time ChangeState enters or
        // leaves that state, including re-entry of the same state.
        state.EnterState += enter;
        state.ExitState += exit;
    }

    public void UnregisterStateEvent(string name, Action enter, Action exit)
    {
        ScreenState state;
        if (!stateDictionary.TryGetValue(name, out state))
        {
            Debug.LogError("Unknown panel state " + name);
            return;
        }

        // Removing a delegate that was never added leaves the event unchanged.
        state.EnterState -= enter;
        state.ExitState -= exit;
    }
}
