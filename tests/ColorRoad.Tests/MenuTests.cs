/*
 * Tests the screen-state manager, its panels and back button, the message boxes and data-bound
 * views, mostly inside a scene built by a delegate. Load registers the builder under "MenuTest",
 * loads that scene and runs two frames. Most tests use MainMenuScene.Build and drive it through
 * the "Menu" binding source, whose commands push states and whose properties expose the state
 * stack and sorting orders. Two tests build a ScreenManager with three panels and three states
 * directly. Another drives a CollectionBinding without any scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ColorRoad.Tests
{
    /// <summary>
    /// The menus as the MainMenu scene joins them: ScreenManagerEx states and panels, the back
    /// button, message boxes, and views bound to the menu's source.
    /// </summary>
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own save directory, and persistentDataPath points there.
        /// </summary>
        readonly string save = Path.Combine(Path.GetTempPath(), "cr-menu-" + Guid.NewGuid().ToString("N"));

        public MenuTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(save);
            Application.persistentDataPath = save;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(save, true);
        }

        static void Load(Action build)
        {
            EngineHost.RegisterScene("MenuTest", build);
            SceneManager.LoadScene("MenuTest");
            // Two frames let the built scene run before the test inspects it.
            EngineHost.Frames(2);
        }

        static ScreenManagerEx Screens { get { return ScreenManagerEx.Instance; } }

        static MainMenuScene.Buttons Menu { get { return (MainMenuScene.Buttons)BindingManager.Instance.GetSource("Menu"); } }

        static string Active(IEnumerable<GameObject> panels)
        {
            // Only active panels are listed, and their names are sorted, so active TopBarPanel and
            // MainPanel give "MainPanel,TopBarPanel" whatever order the panels are in.
            return string.Join(",", panels.Where(p => p.activeSelf).Select(p => p.name).OrderBy(n => n));
        }

        /// <summary>
        /// States are listed from the top of the stack down, e.g. "SkinMenu,MainMenu".
        /// </summary>
        static string Stack() { return string.Join(",", Menu.States); }

        [Fact]
        public void PushShowsStatePanelsAndBackPops()
        {
            Load(MainMenuScene.Build);
            Assert.Equal("MainPanel,TopBarPanel", Active(Screens.panels));

            Menu.SkinMenu.Execute();
            Assert.Equal("SkinPanel,TopBarPanel", Active(Screens.panels));

            // Back pops SkinMenu and returns true; at the root it returns false and nothing
            // changes.
            Assert.True(Screens.OnExecutePhysicExit());
            Assert.Equal("MainPanel,TopBarPanel", Active(Screens.panels));
            Assert.Equal("MainMenu", Screens.GetPeekStateName());
            Assert.False(Screens.OnExecutePhysicExit());
        }

        [Fact]
        public void SortingOrdersFollowOpenOrder()
        {
            Load(MainMenuScene.Build);
            Menu.SkinMenu.Execute();
            Screens.OpenPanel(MainMenuScene.SettingsPanel);
            // Open panels are ordered by opening order in steps of 10, starting at 0.
            Assert.Equal(new[] { "TopBarPanel 0", "SkinPanel 10", "SettingsPanel 20" }, Menu.SortingOrders);

            // Toggling an open panel closes it and toggling again reopens it. After TopBarPanel is
            // closed, the remaining panels are renumbered from 0.
            Screens.TogglePanel(MainMenuScene.SettingsPanel);
            Assert.False(Screens.IsPanelOpened(MainMenuScene.SettingsPanel));
            Screens.TogglePanel(MainMenuScene.SettingsPanel);
            Screens.ClosePanel("TopBarPanel");
            Assert.Equal(new[] { "SkinPanel 0", "SettingsPanel 10" }, Menu.SortingOrders);
        }

        [Fact]
        public void StackRules()
        {
            Load(MainMenuScene.Build);
            // a Temporary state is replaced by the next push
            Screens.PushState("SignInMenu");
            Screens.PushState("SkinMenu");
            Assert.Equal("SkinMenu,MainMenu", Stack());

            // a state is on the stack once; pushing it again moves it to the top
            Screens.PushState("TermlyAvatarMenu");
            Screens.PushState("SkinMenu");
            Assert.Equal("SkinMenu,TermlyAvatarMenu,MainMenu", Stack());

            // the root is never popped
            Screens.PopState();
            // Only two states sit above the root, so the third pop is ignored and the root's
            // panels come back.
            Screens.PopState();
            Screens.PopState();
            Assert.Equal("MainMenu", Stack());
            Assert.Equal("MainPanel,TopBarPanel", Active(Screens.panels));
        }

        [Fact]
        public void SavedMementoRestoresTheSameStack()
        {
            Load(MainMenuScene.Build);
            Menu.SkinMenu.Execute();
            Menu.TermlyAvatarMenu.Execute();
            // SaveStates takes a memento of the three-state stack before the two pops return to
            // the root.
            Menu.SaveStates.Execute();
            Screens.PopState();
            Screens.PopState();

            Menu.RestoreStates.Execute();
            Assert.Equal("TermlyAvatarMenu,SkinMenu,MainMenu", Stack());
            // Restoring rebuilds the whole stack and shows only the top state's panel; TopBarPanel
            // is not one of TermlyAvatarMenu's panels.
            Assert.Equal("TermlyAvatarPanel", Active(Screens.panels));
            Screens.PopState();
            Assert.Equal("SkinPanel,TopBarPanel", Active(Screens.panels));

            int restored = 0;
            // The memento event registered for SkinMenu fires exactly once on RestoreMementoState.
            Screens.RegisterMementoStateEvent("SkinMenu", () => restored++);
            Screens.RestoreMementoState("SkinMenu");
            Assert.Equal(1, restored);
        }

        [Fact]
        public void BackClosesBoxThenPanelThenPops()
        {
            Load(MainMenuScene.Build);
            Menu.SkinMenu.Execute();
            Menu.Hint.Execute();
            Assert.Equal("HintMessageBox", MessageBoxManager.Instance.CurrentMessageBox);

            // Back first closes the open message box and returns false, leaving the state stack
            // untouched.
            Assert.False(Screens.OnExecutePhysicExit());
            Assert.Null(MessageBoxManager.Instance.CurrentMessageBox);
            Assert.Equal("SkinMenu", Screens.GetPeekStateName());

            // no panel of the state takes the back button
            Screens.GetPanel("SkinPanel").GetComponent<MenuPanelItem>().supportPhysicExit = false;
            // With no panel accepting the back button, back returns false and SkinMenu stays on
            // top.
            Assert.False(Screens.OnExecutePhysicExit());
            Assert.Equal("SkinMenu", Screens.GetPeekStateName());

            // the panel's MenuPanelItem, then, with the panel closed, the manager itself pops
            Screens.GetPanel("SkinPanel").GetComponent<MenuPanelItem>().supportPhysicExit = true;
            Menu.TermlyAvatarMenu.Execute();
            // Back pops TermlyAvatarMenu and returns true; once SkinPanel is closed, the next back
            // pops SkinMenu to the root.
            Assert.True(Screens.OnExecutePhysicExit());
            Assert.Equal("SkinMenu", Screens.GetPeekStateName());
            Screens.ClosePanel("SkinPanel");
            Assert.True(Screens.OnExecutePhysicExit());
            Assert.Equal("MainMenu", Screens.GetPeekStateName());
            Assert.Equal("MainPanel,TopBarPanel", Active(Screens.panels));
        }

        [Fact]
        public void MessageBoxesOpenByNameAndAnswerThroughBoundCommands()
        {
            // The built scene holds only a message box manager with two boxes named A and B.
            Load(() => UiKit.CreateMessageBoxManager("A", "B"));
            var boxes = MessageBoxManager.Instance;
            var results = new List<MessageBoxResult>();
            int entered = 0, exited = 0;
            // Enter and exit handlers are registered in two calls, and both stay active.
            boxes.RegisterStateEvent("B", () => entered++, null);
            boxes.RegisterStateEvent("B", null, () => exited++);

            // Opening B over A keeps A active; B becomes current and its enter handler runs once.
            boxes.Open("A", new MessageBoxManager.MessageBoxArgs { messageText = "a", resultCallback = results.Add });
            boxes.Open("B", new MessageBoxManager.MessageBoxArgs { messageText = "b", resultCallback = results.Add });
            Assert.Equal("B", boxes.CurrentMessageBox);
            Assert.Equal(1, entered);
            Assert.Equal("A,B", Active(boxes.messageBoxes));

            var source = BindingManager.Instance.GetSource("MessageBox");
            Assert.Equal("b", Gravity.Utility.GetPropertyValue(source, "MessageText"));
            ((ICommand)Gravity.Utility.GetPropertyValue(source, "No")).Execute();
            Assert.Equal(new[] { MessageBoxResult.No }, results);

            // Closing the current box runs B's exit handler and makes A current, and the same
            // source then answers for A.
            boxes.CloseCurrentMessagebox(true);
            Assert.Equal(1, exited);
            Assert.Equal("A", boxes.CurrentMessageBox);
            ((ICommand)Gravity.Utility.GetPropertyValue(source, "Yes")).Execute();
            Assert.Equal(MessageBoxResult.Yes, results.Last());

            boxes.Close("A", true);
            Assert.Equal("", Active(boxes.messageBoxes));
            // With no box open, the back button reports NoMessageBox.
            Assert.Equal(MessageBoxExitResult.NoMessageBox, boxes.PhysicExitCurrentMessageBox());
        }

        static GameObject Panel(string name) { return new GameObject(name); }

        /// <summary>
        /// SB is tagged OnlyForward; SC shows panels A and C together. The start state SA shows A.
        /// </summary>
        static ScreenManager BuildScreenManager(bool useExVersion)
        {
            var a = Panel("A"); var b = Panel("B"); var c = Panel("C");
            var sm = new GameObject("ScreenManager").AddComponent<ScreenManager>();
            sm.useExVersion = useExVersion;
            sm.startState = "SA";
            sm.panels = new[] { a, b, c };
            sm.screenStates = new[]
            {
                new ScreenManager.ScreenState { name = "SA", panels = new List<GameObject> { a } },
                new ScreenManager.ScreenState { name = "SB", tag = ScreenManager.ScreenStateTag.OnlyForward, panels = new List<GameObject> { b } },
                new ScreenManager.ScreenState { name = "SC", panels = new List<GameObject> { a, c } },
            };
            return sm;
        }

        [Fact]
        public void ScreenManagerEntersMenusAndGoesBack()
        {
            Load(() => BuildScreenManager(false));
            var sm = ScreenManager.Instance;
            var log = new List<string>();
            // The enter and exit handlers record in call order.
            sm.RegisterStateEvent("SB", () => log.Add("enter SB"), () => log.Add("exit SB"));

            sm.EnterMenu("SB");
            Assert.Equal("B", Active(sm.panels));
            sm.EnterMenu("SC");
            Assert.Equal("A,C", Active(sm.panels));
            Assert.Equal(new[] { "enter SB", "exit SB" }, log);

            // SB was OnlyForward, so back skips it
            sm.ExitCurrentMenu();
            Assert.Equal("SA", sm.GetCurrentMenuName());
            Assert.Equal("A", Active(sm.panels));
            // At the start state, exiting again stays on SA.
            sm.ExitCurrentMenu();
            Assert.Equal("SA", sm.GetCurrentMenuName());

            // internal, and no caller in src: called as the game's other assemblies would
            typeof(ScreenManager).GetMethod("EnterMenuList", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sm, new object[] { new List<string> { "SC", "SB" } });
            // EnterMenuList enters the states in list order, so SB ends on top with SC under it.
            Assert.Equal("B", Active(sm.panels));
            Assert.True(sm.Contains("SC"));
            sm.ExitCurrentMenu();
            Assert.Equal("A,C", Active(sm.panels));

            sm.OpenPanel("B");
            Assert.True(sm.IsPanelOpened(sm.GetPanel("B")));
            // The first toggle closes B; the second toggle closes C, leaving A from state SC.
            sm.TogglePanel("B");
            sm.TogglePanel("C");
            Assert.Equal("A", Active(sm.panels));
        }

        [Fact]
        public void ScreenManagerHandsOverToExVersionWithCopiedSetup()
        {
            Load(() =>
            {
                // With useExVersion set, the ScreenManager calls below are expected to reach the
                // Ex manager, which copies its start state, states and panels.
                BuildScreenManager(true);
                new GameObject("ScreenManagerEx").AddComponent<ScreenManagerEx>().CopyDataFromScreenManager();
            });
            var ex = ScreenManagerEx.Instance;
            Assert.Equal("SA", ex.startState);
            // Every copied state is tagged Storable, whatever tag it had in ScreenManager.
            Assert.All(ex.screenStates, s => Assert.Equal(ScreenManagerEx.ScreenStateTag.Storable, s.tag));

            ScreenManager.Instance.EnterMenu("SB");
            ScreenManager.Instance.EnterMenu("SC");
            Assert.Equal("SC", ex.GetPeekStateName());
            Assert.Equal("A,C", Active(ex.panels));
            // tags are not copied, so SB stays under SC
            ScreenManager.Instance.ExitCurrentMenu();
            Assert.Equal("B", Active(ex.panels));
        }

        [Fact]
        public void BoundViewsFollowPropertyChangedAndListChanges()
        {
            Load(MainMenuScene.Build);
            // Each AddFlag appends a flag, and the flags are named Flag1 to Flag3 in order.
            Menu.AddFlag.Execute();
            Menu.AddFlag.Execute();
            Menu.AddFlag.Execute();
            EngineHost.Frames(2);
            Assert.Equal(new[] { "Flag1", "Flag2", "Flag3" }, Menu.FlagViews.Select(v => v.name));

            int changes = 0;
            // Setting the same IconName again raises no PropertyChanged, so two assignments count
            // one change.
            Menu.Flags[1].PropertyChanged += (o, n) => changes++;
            Menu.Flags[1].IconName = "Red";
            Menu.Flags[1].IconName = "Red";
            Assert.Equal(1, changes);
            Assert.Equal(new[] { "Flag1", "Red", "Flag3" }, Menu.FlagViews.Select(v => v.name));

            // RemoveFlag drops Flag1, the first item, as the final names show; the inserted item
            // gets a view at index 0.
            Menu.RemoveFlag.Execute();
            Menu.Flags.Insert(0, new FlagItemModel { IconName = "Blue" });
            EngineHost.Frames(2);
            Assert.Equal(new[] { "Blue", "Red", "Flag3" }, Menu.FlagViews.Select(v => v.name));
        }

        /// <summary>
        /// A minimal view factory that creates views under one container, each with a DataContext.
        /// Shown reads their icon names in child order.
        /// </summary>
        class Factory : IViewFactory
        {
            public readonly Transform container = new GameObject("Container").transform;

            public GameObject CreateViewItem()
            {
                var view = new GameObject("View");
                view.transform.SetParent(container);
                view.AddComponent<DataContext>();
                return view;
            }

            public void ReleaseViewItem(GameObject viewItem)
            {
                UnityEngine.Object.DestroyImmediate(viewItem);
            }

            public IEnumerable<string> Shown()
            {
                return container.Cast<Transform>().Select(t => ((FlagItemModel)t.GetComponent<DataContext>().Source).IconName);
            }
        }

        [Fact]
        public void CollectionViewFiltersAndSortsTheViews()
        {
            var flags = new ObservableList<FlagItemModel>();
            foreach (var name in new[] { "b", "a", "c", "d" })
                flags.Add(new FlagItemModel { IconName = name });
            var factory = new Factory();
            var binding = new CollectionBinding("Flags", factory);
            // The binding takes any object with a Flags property, here an anonymous one.
            binding.Bind(new { Flags = flags });
            Assert.Equal(new[] { "b", "a", "c", "d" }, factory.Shown());

            ICollectionView view = binding.View;
            // The filter removes c and the sort puts names in descending order, so b, a, c, d
            // shows as d, b, a after Refresh.
            view.Filter = o => ((FlagItemModel)o).IconName != "c";
            view.Sort = (x, y) => string.Compare(((FlagItemModel)y).IconName, ((FlagItemModel)x).IconName);
            view.Refresh();
            Assert.Equal(new[] { "d", "b", "a" }, factory.Shown());

            // An item added after that is placed by the current filter and sort without a further
            // Refresh.
            flags.Add(new FlagItemModel { IconName = "e" });
            Assert.Equal(new[] { "e", "d", "b", "a" }, factory.Shown());
            // Clearing the filter shows all five items again.
            view.Filter = null;
            view.Refresh();
            Assert.Equal(5, factory.container.childCount);
        }

        [Fact]
        public void ConstantContainerHandsPreplacedNodesToTheBinding()
        {
            // The MainMenu scene supplies the "Menu" source that the container binds to.
            Load(MainMenuScene.Build);
            var nodes = Enumerable.Range(0, 3).Select(i =>
            {
                var n = new GameObject("Node" + i);
                n.AddComponent<DataContext>();
                return n;
            }).ToList();
            var go = new GameObject("Levels");
            // The object is kept inactive until its source, nodes, path and container are set, and
            // only then activated.
            go.SetActive(false);
            go.AddComponent<DataContext>().sourceName = "Menu";
            var pre = go.AddComponent<ContainerPreprocess>();
            pre.items = new List<GameObject>(nodes);
            var binder = go.AddComponent<ConstantContainerControlBinder>();
            binder.sourcePath = "Flags";
            binder.container = go.transform;
            go.SetActive(true);

            // Two flags fill the first two preplaced nodes in order; the third node stays
            // unparented.
            Menu.AddFlag.Execute();
            Menu.AddFlag.Execute();
            EngineHost.Frames(2);
            Assert.Same(go.transform, nodes[1].transform.parent);
            Assert.Same(Menu.Flags[1], nodes[1].GetComponent<DataContext>().Source);
            Assert.Null(nodes[2].transform.parent);
            // FindDataContext returns the container's own DataContext.
            Assert.Same(binder.GetComponent<DataContext>(), BindingUtility.FindDataContext(go.transform));
        }
    }
}
