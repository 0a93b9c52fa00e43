/*
 * Places in the game where an ad may be shown.
 */
namespace Gravity.ColorRoad
{
    public enum AdCategory
    {
        PauseGame,
        MainMenuBanner,
        BackGame,
        LevelFailure,
        LevelSuccess,
        StartGemePowerUp,
        Revive,
    }
}
