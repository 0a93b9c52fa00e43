/*
 * Plays rounds of the level scenes frame by frame to check holes, tornado, items, spawning and
 * pools. The constructor builds the player data as the offline login would (tables from the
 * bundles' data/tables folder, a connection object kept across scene loads, player data, the name
 * Tester, BeginGame), then registers the level scenes and marks scene loading done. Each test
 * calls Load, which loads a scene, runs one frame, finds the hole tagged Player and by default
 * waits until the round is ready. After that, time passes only through EngineHost.Frame, Frames
 * and Wait, and Field and Eaten read private game fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Gravity;
using Gravity.ColorRoad;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace ColorRoad.Tests
{
    /// <summary>
    /// The level's world in the round scenes that LevelWorld fills: holes, tornado,
    /// items, spawning and pools, after the offline login has made the player's data.
    /// </summary>
    public class LevelWorldTests : IDisposable
    {
        /// <summary>
        /// A private folder per test instance under the temp path; Dispose deletes it.
        /// </summary>
        readonly string save = Path.Combine(Path.GetTempPath(), "cr-lw-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The hole tagged Player in the scene loaded last, set by Load.
        /// </summary>
        PlayerController player;

        public LevelWorldTests()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(save);
            Application.persistentDataPath = save;
            var bundles = Program.RepoPath("src/StreamingAssets/AssetBundles");
            foreach (var table in DataTables.Items)
            {
                // Only the file name of each table's path is used, under data/tables.
                var file = Path.Combine(bundles, "data/tables", Path.GetFileName(table[0]));
                DataManager.Instance.PreLoad(table[0], typeof(GameDataSet).Assembly.GetType(table[1]), new TextAsset(File.ReadAllText(file)));
            }
            var connection = new GameObject("ConnectionController");
            // Kept through scene loads, so the connection survives the LoadScene in Load.
            UnityEngine.Object.DontDestroyOnLoad(connection);
            connection.AddComponent<SessionController>();
            connection.AddComponent<ConnectionController>();
            GameDataManager.GetInstance();
            var svc = ClientService.Instance.ServerService;
            svc.GetPlayerData();
            // The name set here is the one the player's hole shows;
            // LevelSetsUpThePlayerTheAiHolesAndTheTornado checks for Tester.
            svc.SetUsername("Tester");
            LocalServerService.Instance.BeginGame();
            LevelScenes.Register();
            GlobalInfoManager.Instance.CurrentGameSceneType = SceneType.DefaultLandMap;
            // Set before any Load; SpawnManagersFillTheirUnitsAndWalkersFollowTheRoad clears it
            // again so its round never starts.
            GameLevelLoader.SceneLoadDone = true;
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(save, true);
        }

        void Load(string scene = "City", bool start = true)
        {
            SceneManager.LoadScene(scene);
            // One frame after LoadScene lets the scene's objects exist and set up before the
            // player hole is looked up.
            EngineHost.Frame();
            // First throws if no hole carries the Player tag.
            player = GameObject.FindObjectsOfType<PlayerController>().First(h => h.CompareTag("Player"));
            if (start)
            {
                // Waiting 3.1 s covers the start of the round, which must be ready afterwards.
                EngineHost.Wait(3.1f);
                Assert.True(GameMenuViewModel.Instance.IsReady);
            }
        }

        static int Level(PlayerController hole)
        {
            return hole.GetItemLevel();
        }

        // The game's internal fields, as the Inspector's debug view shows them.
        static T Field<T>(object o, string name)
        {
            // Walks from the runtime type up through its base types until one declares the field,
            // so private fields of base classes are found too; a name no type declares ends in a
            // NullReferenceException once the walk passes object.
            for (var t = o.GetType(); ; t = t.BaseType)
            {
                var field = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                    return (T)field.GetValue(o);
            }
        }

        static int Eaten(PlayerController hole, string key)
        {
            int count;
            // A key never eaten is missing from eatTargets, and TryGetValue then leaves count at
            // 0.
            Field<Dictionary<string, int>>(hole, "eatTargets").TryGetValue(key, out count);
            return count;
        }

        [Fact]
        public void LevelSetsUpThePlayerTheAiHolesAndTheTornado()
        {
            var data = PlayerCharacter.Instance.PlayerMsg;
            // The avatar and the ScaleUp power-up are set before the scene loads, so the new hole
            // takes them: BlackHole_02 as its model, level 3 instead of 1, and the power-up used
            // up.
            data.CurrentAvatar = "Avatar_02";
            PlayerPowerUpController.Instance.AddPowerUp(PowerUpType.ScaleUp);
            Load(start: false);

            Assert.True(Field<bool>(player, "isPlayer"));
            Assert.Equal("Tester", Field<string>(player, "playerName"));
            Assert.Equal(data.FlagName, Field<string>(player, "headIcon"));
            Assert.Equal("BlackHole_02(Clone)", player.avatarObj.transform.GetChild(0).name);
            Assert.Same(player, ScoreViewModel.Instance.player);
            Assert.Equal(3, Level(player));
            Assert.Empty(PlayerPowerUpController.Instance.GetAllPowerUp());

            // Every hole other than the player and the tornado is an AI hole; they must carry four
            // distinct non-null names, and the tornado starts at level 2.
            var names = GameObject.FindObjectsOfType<PlayerController>().Where(h => h != player && !(h is Tornado)).Select(h => Field<string>(h, "playerName")).ToList();
            Assert.Equal(4, names.Distinct().Count(n => n != null));
            Assert.Equal(2, Level(GameObject.FindObjectOfType<Tornado>()));
        }

        [Fact]
        public void PlayerSteeredAheadEatsItemsLevelsUpAndMovesItsCamera()
        {
            Load();
            float cameraY = player.currentCamera.transform.localPosition.y;
            // Full forward input for 11 s drives the player along +z past 40, through the level's
            // items.
            Input.SetAxis("Vertical", 1);
            EngineHost.Wait(11f);

            Assert.True(player.transform.position.z > 40f);
            Assert.True(Level(player) >= 3);
            Assert.True(Eaten(player, "Item_5") >= 4);
            // The camera rises as the hole grows; the score text starts with + and at least 15
            // eats are counted, with every Cone gone.
            Assert.True(player.currentCamera.transform.localPosition.y > cameraY);
            Assert.StartsWith("+", FollowBlackHoleMenuViewModel.Instance.ScoreText);
            Assert.True(GameMenuViewModel.Instance.EatCount >= 15);
            Assert.Equal(0, GameObject.FindObjectsOfType<ItemInfo>().Count(i => i.name.StartsWith("Cone")));
            // The sign hung on the pole dropped when the pole fell, and was eaten too.
            Assert.DoesNotContain(GameObject.FindObjectsOfType<ItemInfo>(), i => i.name == "Sign");
        }

        [Fact]
        public void PlayerSlidesAlongAWall()
        {
            Load();
            // A 40 by 4 by 1 box on the Wall layer, centred at z = 2, spans z 1.5 to 2.5; pushing
            // forward and right for 2 s, the player stays below z 1.5 but moves more than 3 along
            // x.
            var wall = new GameObject("TestWall");
            wall.layer = LayerMask.NameToLayer("Wall");
            wall.transform.position = new Vector3(0f, 0f, 2f);
            wall.AddComponent<BoxCollider>().size = new Vector3(40f, 4f, 1f);
            Input.SetAxis("Vertical", 1);
            Input.SetAxis("Horizontal", 1);
            EngineHost.Wait(2f);

            Assert.True(player.transform.position.z < 1.5f);
            Assert.True(player.transform.position.x > 3f);
        }

        // The player eats holes below level 3 (or below its own level) that lie inside it: at
        // level 3 its radius is 1.5 against their 1.
        [Theory]
        [InlineData(false, 0.3f, 0, true)]
        [InlineData(true, 0.3f, 0, true)]
        [InlineData(false, 0.7f, 0, false)]
        [InlineData(false, 0f, 2, false)]
        public void HoleEatsSmallerHolesInsideItAndTheyRevive(bool robot, float offset, int levelUps, bool eaten)
        {
            Load();
            // 20 and then 30 experience lift the player from level 1 to 3.
            player.ExpUp(20);
            player.ExpUp(30);
            // With the player's radius 1.5 and the prey's 1, a prey at offset 0.3 reaches 1.3 from
            // the centre and lies inside, while at 0.7 it reaches 1.7 and does not. The fourth row
            // levels the prey up twice at offset 0, so it is no longer smaller.
            var at = new Vector3(offset, 0f, 0f);
            PlayerController prey = robot ? LevelWorld.Robot("Prey", at) : LevelWorld.Enemy("Prey", at);
            // One frame lets the new hole set itself up before it is disabled, which keeps it from
            // moving while the player acts on it.
            EngineHost.Frame();
            prey.enabled = false;
            for (int i = 0; i < levelUps; i++)
                prey.ExpUp(100);
            // Two frames give the player time to find and eat the prey.
            EngineHost.Frames(2);

            Assert.Equal(eaten, prey.IsDead);
            Assert.Equal(eaten ? 1 : 0, Eaten(player, "EatAI"));
            Assert.Equal(eaten ? 1 : 0, GameMenuViewModel.Instance.EatCount);
            // The prey is enabled again before the wait, and an eaten hole must be alive again
            // within 5.5 s.
            prey.enabled = true;
            EngineHost.Wait(5.5f);
            Assert.False(prey.IsDead);
        }

        // The eater, held still, lies over the prey; the eater is at least level 3, so the player
        // (counted as level 3) never eats it back.
        static void Eat(PlayerController eater, PlayerController prey)
        {
            // Each ExpUp(50) adds 50 experience, and the loop ends as soon as level 3 is reached;
            // the two frames after the move let the eating happen.
            eater.enabled = false;
            while (eater.GetItemLevel() < 3)
                eater.ExpUp(50);
            prey.transform.position = eater.transform.position;
            EngineHost.Frames(2);
        }

        [Fact]
        public void EatenPlayerSeesTheDeathMenuAndRevivesAtItsSpeedUpFloor()
        {
            PlayerPowerUpController.Instance.AddPowerUp(PowerUpType.SpeedUp);
            Load();
            // The SpeedUp power-up raises the player's speed to 6.
            Assert.Equal(6f, player.moveSpeed);
            var killer = GameObject.FindObjectOfType<EnemyController>();
            Eat(killer, player);
            // The killer is switched off so it cannot eat the player again after the revive.
            killer.gameObject.SetActive(false);

            Assert.True(player.IsDead);
            Assert.Equal(MenuSwitch.DeathMenu, GameMenuViewModel.Instance.MenuSwitcher);
            Assert.Contains(killer.playerName, GameMenuViewModel.Instance.KillerName);
            // After 5.5 s the player is back, the menu is closed and the speed is still 6.
            EngineHost.Wait(5.5f);
            Assert.False(player.IsDead);
            Assert.Equal(MenuSwitch.None, GameMenuViewModel.Instance.MenuSwitcher);
            Assert.Equal(6f, player.moveSpeed);
        }

        [Fact]
        public void RoyaleRankAtThePlayersDeathCountsTheLivingAiHoles()
        {
            Load("BattleRoyale");
            // The first EnemyController found eats the player at once, before any other hole has
            // been eaten.
            Eat(GameObject.FindObjectOfType<EnemyController>(), player);

            Assert.Equal(5, RewardGetter.Instance.Rank);
        }

        // Each AI hole the player eats leaves the round; the last hole left wins it.
        [Fact]
        public void RoyaleEatenHolesLeaveAndThePlayerLeftLastWins()
        {
            Load("BattleRoyale");
            // ToList takes a copy first, since each eaten hole leaves holesContainer while the
            // loop runs.
            foreach (var hole in LevelItemManager.Instance.holesContainer.Where(h => h != player).ToList())
                Eat(player, hole);

            Assert.Equal(new[] { player }, LevelItemManager.Instance.holesContainer);
            Assert.Equal("RoyaleStatisticMenu", MessageBoxManager.Instance.CurrentMessageBox);
            Assert.Equal(1, RewardGetter.Instance.Rank);
        }

        [Fact]
        public void ItemsFallInOnlyWhenUnlockedNotHangingAndNotAboveTheHole()
        {
            Load();
            // All five are found by name among the scene's unrevivable items, and First throws if
            // one is missing.
            var items = GameObject.FindObjectsOfType<UnrevivableItemInfo>();
            var pole = items.First(i => i.name == "Pole");
            var sign = items.First(i => i.name == "Sign");
            var statue = items.First(i => i.name == "Statue");
            var big = items.First(i => i.name == "Cone9");
            var cone = items.First(i => i.name == "Cone1");

            // The locked statue shows the Locked material and refuses the hole, as Cone9 does; the
            // sign hanging on the pole is refused until the pole itself is taken, and accepted
            // after that.
            Assert.Equal("Locked", statue.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
            Assert.False(statue.GetComponent<AdsorbedItem>().DoAdsorbe(player, o => { }));
            Assert.False(big.GetComponent<AdsorbedItem>().DoAdsorbe(player, o => { }));
            Assert.False(sign.GetComponent<AdsorbedItem>().DoAdsorbe(player, o => { }));
            Assert.True(pole.GetComponent<AdsorbedItem>().DoAdsorbe(player, o => { }));
            Assert.True(sign.GetComponent<AdsorbedItem>().DoAdsorbe(player, o => { }));

            GameObject eaten = null;
            // The callback must receive the cone's own GameObject, checked once 0.6 s have passed;
            // a second adsorb of the same cone is refused right away.
            Assert.True(cone.GetComponent<AdsorbedItem>().DoAdsorbe(player, o => eaten = o));
            Assert.False(cone.GetComponent<AdsorbedItem>().DoAdsorbe(player, o => { }));
            EngineHost.Wait(0.6f);
            Assert.Same(cone.gameObject, eaten);
            Assert.True(cone.transform.position.y < 0f);
        }

        // Each child renderer gets the locked or special material in every one of its own slots.
        [Fact]
        public void LockedAndSpecialMaterialsFillEachRenderersSlots()
        {
            var item = new GameObject("Item");
            var wide = new GameObject("Wide").AddComponent<MeshRenderer>();
            wide.transform.SetParent(item.transform);
            // Wide has two material slots and Narrow one; Init runs only after the child renderers
            // are in place and specialMaterial is set.
            wide.sharedMaterials = new[] { new Material(), new Material() };
            var narrow = new GameObject("Narrow").AddComponent<MeshRenderer>();
            narrow.transform.SetParent(item.transform);
            narrow.sharedMaterial = new Material();
            var locked = item.AddComponent<SetLockedItemMaterial>();
            locked.specialMaterial = new Material { name = "Locked" };
            locked.Init();
            var special = item.AddComponent<SetMaterial>();
            special.specialMaterial = new Material { name = "Special" };
            special.Init();

            locked.SetLockedMaterial(true);
            Assert.Equal(new[] { "Locked", "Locked" }, wide.sharedMaterials.Select(m => m.name));
            Assert.Equal(new[] { "Locked" }, narrow.sharedMaterials.Select(m => m.name));
            // Setting the special material after the locked one replaces it in every slot.
            special.SetSpecialMaterial(true);
            Assert.Equal(new[] { "Special", "Special" }, wide.sharedMaterials.Select(m => m.name));
            Assert.Equal(new[] { "Special" }, narrow.sharedMaterials.Select(m => m.name));
        }

        // It wanders noTargetTime (3 s; held in place here), chases the nearest smaller hole for
        // up to 3 s, then picks the other, though an item it saw has gone back to its pool.
        [Fact]
        public void EnemyControllerChasesTheSmallerHolesInItsRange()
        {
            Load();
            // The hunter at (100, 0, -100) reaches level 3 with 20 and 30 experience; the preys
            // lie 6 units east and 8 units west, and the disabled item 4 units north.
            var hunter = LevelWorld.Enemy("Hunter", new Vector3(100f, 0f, -100f));
            EngineHost.Frame();
            hunter.ExpUp(20);
            hunter.ExpUp(30);
            float speed = hunter.moveSpeed;
            // Speed 0 holds it in place for 2.8 s of wandering; then its speed comes back, and 7 s
            // must be enough to eat both preys.
            hunter.moveSpeed = 0f;
            var preys = new[] { LevelWorld.Robot("Prey1", new Vector3(106f, 0f, -100f)), LevelWorld.Robot("Prey2", new Vector3(92f, 0f, -100f)) };
            var gone = LevelWorld.Item<UnrevivableItemInfo>("Gone", new Vector3(100f, 0f, -96f), 1, 5, null);
            EngineHost.Frame();
            foreach (var prey in preys)
                prey.enabled = false;
            gone.gameObject.SetActive(false);
            EngineHost.Wait(2.8f);
            hunter.moveSpeed = speed;
            EngineHost.Wait(7f);

            Assert.All(preys, prey => Assert.True(prey.IsDead));
        }

        [Fact]
        public void HardRobotKeepsChasingTheTargetItLocked()
        {
            Load();
            var robot = LevelWorld.Robot("Hunter", new Vector3(100f, 0f, 100f));
            // With attackWeight 0 and bait 10 units straight ahead, after 1 s it must be more than
            // 4.5 units along z with x still 100 to three decimals, so it went straight for the
            // bait.
            robot.attackWeight = 0f;
            LevelWorld.Item<UnrevivableItemInfo>("Bait", new Vector3(100f, 0f, 110f), 1, 5, null);
            EngineHost.Frames(2);
            EngineHost.Wait(1f);

            Assert.True(robot.transform.position.z > 104.5f, robot.transform.position.ToString());
            Assert.Equal(100f, robot.transform.position.x, 3);
        }

        // Held in place until its lock on the bait (3 to 6 s) runs out, it then locks the smaller
        // hole nearby and chases it for its attack time (5 to 10 s from that lock).
        [Fact]
        public void HardRobotChasesASmallerHoleItLocked()
        {
            Load();
            var robot = LevelWorld.Robot("Hunter", new Vector3(100f, 0f, 100f));
            var prey = LevelWorld.Enemy("Prey", new Vector3(100f, 0f, 106f));
            // The robot gets 20 experience, one level above the disabled prey 6 units north; the
            // bait lies 10 units south.
            robot.attackWeight = 0f;
            LevelWorld.Item<UnrevivableItemInfo>("Bait", new Vector3(100f, 0f, 90f), 1, 5, null);
            EngineHost.Frame();
            prey.enabled = false;
            robot.ExpUp(20);
            float speed = robot.moveSpeed;
            robot.moveSpeed = 0f;
            // 6.1 s outlasts the longest bait lock of 6 s, and with its speed restored 1.5 s are
            // given to reach and eat the prey.
            EngineHost.Wait(6.1f);
            robot.moveSpeed = speed;
            EngineHost.Wait(1.5f);

            Assert.True(prey.IsDead);
        }

        [Fact]
        public void HardRobotFleesFromABiggerHoleAndStaysInTheMap()
        {
            Load();
            // The player is placed about 5.7 units from the runner at (64, 0, 64), and after 2 s
            // the runner must be more than 8 units off. The edger aims at bait at (150, 0, -150)
            // but must end exactly at (142, 0, -142).
            var runner = LevelWorld.Robot("Runner", new Vector3(60f, 0f, 60f));
            var edger = LevelWorld.Robot("Edger", new Vector3(140f, 0f, -140f));
            runner.attackWeight = edger.attackWeight = 0f;
            LevelWorld.Item<UnrevivableItemInfo>("Bait", new Vector3(66f, 0f, 66f), 1, 5, null);
            LevelWorld.Item<UnrevivableItemInfo>("Bait", new Vector3(150f, 0f, -150f), 1, 5, null);
            player.transform.position = new Vector3(64f, 0f, 64f);
            EngineHost.Wait(2f);

            Assert.True(Vector3.Distance(runner.transform.position, player.transform.position) > 8f);
            Assert.Equal(142f, edger.transform.position.x, 3);
            Assert.Equal(-142f, edger.transform.position.z, 3);
        }

        // Level 1 needs 20 experience: the new level's scale sets the collider, not the old one's.
        [Fact]
        public void PlayerLevelUpSizesTheColliderFromTheNewLevel()
        {
            Load();
            // Level 2's row is read first; 19 experience is one short of the 20 level 1 needs, and
            // the last point lifts the hole to level 2 with nothing left over, so the bar is
            // empty.
            var next = GameDataSet.Instance.GetHoleData(2, LevelMode.Normal);
            player.ExpUp(19);
            Assert.Equal(1, Level(player));
            player.ExpUp(1);

            Assert.Equal(2, Level(player));
            // Hole size, collider radius and picture scale must all equal level 2's HoleScale, to
            // three decimals.
            Assert.Equal(next.HoleScale, player.HoleSize, 3);
            Assert.Equal(next.HoleScale, player.GetComponent<SphereCollider>().radius, 3);
            Assert.Equal(next.HoleScale, player.blackHolePic.transform.localScale.x, 3);
            Assert.Equal(0f, player.expImage.fillAmount, 3);
        }

        [Fact]
        public void TornadoGrowsByEatingWithTheNewLevelsSizeAndSpeedThenLeaves()
        {
            Load();
            var tornado = GameObject.FindObjectOfType<Tornado>();
            var next = GameDataSet.Instance.GetHoleData(3, LevelMode.Normal);
            Vector3 start = tornado.transform.position;
            // Feeding the tornado level 2's ExpData takes it from level 2 to 3, and level 3's
            // scale and speed take effect.
            tornado.ExpUp(GameDataSet.Instance.GetHoleData(2, LevelMode.Normal).ExpData);

            Assert.Equal(3, Level(tornado));
            Assert.Equal(next.HoleScale, tornado.HoleSize, 3);
            Assert.Equal(next.MoveSpeed, tornado.moveSpeed, 3);
            Assert.Equal(next.HoleScale, tornado.transform.localScale.x, 3);

            // With a lifeTime of 1 s and 1.2 s waited, the tornado is destroyed; a destroyed
            // object converts to false, which Assert.False checks.
            tornado.lifeTime = 1f;
            EngineHost.Wait(1.2f);
            Assert.False(tornado);
        }

        [Theory]
        [InlineData(LevelMode.Normal)]
        [InlineData(LevelMode.Solo)]
        public void SpawnManagersFillTheirUnitsAndWalkersFollowTheRoad(LevelMode mode)
        {
            // The round never starts, so no hole eats what is counted.
            GameLevelLoader.SceneLoadDone = false;
            Load(mode == LevelMode.Solo ? "SoloMode" : "City", false);
            // Both counts are taken fresh on each call, since the sets change as time passes.
            Func<int> standing = () => GameObject.FindObjectsOfType<StandingReviveItemInfo>().Length;
            Func<RevivableItemInfo[]> walkers = () => GameObject.FindObjectsOfType<RevivableItemInfo>();
            // Solo fills every unit once at the start; the other modes fill one unit per interval.
            Assert.Equal(mode == LevelMode.Solo ? 9 : 0, standing());
            Assert.Equal(mode == LevelMode.Solo ? 1 : 0, walkers().Length);
            // After 4 s both modes show 9 standing items; normal mode has 4 walkers, and solo
            // still has its 1.
            EngineHost.Wait(4f);
            Assert.Equal(9, standing());
            Assert.Equal(mode == LevelMode.Solo ? 1 : 4, walkers().Length);

            var walker = walkers()[0];
            Vector3 from = walker.transform.position;
            EngineHost.Wait(1f);
            Vector3 to = walker.transform.position;
            Assert.True(Vector3.Distance(from, to) > 1.5f);
            // Within 1 s a walker moves over 1.5 units and must stay on one of the road lines |x|
            // = 10, z = 25 or z = 45, each to within 0.1.
            Assert.True(Mathf.Abs(Mathf.Abs(to.x) - 10f) < 0.1f || Mathf.Abs(to.z - 25f) < 0.1f || Mathf.Abs(to.z - 45f) < 0.1f);

            // Kill deactivates the walker at once; 1 s later solo has no walker, since it fills
            // only at the start, while normal mode is back to 4.
            walker.Kill();
            Assert.False(walker.gameObject.activeSelf);
            EngineHost.Wait(1f);
            Assert.Equal(mode == LevelMode.Solo ? 0 : 4, walkers().Length);
        }

        [Fact]
        public void PoolTakeAndReturnKeepTheSpawnManagersValidPrefabs()
        {
            Load(start: false);
            // The crate, turned into a prefab, is the only prefab the manager offers, with up to 4
            // copies.
            var prefab = EngineHost.AsPrefab(LevelWorld.Item<StandingReviveItemInfo>("Crate", Vector3.zero, 1, 5, null).gameObject);
            var go = new GameObject("TestSpawner");
            var pool = go.AddComponent<ObjectPool>();
            var manager = go.AddComponent<ElementSpawnManager>();
            var unit = new GameObject("TestUnit").AddComponent<StandingItemRevive>();
            // Three positions at x 60, 63 and 66, z 60; maxCount 2 lets the unit fill two of them,
            // and timeInterval sets a 1 s refill wait.
            for (int i = 0; i < 3; i++)
            {
                var position = new GameObject("P" + i);
                position.transform.position = new Vector3(60f + 3f * i, 0f, 60f);
                position.transform.SetParent(unit.transform);
            }
            unit.GetPositions();
            unit.maxCount = 2;
            unit.timeInterval = 1f;
            pool.spawnManager = manager;
            manager.pool = pool;
            manager.soloMode = true;
            manager.prefabConfigs = new[] { new ElementSpawnManager.PrefabConfig { prefab = prefab, maxCount = 4 } };
            manager.spawnUnitsList = new List<BaseSpawnUnit> { unit };
            // A solo manager redirected to this one fills its unit from the same pool.
            var redirected = new GameObject("TestRedirected").AddComponent<ElementSpawnManager>();
            var other = new GameObject("TestUnit2").AddComponent<StandingItemRevive>();
            new GameObject("Q0").transform.SetParent(other.transform);
            new GameObject("Q1").transform.SetParent(other.transform);
            other.GetPositions();
            other.maxCount = 2;
            redirected.pool = pool;
            redirected.soloMode = true;
            redirected.redirectManager = manager;
            redirected.spawnUnitsList = new List<BaseSpawnUnit> { other };
            EngineHost.Frame();

            // Each unit took two copies for its first two positions; none is left to choose.
            Assert.Equal(new[] { true, true }, Field<bool[]>(other, "isTakenOver"));
            // 2 + 2 copies use up the prefab's maxCount of 4, so no prefab is left to offer.
            Assert.Null(manager.GetCurrentPrefab());
            // For each position, the crate standing exactly there, or null; the third position
            // stays empty because maxCount is 2.
            var infos = unit.revivePositions.Select(p => GameObject.FindObjectsOfType<StandingReviveItemInfo>().FirstOrDefault(i => i.transform.position == p.position && i.name.StartsWith("Crate"))).ToArray();
            Assert.NotNull(infos[0]);
            Assert.NotNull(infos[1]);
            Assert.Null(infos[2]);
            Assert.Same(pool, infos[0].Pool);

            // Killing one crate returns it to the pool, so the prefab can be taken again and
            // position 0 is free; after 1.1 s, past the 1 s interval, TrySpawnItem fills it and
            // uses the prefab up again.
            infos[0].Kill();
            Assert.Same(prefab, manager.GetCurrentPrefab());
            Assert.False(Field<bool[]>(unit, "isTakenOver")[0]);
            EngineHost.Wait(1.1f);
            Assert.True(unit.TrySpawnItem(prefab, pool, manager));
            Assert.True(Field<bool[]>(unit, "isTakenOver")[0]);
            Assert.Null(manager.GetCurrentPrefab());
        }

        [Fact]
        public void SceneSpawnRootFollowsTheSceneTypeAndAssetsMoveUnderTheLevel()
        {
            GlobalInfoManager.Instance.CurrentGameSceneType = SceneType.DefaultShipmap;
            Load(start: false);
            // CityAssets loads on top of the level; with the ship scene type none of its standing
            // items spawn, and its root must end under LevelItemManager.
            SceneManager.LoadScene("CityAssets", LoadSceneMode.Additive);
            EngineHost.Wait(3f);

            Assert.Empty(GameObject.FindObjectsOfType<StandingReviveItemInfo>());
            Assert.Same(LevelItemManager.Instance.transform, GameObject.FindObjectOfType<GameSceneRoot>().transform.parent);
        }

        [Fact]
        public void SoloProgressIsTheShareOfTheLevelsItemsEaten()
        {
            Load("SoloMode");
            var solo = GameObject.FindObjectOfType<SoloGameViewModel>();
            // Every ItemInfo in the scene counts toward the total, revivable ones included.
            int total = GameObject.FindObjectsOfType<ItemInfo>().Length;
            foreach (var item in GameObject.FindObjectsOfType<UnrevivableItemInfo>().Take(14))
                item.Kill();

            // Progress is the eaten share in whole percent, divided by 100: 14 of 40 items gives
            // 35, so 0.35; 14 of 30 gives 46.67, cut to 46, so 0.46. The values are compared to
            // four decimals.
            Assert.Equal((int)((float)14 / total * 100) * 0.01f, solo.Progress, 4);
        }
    }
}
