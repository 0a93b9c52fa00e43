/// <summary>
/// The data tables the Startup scene's DataPreloadTask lists: (path under Data/, row type name).
/// </summary>
public static class DataTables
{
    /// <summary>
    /// Each entry pairs a file path under Data/ with the full name of its row type.
    /// RoyaleRewardData.json reuses the GameRewardData row type, so two files load into one row
    /// type.
    /// </summary>
    public static readonly string[][] Items =
    {
        new[] { "Tables/ProductData.json", "Gravity.ColorRoad.ProductData" },
        new[] { "Tables/GameRewardData.json", "Gravity.ColorRoad.GameRewardData" },
        new[] { "Tables/RoyaleRewardData.json", "Gravity.ColorRoad.GameRewardData" },
        new[] { "Tables/PlayerLevelData.json", "Gravity.ColorRoad.PlayerLevelData" },
        new[] { "Tables/SoloRewardData.json", "Gravity.ColorRoad.SoloRewardData" },
        new[] { "Tables/DailyRewardData.json", "Gravity.ColorRoad.DailyRewardData" },
        new[] { "Tables/AvatarData.json", "Gravity.ColorRoad.AvatarData" },
        new[] { "Tables/AssetsData.json", "Gravity.ColorRoad.AssetsData" },
        new[] { "Tables/CurrencyUnlockData.json", "Gravity.ColorRoad.CurrencyUnlockData" },
        new[] { "Tables/AdUnlockData.json", "Gravity.ColorRoad.AdUnlockData" },
        new[] { "Tables/TermlyRewardData.json", "Gravity.ColorRoad.TermlyRewardData" },
        new[] { "Tables/AdvertisementItem.json", "Gravity.ColorRoad.AdvertisementItem" },
        new[] { "Tables/HoleItemData.json", "Gravity.ColorRoad.HoleItemData" },
    };
}
