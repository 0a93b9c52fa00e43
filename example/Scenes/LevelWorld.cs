/*
 * Builds a playable level directly from code. The level manager comes first; then come the UI
 * helpers and the avatar prefabs, a walled 290 unit square, and the player hole. Solo skips the
 * enemy, robot and tornado holes. Next come the static items, followed by the spawner objects that
 * ElementSpawnManager and ObjectPool use to revive items. Every hole kind goes through Hole, and
 * every item through Item, so they share the same child objects and base values.
 */
using System.Collections.Generic;
using Gravity.ColorRoad;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level's world, built into a round scene with the values a designer would set: the level
/// manager, the player's hole, AI holes of both kinds, a tornado, standing, hanging and locked
/// items, the spawn managers with their pools and units, a road with walkers, and the map's walls.
/// The player starts at the origin facing +z, with a line of items ahead.
/// </summary>
public static class LevelWorld
{
    public const int FallingLayer = 9;

    public static void Build(LevelMode mode)
    {
        // Created first, so its Start sets up the holes before theirs runs.
        var manager = new GameObject("LevelItemManager").AddComponent<LevelItemManager>();
        manager.levelMode = mode;
        manager.tornadoStartLevel = 2;

        var ui = new GameObject("LevelUI");
        ui.AddComponent<FollowBlackHoleMenuViewModel>();
        // An existing ToastViewModel or GameAudioManager in the scene is reused, so a second one
        // is never added.
        if (Object.FindObjectOfType<ToastViewModel>() == null)
        {
            ui.AddComponent<ToastViewModel>();
        }
        ui.AddComponent<EnemyPositionMonitor>().viewRange = 30f;
        if (Object.FindObjectOfType<GameAudioManager>() == null)
        {
            // The in-game sounds the holes play.
            var audio = new GameObject("GameAudioManager");
            var sound = audio.AddComponent<GameAudioManager>();
            sound.currentUsage = AudioUsage.InGameAudio;
            sound.maxSfxVolume = 1f;
            Child(audio, "Upgrade").AddComponent<AudioSource>();
            Child(audio, "MonsterBorn1").AddComponent<AudioSource>();
        }

        // Registers one placeholder prefab per avatar under "BlackHoles/BlackHole/" plus its asset
        // name. This needs GameDataSet loaded first.
        foreach (var avatar in GameDataSet.Instance.avatarDataDictionary.Values)
        {
            EngineHost.RegisterResource("BlackHoles/BlackHole/" + avatar.InGameAssetName, EngineHost.AsPrefab(new GameObject(avatar.InGameAssetName)));
        }

        for (int i = 0; i < 4; i++)
        {
            var wall = new GameObject("Wall" + i);
            wall.layer = LayerMask.NameToLayer("Wall");
            // Walls 0 and 1 sit at x = -145 and 145, and walls 2 and 3 at z = -145 and 145. Each
            // is 2 thick and 300 long, so together they close the square.
            wall.transform.position = i < 2 ? new Vector3(i == 0 ? -145f : 145f, 0f, 0f) : new Vector3(0f, 0f, i == 2 ? -145f : 145f);
            wall.AddComponent<BoxCollider>().size = i < 2 ? new Vector3(2f, 4f, 300f) : new Vector3(300f, 4f, 2f);
        }

        var player = Hole<PlayerController>("Player", "Player", Vector3.zero);
        // The MainMenuCamera tag is what lets Camera.main find this camera.
        player.currentCamera.tag = "MainCamera";
        player.currentCamera.AddComponent<Camera>();

        if (mode != LevelMode.Solo)
        {
            Enemy("Enemy1", new Vector3(-25f, 0f, 20f));
            Enemy("Enemy2", new Vector3(25f, 0f, -20f));
            Robot("Robot1", new Vector3(25f, 0f, 25f));
            Robot("Robot2", new Vector3(-25f, 0f, -25f));
            // The tornado is itself a hole tagged Enemy and uses the same Hole setup.
            var tornado = Hole<Tornado>("Tornado", "Enemy", new Vector3(44f, 0f, 4f));
            tornado.moveDuration = new Vector2(2f, 5f);
            tornado.tornadoSpeed = 3f;
            tornado.lifeTime = 90f;
        }

        var items = new GameObject("Items").transform;
        for (int k = 1; k <= 15; k++)
        {
            // Cones stand at z = 3, 6, and so on up to 45. Cones 1 to 8 are level 1 with 5 exp;
            // cones 9 to 15, at z = 27 to 45, are level 2 with 10 exp.
            Item<UnrevivableItemInfo>("Cone" + k, new Vector3(0f, 0f, 3f * k), k <= 8 ? 1 : 2, k <= 8 ? 5 : 10, items);
        }
        for (int x = -40; x <= 40; x += 8)
        {
            for (int z = -40; z <= 40; z += 8)
            {
                // Skips the x = 0 column so boxes do not overlap the cone line. The grid has 11 z
                // values on each of 10 columns, giving 110 boxes.
                if (x != 0)
                {
                    // A box is level 2 when x + z is a multiple of 24. For example, x = 8, z = 16
                    // gives 24, and x = -40, z = 40 gives 0.
                    Item<UnrevivableItemInfo>("Box", new Vector3(x, 0f, z), (x + z) % 24 == 0 ? 2 : 1, 5, items);
                }
            }
        }

        var pole = Item<UnrevivableItemInfo>("Pole", new Vector3(0f, 0f, 49f), 1, 5, items);
        var sign = Item<UnrevivableItemInfo>("Sign", new Vector3(0f, 1f, 49.3f), 1, 5, items);
        // The sign hangs from the pole. Its kinematic, gravity-free Rigidbody holds it 1 unit up,
        // and pole.hangItem points back to it.
        sign.isHangUp = true;
        var body = sign.gameObject.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        // This assignment replaces the empty array that Item gave the pole.
        pole.hangItem = new[] { sign };

        var statue = Item<UnrevivableItemInfo>("Statue", new Vector3(0f, 0f, 52f), 1, 5, items);
        // The statue starts locked. Init is called after specialMaterial is set, so the Locked
        // material is already in place when it runs.
        statue.unlocked = false;
        var locked = statue.gameObject.AddComponent<SetLockedItemMaterial>();
        locked.specialMaterial = new Material { name = "Locked" };
        locked.Init();

        Spawning(mode);
    }

