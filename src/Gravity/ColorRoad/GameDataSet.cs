/*
 * Loads each JSON table once through DataManager and keeps it either as a dictionary keyed by one
 * row field or as a list in file order. Init must run before any getter: until then every table
 * field is null and each lookup throws. Dictionary getters go through Find, while the list getters
 * use List.Find, which scans from the start and returns the first matching row.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// The game's data tables, built from what DataManager has loaded. Getters return null when
    /// nothing matches.
    /// </summary>
    public class GameDataSet
    {
        /// <summary>
        /// The nested class holds the single instance that Instance returns, so every caller shares
        /// the same tables.
        /// </summary>
        private class Nested
        {
            public static readonly GameDataSet instance = new GameDataSet();
        }

        public static GameDataSet Instance
        {
            get { return Nested.instance; }
        }

        public Dictionary<string, ProductData> productDataDictionary;
        public Dictionary<int, GameRewardData> gameRewardDataDictionary;
        public Dictionary<int, GameRewardData> royaleRewardDataDictionary;
        // In level order: the settlements walk it as a level ladder.
        public Dictionary<int, PlayerLevelData> playerLevelDataDictionary;
        public List<SoloRewardData> soloRewardDataList;
        public Dictionary<int, DailyRewardData> dailyRewardDictionary;
        public Dictionary<string, AvatarData> avatarDataDictionary;
        public Dictionary<string, AssetsData> assetsDataDictionary;
        public Dictionary<string, CurrencyUnlockData> currencyUnlockDataDictionary;
        private Dictionary<string, TermlyRewardData> termlyRewardDataDictionary;
        private Dictionary<string, AdUnlockData> adUnlockDataDictionary;
        private List<AdvertisementItem> advertisementItemList;
        private List<HoleItemData> holeItemDataList;

        /// <summary>
        /// Calling Init again builds new collections and assigns them, so a reference taken earlier
        /// keeps pointing at the old one.
        /// </summary>
        public void Init()
        {
            var dataManager = DataManager.Instance;
            // ToDictionary throws if two rows share a key, so each table's key column must be
            // unique; a throw stops Init part way and leaves the later tables null.
            productDataDictionary = dataManager.GetDataList<ProductData>("Tables/ProductData.json").ToDictionary(d => d.productID);
            gameRewardDataDictionary = dataManager.GetDataList<GameRewardData>("Tables/GameRewardData.json").ToDictionary(d => d.ItemID);
            royaleRewardDataDictionary = dataManager.GetDataList<GameRewardData>("Tables/RoyaleRewardData.json").ToDictionary(d => d.ItemID);
            // Rows are sorted by Level before they are inserted; a repeated Level still throws,
            // and a missing level simply has no entry.
            playerLevelDataDictionary = dataManager.GetDataList<PlayerLevelData>("Tables/PlayerLevelData.json").OrderBy(d => d.Level).ToDictionary(d => d.Level);
            soloRewardDataList = dataManager.GetDataList<SoloRewardData>("Tables/SoloRewardData.json");
            dailyRewardDictionary = dataManager.GetDataList<DailyRewardData>("Tables/DailyRewardData.json").ToDictionary(d => d.Day);
            avatarDataDictionary = dataManager.GetDataList<AvatarData>("Tables/AvatarData.json").ToDictionary(d => d.ItemID);
            assetsDataDictionary = dataManager.GetDataList<AssetsData>("Tables/AssetsData.json").ToDictionary(d => d.ItemID);
            currencyUnlockDataDictionary = dataManager.GetDataList<CurrencyUnlockData>("Tables/CurrencyUnlockData.json").ToDictionary(d => d.ItemID);
            termlyRewardDataDictionary = dataManager.GetDataList<TermlyRewardData>("Tables/TermlyRewardData.json").ToDictionary(d => d.ItemID);
            adUnlockDataDictionary = dataManager.GetDataList<AdUnlockData>("Tables/AdUnlockData.json").ToDictionary(d => d.ItemID);
            // Kept as lists because their lookups match on fields other than one unique key.
            advertisementItemList = dataManager.GetDataList<AdvertisementItem>("Tables/AdvertisementItem.json");
            holeItemDataList = dataManager.GetDataList<HoleItemData>("Tables/HoleItemData.json");
        }

        public ProductData GetProductData(string productID)
        {
            return Find(productDataDictionary, productID);
        }

        public AvatarData GetAvatarData(string itemID)
        {
            return Find(avatarDataDictionary, itemID);
        }

        public AssetsData GetAssetsData(string itemID)
        {
            return Find(assetsDataDictionary, itemID);
        }

        public DailyRewardData GetDailyRewardData(int day)
        {
            return Find(dailyRewardDictionary, day);
        }

        public TermlyRewardData GetTermlyRewardData(string itemID)
        {
            return Find(termlyRewardDataDictionary, itemID);
        }

        public CurrencyUnlockData GetCurrencyUnlockData(string itemID)
        {
            return Find(currencyUnlockDataDictionary, itemID);
        }

        public AdUnlockData GetAdUnlockData(string itemID)
        {
            return Find(adUnlockDataDictionary, itemID);
        }

        /// <summary>
        /// Returns the first row whose Category matches, or null when none does.
        /// </summary>
        public AdvertisementItem GetAdvertisementItemData(AdCategory category)
        {
            return advertisementItemList.Find(d => d.Category == category);
        }

        /// <summary>
        /// Null above the top level of the mode.
        /// </summary>
        public HoleItemData GetHoleData(int level, LevelMode mode)
        {
            // Level and mode must both match; if two rows share the pair, the first in file order
            // wins. Example: asking for level 3 in Solo when only Normal rows exist for level 3
            // returns null.
            return holeItemDataList.Find(d => d.Level == level && d.Mode == mode);
        }

        /// <summary>
        /// When the key is absent TryGetValue leaves value at its default, which is null under the
        /// class constraint; a null key throws instead.
        /// </summary>
        private static TValue Find<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key) where TValue : class
        {
            TValue value;
            dictionary.TryGetValue(key, out value);
            return value;
        }
    }
}
