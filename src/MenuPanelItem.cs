using UnityEngine;

/// <summary>
/// Marks a ScreenManagerEx panel that takes the back button; going back leaves the current state.
/// </summary>
public class MenuPanelItem : MonoBehaviour
{
    public bool supportPhysicExit = true;

    public void OnPhysicExit()
    {
        ScreenManagerEx.Instance.PopState();
    }
}
