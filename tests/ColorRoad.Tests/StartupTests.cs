/*
 * Tests the game's startup sequence as it runs without a game server. The first test starts the
 * whole program on a fresh save folder and follows it from the Startup scene through StartLogin to
 * MainMenu. The other tests each build a scene of their own through Load and drive one startup
 * task, or the controller's progress weighting, frame by frame. Every test gets its own temporary
 * save folder, and the engine host is reset both before and after each test so that no scene or
 * singleton carries over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gravity.ColorRoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ColorRoad.Tests
{
    /// <summary>
    /// The startup pipeline as the Startup scene runs it with no game server, and the rules of its
    /// steps in scenes of their own.
    /// </summary>
    public class StartupTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named folder under the temp path, so that tests never share Player.json or
        /// Version.json.
        /// </summary>
        readonly string save = Path.Combine(Path.GetTempPath(), "cr-st-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit builds a new instance for each test, so this reset and the folder creation run
        /// once per test.
        /// </summary>
        public StartupTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(save);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(save, true);
        }

        /// <summary>
        /// Looked up again on every read, so it finds the controller in whatever scene is loaded at
        /// that moment.
        /// </summary>
        static StartupController Startup
        {
            get { return UnityEngine.Object.FindObjectOfType<StartupController>(); }
        }

        [Fact]
        public void Startup_RunsEveryStepOffline_ThenTheStartButtonOpensTheMainMenu()
        {
            Program.Start(save);
            // On a fresh save the whole pipeline finishes within twenty seconds, and it writes
            // Player.json and Version.json as it goes.
            EngineHost.Wait(20);

            Assert.Equal(1f, Startup.Progress);
            Assert.True(Startup.ShowStartGameButton);
            Assert.Equal("Title", ScreenManagerEx.Instance.GetPeekStateName());
            Assert.NotEmpty(GameDataSet.Instance.playerLevelDataDictionary);
            Assert.True(File.Exists(Path.Combine(save, "Player.json")));
            Assert.True(File.Exists(Path.Combine(save, "Version.json")));

            // Five more seconds with no input leave the Startup scene active, so only the start
            // button moves the game on.
            EngineHost.Wait(5);
            Assert.Equal("Startup", SceneManager.GetActiveScene().name);

            Startup.StartGame.Execute();
            EngineHost.Frames(2);
            Assert.Equal("StartLogin", SceneManager.GetActiveScene().name);
            // Two frames after the button is pressed, StartLogin has started loading but has not
            // yet finished.
            Assert.InRange(UnityEngine.Object.FindObjectOfType<StartLogin>().Progress, 0.1f, 1f);

            EngineHost.Wait(3);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Each dummy task takes one second in two steps, and the weights are 1 and 3, for a total
        /// of 4. The first task adds 0.5×1/4 = 0.125 when half done and 0.25 when done. The second
        /// task then adds 0.5×3/4 for 0.625, and 1 at the end.
        /// </summary>
        [Fact]
        public void Progress_AddsEachTaskByItsWeight()
        {
            StartupController startup = null;
            Load(() =>
            {
                var first = Dummy(1f, 2);
                var second = Dummy(1f, 2);
                startup = new GameObject("Startup").AddComponent<StartupController>();
                startup.configs = new[]
                {
                    new StartupController.TaskConfig { worker = first.gameObject, weight = 1f },
                    new StartupController.TaskConfig { worker = second.gameObject, weight = 3f },
                };
            });
            var seen = new List<float>();
            // Only values that differ from those already seen are kept, so the list records each
            // distinct progress step in order.
            for (int i = 0; i < 90; i++)
            {
                EngineHost.Frame();
                if (!seen.Contains(startup.Progress)) seen.Add(startup.Progress);
            }

            Assert.Equal(new[] { 0f, 0.125f, 0.25f, 0.625f, 1f }, seen);
            Assert.True(startup.ShowStartGameButton);
        }

        /// <summary>
        /// Per the data rows, the saved versions 1.0.0 and 0.9.0 pass, and only 2.0.0 is refused.
        /// </summary>
        [Theory]
        [InlineData("1.0.0", false)]
        [InlineData("0.9.0", false)]
        [InlineData("2.0.0", true)]
        public void VerifyGameDoc_StopsAtItsBoxForANewerSave_AndYesQuits(string version, bool refused)
        {
            SaveHelper.Save(new Gravity.ColorRoad.Version { saveVersion = version }, Path.Combine(save, "Version.json"), EncryptionService.Instance, null);
            Program.Start(save);
            EngineHost.Wait(2);

            Assert.Equal(refused, MessageBoxManager.Instance.CurrentMessageBox == StartupScene.MessageBox);
            // A refused save stops the pipeline before any progress is made.
            Assert.Equal(refused, Startup.Progress == 0f);
            if (refused)
            {
                // Answering yes in the box asks the host to quit the application.
                MessageBoxManager.Instance.Yes.Execute();
                Assert.True(EngineHost.QuitRequested);
            }
        }

        /// <summary>
        /// A null row writes no file at all, which tests the case of a missing config next to
        /// malformed and empty ones.
        /// </summary>
        [Theory]
        [InlineData(null, "kept")]
        [InlineData("{ \"gameServer\": \"127.0.0.1\", \"gameServerPort\": 4000 }", "127.0.0.1")]
        [InlineData("{ not json", "kept")]
        [InlineData("", "kept")]
        public void DownloadConfigTask_KeepsTheConfigUnlessANewOneParses(string text, string server)
        {
            var cdn = Path.Combine(save, "cdn");
            Directory.CreateDirectory(Path.Combine(cdn, "config"));
            if (text != null) File.WriteAllText(Path.Combine(cdn, "config/serverConfig.json"), text);
            DownloadConfigTask task = null;
            Load(() =>
            {
                new GameObject("MasterServer").AddComponent<MasterServer>().cdnUrl = "file://" + cdn;
                task = new GameObject("DownloadConfigTask").AddComponent<DownloadConfigTask>();
            });
            // Set after the scene loads, so the test can tell whether the task replaced the
            // current config or kept it.
            MasterServer.Instance.currentConfig.gameServer = "kept";

            task.StartTask();
            EngineHost.Wait(1);

            // The task finishes in every row, even when the download fails or does not parse.
            Assert.True(task.IsDone);
            Assert.Equal(server, MasterServer.Instance.currentConfig.gameServer);
        }

        /// <summary>
        /// Whether the task finishes depends only on the local bundle manifest. The patch flag
        /// changes neither the outcome nor whether the box opens.
        /// </summary>
        [Theory]
        [InlineData(true, false, true)]
        [InlineData(true, true, true)]
        [InlineData(false, false, false)]
        [InlineData(false, true, false)]
        public void CheckPatchTask_FallsBackToLocalBundles_AndOpensItsBoxWhenThoseFail(bool localBundles, bool patchListed, bool done)
        {
            var streaming = Path.Combine(save, "StreamingAssets");
            Directory.CreateDirectory(Path.Combine(streaming, "AssetBundles"));
            if (localBundles)
                File.WriteAllText(Path.Combine(streaming, "AssetBundles/AssetBundles.manifest"), "data/tables\n");
            Application.streamingAssetsPath = streaming;
            CheckPatchTask task = null;
            Load(() =>
            {
                new GameObject("MasterServer").AddComponent<MasterServer>().cdnUrl = "file://" + Path.Combine(save, "cdn");
                UiKit.CreateMessageBoxManager(StartupScene.MessageBox);
                task = new GameObject("CheckPatchTask").AddComponent<CheckPatchTask>();
                task.bundleUri = "bundles";
                task.messageBoxName = StartupScene.MessageBox;
            });
            MasterServer.Instance.currentConfig.enablePatchServer = patchListed;
            // The listed patch versions hold only the task's own version.
            MasterServer.Instance.currentConfig.patchVersions = new[] { task.currentPatchVersion };

            task.StartTask();
            EngineHost.Wait(1);

            Assert.Equal(done, task.IsDone);
            Assert.Equal(!done, MessageBoxManager.Instance.CurrentMessageBox == StartupScene.MessageBox);
        }

        [Fact]
        public void DataPreloadTask_OpensItsBoxForAMissingTable_AndStillFinishes()
        {
            // Uses the repository's real StreamingAssets, so the first table in DataTables loads
            // from real data.
            Application.streamingAssetsPath = Program.RepoPath("src/StreamingAssets");
            AssetBundles.AssetBundleManager.SetSourceAssetBundleURL(Application.streamingAssetsPath + "/AssetBundles/");
            DataPreloadTask task = null;
            Load(() =>
            {
                UiKit.CreateMessageBoxManager(StartupScene.MessageBox);
                task = new GameObject("DataPreloadTask").AddComponent<DataPreloadTask>();
                task.messageBoxName = StartupScene.MessageBox;
                task.dataList = new List<DataPreloadTask.DataItem>
                {
                    new DataPreloadTask.DataItem { path = DataTables.Items[0][0], typeName = DataTables.Items[0][1] },
                    new DataPreloadTask.DataItem { path = "Tables/Missing.json", typeName = DataTables.Items[0][1] },
                };
            });
            EngineHost.Frame();
            task.StartTask();
            EngineHost.Wait(1);

            // The missing table does not stop the task from finishing.
            Assert.True(task.IsDone);
            Assert.Equal(StartupScene.MessageBox, MessageBoxManager.Instance.CurrentMessageBox);
        }

        /// <summary>
        /// Registers a scene named "Test" whose objects come from the callback, loads it, and steps
        /// one frame so those objects exist before the test reads them.
        /// </summary>
        static void Load(Action build)
        {
            EngineHost.RegisterScene("Test", build);
            SceneManager.LoadScene("Test");
            EngineHost.Frame();
        }

        /// <summary>
        /// The duration is in seconds and is split into the given number of progress steps, as the
        /// weighting test traces.
        /// </summary>
        static DummyTask Dummy(float duration, int steps)
        {
            var task = new GameObject("DummyTask").AddComponent<DummyTask>();
            task.duration = duration;
            task.stepNumber = steps;
            return task;
        }
    }
}
