/*
 * Shows a short message as the binding source named ToastViewModel. ShowText sets the text, turns
 * the show flag on and sets a hide time, and Update turns the flag off once that time is reached.
 */
using UnityEngine;
using Gravity.DataBinding;

/// <summary>
/// Short message shown over the screen for showTime seconds.
/// </summary>
public class ToastViewModel : BindableMonoBehaviour
{
    public const string BindName = "ToastViewModel";

    public float showTime = 2f;

    private string toastText;
    private bool isShowToast;
    private float hideTime;

    private static ToastViewModel instance;
    public static ToastViewModel Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(ToastViewModel)) as ToastViewModel;
            }
            return instance;
        }
    }

    public string ToastText
    {
        get { return toastText; }
        set { SetProperty(ref toastText, value, "ToastText"); }
    }

    public bool IsShowToast
    {
        get { return isShowToast; }
        set { SetProperty(ref isShowToast, value, "IsShowToast"); }
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        BindingManager.Instance.AddSource(this, BindName);
    }

    void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    /// <summary>
    /// keepShown: a toast already on screen stays as it is, so a repeated warning does not restart it.
    /// </summary>
    public void ShowText(string text, bool keepShown)
    {
        // Without keepShown, a new text replaces the old one and restarts the full showTime.
        if (keepShown && IsShowToast)
            return;

        Debug.Log("Toast: " + text);
        ToastText = text;
        IsShowToast = true;
        // Real time is used, not game time, so the toast still hides while Time.timeScale is 0.
        // For example, a toast shown at 10 s with showTime 2 hides on the first frame at or after
        // 12 s.
        hideTime = Time.realtimeSinceStartup + showTime;
    }

    void Update()
    {
        if (IsShowToast && Time.realtimeSinceStartup >= hideTime)
            IsShowToast = false;
    }
}