    public static T Hole<T>(string name, string tag, Vector3 position) where T : PlayerController
    {
        var go = new GameObject(name);
        go.tag = tag;
        go.transform.position = position;
        var collider = go.AddComponent<SphereCollider>();
        collider.radius = 1f;
        // The hole's own trigger sphere. For enemies it later becomes selfCollider.
        collider.isTrigger = true;

        var hole = go.AddComponent<T>();
        hole.targetTags = new[] { "Item", "Player", "Enemy" };
        hole.acceleration = 10f;
        hole.targetLayer = FallingLayer;
        hole.deadTime = 5f;
        hole.scoreTextShowTime = 1f;
        hole.blackHolePic = Child(go, "BlackHolePic");
        // The sensor is a child of blackHolePic, so it follows that object's transform.
        var sensor = Child(hole.blackHolePic, "Sensor");
        var sensorCollider = sensor.AddComponent<SphereCollider>();
        sensorCollider.radius = 1f;
        sensorCollider.isTrigger = true;
        hole.targetSensor = sensor.AddComponent<SensorController>();
        hole.pipe = Child(go, "Pipe").transform;
        hole.currentCamera = Child(go, "Camera");
        hole.uiCamera = Child(go, "UICamera");
        hole.expImage = Child(go, "ExpBar").AddComponent<Image>();
        hole.directionFlag = Child(go, "DirectionFlag");
        hole.levelUpEffect = Child(go, "LevelUpEffect").AddComponent<ParticleSystem>();
        hole.avatarObj = Child(go, "Avatar");
        hole.medalPivot = Child(go, "MedalPivot").transform;
        hole.scoreAnimator = Child(go, "ScoreText").AddComponent<Animator>();
        return hole;
    }

    public static EnemyController Enemy(string name, Vector3 position)
    {
        var enemy = Hole<EnemyController>(name, "Enemy", position);
        var go = enemy.gameObject;
        enemy.initTime = 3f;
        enemy.searchRangeRadius = 15f;
        var search = Child(go, "SearchRange");
        enemy.searchRange = search.AddComponent<SphereCollider>();
        // The searchRangeRadius field and the collider radius are both set to 15.
        enemy.searchRange.radius = 15f;
        enemy.searchRange.isTrigger = true;
        // The designer's trigger events: the search range feeds the AI, the eat sensor its item area.
        search.AddComponent<SensorController>().TriggerEnter += enemy.HandleTriggerEnterSearchArea;
        enemy.targetSensor.TriggerEnter += enemy.HanleTriggerEnterItemArea;
        enemy.targetSensor.TriggerExit += enemy.HanleTriggerExitItemArea;
        enemy.iconBg = new[] { Child(go, "IconBg1"), Child(go, "IconBg2") };
        enemy.iconStar = new[] { Child(go, "IconStar1"), Child(go, "IconStar2") };
        enemy.enemyNameText = Child(go, "Name").AddComponent<Text>();
        enemy.selfCollider = go.GetComponent<SphereCollider>();
        enemy.canvas = Child(go, "Canvas").AddComponent<Canvas>();
        return enemy;
    }

    public static HardRobot Robot(string name, Vector3 position)
    {
        var robot = Hole<HardRobot>(name, "Enemy", position);
        robot.targetLockRange = new Vector2(3f, 6f);
        robot.attackLockRange = new Vector2(1f, 2f);
        robot.lockPlayerRange = new Vector2(5f, 10f);
        robot.closeTargetWeight = 0.7f;
        robot.attackWeight = 0.5f;
        robot.holeAlertRange = 8f;
        return robot;
    }

