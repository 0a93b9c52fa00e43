using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gravity;
using Gravity.ColorRoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ColorRoad.Tests
{
    /// <summary>
    /// A round from load to results in the example's level scenes, with the offline game service
    /// on a fresh save, started the way the editor starts a level (GlobalInfoManager set).
    /// </summary>
    public class RoundTests : IDisposable
    {
        readonly string save = Path.Combine(Path.GetTempPath(), "cr-round-" + Guid.NewGuid().ToString("N"));
        readonly float step = EngineHost.Step;

        public RoundTests()
        {
            EngineHost.Reset();
            EngineHost.Step = 0.1f;
            Directory.CreateDirectory(save);
            Application.persistentDataPath = save;
            var bundles = Program.RepoPath("src/StreamingAssets/AssetBundles");
            foreach (var table in DataTables.Items)
            {
                var assetPath = "Data/" + table[0];
                var file = Path.Combine(bundles, Path.GetDirectoryName(assetPath).ToLower(), Path.GetFileName(assetPath));
                DataManager.Instance.PreLoad(table[0], typeof(GameDataSet).Assembly.GetType(table[1]), new TextAsset(File.ReadAllText(file)));
            }
            var connection = new GameObject("ConnectionController");
            connection.AddComponent<SessionController>();
            connection.AddComponent<ConnectionController>();
            GameDataManager.GetInstance();
            var service = ClientService.Instance.ServerService;
            service.GetInventoryData();
            service.GetPlayerData();
            service.GetStateData();
            LocalServerService.Instance.BeginGame();
            LevelScenes.Register();
            EngineHost.RegisterScene("MainMenu", () => new GameObject("MainMenu"));
            GlobalInfoManager.Instance.CurrentGameSceneType = SceneType.DefaultLandMap;
            GlobalInfoManager.Instance.CurrentSceneAssets = "CityAssets";
        }

        public void Dispose()
        {
            AdvertisementManager.Instance.RewardVideoAvailable = true;
            PlayerPowerUpController.Instance.ClearAllPowerUp();
            EngineHost.Reset();
            EngineHost.Step = step;
            Directory.Delete(save, true);
        }

        static Player Saved
        {
            get { return DatabaseService.Instance.FindPlayer(); }
        }

        static GameMenuViewModel Menu
        {
            get { return GameMenuViewModel.Instance; }
        }

        static string Box
        {
            get { return MessageBoxManager.Instance.CurrentMessageBox; }
        }

        static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectOfType<T>();
        }

        static void RunUntil(Func<bool> done, float seconds = 200f)
        {
            for (float t = 0; !done(); t += EngineHost.Step)
            {
                Assert.True(t < seconds, "timed out");
                EngineHost.Frame();
            }
        }

        static void Load(string scene, bool done = true)
        {
            LevelLoaderManager.LoadScene(new[] { scene, "CityAssets" });
            EngineHost.Frame();
            RunUntil(() => done ? GameLevelLoader.SceneLoadDone : Find<RoundTimer>() != null, 10f);
        }

        /// <summary>
        /// The loader loads both scenes one after the other and its bar shows the overall progress:
        /// it rises and reaches 1 only when the last scene is in.
        /// </summary>
        [Fact]
        public void LevelLoaderShowsOverallProgressOfAllScenes()
        {
            LevelLoaderManager.LoadScene(new[] { "City", "CityAssets" });
            EngineHost.Frame();
            var loader = Find<GameLevelLoader>();
            Assert.Contains(loader.TipsText, loader.tipsSet);
            var seen = new List<float>();
            float? cityIn = null;
            RunUntil(() =>
            {
                seen.Add(loader.Progress);
                if (cityIn == null && Find<RoundTimer>() != null)
                    cityIn = loader.Progress;
                return GameLevelLoader.SceneLoadDone;
            }, 10f);

            Assert.Equal(1f, loader.Progress);
            Assert.Equal(100, loader.ProgressPercent);
            Assert.True(seen.Zip(seen.Skip(1), (a, b) => a <= b).All(up => up));
            Assert.InRange(cityIn.Value, 0.5f, 0.7f);
            Assert.NotNull(Find<RoundTimer>());
            Assert.Equal("LevelLoader", SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// The clock (in the quiet Solo level): ready seconds, mm:ss down from 01:30 a second at a
        /// time, the 60 and 30 second alarms for three seconds each, the last seconds counted,
        /// then the end.
        /// </summary>
        [Fact]
        public void RoundClockCountsReadyAlarmsAndLastSeconds()
        {
            Load("SoloMode", false);
            var timer = Find<RoundTimer>();
            var changes = new List<string>();
            Menu.PropertyChanged += (o, name) => changes.Add(name + "=" + Gravity.Utility.GetPropertyValue(o, name));

            RunUntil(() => timer.isStart, 5f);
            Assert.Equal(new[] { "MenuSwitcher=ReadyMenu", "ReadyTime=3", "ReadyTime=2", "ReadyTime=1", "ReadyTime=0", "MenuSwitcher=None", "IsReady=True" },
                changes.Where(c => !c.StartsWith("RoundTime")).ToArray());
            Assert.Equal("01:30", Menu.RoundTime);
            changes.Clear();

            float start = Time.time;
            string alarm = "";
            var alarms = new List<string>();
            RunUntil(() =>
            {
                string now = Menu.MenuSwitcher == MenuSwitch.AlarmMenu ? Menu.AlarmTime : "";
                if (now != alarm)
                    alarms.Add(Math.Round(Time.time - start) + " " + (alarm = now));
                return timer.isGameOver;
            }, 95f);
            Assert.Equal(new[] { "29 60秒倒计时", "32 ", "59 30秒倒计时", "62 " }, alarms);
            Assert.Equal(91, Math.Round(Time.time - start));
            var times = changes.Where(c => c.StartsWith("RoundTime=")).Select(c => c.Substring(10)).ToArray();
            Assert.Equal(90, times.Length);
            Assert.Equal(new[] { "01:29", "01:00", "00:00" }, new[] { times[0], times[29], times.Last() });
            Assert.Equal(new[] { "60秒倒计时", "30秒倒计时", "9", "8", "7", "6", "5", "4", "3", "2", "1" },
                changes.Where(c => c.StartsWith("AlarmTime=")).Select(c => c.Substring(10)));
            Assert.Equal(new[] { "CountDownEffect=True", "ShowCountDown=True", "ShowCountDown=False", "CountDownEffect=False", "IsReady=False", "MenuSwitcher=GameOverMenu" },
                changes.Where(c => c.StartsWith("Show") || c.StartsWith("CountDownEffect") || c.StartsWith("IsReady") || c.Contains("GameOver")));
        }

        /// <summary>
        /// At the end of a Normal round the player's rank is settled with the game service: gold
        /// and experience in the save, the reward and the settlement menu shown.
        /// </summary>
        [Fact]
        public void NormalRoundEndSettlesTheRank()
        {
            Load("City");
            var timer = Find<RoundTimer>();
            long gold = Saved.Gold;
            int exp = Saved.TotalExp;
            RunUntil(() => timer.isStart, 5f);
            timer.oneRoundTime = 2f;
            RunUntil(() => timer.isGameOver, 5f);

            int rank = ScoreViewModel.Instance.PlayerRank;
            GameRewardData reward = GameDataSet.Instance.gameRewardDataDictionary[rank];
            Assert.Equal("GameSettlementMenu", Box);
            Assert.Equal(gold + reward.CurrencyReward, Saved.Gold);
            Assert.Equal(exp + reward.ExperienceReward, Saved.TotalExp);
            Assert.Equal(reward.CurrencyReward, RewardGetter.Instance.Currency);
            Assert.False(timer.uiCamera.activeSelf);
        }

        /// <summary>
        /// Scores go by hole name; the player's rank counts the holes that scored more.
        /// </summary>
        [Fact]
        public void PlayerRankCountsHolesWithMoreScore()
        {
            ClientService.Instance.ServerService.SetUsername("Me");
            Load("City");
            var scores = ScoreViewModel.Instance;
            string me = "Me";
            scores.UpdateBalckHoleInfo("a", 30, 1);
            scores.UpdateBalckHoleInfo("b", 10, 1);
            scores.UpdateBalckHoleInfo(me, 20, 1);
            Assert.Equal(2, scores.PlayerRank);
            scores.UpdateBalckHoleInfo(me, 15, 1);
            scores.UpdateBalckHoleInfo("b", 35, 1);
            Assert.Equal(2, scores.GetSettlementRank(LevelMode.Solo));
        }

        /// <summary>
        /// The HUD: eat count, death menu with killer and countdown, pause stops time and opens the
        /// pause box, continue resumes, back to the main menu.
        /// </summary>
        [Fact]
        public void HudCountsShowsDeathPausesAndGoesHome()
        {
            Load("City");
            RunUntil(() => Menu.IsReady, 5f);
            Menu.AddEatCount();
            Menu.AddEatCount();
            Assert.Equal(2, Menu.EatCount);
            Menu.ShowDeathMenu("AI");
            Menu.UpdateDeathTime(3);
            Assert.Equal(MenuSwitch.DeathMenu, Menu.MenuSwitcher);
            Assert.Contains("AI", Menu.KillerName);
            Assert.Equal(3, Menu.DeathTime);
            Menu.HideDeathMenu();
            Assert.Equal(MenuSwitch.None, Menu.MenuSwitcher);

            float time = Time.time;
            Menu.PauseGame.Execute();
            Assert.Equal("PauseMessageBox", Box);
            EngineHost.Frames(10);
            Assert.Equal(time, Time.time);
            Menu.Continue.Execute();
            Assert.Null(Box);
            EngineHost.Frames(10);
            Assert.True(Time.time > time);

            Menu.PauseGame.Execute();
            Menu.BackMainMenu.Execute();
            EngineHost.Frame();
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Time.timeScale);
        }

        /// <summary>
        /// Solo results: tiers below the progress are Reached and the one after is Next; the
        /// highest reached tier is settled, and a finished video settles it again.
        /// </summary>
        [Fact]
        public void SoloRoundMarksTiersAndSettlesTheHighestReached()
        {
            Load("SoloMode");
            var solo = Find<SoloGameViewModel>();
            var timer = Find<RoundTimer>();
            RunUntil(() => timer.isStart, 5f);
            solo.UpdateProgress(0.65f);
            Assert.Equal(new[] { SoloRewardItemModel.SoloRewardType.Reached, SoloRewardItemModel.SoloRewardType.Reached, SoloRewardItemModel.SoloRewardType.Next },
                solo.RewardList.Select(r => r.RewardType).ToArray());
            long gold = Saved.Gold;

            timer.oneRoundTime = 2f;
            RunUntil(() => timer.isGameOver, 5f);
            Assert.Equal("SoloGameSettlementMenu", Box);
            Assert.Equal(gold + 60, Saved.Gold);
            Assert.Equal(100, RewardGetter.Instance.Exp);
            Assert.Equal(new[] { false, true, false }, solo.RewardList.Select(r => r.IsSelected).ToArray());
            Assert.False(solo.DoubleRewardClaim);

            solo.DoubleReward.Execute();
            Assert.Equal(gold + 120, Saved.Gold);
            Assert.True(solo.DoubleRewardClaim);
            solo.DoubleReward.Execute();
            Assert.Equal(gold + 120, Saved.Gold);
        }

        // The double reward is offered from 10 % progress, where the first tier starts.
        [Fact]
        public void SoloRoundEndingBelowThirtyPercentPaysTheFirstTierAndItsDouble()
        {
            Load("SoloMode");
            var solo = Find<SoloGameViewModel>();
            var timer = Find<RoundTimer>();
            RunUntil(() => timer.isStart, 5f);
            solo.UpdateProgress(0.2f);
            long gold = Saved.Gold;
            timer.oneRoundTime = 2f;
            RunUntil(() => timer.isGameOver, 5f);
            solo.DoubleReward.Execute();

            Assert.Equal(gold + 60, Saved.Gold);
            Assert.Equal(50, RewardGetter.Instance.Exp);
        }

        /// <summary>
        /// The royale's statistic settles the rank once with the game service and opens its menu.
        /// </summary>
        [Fact]
        public void RoyaleRoundSettlesItsStatisticOnce()
        {
            Load("BattleRoyale");
            var timer = Find<RoundTimer>();
            RunUntil(() => timer.isStart, 5f);
            long gold = Saved.Gold;
            timer.oneRoundTime = 2f;
            RunUntil(() => timer.isGameOver, 5f);

            int rank = ScoreViewModel.Instance.PlayerRank;
            Assert.Equal("RoyaleStatisticMenu", Box);
            Assert.Equal(rank, RewardGetter.Instance.Rank);
            Assert.Equal(gold + GameDataSet.Instance.royaleRewardDataDictionary[rank].CurrencyReward, Saved.Gold);
            BattleRoyaleViewModel.Instance.OnEnterRoyaleStatistic(BattleRoyaleViewModel.GetRandomTopHint(), 0);
            Assert.Equal(gold + GameDataSet.Instance.royaleRewardDataDictionary[rank].CurrencyReward, Saved.Gold);
        }

        /// <summary>
        /// Play again with a video available: the power-up box opens, a finished video selects
        /// ScaleUp, the search box finds opponents, and the next round's player starts at level 3.
        /// </summary>
        [Fact]
        public void GameAgainOffersPowerUpFindsOpponentsAndLoadsTheLevel()
        {
            Load("City");
            var again = InGameStartGameViewModel.Instance;
            again.GameAgain.Execute();
            Assert.Equal("InGameSelectPowerUpMessageBox", Box);
            again.ScaleUpPowerUp.Execute();
            Assert.Equal(PowerUpType.ScaleUp, again.SelectedPowerUp);
            again.StartGame.Execute();
            Assert.Equal("InGameVirtualFindMessageBox", Box);
            Assert.Equal(4, Saved.VirtualHeadIcons.headIconsIndex.Count);

            var old = Find<RoundTimer>();
            RunUntil(() => old == null, 5f);
            RunUntil(() => GameLevelLoader.SceneLoadDone, 10f);
            EngineHost.Frame();
            Assert.Equal(3, ScoreViewModel.Instance.player.GetItemLevel());
            Assert.Empty(PlayerPowerUpController.Instance.GetAllPowerUp());
        }

        /// <summary>
        /// Without a video the power-up box is skipped; Solo loads at once without a search.
        /// </summary>
        [Theory]
        [InlineData("City", "InGameVirtualFindMessageBox")]
        [InlineData("SoloMode", null)]
        public void GameAgainWithoutVideoSkipsThePowerUpOffer(string scene, string box)
        {
            Load(scene);
            AdvertisementManager.Instance.RewardVideoAvailable = false;
            InGameStartGameViewModel.Instance.GameAgain.Execute();
            Assert.Equal(box, Box);
            Assert.Equal(PowerUpType.Nomal, InGameStartGameViewModel.Instance.SelectedPowerUp);
        }
    }
}
