/*
 * Builds the main menu in code: the panels, the ScreenManagerEx states, the message boxes, the
 * start-game view model, and a bound flag list. Buttons registers itself with BindingManager as
 * "Menu" in Awake. It exposes RelayCommands that push states, toggle settings, open a hint, save
 * or restore the state stack, and add or remove flags. The "MenuButtons" DataContext binds to that
 * source, and its ContainerControlBinder shows Buttons.Flags as copies of the Flag prefab.
 */
using System.Collections.Generic;
using System.Linq;
using Gravity.DataBinding;
using UnityEngine;

/// <summary>
/// The main menu as a designer sets it up: the menu panels under one canvas with their
/// ScreenManagerEx states, the message boxes the menus open, and the flag list bound to the menu's
/// buttons (source "Menu").
/// </summary>
public static class MainMenuScene
{
    /// <summary>
    /// The same name is given to CreatePanel and to the Settings command's TogglePanel, so the two
    /// match.
    /// </summary>
    public const string SettingsPanel = "SettingsPanel";

    public static void Build()
    {
        var canvas = new GameObject("MainMenuCanvas").transform;
        var main = UiKit.CreatePanel(canvas, "MainPanel", true);
        var topBar = UiKit.CreatePanel(canvas, "TopBarPanel", true);
        var skin = UiKit.CreatePanel(canvas, "SkinPanel", true, true);
        var signIn = UiKit.CreatePanel(canvas, "SignInPanel", true, true);
        var avatar = UiKit.CreatePanel(canvas, "TermlyAvatarPanel", false, true);
        var settings = UiKit.CreatePanel(canvas, SettingsPanel, true, true);

        // Each state lists its visible panels. SkinMenu keeps the top bar, and SignInMenu is
        // Temporary. The settings panel is passed separately and is toggled rather than pushed.
        UiKit.CreateScreenManagerEx(ScreenPanelsContainer.MainMenu, new[]
        {
            UiKit.State(ScreenPanelsContainer.MainMenu, ScreenManagerEx.ScreenStateTag.Storable, main, topBar),
            UiKit.State(ScreenPanelsContainer.SkinMenu, ScreenManagerEx.ScreenStateTag.Storable, topBar, skin),
            UiKit.State(ScreenPanelsContainer.SignInMenu, ScreenManagerEx.ScreenStateTag.Temporary, main, signIn),
            UiKit.State(ScreenPanelsContainer.TermlyAvatarMenu, ScreenManagerEx.ScreenStateTag.Storable, avatar),
        }, settings);

        UiKit.CreateMessageBoxManager("HintMessageBox", ScreenPanelsContainer.GainedAvatarMessageBox,
            ScreenPanelsContainer.SelectPowerUpMessageBox, ScreenPanelsContainer.VirtualFindMessageBox);

        var start = new GameObject(StartGameViewModel.BindName).AddComponent<StartGameViewModel>();
        start.sceneType = SceneType.DefaultLandMap;
        // "CityAssets" is the scene-assets name that LevelScenes registers.
        start.sceneAssets = "CityAssets";
        start.gameObject.AddComponent<VirtualFindPlayerViewModel>().findTime = 2f;

        var flagPrefab = new GameObject("Flag");
        flagPrefab.AddComponent<DataContext>();
        // Each flag view binds its own object name to its model's IconName, so the view objects
        // are named Flag1, Flag2 and so on.
        flagPrefab.AddComponent<PropertyBinder>().sourcePath = "IconName";
        flagPrefab.GetComponent<PropertyBinder>().targetProperty = "name";
        EngineHost.AsPrefab(flagPrefab);

        var buttons = new GameObject("MenuButtons");
        buttons.AddComponent<Buttons>();
        // "Menu" is the name under which Buttons registers itself in Awake.
        buttons.AddComponent<DataContext>().sourceName = "Menu";
        var list = buttons.AddComponent<ContainerControlBinder>();
        list.sourcePath = "Flags";
        list.itemPrefab = flagPrefab;
        list.container = UiKit.CreatePanel(canvas, "FlagList").transform;
    }