    public static T Item<T>(string name, Vector3 position, int level, int exp, Transform parent) where T : ItemInfo
    {
        var go = new GameObject(name);
        // The "Item" tag matches one of the holes' targetTags.
        go.tag = "Item";
        go.transform.SetParent(parent);
        go.transform.position = position;
        go.AddComponent<SphereCollider>().radius = 0.5f;
        var item = go.AddComponent<T>();
        item.itemLevel = level;
        item.rewardExp = exp;
        go.AddComponent<AdsorbedItem>();
        Child(go, "Mesh").AddComponent<MeshRenderer>().sharedMaterial = new Material { name = name };
        var unrevivable = item as UnrevivableItemInfo;
        if (unrevivable != null)
        {
            // Gives every unrevivable item a non-null empty hangItem array; callers may replace it
            // afterwards.
            unrevivable.hangItem = new UnrevivableItemInfo[0];
        }
        return item;
    }

    static void Spawning(LevelMode mode)
    {
        var landRoot = new GameObject("LandSpawnRoot");
        var shipRoot = new GameObject("ShipSpawnRoot");
        // Both map types get a root, but only the land root gets spawn units.
        new GameObject("SceneSpawnManager").AddComponent<SceneSpawnManager>().sceneSpawnConfig = new[]
        {
            new SceneSpawnManager.SceneSpawnConfig { type = SceneType.DefaultLandMap, spawnManagerRoot = landRoot },
            new SceneSpawnManager.SceneSpawnConfig { type = SceneType.DefaultShipmap, spawnManagerRoot = shipRoot },
        };

        // Bench and kiosk are built at the origin with no parent and become prefabs through
        // Config.
        var bench = Item<StandingReviveItemInfo>("Bench", Vector3.zero, 1, 5, null).gameObject;
        var kiosk = Item<StandingReviveItemInfo>("Kiosk", Vector3.zero, 2, 10, null).gameObject;
        var standingUnits = new List<BaseSpawnUnit>();
        foreach (var center in new[] { new Vector3(-12f, 0f, 12f), new Vector3(12f, 0f, -12f), new Vector3(12f, 0f, 12f) })
        {
            var unit = Child(landRoot, "StandingUnit").AddComponent<StandingItemRevive>();
            unit.transform.position = center;
            unit.maxCount = 3;
            unit.timeInterval = 5f;
            for (int i = 0; i < 4; i++)
            {
                // Puts four positions on a 3 unit grid around each center. i = 0, 1, 2 and 3 give
                // the offsets (0,0), (3,0), (0,3) and (3,3).
                Child(unit.gameObject, "Position" + i).transform.position = center + new Vector3(i % 2 * 3f, 0f, i / 2 * 3f);
            }
            standingUnits.Add(unit);
        }
        // Allows up to 12 benches and 6 kiosks across the three units.
        Spawner(landRoot, "StandingSpawner", mode, standingUnits, Config(bench, 12), Config(kiosk, 6));

        var walker = Item<RevivableItemInfo>("Walker", Vector3.zero, 1, 5, null);
        walker.moveSpeed = 2f;
        walker.humanAnimator = Child(walker.gameObject, "Human").AddComponent<Animator>();
        walker.gameObject.AddComponent<Rigidbody>();
        var road = Child(landRoot, "Road").AddComponent<RoadSpawnUnit>();
        road.maxCount = 4;
        // Four road points form a rectangle from x = -10 to 10 and z = 25 to 45.
        foreach (var point in new[] { new Vector3(-10f, 0f, 25f), new Vector3(10f, 0f, 25f), new Vector3(10f, 0f, 45f), new Vector3(-10f, 0f, 45f) })
        {
            Child(road.gameObject, "RoadPoint").transform.position = point;
        }
        Spawner(landRoot, "WalkerSpawner", mode, new List<BaseSpawnUnit> { road }, Config(walker.gameObject, 6));
    }

    static ElementSpawnManager.PrefabConfig Config(GameObject prefab, int maxCount)
    {
        return new ElementSpawnManager.PrefabConfig { prefab = EngineHost.AsPrefab(prefab), maxCount = maxCount };
    }

    static void Spawner(GameObject root, string name, LevelMode mode, List<BaseSpawnUnit> units, params ElementSpawnManager.PrefabConfig[] configs)
    {
        var spawner = Child(root, name).AddComponent<ElementSpawnManager>();
        var pool = Child(root, name + "Pool").AddComponent<ObjectPool>();
        // The pool and the spawner each hold a reference to the other.
        pool.spawnManager = spawner;
        spawner.pool = pool;
        spawner.registerInterval = 0.2f;
        spawner.spawnInterval = 0.5f;
        spawner.prepareTime = 1f;
        spawner.stopSpawnTime = 600f;
        spawner.soloMode = mode == LevelMode.Solo;
        spawner.prefabConfigs = configs;
        spawner.spawnUnitsList = units;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // Passing false keeps the local position at zero, so each child sits at its parent's
        // position, such as a hole's camera at the hole.
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
