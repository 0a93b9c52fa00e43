/*
 * Builds the Startup scene in code, with a master server, a connection object, a message box
 * manager, three screen panels with their states, a menu-change controller and one GameObject per
 * startup task. Build makes the helper objects first, then the tasks, and hands the tasks to
 * StartupController last as weighted configs. The same SceneLoadingTask instance is given both to
 * GameLogin and to StartupController. BuildStartLogin makes only the single object of the next
 * scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The Startup scene as a designer sets it up: the startup steps in order, the server config
/// holder, the connection watcher, the loading menus and the message boxes the steps open.
/// </summary>
public static class StartupScene
{
    /// <summary>
    /// Used as messageBoxName by the verify, patch and data tasks, and it is also the first of the
    /// two boxes the manager creates.
    /// </summary>
    public const string MessageBox = "MessageBoxPanel";

    public static void Build()
    {
        var master = new GameObject("MasterServer").AddComponent<MasterServer>();
        master.cdnUrl = "file://" + Program.RepoPath("stubs/cdn");

        var connection = new GameObject("ConnectionController");
        connection.AddComponent<SessionController>();
        connection.AddComponent<ConnectionController>();

        UiKit.CreateMessageBoxManager(MessageBox, "MessageBoxYesNoPanel");

        var loading = new GameObject("LoadingPanel");
        var logo = new GameObject("LogoPanel");
        var title = new GameObject("TitlePanel");
        var screens = new GameObject("ScreenManagerEx").AddComponent<ScreenManagerEx>();
        screens.panels = new[] { loading, logo, title };
        screens.startState = "Loading";
        screens.screenStates = new[] { State("Loading", loading), State("Logo", logo), State("Title", title) };

        var menus = new GameObject("ChangeMenuTaskController").AddComponent<ChangeMenuTaskController>();
        menus.enableDebug = true;
        // There are two actions, Logo and then Title, each lasting one second, and the two
        // ChangeMenuTask objects below share this controller as owner.
        menus.actions = new List<ChangeMenuTaskController.Action>
        {
            new ChangeMenuTaskController.Action { duration = 1f, menuStateName = "Logo" },
            new ChangeMenuTaskController.Action { duration = 1f, menuStateName = "Title" },
        };

        // Each Task<T> call makes a separate GameObject named after T, for example
        // "VerifyGameDoc".
        var verify = Task<VerifyGameDoc>();
        verify.messageBoxName = MessageBox;
        var download = Task<DownloadConfigTask>();
        var patch = Task<CheckPatchTask>();
        patch.bundleUri = "bundles";
        patch.messageBoxName = MessageBox;
        patch.enableDebug = true;
        var data = Task<DataPreloadTask>();
        data.messageBoxName = MessageBox;
        // Every row of DataTables.Items must have at least two entries: index 0 is the path and
        // index 1 is the type name.
        data.dataList = DataTables.Items
            .Select(t => new DataPreloadTask.DataItem { path = t[0], typeName = t[1] }).ToList();
        var sceneLoading = Task<SceneLoadingTask>();
        sceneLoading.sceneName = "StartLogin";
        sceneLoading.enableDebug = true;
        var login = Task<GameLogin>();
        // Login and StartupController point at the very same SceneLoadingTask object, not at two
        // copies.
        login.loadingTask = sceneLoading;
        login.serverList = new List<string>();
        login.gameServer = "127.0.0.1";
        var dummy = Task<DummyTask>();
        dummy.stepNumber = 4;
        dummy.duration = 1f;
        var firstMenu = Task<ChangeMenuTask>();
        firstMenu.owner = menus;
        var secondMenu = Task<ChangeMenuTask>();
        secondMenu.owner = menus;

        var startup = new GameObject("Startup").AddComponent<StartupController>();
        startup.loadingTask = sceneLoading;
        // The weights add up to 10 (0.5+0.5+1+2+2+1+0.5+0.5+2), and sceneLoading comes last.
        startup.configs = new[]
        {
            Config(verify, 0.5f), Config(download, 0.5f), Config(patch, 1f), Config(data, 2f),
            Config(login, 2f), Config(dummy, 1f), Config(firstMenu, 0.5f), Config(secondMenu, 0.5f),
            Config(sceneLoading, 2f),
        };
    }

    /// <summary>
    /// The StartLogin scene: one object that loads the main menu and shows its progress.
    /// </summary>
    public static void BuildStartLogin()
    {
        new GameObject("StartLogin").AddComponent<StartLogin>();
    }

    static T Task<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    static StartupController.TaskConfig Config(Component task, float weight)
    {
        return new StartupController.TaskConfig { worker = task.gameObject, weight = weight };
    }

    /// <summary>
    /// The params panels are copied into a new List for the state.
    /// </summary>
    static ScreenManagerEx.ScreenState State(string name, params GameObject[] panels)
    {
        return new ScreenManagerEx.ScreenState { name = name, panels = panels.ToList() };
    }
}
