/*
 * Opens and closes message box objects by name and keeps them stacked, so the box opened last is
 * current and its arguments feed the bound text properties. Awake indexes the Inspector list by
 * object name and hides every box. Open and Close keep the open list, the stored arguments, the
 * active state and the enter and exit hooks in step, and each raises change notifications for
 * every current-box property. Yes and No only pass a result to the current box's callback and
 * never close a box themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Gravity.DataBinding;

/// <summary>
/// Opens message boxes by name over the menus. The box opened last is the current one; its texts
/// and its Yes and No buttons are bound through the source "MessageBox".
/// </summary>
public class MessageBoxManager : BindableMonoBehaviour
{
    /// <summary>
    /// Stored by reference per open box and read again on every text property access, so later
    /// edits to the object show after the next change notification.
    /// </summary>
    public class MessageBoxArgs
    {
        public string titleText;
        public string messageText;
        public string yesText;
        public string noText;
        public Action<MessageBoxResult> resultCallback;
    }

    public GameObject[] messageBoxes;
    public bool enableDebug;

    /// <summary>
    /// Filled in Awake and keyed by GameObject name, so box names must be unique or Dictionary.Add
    /// throws.
    /// </summary>
    private Dictionary<string, GameObject> boxDictionary;
    private Dictionary<string, MessageBoxArgs> argsDictionary = new Dictionary<string, MessageBoxArgs>();
    /// <summary>
    /// Enter and exit hooks per box name, combined as multicast delegates by RegisterStateEvent.
    /// </summary>
    private Dictionary<string, Action> enterEvents = new Dictionary<string, Action>();
    private Dictionary<string, Action> exitEvents = new Dictionary<string, Action>();
    // open boxes in open order, the last one is current
    private List<string> openList = new List<string>();

    private static MessageBoxManager instance;
    public static MessageBoxManager Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(MessageBoxManager)) as MessageBoxManager;
            }

            return instance;
        }
    }

    public ICommand Yes { get; private set; }
    public ICommand No { get; private set; }

    public string CurrentMessageBox
    {
        get { return openList.Count > 0 ? openList[openList.Count - 1] : null; }
    }

    public string TitleText { get { return CurrentArgs != null ? CurrentArgs.titleText : null; } }
    public string MessageText { get { return CurrentArgs != null ? CurrentArgs.messageText : null; } }
    public string YesText { get { return CurrentArgs != null ? CurrentArgs.yesText : null; } }
    public string NoText { get { return CurrentArgs != null ? CurrentArgs.noText : null; } }

    private MessageBoxArgs CurrentArgs
    {
        get
        {
            MessageBoxArgs args = null;
            if (CurrentMessageBox != null)
                argsDictionary.TryGetValue(CurrentMessageBox, out args);
            return args;
        }
    }

    void Awake()
    {
        instance = this;

        boxDictionary = new Dictionary<string, GameObject>();
        foreach (var box in messageBoxes)
        {
            boxDictionary.Add(box.name, box);
            box.SetActive(false);
        }

        // Both commands act on whichever box is current when they run, not on the box that was
        // current when they were made.
        Yes = new RelayCommand(() => SendResult(MessageBoxResult.Yes));
        No = new RelayCommand(() => SendResult(MessageBoxResult.No));
        BindingManager.Instance.AddSource(this, "MessageBox");
    }

    void OnDisable()
    {
        // Clearing the instance makes Instance search the scene again, and a later Awake sets it
        // back.
        instance = null;
    }

    void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    public void Open(string boxName, MessageBoxArgs args)
    {
        GameObject box;
        if (!boxDictionary.TryGetValue(boxName, out box))
        {
            Debug.LogErrorFormat("Invalid message box name {0}", boxName);
            return;
        }

        if (enableDebug)
        {
            Debug.LogFormat("Open message box {0}: {1} {2}", boxName, args.titleText, args.messageText);
        }

        // Removing and then adding moves an already open box to the top instead of listing it
        // twice, so with openList [A, B], Open(A) gives [B, A] and replaces A's args.
        openList.Remove(boxName);
        openList.Add(boxName);
        argsDictionary[boxName] = args;

        box.SetActive(true);
        // Putting the box last among its siblings draws it over the boxes opened before it.
        box.transform.SetAsLastSibling();
        var animator = box.GetComponent<Animator>();
        if (animator != null && animator.enabled)
        {
            // A zero-length update evaluates the animator on the just-activated object before the
            // Open parameter is set.
            animator.Update(0.0f);
            animator.SetBool("Open", true);
        }

        Action enter;
        if (enterEvents.TryGetValue(boxName, out enter) && enter != null)
            enter();

        NotifyCurrentChanged();
    }

    /// <summary>
    /// Boxes close at once; the flag is always true here.
    /// </summary>
    public void Close(string boxName, bool immediately)
    {
        // Closing a box that is not open does nothing, and no exit hook or notification runs.
        if (!openList.Remove(boxName))
            return;

        if (enableDebug)
        {
            Debug.LogFormat("Close message box {0}", boxName);
        }

        // Any open box can be closed, not only the current one; with [A, B], closing B makes A
        // current again, along with its own args.
        boxDictionary[boxName].SetActive(false);
        argsDictionary.Remove(boxName);

        Action exit;
        if (exitEvents.TryGetValue(boxName, out exit) && exit != null)
            exit();

        NotifyCurrentChanged();
    }

    public void CloseCurrentMessagebox(bool immediately)
    {
        if (CurrentMessageBox != null)
            Close(CurrentMessageBox, immediately);
    }

    /// <summary>
    /// Each call adds to earlier registrations; a null enter or exit leaves the stored delegate as
    /// it was, because delegate addition with null returns the other operand.
    /// </summary>
    public void RegisterStateEvent(string boxName, Action enter, Action exit)
    {
        Action a;
        enterEvents.TryGetValue(boxName, out a);
        enterEvents[boxName] = a + enter;
        exitEvents.TryGetValue(boxName, out a);
        exitEvents[boxName] = a + exit;
    }

    /// <summary>
    /// The back button: the current box gets Cancel (or is closed when it has no callback).
    /// </summary>
    public MessageBoxExitResult PhysicExitCurrentMessageBox()
    {
        if (CurrentMessageBox == null)
            return MessageBoxExitResult.NoMessageBox;

        // When a callback exists, the box stays open unless the callback closes it, and Closed is
        // returned either way.
        var args = CurrentArgs;
        if (args != null && args.resultCallback != null)
            args.resultCallback(MessageBoxResult.Cancel);
        else
            CloseCurrentMessagebox(true);

        return MessageBoxExitResult.Closed;
    }

    void SendResult(MessageBoxResult result)
    {
        // With no box open, or a box without a callback, a Yes or No click does nothing.
        var args = CurrentArgs;
        if (args != null && args.resultCallback != null)
            args.resultCallback(result);
    }

    void NotifyCurrentChanged()
    {
        // Sent after every open and close because each of these values may now come from a
        // different box.
        NotifyPropertyChanged("CurrentMessageBox");
        NotifyPropertyChanged("TitleText");
        NotifyPropertyChanged("MessageText");
        NotifyPropertyChanged("YesText");
        NotifyPropertyChanged("NoText");
    }
}
