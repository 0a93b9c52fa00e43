using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Small builders for the menu objects a scene holds: message boxes, panels and a ScreenManagerEx
/// with named states. Each object is set up while inactive, as a scene file would load it.
/// </summary>
public static class UiKit
{
    /// <summary>
    /// A MessageBoxManager with one hidden child box per name; it logs each box opened and closed.
    /// </summary>
    public static GameObject CreateMessageBoxManager(params string[] boxNames)
    {
        var go = new GameObject("MessageBoxManager");
        go.SetActive(false);
        var manager = go.AddComponent<MessageBoxManager>();
        manager.enableDebug = true;
        manager.messageBoxes = boxNames.Select(n => CreatePanel(go.transform, n)).ToArray();
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// A panel under parent (or at the root when null); with a SortingGroup it also gets the Canvas
    /// the order is applied to.
    /// </summary>
    public static GameObject CreatePanel(Transform parent, string name, bool sortingGroup = false, bool menuPanelItem = false)
    {
        var panel = new GameObject(name);
        if (parent != null)
            panel.transform.SetParent(parent, false);
        if (sortingGroup)
        {
            panel.AddComponent<Canvas>();
            panel.AddComponent<SortingGroup>();
        }
        if (menuPanelItem)
            panel.AddComponent<MenuPanelItem>();
        return panel;
    }

    public static ScreenManagerEx.ScreenState State(string name, ScreenManagerEx.ScreenStateTag tag, params GameObject[] panels)
    {
        return new ScreenManagerEx.ScreenState { name = name, tag = tag, panels = panels.ToList() };
    }

    /// <summary>
    /// A ScreenManagerEx starting in startState; panels are those of the states (in order) plus
    /// extraPanels, which only OpenPanel shows.
    /// </summary>
    public static ScreenManagerEx CreateScreenManagerEx(string startState, ScreenManagerEx.ScreenState[] states, params GameObject[] extraPanels)
    {
        var go = new GameObject("ScreenManagerEx");
        go.SetActive(false);
        var screens = go.AddComponent<ScreenManagerEx>();
        screens.startState = startState;
        screens.screenStates = states;
        screens.panels = states.SelectMany(s => s.panels).Concat(extraPanels).Distinct().ToArray();
        go.SetActive(true);
        return screens;
    }

    /// <summary>
    /// Adds a state (and its new panels) to a ScreenManagerEx built in the same scene builder,
    /// before its Awake runs.
    /// </summary>
    public static void AddState(ScreenManagerEx screens, ScreenManagerEx.ScreenState state)
    {
        screens.screenStates = screens.screenStates.Concat(new[] { state }).ToArray();
        screens.panels = screens.panels.Concat(state.panels).Distinct().ToArray();
    }
}
