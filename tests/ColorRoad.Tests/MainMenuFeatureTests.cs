/*
 * Tests the MainMenu scene's asset gallery, audio switches, round start and tutorial guide against
 * a temporary save directory. The constructor preloads every data table from the repository's
 * asset bundle folder into DataManager and then calls Start. Start resets the engine host, points
 * persistentDataPath at the save, creates the connection objects and fetches inventory, player and
 * state data. It then begins the local game and loads MainMenu. Tests call Start a second time to
 * simulate a new run on the same save, checking that unlocks, gold, audio switches and tutorial
 * stage are read back from it.
 */
using System;
using System.IO;
using System.Linq;
using Gravity;
using Gravity.ColorRoad;
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ColorRoad.Tests
{
    /// <summary>
    /// The main menu's features in the example's MainMenu scene, after the offline login: the asset
    /// gallery, the audio switches and the tutorial guide.
    /// </summary>
    public class MainMenuFeatureTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own save directory
        /// under the temp path.
        /// </summary>
        readonly string save = Path.Combine(Path.GetTempPath(), "cr-feat-" + Guid.NewGuid().ToString("N"));

        public MainMenuFeatureTests()
        {
            var bundles = Program.RepoPath("src/StreamingAssets/AssetBundles");
            foreach (var table in DataTables.Items)
            {
                // Each table entry holds a relative path in table[0] and a type name in table[1].
                // Only the directory part is lowercased, so a path A/B.txt is read from
                // data/a/B.txt under the bundles folder.
                var file = Path.Combine(bundles, "data", Path.GetDirectoryName(table[0]).ToLower(), Path.GetFileName(table[0]));
                // The table type is looked up by name in the assembly that holds GameDataSet.
                DataManager.Instance.PreLoad(table[0], typeof(GameDataSet).Assembly.GetType(table[1]), new TextAsset(File.ReadAllText(file)));
            }
            Start();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            // The recursive delete removes everything the test's runs saved.
            Directory.Delete(save, true);
        }

        /// <summary>
        /// A new run on the same save: offline login as GameLogin does it, then the MainMenu scene.
        /// </summary>
        void Start()
        {
            // Reset comes first so that a repeated Start begins from an empty engine.
            // Directory.CreateDirectory does nothing if the save directory already exists, so
            // earlier saves are kept.
            EngineHost.Reset();
            Directory.CreateDirectory(save);
            Application.persistentDataPath = save;
            var connection = new GameObject("ConnectionController");
            connection.AddComponent<SessionController>();
            connection.AddComponent<ConnectionController>();
            // The steps follow the offline login: the data manager and the three data fetches come
            // before BeginGame, and the scenes are registered before MainMenu is loaded.
            GameDataManager.GetInstance();
            var svc = ClientService.Instance.ServerService;
            svc.GetInventoryData();
            svc.GetPlayerData();
            svc.GetStateData();
            LocalServerService.Instance.BeginGame();
            Scenes.RegisterAll();
            SceneManager.LoadScene("MainMenu");
            // Three frames advance the loaded scene before any test inspects it.
            EngineHost.Frames(3);
        }

        static GameAssetsViewModel Gallery { get { return GameAssetsViewModel.Instance; } }

        static GameAudioManager Audio { get { return GameAudioManager.Instance; } }

        static void Select(string itemID)
        {
            // First throws if no gallery item has this ID.
            Gallery.GameAssetsList.First(i => i.AssetItemID == itemID).SelectCommand.Execute();
        }

        static string Hint()
        {
            var box = MessageBoxManager.Instance;
            // Returns null when the current box is not the hint box; otherwise it reads the text
            // and confirms the box with Yes.
            var text = box.CurrentMessageBox == "HintMessageBox" ? box.MessageText : null;
            if (text != null)
                box.Yes.Execute();
            return text;
        }

        [Theory]
        [InlineData("OnClickBuildingToggle", "Building_01,Building_02")]
        [InlineData("OnClickCarToggle", "Car_01,Car_02")]
        [InlineData("OnClickPlantToggle", "Equipment_01")]
        [InlineData("OnClickPeopleToggle", "Person_01")]
        public void TabFiltersTheGallery(string tab, string shown)
        {
            // The gallery starts on the building tab, so a fresh view over the full list shows
            // only the two buildings.
            var view = new CollectionView(Gallery.GameAssetsList);
            Gallery.CollectionView = view;
            Assert.Equal("Building_01,Building_02", string.Join(",", view.Items.Cast<GameAsstesItemModel>().Select(i => i.AssetItemID)));

            ((ICommand)typeof(GameAssetsViewModel).GetProperty(tab).GetValue(Gallery)).Execute();

            // The tab command is fetched through reflection by property name, so this one theory
            // covers all four toggles; each toggle changes the filter of the same view.
            Assert.Equal(shown, string.Join(",", view.Items.Cast<GameAsstesItemModel>().Select(i => i.AssetItemID)));
        }

        [Fact]
        public void UnlockChecksInOrderThenUnlocksForItsPrice()
        {
            // The hint checks run in order: an item that is not open is refused before price or
            // gold are looked at.
            Select("Person_01");
            Gallery.UnlockAssets.Execute();
            Assert.Equal("该物品暂未开放！", Hint());

            // Car_02 is priced at 200 and is refused while gold is short.
            Select("Car_02");
            Assert.Equal("200 解锁", Gallery.UnlockDiamond);
            Gallery.UnlockAssets.Execute();
            Assert.Equal("钻石不足！", Hint());
            Assert.False(Gallery.IsAssetUnlock);

            // Four level-1 settlements raise gold to 400, which is enough for the 200 price.
            for (int i = 0; i < 4; i++)
                ClientService.Instance.ServerService.GameOverSettlement(1);
            Assert.Equal(400, PlayerCharacter.Instance.Gold);

            // A successful unlock shows no hint, takes 200 (400 to 200), and starts both the
            // unlock effect and the UnlockStory sound.
            Gallery.UnlockAssets.Execute();
            Assert.Null(Hint());
            Assert.Equal(200, PlayerCharacter.Instance.Gold);
            Assert.True(Gallery.IsAssetUnlock);
            Assert.True(ParticleController.Instance.unlockAssetsFx.isPlaying);
            Assert.True(Audio.transform.Cast<Transform>().First(t => t.name == "UnlockStory").GetComponent<AudioSource>().isPlaying);

            // Unlocking an item that is already unlocked is refused and leaves gold unchanged.
            Gallery.UnlockAssets.Execute();
            Assert.Equal("该物品已解锁！", Hint());
            Assert.Equal(200, PlayerCharacter.Instance.Gold);

            // After a new run on the same save, both the unlock and the remaining gold are read
            // back.
            Start();
            Assert.True(Gallery.GameAssetsList.First(i => i.AssetItemID == "Car_02").IsUnlock);
            Assert.Equal(200, PlayerCharacter.Instance.Gold);
        }

        [Fact]
        public void RefusedUnlockReplyShowsToast()
        {
            // The reply is raised directly on ClientService, so no gallery command is involved.
            ClientService.Instance.RaiseReplyUnlockItemsEvent(InventoryResult.NotEnoughGold);
            Assert.True(ToastViewModel.Instance.IsShowToast);
            Assert.Equal("钻石不足！", ToastViewModel.Instance.ToastText);
            // The toast hides again within 2.5 seconds.
            EngineHost.Wait(2.5f);
            Assert.False(ToastViewModel.Instance.IsShowToast);
        }

        [Fact]
        public void SoundSwitchMutesMusicAndIsRemembered()
        {
            Assert.True(Audio.loopBgm.isPlaying);
            Assert.False(Audio.loopBgm.mute);

            // The sound switch mutes the looping background music rather than stopping it.
            Audio.SoundSwitchCommand.Execute();
            Assert.True(Audio.loopBgm.mute);

            // The next run reads the switch from the save, keeps the music muted and leaves the
            // effect switch on.
            Start();
            Assert.False(Audio.SoundSwitch);
            Assert.True(Audio.loopBgm.mute);
            Assert.True(Audio.EffectSwitch);
        }

        [Fact]
        public void ResumeRestoresTheSwitchesAndStopWorksWhileMuted()
        {
            // The click sound is the AudioSource on the audio manager's child named
            // MainMenuFeatures.ButtonClick.
            var click = Audio.transform.Cast<Transform>().First(t => t.name == MainMenuFeatures.ButtonClick).GetComponent<AudioSource>();
            Audio.SoundSwitchCommand.Execute();
            Audio.PlaySingleLoopAudio(MainMenuFeatures.ButtonClick);

            // MuteAllAudio mutes the music and the effect sources alike.
            Audio.MuteAllAudio();
            Assert.True(Audio.loopBgm.mute);
            Assert.True(click.mute);

            // Stopping a looped sound still works while muted: it both stops the source and clears
            // its loop flag.
            Audio.StopSingleLoopAudio(MainMenuFeatures.ButtonClick);
            Assert.False(click.isPlaying);
            Assert.False(click.loop);

            // ResumeAllAudio restores mute per switch, so the music stays muted because the sound
            // switch is off, while effects are unmuted and play again.
            Audio.ResumeAllAudio();
            Assert.True(Audio.loopBgm.mute);
            Assert.False(click.mute);
            Audio.PlaySingleAudio(MainMenuFeatures.ButtonClick);
            Assert.True(click.isPlaying);
        }

        [Fact]
        public void MultipleAudioWithPlayFalseStopsTheOwnersSound()
        {
            var click = Audio.transform.Cast<Transform>().First(t => t.name == MainMenuFeatures.ButtonClick).GetComponent<AudioSource>();
            // The owner object ties the play and stop calls together; the false call with the same
            // owner stops the sound.
            var owner = new object();
            Audio.PlayMultipleAudio(MainMenuFeatures.ButtonClick, owner, true);
            Assert.True(click.isPlaying);
            Audio.PlayMultipleAudio(MainMenuFeatures.ButtonClick, owner, false);
            Assert.False(click.isPlaying);
        }

        /// <summary>
        /// The menu starts a round: the power-up box, a video for ScaleUp, the search box, then City
        /// with the menu's scene assets and the player at ScaleUp's level.
        /// </summary>
        [Fact]
        public void NormalGameOffersPowerUpFindsOpponentsAndLoadsCity()
        {
            // Cleared first, so the later check proves that loading the round set the scene
            // assets.
            GlobalInfoManager.Instance.CurrentSceneAssets = null;
            var start = StartGameViewModel.Instance;
            start.NormalGame.Execute();
            Assert.Equal(ScreenPanelsContainer.SelectPowerUpMessageBox, MessageBoxManager.Instance.CurrentMessageBox);
            start.ScaleUpPowerUp.Execute();
            start.StartGame.Execute();
            Assert.Equal(ScreenPanelsContainer.VirtualFindMessageBox, MessageBoxManager.Instance.CurrentMessageBox);

            // Five seconds cover the search box and the loading of City.
            EngineHost.Wait(5);
            Assert.Equal("CityAssets", GlobalInfoManager.Instance.CurrentSceneAssets);
            // Choosing ScaleUp puts the player's item level at 3.
            Assert.Equal(3, ScoreViewModel.Instance.player.GetItemLevel());
        }

        [Fact]
        public void TutorialStageCompletesWhenTheBoundValueChanges()
        {
            var guide = TutorialGuideManager.Instance;
            // No tutorial node exists before the gallery menu is opened.
            Assert.Null(UnityEngine.Object.FindObjectOfType<TutorialItemBinder>());

            ((MainMenuFeatures.Buttons)BindingManager.Instance.GetSource("Features")).GameAssetsMenu.Execute();
            EngineHost.Frames(3);
            var node = UnityEngine.Object.FindObjectOfType<TutorialItemBinder>();
            Assert.True(node.EnableTutorial);
            // While its stage is active, the tutorial node is moved under the guide panel and the
            // hand is shown.
            Assert.Equal(guide.guidePanel, node.transform.parent);
            Assert.True(guide.hand.activeSelf);

            Gallery.OnClickBuildingToggle.Execute();
            // The building tab is already selected, so choosing it again does not advance the
            // stage.
            Assert.Equal(GuideStageType.ChooseAssetsCategory, guide.CurrentStage);

            // Choosing the car tab changes the bound value and completes the stage. The node
            // returns to its "Tabs" parent, and the hand and the node's first true target are
            // hidden.
            Gallery.OnClickCarToggle.Execute();
            Assert.Equal(GuideStageType.UnlockAssets, guide.CurrentStage);
            Assert.False(node.EnableTutorial);
            Assert.Equal("Tabs", node.transform.parent.name);
            Assert.False(guide.hand.activeSelf);
            Assert.False(node.trueTargets[0].activeSelf);
        }

        [Fact]
        public void TutorialProgressIsKeptForTheNextRun()
        {
            ((MainMenuFeatures.Buttons)BindingManager.Instance.GetSource("Features")).GameAssetsMenu.Execute();
            EngineHost.Frames(3);
            Gallery.OnClickCarToggle.Execute();

            // The next run reads the completed stage back from the save.
            Start();
            Assert.Equal(GuideStageType.UnlockAssets, TutorialGuideManager.Instance.CurrentStage);
        }
    }
}
