/*
 * Registers a builder with EngineHost for each level scene name. The three round scenes share
 * BuildRound, which differs only by LevelMode. Solo gets SoloGameViewModel and a 90 second round;
 * the other modes get BattleRoyaleViewModel and 120 seconds. BuildRound adds the round UI and
 * RoundTimer first and then hands the same mode to LevelWorld.Build for the world.
 */
using Gravity.ColorRoad;
using UnityEngine;

/// <summary>
/// The level scenes: the LevelLoader, the three modes' round scenes and the city's scene assets.
/// </summary>
public static class LevelScenes
{
    public static void Register()
    {
        EngineHost.RegisterScene("LevelLoader", BuildLoader);
        EngineHost.RegisterScene("City", () => BuildRound(LevelMode.Normal));
        EngineHost.RegisterScene("SoloMode", () => BuildRound(LevelMode.Solo));
        EngineHost.RegisterScene("BattleRoyale", () => BuildRound(LevelMode.BattleRoyale));
        EngineHost.RegisterScene("CityAssets", BuildCityAssets);
    }

    static void BuildLoader()
    {
        var loader = new GameObject("GameLevelLoader").AddComponent<GameLevelLoader>();
        // The loading panel is a child of the loader's own object.
        loader.loadingPanel = Child(loader.gameObject, "LoadingPanel");
        loader.tipsPictureCount = 4;
        loader.offset = 0.1f;
        loader.sceneActivation = true;
    }

    static void BuildRound(LevelMode mode)
    {
        var ui = new GameObject("GameUI");
        var uiCamera = Child(ui, "UICamera");
        uiCamera.AddComponent<Camera>();

        var menu = ui.AddComponent<GameMenuViewModel>();
        menu.uiCamera = uiCamera;
        menu.readyParticle = Child(ui, "ReadyParticle").AddComponent<ParticleSystem>();
        menu.deathParticle = Child(ui, "DeathParticle").AddComponent<ParticleSystem>();
        menu.alarmParticle = Child(ui, "AlarmParticle").AddComponent<ParticleSystem>();

        ui.AddComponent<ScoreViewModel>();
        ui.AddComponent<RewardGetter>();
        // The kill banner shows in every mode but Solo; only the royale's timer settles with it.
        var royale = mode != LevelMode.Solo ? ui.AddComponent<BattleRoyaleViewModel>() : null;
        var solo = mode == LevelMode.Solo ? ui.AddComponent<SoloGameViewModel>() : null;
        if (solo != null)
        {
            solo.progressDuration = 1f;
        }
        ui.AddComponent<InGameStartGameViewModel>();
        ui.AddComponent<VirtualFindPlayerViewModel>().findTime = 2f;
        UiKit.CreateMessageBoxManager("PauseMessageBox", "GameSettlementMenu", "SoloGameSettlementMenu",
            "RoyaleStatisticMenu", "InGameSelectPowerUpMessageBox", "InGameVirtualFindMessageBox");

        var timer = new GameObject("RoundTimer").AddComponent<RoundTimer>();
        // Solo rounds last 90 seconds; Normal and BattleRoyale rounds last 120.
        timer.oneRoundTime = mode == LevelMode.Solo ? 90f : 120f;
        timer.readyTime = 3f;
        timer.firstAlarmTime = 60f;
        timer.secondAlarmTime = 30f;
        timer.countDownTime = 10f;
        timer.lenghtOfAlarmTimeMenuShow = 3f;
        timer.alarmAnimator = Child(ui, "AlarmMenu").AddComponent<Animator>();
        timer.uiCamera = uiCamera;
        timer.soloGame = solo;
        timer.royaleGame = mode == LevelMode.BattleRoyale ? royale : null;

        // Runs last, adding the world objects after the round UI and timer exist.
        LevelWorld.Build(mode);
    }

    static void BuildCityAssets()
    {
        var root = new GameObject("CityAssets");
        root.AddComponent<GameSceneRoot>();
        Child(root, "Buildings");
        Child(root, "Ground");
    }

    /// <summary>
    /// SetParent keeps the world position here. Unlike LevelWorld's Child, this one leaves the new
    /// object at the world origin rather than at its parent.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
