/*
 * Runs the offline game service end to end in one process. The constructor clears the engine's
 * static world, makes a private save folder, preloads every data table from the repository's
 * bundles and hooks every Reply event of ClientService, and only then starts a run, so replies
 * sent during login are caught too. Each hooked event stores its arguments in replies under a
 * short name, and the tests call LocalServerService methods and read the answers through Reply or
 * replies. Tests set up state by editing the server's stored Player and Inventory, and check the
 * client's copy through PlayerCharacter. Start can run again on the same folder to act as a new
 * launch; Dispose unhooks the events and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Gravity;
using Gravity.ColorRoad;
using UnityEngine;
using Xunit;

namespace ColorRoad.Tests
{
    /// <summary>
    /// The offline game service as the game joins it: tables preloaded from src/StreamingAssets,
    /// GameDataManager starting LocalServerService, the login's requests, then BeginGame.
    /// </summary>
    public class GameServiceTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder under the temp path, named with a fresh GUID, so
        /// runs never read one another's saves; Dispose deletes it with everything in it.
        /// </summary>
        readonly string save = Path.Combine(Path.GetTempPath(), "cr-gs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Latest arguments of each reply, keyed by the event name without its Reply prefix and its
        /// last five characters; a later reply of the same name overwrites the earlier one.
        /// </summary>
        readonly Dictionary<string, object[]> replies = new Dictionary<string, object[]>();
        /// <summary>
        /// Every hooked event with the delegate built for it, kept so Dispose can remove exactly
        /// that delegate from ClientService.Instance.
        /// </summary>
        readonly List<Tuple<EventInfo, Delegate>> handlers = new List<Tuple<EventInfo, Delegate>>();
        /// <summary>
        /// Reassigned by every Start, so after a new run the tests talk to that run's service
        /// instance.
        /// </summary>
        LocalServerService service;

        public GameServiceTests()
        {
            // Clears whatever an earlier test left in the engine's static world before anything is
            // created.
            EngineHost.Reset();
            Directory.CreateDirectory(save);
            var bundles = Program.RepoPath("src/StreamingAssets/AssetBundles");
            // Each entry holds an asset path and a type name; the file sits under the lowercased
            // folder of Data plus that path, so an entry such as Tables/Hole would be read from
            // data/tables/Hole inside the bundles folder.
            foreach (var table in DataTables.Items)
            {
                var assetPath = "Data/" + table[0];
                var file = Path.Combine(bundles, Path.GetDirectoryName(assetPath).ToLower(), Path.GetFileName(assetPath));
                // GetType gives null when table[1] names no type of the game's assembly; the file
                // is read whole from disk and handed over as a TextAsset.
                DataManager.Instance.PreLoad(table[0], typeof(GameDataSet).Assembly.GetType(table[1]), new TextAsset(File.ReadAllText(file)));
            }
            // The order matters: Start sends the login requests, and their replies are recorded
            // only if the handlers are already attached.
            Listen();
            Start();
        }

        public void Dispose()
        {
            // Each handler captures this test object; removing it keeps a later test's replies
            // from landing in this disposed instance.
            foreach (var handler in handlers)
                handler.Item1.RemoveEventHandler(ClientService.Instance, handler.Item2);
            EngineHost.Reset();
            // The recursive delete removes every save written during the test.
            Directory.Delete(save, true);
        }

        /// <summary>
        /// A new run of the game on the same save folder; login as GameLogin does it offline.
        /// </summary>
        void Start(bool login = true)
        {
            // Resetting drops every object of the previous run, so a second Start acts like a
            // fresh launch that has only the files in the save folder to go on.
            EngineHost.Reset();
            // Pointing the data path at the same folder each time is what lets a later run read
            // back what an earlier one saved.
            Application.persistentDataPath = save;
            var connection = new GameObject("ConnectionController");
            connection.AddComponent<SessionController>();
            connection.AddComponent<ConnectionController>();
            GameDataManager.GetInstance();
            service = LocalServerService.Instance;
            // With login false the run stops before any request and before BeginGame, leaving the
            // client copy unfed; BeginGameTheSameDayIsNotTheFirstGame relies on this.
            if (!login)
                return;
            // The three requests go through the client's ServerService in the login's order, then
            // BeginGame runs on the server side.
            var svc = ClientService.Instance.ServerService;
            svc.GetInventoryData();
            svc.GetPlayerData();
            svc.GetStateData();
            service.BeginGame();
        }

        void Listen()
        {
            // Record is private, so it is found with non-public instance binding flags.
            var record = GetType().GetMethod("Record", BindingFlags.NonPublic | BindingFlags.Instance);
            // GetEvents lists only public events; every one whose name begins with Reply is
            // hooked.
            foreach (var e in typeof(ClientService).GetEvents().Where(e => e.Name.StartsWith("Reply")))
            {
                // One parameter expression per parameter of the event delegate's Invoke, with the
                // same types, so the compiled lambda matches that delegate exactly.
                var ps = e.EventHandlerType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                // Each argument is converted to object, which boxes value types such as the result
                // enums, and packed into an object array in parameter order.
                var args = Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object))));
                // The body calls this.Record(eventName, array) with the event name baked in as a
                // constant, so one Record serves every event.
                var body = Expression.Call(Expression.Constant(this), record, Expression.Constant(e.Name), args);
                // Compiling against e.EventHandlerType gives a delegate of the event's own type,
                // which AddEventHandler requires.
                var handler = Expression.Lambda(e.EventHandlerType, body, ps).Compile();
                e.AddEventHandler(ClientService.Instance, handler);
                handlers.Add(Tuple.Create(e, handler));
            }
        }

        void Record(string name, object[] args)
        {
            // Keeps the middle of the event name: it skips the five characters of Reply and stops
            // five before the end, so a 21-character name gives 11 characters, such as
            // UnlockItems. A name shorter than ten characters makes Substring throw.
            replies[name.Substring(5, name.Length - 10)] = args;
        }

        object Reply(string name)
        {
            // Returns the first argument of the latest reply of that name and throws
            // KeyNotFoundException if none came; replies whose result is not the first argument
            // are read from replies directly.
            return replies[name][0];
        }

        /// <summary>
        /// The server's stored player record, which tests edit to set up experience, gold or times
        /// before calling the service.
        /// </summary>
        static Player Player
        {
            get { return DatabaseService.Instance.FindPlayer(); }
        }

        static Inventory Inventory
        {
            get { return DatabaseService.Instance.FindInventory(); }
        }

        /// <summary>
        /// The client-side copy of the player, as opposed to the stored Player above; assertions
        /// read it after a call.
        /// </summary>
        static PlayerCharacter Client
        {
            get { return PlayerCharacter.Instance; }
        }

        static DateTime Yesterday
        {
            // Local time one day back, so a sign-in stamped with it counts as a previous day.
            get { return DateTime.Now.AddDays(-1); }
        }

        [Theory]
        [InlineData("GameOverSettlement", 1, 50, 100)]
        [InlineData("BattleRoyaleStatistic", 1, 100, 150)]
        [InlineData("SoloGameOverSettlement", 3, 100, 120)]
        public void SettlementAddsExperienceLevelAndGold(string method, int id, int levelExp, int gold)
        {
            // The settlement is looked up by name and called with the tier id; since level 2 costs
            // 100, ending at level 2 with 50 left means the first row added 150 experience.
            typeof(LocalServerService).GetMethod(method).Invoke(service, new object[] { id });

            Assert.Equal(SettlementResult.Success, Reply(method));
            Assert.Equal(2, Client.Level);
            Assert.Equal(levelExp, Client.PlayerMsg.CurrentLevelExp);
            Assert.Equal(gold, Client.Gold);

            // An id with no table row answers InvalidID, and this reply overwrites the earlier
            // success under the same key.
            typeof(LocalServerService).GetMethod(method).Invoke(service, new object[] { 99 });
            Assert.Equal(SettlementResult.InvalidID, Reply(method));
        }

        // Level costs 100, 200, 300, 400, 500; a solo tier 1 settlement adds 50 experience.
        [Theory]
        [InlineData(90, 1, 90)]
        [InlineData(100, 2, 0)]
        [InlineData(1499, 5, 499)]
        [InlineData(1500, 5, 0)]
        [InlineData(1600, 5, 100)]
        public void LevelWalkStopsAtTheFirstLevelNotPaidForAndKeepsTheTopLevel(int total, int level, int levelExp)
        {
            // The stored total starts 50 short, so the settlement brings it to exactly total. The
            // walk pays 100, 200, 300, 400 and 500 in turn: 1499 pays the first four (1000) and
            // keeps 499 at level 5, while 1500 and 1600 pay all five and stay at level 5 with 0
            // and 100 left.
            Player.TotalExp = total - 50;

            service.SoloGameOverSettlement(1);

            Assert.Equal(level, Client.Level);
            Assert.Equal(levelExp, Client.PlayerMsg.CurrentLevelExp);
        }

        [Fact]
        public void UnlockItemsSpendsThePriceOrRefusesWithoutEnoughGold()
        {
            // With the starting gold of 0 the purchase is refused; after a 350 reward it goes
            // through and leaves 50, so Building_02 costs 300.
            service.UnlockItems("Building_02", ItemType.Building, 0);
            Assert.Equal(InventoryResult.NotEnoughGold, Reply("UnlockItems"));

            service.ClaimNormalReward(350);
            service.UnlockItems("Building_02", ItemType.Building, 0);

            Assert.Equal(InventoryResult.Success, Reply("UnlockItems"));
            Assert.Equal(50, Client.Gold);
            Assert.True(BagManager.Instance.UnlockItemDictionary.ContainsKey("Building_02"));
        }

        [Theory]
        [InlineData("", ItemType.Building, InventoryResult.InvalidItemID)]
        [InlineData("Nothing", ItemType.Car, InventoryResult.InvalidItemID)]
        [InlineData("Building_01", ItemType.Building, InventoryResult.AlreadyBought)]
        [InlineData("Car_02", ItemType.Currency, InventoryResult.InvalidItemType)]
        [InlineData("Avatar_02", ItemType.Avatar, InventoryResult.NotEnoughGold)]
        public void UnlockItemsBranches(string itemID, ItemType type, InventoryResult result)
        {
            // Rows in order: an empty and an unknown id, an item owned from the start, a known
            // item sent with another type, and an avatar the starting 0 gold cannot pay for.
            service.UnlockItems(itemID, type, 0);

            Assert.Equal(result, Reply("UnlockItems"));
        }

        [Fact]
        public void AdUnlockGivesTheTableUses()
        {
            // Avatar_03 unlocks without any gold taken, and its table row gives it 3 remaining
            // uses.
            service.UnlockItems("Avatar_03", ItemType.Avatar, 0);

            Assert.Equal(3, BagManager.Instance.UnlockItemDictionary["Avatar_03"].UnlockRemainTimes);
            Assert.Equal(0, Client.Gold);
        }

        [Fact]
        public void SelectAvatarNeedsAnOwnedOrOnTimeItem()
        {
            // Avatar_02 is not owned, while Avatar_01 comes free with BeginGame. The termly claim
            // lends Avatar_05 until its UnlockTime; once that is moved a minute into the past and
            // the state refreshed, the same selection is refused again.
            service.SelectPlayerAvatar("Avatar_02");
            Assert.Equal(SelectionResult.InvalidID, Reply("SelectPlayerAvatar"));

            service.SelectPlayerAvatar("Avatar_01");
            Assert.Equal(SelectionResult.Success, Reply("SelectPlayerAvatar"));
            Assert.Equal("Avatar_01", Client.PlayerMsg.CurrentAvatar);

            service.ClaimTermlyReward("Termly_Avatar_05", ItemType.Avatar, 1);
            service.SelectPlayerAvatar("Avatar_05");
            Assert.Equal(SelectionResult.Success, Reply("SelectPlayerAvatar"));

            Inventory.TermlyItems["Termly_Avatar_05"].UnlockTime = DateTime.Now.AddMinutes(-1);
            service.RefreshTermlyState();
            service.SelectPlayerAvatar("Avatar_05");
            Assert.Equal(SelectionResult.InvalidID, Reply("SelectPlayerAvatar"));
        }

        [Fact]
        public void FlagAndUsernameAreSetAndAnEmptyNameIsRefused()
        {
            // The flag name is stored as given; an empty username is refused, while a name in
            // non-Latin characters is accepted and kept unchanged.
            service.ChangePlayerFlag("ICON_qizi_3");
            Assert.Equal(SelectionResult.Success, Reply("ChangePlayerFlag"));
            Assert.Equal("ICON_qizi_3", Client.PlayerMsg.FlagName);

            service.SetUsername("");
            Assert.Equal(AccountResult.InvalidUsername, Reply("SetUsername"));
            service.SetUsername("黑洞");
            Assert.Equal(AccountResult.Success, Reply("SetUsername"));
            Assert.Equal("黑洞", Client.PlayerMsg.Username);
        }

        [Fact]
        public void DailyRewardOncePerDay()
        {
            // Day 1 pays 100 gold and sets SignInDays to 1, and a second claim the same day
            // changes nothing. Moving the last sign-in to yesterday lets day 2 pay, bringing gold
            // to 300 (100 + 200) and adding Avatar_04.
            service.ClaimDailyReward();
            Assert.Equal(DailyRewardResult.Success, Reply("ClaimDailyReward"));
            Assert.Equal(100, Client.Gold);
            Assert.Equal(1, Client.PlayerMsg.SignInDays);

            service.ClaimDailyReward();
            Assert.Equal(DailyRewardResult.AlreadyClaimed, Reply("ClaimDailyReward"));
            Assert.Equal(100, Client.Gold);

            Player.LastSignInTime = Yesterday;
            service.ClaimDailyReward();
            Assert.Equal(DailyRewardResult.Success, Reply("ClaimDailyReward"));
            Assert.Equal(300, Client.Gold);
            Assert.True(BagManager.Instance.UnlockItemDictionary.ContainsKey("Avatar_04"));
        }

        [Fact]
        public void DailyRewardCycleEndsAfterTheLastDay()
        {
            // With seven days already signed in, even a new day's claim is answered
            // AlreadyClaimed, so no eighth day follows.
            Player.SignInDays = 7;
            Player.LastSignInTime = Yesterday;

            service.ClaimDailyReward();

            Assert.Equal(DailyRewardResult.AlreadyClaimed, Reply("ClaimDailyReward"));
        }

        // Day 2 gives 200 gold and Avatar_04: owning the avatar already must not keep the gold.
        [Fact]
        public void DailyRewardWithAnOwnedAvatarGivesNoGold()
        {
            // The 800 gold pays for Avatar_04 and leaves 0; the day-2 claim then fails, gold stays
            // at 0 rather than 200, and SignInDays stays at 1.
            Player.Gold = 800;
            service.UnlockItems("Avatar_04", ItemType.Avatar, 0);
            Player.SignInDays = 1;
            Player.LastSignInTime = Yesterday;

            service.ClaimDailyReward();

            Assert.Equal(DailyRewardResult.AlreadyGainedAvatar, Reply("ClaimDailyReward"));
            Assert.Equal(0, Player.Gold);
            Assert.Equal(1, Player.SignInDays);
        }

        [Fact]
        public void TermlyRewardOncePerDayAndExpires()
        {
            // Tier 1 lends the item for about a day: UnlockTime must fall between 23 and 25 hours
            // ahead, which leaves room for the time between the call and the check.
            service.ClaimTermlyReward("Termly_Avatar_05", ItemType.Avatar, 1);
            Assert.Equal(InventoryResult.Success, Reply("ClaimTermlyReward"));
            var item = BagManager.Instance.InventoryMsg.TermlyItems["Termly_Avatar_05"];
            Assert.Equal(TermlyState.New, item.State);
            Assert.InRange(item.UnlockTime, DateTime.Now.AddHours(23), DateTime.Now.AddHours(25));

            // A second termly claim the same day is answered InvalidItemID.
            service.ClaimTermlyReward("Termly_Avatar_02", ItemType.Avatar, 1);
            Assert.Equal(InventoryResult.InvalidItemID, Reply("ClaimTermlyReward"));

            Inventory.TermlyItems["Termly_Avatar_05"].UnlockTime = DateTime.Now.AddMinutes(-1);
            service.RefreshTermlyState();
            Assert.Equal(TermlyState.OverTime, BagManager.Instance.InventoryMsg.TermlyItems["Termly_Avatar_05"].State);
        }

        [Fact]
        public void NormalRewardHasAFiveMinuteCooldown()
        {
            service.ClaimNormalReward(50);
            // This reply carries its result in the second argument, so replies is read directly
            // instead of through Reply.
            Assert.Equal(InventoryResult.Success, replies["ClaimNormalReward"][1]);

            service.ClaimNormalReward(50);
            Assert.Equal(InventoryResult.InvalidPayment, replies["ClaimNormalReward"][1]);

            // Six minutes back clears the five-minute cooldown; two paid claims of 50 leave 100
            // gold.
            Player.LastRewardTime = DateTime.Now.AddMinutes(-6);
            service.ClaimNormalReward(50);
            Assert.Equal(InventoryResult.Success, replies["ClaimNormalReward"][1]);
            Assert.Equal(100, Client.Gold);
        }

        [Fact]
        public void RandomVirtualHeadGivesFourDistinctHeads()
        {
            service.RandomVirtualHead();

            // The heads arrive as VirtualHeadData in the reply's second argument, and one call
            // must not repeat an index.
            var heads = ((VirtualHeadData)replies["RandomVirtualHead"][1]).headIconsIndex;
            Assert.Equal(4, heads.Distinct().Count());
            Assert.All(heads, h => Assert.InRange(h, 0, 199));
        }

        [Fact]
        public void TutorialStateIsCappedAndFlagKept()
        {
            // The tutorial state is capped, so 5 reads back as 1; the flag is not, so 6 reads back
            // as 6.
            service.SetTutorialState(5);
            service.GetTutorialState();
            Assert.Equal(1, Reply("GetTutorialState"));

            service.SetTutorialFlag(6u);
            service.GetTutorialFlag();
            Assert.Equal(6u, Reply("GetTutorialFlag"));
        }

        [Fact]
        public void AccountCallsAnswerLocally()
        {
            // Offline, create, login and logout each answer Success at once for the name and
            // password given here.
            service.CreateAccount("a", "b");
            service.Login("a", "b");
            service.Logout();

            Assert.Equal(AccountResult.Success, Reply("CreateAccount"));
            Assert.Equal(LoginResult.Success, Reply("Login"));
            Assert.Equal(LoginResult.Success, Reply("Logout"));
        }

        [Fact]
        public void BeginGameGivesFreeItemsAndTheDailyFirstGame()
        {
            // State right after the constructor's login: the free avatar and car are owned and the
            // day's first game flag is set, and refreshing clears that flag.
            Assert.True(BagManager.Instance.UnlockItemDictionary.ContainsKey("Avatar_01"));
            Assert.True(BagManager.Instance.UnlockItemDictionary.ContainsKey("Car_01"));
            Assert.True(Client.PlayerMsg.DailyFirstGame);

            service.RefreshDailyFirstGameState();
            Assert.False(Client.PlayerMsg.DailyFirstGame);
        }

        [Fact]
        public void BeginGameRegrantsSignedInAvatarsAndExpiresTimedItems()
        {
            // With a termly avatar already expired and two signed-in days stored, the next
            // BeginGame adds the day-2 avatar again and marks the timed item OverTime.
            service.ClaimTermlyReward("Termly_Avatar_05", ItemType.Avatar, 1);
            Inventory.TermlyItems["Termly_Avatar_05"].UnlockTime = DateTime.Now.AddMinutes(-1);
            Player.SignInDays = 2;

            service.BeginGame();

            Assert.True(BagManager.Instance.UnlockItemDictionary.ContainsKey("Avatar_04"));
            Assert.Equal(TermlyState.OverTime, BagManager.Instance.InventoryMsg.TermlyItems["Termly_Avatar_05"].State);
        }

        // The daily first game is decided from the player's own last start, not from the client
        // copy, which has not been fed yet when BeginGame runs.
        [Fact]
        public void BeginGameTheSameDayIsNotTheFirstGame()
        {
            service.RefreshDailyFirstGameState();

            // Start(false) gives a new run with no login, so BeginGame here sees only the stored
            // player, whose last start was earlier today.
            Start(false);
            service.BeginGame();

            Assert.False(Player.DailyFirstGame);
        }

        [Fact]
        public void ChangesAreSavedAndReadBackOnTheNextRun()
        {
            // One run changes the level, gold, items, the day's claim and the tutorial flag, and
            // Start then launches again on the same folder. Gold goes 100 from the settlement, 200
            // after day 1, 0 after Car_02 at 200, then 500 from the reward.
            service.GameOverSettlement(1);
            service.ClaimDailyReward();
            service.UnlockItems("Car_02", ItemType.Car, 0);
            service.ClaimNormalReward(500);
            service.SetTutorialFlag(3u);

            Start();

            Assert.Equal(2, Client.Level);
            Assert.Equal(500, Client.Gold);
            Assert.True(BagManager.Instance.UnlockItemDictionary.ContainsKey("Car_02"));
            service.ClaimDailyReward();
            Assert.Equal(DailyRewardResult.AlreadyClaimed, Reply("ClaimDailyReward"));
            service.GetTutorialFlag();
            Assert.Equal(3u, Reply("GetTutorialFlag"));
            // Version.json is written too, and reading it back with the same encryption service
            // gives 1.0.0.
            Assert.Equal("1.0.0", SaveHelper.Load<Gravity.ColorRoad.Version>(save + "/Version.json", EncryptionService.Instance).saveVersion);
        }

        [Fact]
        public void ATamperedSaveIsRefusedAndAFreshPlayerStarts()
        {
            service.GameOverSettlement(1);
            // Flipping the lowest bit of the middle byte of Player.json makes the next run refuse
            // that file, so the player starts over with level 1 and 0 gold.
            var file = save + "/Player.json";
            var bytes = File.ReadAllBytes(file);
            bytes[bytes.Length / 2] ^= 1;
            File.WriteAllBytes(file, bytes);

            Start();

            Assert.Equal(1, Client.Level);
            Assert.Equal(0, Client.Gold);
        }

        [Fact]
        public void SaveHelperRoundTripIsEncryptedAndSigned()
        {
            var file = save + "/Version.json";
            // The file text must not contain the plain value, the HMAC of a single byte is 20
            // bytes long, and Load with the same service gives the value back.
            SaveHelper.Save(new Gravity.ColorRoad.Version { saveVersion = "2.0.0" }, file, EncryptionService.Instance, null);

            Assert.DoesNotContain("2.0.0", File.ReadAllText(file));
            Assert.Equal(20, EncryptionService.Instance.GetHmac(new byte[] { 1 }).Length);
            Assert.Equal("2.0.0", SaveHelper.Load<Gravity.ColorRoad.Version>(file, EncryptionService.Instance).saveVersion);
        }
    }
}