    /// <summary>
    /// The menu's buttons, with the calls a designer wires to their OnClick, as bound commands.
    /// </summary>
    public class Buttons : BindableMonoBehaviour
    {
        /// <summary>
        /// Null until SaveStates runs, which keeps RestoreStates disabled.
        /// </summary>
        ScreenManagerEx.StateMemento memento;
        /// <summary>
        /// Only ever increases, so names stay unique after removals. Add, add, remove, add yields
        /// Flag1 and Flag2, removes Flag1, then adds Flag3.
        /// </summary>
        int flagCount;

        public ICommand SkinMenu { get; private set; }
        public ICommand SignInMenu { get; private set; }
        public ICommand TermlyAvatarMenu { get; private set; }
        public ICommand Settings { get; private set; }
        public ICommand Hint { get; private set; }
        public ICommand SaveStates { get; private set; }
        public ICommand RestoreStates { get; private set; }
        public ICommand AddFlag { get; private set; }
        public ICommand RemoveFlag { get; private set; }

        public ObservableList<FlagItemModel> Flags { get; private set; }

        /// <summary>
        /// The state stack, top first.
        /// </summary>
        public List<string> States
        {
            get { return ScreenManagerEx.Instance.GetStateMemento().stateList; }
        }

        /// <summary>
        /// The open panels that have a SortingGroup, with their sorting order, in open order.
        /// </summary>
        public List<string> SortingOrders
        {
            get
            {
                // Only active panels with a SortingGroup are listed, ordered by sibling index and
                // written as "name order".
                return ScreenManagerEx.Instance.panels
                    .Where(p => p.activeSelf && p.GetComponent<SortingGroup>() != null)
                    .OrderBy(p => p.transform.GetSiblingIndex())
                    .Select(p => p.name + " " + p.GetComponent<Canvas>().sortingOrder).ToList();
            }
        }

        public List<GameObject> FlagViews
        {
            // The children of the flag container, in their sibling order.
            get { return GetComponent<ContainerControlBinder>().container.Cast<Transform>().Select(t => t.gameObject).ToList(); }
        }

        void Awake()
        {
            var screens = ScreenManagerEx.Instance;
            SkinMenu = new RelayCommand(() => screens.PushState(ScreenPanelsContainer.SkinMenu));
            SignInMenu = new RelayCommand(() => screens.PushState(ScreenPanelsContainer.SignInMenu));
            TermlyAvatarMenu = new RelayCommand(() => screens.PushState(ScreenPanelsContainer.TermlyAvatarMenu));
            Settings = new RelayCommand(() => screens.TogglePanel(SettingsPanel));
            Hint = new RelayCommand(() =>
            {
                var args = new MessageBoxManager.MessageBoxArgs();
                args.messageText = "Coming soon";
                args.yesText = "OK";
                // The callback closes the box whatever the result is.
                args.resultCallback = r => MessageBoxManager.Instance.CloseCurrentMessagebox(true);
                MessageBoxManager.Instance.Open("HintMessageBox", args);
            });
            SaveStates = new RelayCommand(() => memento = screens.GetStateMemento());
            RestoreStates = new RelayCommand(() => screens.SetStateStackMemento(memento), () => memento != null);
            Flags = new ObservableList<FlagItemModel>();
            AddFlag = new RelayCommand(() => Flags.Add(new FlagItemModel { IconName = "Flag" + ++flagCount }));
            // Removes the oldest flag, and is disabled when the list is empty.
            RemoveFlag = new RelayCommand(() => Flags.RemoveAt(0), () => Flags.Count > 0);
            // Makes paths such as "Menu.AddFlag" resolvable by BindingManager.
            BindingManager.Instance.AddSource(this, "Menu");
        }

        void OnDestroy()
        {
            // Removes this object as a source, so the name no longer resolves to a destroyed
            // object.
            BindingManager.Instance.RemoveSource(this);
        }
    }
}
