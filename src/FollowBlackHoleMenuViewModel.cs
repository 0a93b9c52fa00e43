/*
 * Exposes three bindable properties under a fixed binding name: the last score, an info text and
 * that text's visibility flag. SetScoreText adds a "+" in front of the value. Show sets the text
 * and raises the flag, and Hide lowers only the flag. The singleton is set in Awake and cleared in
 * OnDisable.
 */
using UnityEngine;
using Gravity.DataBinding;

/// <summary>
/// The score text that follows the player's hole: the points of the last eat, and the combo text
/// while it is shown.
/// </summary>
public class FollowBlackHoleMenuViewModel : BindableMonoBehaviour
{
    private const string BindName = "FollowBlackHoleMenuViewModel";

    private string scoreText;
    private string scoreTextInfo;
    private bool isScoreTextInfoShow;

    private static FollowBlackHoleMenuViewModel instance;

    public static FollowBlackHoleMenuViewModel Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(FollowBlackHoleMenuViewModel)) as FollowBlackHoleMenuViewModel;
                if (!instance)
                {
                    Debug.Log("Can not find FollowBlackHoleMenuViewModel instance");
                }
            }
            return instance;
        }
    }

    public string ScoreText
    {
        get { return scoreText; }
        set { SetProperty(ref scoreText, value, "ScoreText"); }
    }

    public string ScoreTextInfo
    {
        get { return scoreTextInfo; }
        set { SetProperty(ref scoreTextInfo, value, "ScoreTextInfo"); }
    }

    public bool IsScoreTextInfoShow
    {
        get { return isScoreTextInfoShow; }
        set { SetProperty(ref isScoreTextInfoShow, value, "IsScoreTextInfoShow"); }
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

    void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }

    public void SetScoreText(string text)
    {
        // For example, "12" becomes "+12".
        ScoreText = "+" + text;
    }

    public void ShowScoreTextInfo(string info)
    {
        ScoreTextInfo = info;
        IsScoreTextInfoShow = true;
    }

    public void HideScoreTextInfo()
    {
        // The info text stays unchanged, so the next ShowScoreTextInfo replaces it.
        IsScoreTextInfoShow = false;
    }
}
