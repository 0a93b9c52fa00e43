using UnityEngine;

/// <summary>
/// The scenes in the build, each with the builder that creates its objects.
/// </summary>
public static class Scenes
{
    public static void RegisterAll()
    {
        EngineHost.RegisterScene("Startup", StartupScene.Build);
        EngineHost.RegisterScene("StartLogin", StartupScene.BuildStartLogin);
        EngineHost.RegisterScene("MainMenu", () =>
        {
            MainMenuScene.Build();
            MainMenuFeatures.Build();
        });
        LevelScenes.Register();
    }
}
