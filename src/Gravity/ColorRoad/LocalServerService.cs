/*
 * Keeps the player's data locally and answers client requests for it. Most public handlers check
 * their input, change the player, inventory or state record, write it through the database service
 * and push the new buffer to the client service, then raise a reply event with a result code. Init
 * must run first: it loads the database and game data tables, reads the three records, subscribes
 * to session login and logout, hooks the remote push events and starts in-app purchases. Shared
 * helpers turn total experience into a level, check and charge unlock costs, and grant default,
 * daily and timed items. Login switches the mode to Online and creates the message objects that
 * pushed server data fills, while logout only switches the mode back to Offline.
 */
using Gravity.Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// The single local IServerService, reached through Instance. The handlers expect Init to have
    /// filled the records and services, which stay null until then.
    /// </summary>
    public class LocalServerService : IServerService
    {
        /// <summary>
        /// Reported by Mode. It starts Offline and changes only in the session login and logout
        /// handlers, and each of those raises NetworkModeChanged.
        /// </summary>
        public enum NetworkMode
        {
            Offline = 0,
            Online = 1,
        }

        /// <summary>
        /// In a static field initializer GetCurrentMethod is the type's static constructor, so
        /// DeclaringType is LocalServerService.
        /// </summary>
        private static readonly ILogger logger = new UnityLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the one instance in a static field, which the Instance property returns.
        /// </summary>
        private class Nested
        {
            public static readonly LocalServerService instance = new LocalServerService();
        }

        // Network
        private NetworkMode networkMode = NetworkMode.Offline;
        private string ladderTournamentToken = null;
        public NetworkMode Mode
        {
            get { return networkMode; }
        }

        /// <summary>
        /// Raised after networkMode has already changed, so handlers can read Mode to get the new
        /// value.
        /// </summary>
        public event Action NetworkModeChanged;

        // Init
        private void InitIAP()
        {
            // Product data is registered before the manager's Init and the result callbacks are
            // hooked after it. This runs last in Init, after gameData has been initialized.
            var serviceProviderManager = ServiceProviderManager.Instance;
            // Products
            foreach (var item in gameData.productDataDictionary.Values)
            {
                serviceProviderManager.Products.AddProductData(item);
            }
            // IAP
            serviceProviderManager.Init();
            // Callbacks
            serviceProviderManager.PurchaseSucceeded += OnPurchaseSucceeded;
            serviceProviderManager.PurchaseFailed += OnPurchaseFailed;
            serviceProviderManager.RestoreProductItem += OnRestoreProductItem;
        }

        /// <summary>
        /// Each of the three purchase callbacks resolves the product ID to its item category and
        /// changes nothing else.
        /// </summary>
        private void OnRestoreProductItem(PurchaseArgs product)
        {
            var productData = gameData.GetProductData(product.productID);
            var category = productData.itemRef.category;
        }

        private void OnPurchaseFailed(PurchaseArgs product, string error)
        {
            var productData = gameData.GetProductData(product.productID);
            var category = productData.itemRef.category;
        }

        private void OnPurchaseSucceeded(PurchaseArgs product)
        {
            var productData = gameData.GetProductData(product.productID);
            var category = productData.itemRef.category;
        }

        /// <summary>
        /// This only starts a purchase; the outcome comes back later through the callbacks hooked
        /// in InitIAP.
        /// </summary>
        private void PurchaseProductItem(string productID)
        {
            var args = new PurchaseArgs();
            args.productID = productID;
            ServiceProviderManager.Instance.Purchase(args);
        }
        // Data
        private Player player;
        /// <summary>
        /// Together with player and state, loaded once in Init. Handlers change these in-memory
        /// copies, then the Save methods write them and the Sync methods push them.
        /// </summary>
        private Inventory inventory;
        private State state;

        // Runtime data
        private int startedStoryLevelID;
        private bool storyLevelStarted;
        private bool endlessLevelStarted;
        private LadderTournamentGroup lastLadderGroup;
        private DateTime startEndlessLevelTime;
        private TimeSpan endlessLevelElapseTime = TimeSpan.Zero;



        /// <summary>
        /// Clamps a currency amount to zero or more and warns on a negative one. For example, -5
        /// logs a warning and gives 0, so AddGold and SpendGold never move gold in the opposite
        /// direction.
        /// </summary>
        private int CheckCurrencyAmount(int amount)
        {
            if (amount < 0)
            {
                logger.Warn("Value is negative");
            }

            return Math.Max(amount, 0);
        }

        public void AddGold(int amount)
        {
            var value = CheckCurrencyAmount(amount);
            this.player.Gold += value;
        }

        public void SpendGold(int amount)
        {
            var value = CheckCurrencyAmount(amount);
            // No affordability check is made here; the unlock path tests CanAfford first.
            this.player.Gold -= value;
        }

        /// <summary>
        /// A CNY amount changes nothing locally, which matches CanAfford always accepting CNY. An
        /// unknown currency only logs an error.
        /// </summary>
        public void Spend(CurrencyType currency, int amount)
        {
            switch (currency)
            {
                case CurrencyType.Coin:
                    SpendGold(amount);
                    break;
                case CurrencyType.CNY:
                    //Donothing
                    break;
                default:
                    logger.Error("Invalid currency type {0}", currency);
                    break;
            }
        }

        /// <summary>
        /// Gold must be at least the price: 100 gold affords a price of 100 but not 101. An unknown
        /// currency logs an error and is refused.
        /// </summary>
        public bool CanAfford(CurrencyType currency, int price)
        {
            switch (currency)
            {
                case CurrencyType.Coin:
                    return this.player.Gold >= price;
                case CurrencyType.CNY:
                    return true;
                default:
                    logger.Error("Invalid currency type {0}", currency);
                    return false;
            }
        }

        /// <summary>
        /// 无尽模式结算
        /// </summary>
        public void GameOverSettlement(int rank)
        {
            // The rank selects a row of the endless-mode reward table. An unknown rank replies
            // InvalidID before anything changes.
            var rankRewardDic = gameData.gameRewardDataDictionary;
            GameRewardData gameReward = null;
            if (!rankRewardDic.TryGetValue(rank, out gameReward))
            {
                clientService.RaiseReplyGameOverSettlementEvent(SettlementResult.InvalidID);
                // error code
                return;
            }

            var playerLevelDataDic = gameData.playerLevelDataDictionary;
            PlayerLevelData playerLevelData = null;
            // The player's current level must have a row in the level table, otherwise the reply
            // is Faild and no reward is given.
            if (!playerLevelDataDic.TryGetValue(player.Level, out playerLevelData))
            {
                // error code
                clientService.RaiseReplyGameOverSettlementEvent(SettlementResult.Faild);
                return;
            }

            // Experience is kept as a running total, and the level and in-level experience are
            // rebuilt from it below rather than stepped up.
            player.TotalExp += gameReward.ExperienceReward;

            var calcLevel = player.TotalExp;
            var realLevel = 0;
            // Walks the level table in the dictionary's enumeration order, treating each row's
            // Experience as the cost of leaving that level. With rows 1:100 and 2:200 and a total
            // of 150, row 1 leaves 50 and row 2 stops the walk, giving level 2 with 50 experience.
            // A total past every row ends on the last key with the remainder, and an empty table
            // gives level 0.
            foreach (var levelData in playerLevelDataDic) {

                realLevel = levelData.Key;

                if (calcLevel < levelData.Value.Experience)
                    break;

                calcLevel -= levelData.Value.Experience;
            }

            player.Level = realLevel;
            player.CurrentLevelExp = calcLevel;
            player.Gold += gameReward.CurrencyReward;

            // Saving and pushing come before the reply, so the new player data reaches the client
            // ahead of the Success reply.
            SavePlayer();
            SyncPlayer();

            clientService.RaiseReplyGameOverSettlementEvent(SettlementResult.Success);
        }

        /// <summary>
        /// Unlike the endless settlement, this does not require a level-table row for the current
        /// level, and the reply echoes progressID.
        /// </summary>
        public void SoloGameOverSettlement(int progressID)
        {
            var soloRewardDataList = gameData.soloRewardDataList;
            SoloRewardData soloRewardData = null;
            // Linear search for the first row whose ItemID equals progressID. If nothing matches,
            // the reply is InvalidID and nothing changes.
            foreach (var data in soloRewardDataList)
            {
                if (data.ItemID == progressID)
                {
                    soloRewardData = data;
                    break;
                }
            }
            if (soloRewardData == null)
            {
                this.clientService.RaiseReplySoloGameOverSettlementEvent(SettlementResult.InvalidID, progressID);
                return;
            }
            {
                var playerLevelDataDic = gameData.playerLevelDataDictionary;

                player.TotalExp += soloRewardData.ExperienceReward;

                // Same level rebuild as in GameOverSettlement, from the new experience total.
                var calcLevel = player.TotalExp;
                var realLevel = 0;
                foreach (var levelData in playerLevelDataDic)
                {
                    realLevel = levelData.Key;
                    if (calcLevel < levelData.Value.Experience)
                        break;

                    calcLevel -= levelData.Value.Experience;
                }

                player.Level = realLevel;
                player.CurrentLevelExp = calcLevel;
                player.Gold += soloRewardData.CurrencyReward;

                SavePlayer();
                SyncPlayer();

                clientService.RaiseReplySoloGameOverSettlementEvent(SettlementResult.Success, progressID);
            }
        }

        public void BattleRoyaleStatistic(int rankID)
        {
            // Battle royale ranks use their own reward table, and the reply echoes rankID in both
            // outcomes.
            var rankRewardDic = gameData.royaleRewardDataDictionary;
            GameRewardData gameRewardData = null;
            if (!rankRewardDic.TryGetValue(rankID, out gameRewardData))
            {
                clientService.RaiseReplyBattleRoyaleStatisticEvent(SettlementResult.InvalidID, rankID);
                return;
            }

            var playerLevelDataDic = gameData.playerLevelDataDictionary;

            player.TotalExp += gameRewardData.ExperienceReward;

            // Same level rebuild as in the other settlements.
            var calcLevel = player.TotalExp;
            var realLevel = 0;
            foreach (var levelData in playerLevelDataDic)
            {
                realLevel = levelData.Key;
                if (calcLevel < levelData.Value.Experience)
                    break;

                calcLevel -= levelData.Value.Experience;
            }

            player.Level = realLevel;
            player.CurrentLevelExp = calcLevel;
            player.Gold += gameRewardData.CurrencyReward;

            SavePlayer();
            SyncPlayer();

            clientService.RaiseReplyBattleRoyaleStatisticEvent(SettlementResult.Success, rankID);
        }

        /// <summary>
        /// Permanent unlock. The ID must be non-empty and not yet in UnlockItems, and the item type
        /// picks the data table. VerifyUnlock checks the cost and sends its own failure reply, then
        /// SpendUnlockCost charges it and adds the item. Every early return leaves the records
        /// unchanged and unsaved.
        /// </summary>
        public void UnlockItems(string itemID, ItemType itemType, int count)
        {
            if (string.IsNullOrEmpty(itemID))
            {
                this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                return;
            }

            //Check if already bought
            if (inventory.UnlockItems.ContainsKey(itemID))
            {
                this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.AlreadyBought);
                return;
            }

            switch (itemType)
            {
                case ItemType.Avatar:
                    {
                        // Avatars come from their own table; each other unlockable type below is
                        // looked up in the shared assets table by the same ID.
                        var avatarData = gameData.GetAvatarData(itemID);
                        if (avatarData == null)
                        {
                            this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                            return;
                        }

                        // A false result has already raised the failure reply, so the only step
                        // left is to return.
                        if (!VerifyUnlock(avatarData.UnlockItemID, avatarData.UnlockType))
                        {
                            return;
                        }

                        SpendUnlockCost(avatarData.UnlockItemID, avatarData.UnlockType, itemID);
                    }
                    break;
                case ItemType.SceneAssets:
                    {
                        var sceneAssetData = gameData.GetAssetsData(itemID);
                        if (sceneAssetData == null)
                        {
                            this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                            return;
                        }

                        if (!VerifyUnlock(sceneAssetData.UnlockItemID, sceneAssetData.UnlockType))
                        {
                            return;
                        }

                        SpendUnlockCost(sceneAssetData.UnlockItemID, sceneAssetData.UnlockType, itemID);
                    }
                    break;
                // Nothing unlocks a game scene here, so it is refused like an unknown type.
                case ItemType.GameScene:
                    this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemType);
                    return;
                case ItemType.Building:
                    {
                        var buildingData = gameData.GetAssetsData(itemID);
                        if (buildingData == null)
                        {
                            this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                            return;
                        }

                        if (!VerifyUnlock(buildingData.UnlockItemID, buildingData.UnlockType))
                        {
                            return;
                        }

                        SpendUnlockCost(buildingData.UnlockItemID, buildingData.UnlockType, itemID);
                    }
                    break;
                case ItemType.Car:
                    {
                        var carData = gameData.GetAssetsData(itemID);
                        if (carData == null)
                        {
                            this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                            return;
                        }

                        if (!VerifyUnlock(carData.UnlockItemID, carData.UnlockType))
                        {
                            return;
                        }

                        SpendUnlockCost(carData.UnlockItemID, carData.UnlockType, itemID);
                    }
                    break;
                case ItemType.Equipment:
                    {
                        var equipmentData = gameData.GetAssetsData(itemID);
                        if (equipmentData == null)
                        {
                            this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                            return;
                        }

                        if (!VerifyUnlock(equipmentData.UnlockItemID, equipmentData.UnlockType))
                        {
                            return;
                        }

                        SpendUnlockCost(equipmentData.UnlockItemID, equipmentData.UnlockType, itemID);
                    }
                    break;
                case ItemType.Person:
                    {
                        var personData = gameData.GetAssetsData(itemID);
                        if (personData == null)
                        {
                            this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                            return;
                        }

                        if (!VerifyUnlock(personData.UnlockItemID, personData.UnlockType))
                        {
                            return;
                        }

                        SpendUnlockCost(personData.UnlockItemID, personData.UnlockType, itemID);
                    }
                    break;
                default:
                    this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemType);
                    return;
            }

            // Reached only after a successful charge. The records are saved, then pushed, and then
            // Success is replied.
            SavePlayer();
            SaveInventory();
            SyncPlayer();
            SyncInventory();
                        
            this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.Success);
        }

        /// <summary>
        /// An avatar can be selected if a timed item refers to it and is not OverTime, or if the
        /// avatar is permanently unlocked.
        /// </summary>
        public void SelectPlayerAvatar(string itemID)
        {
            if (string.IsNullOrEmpty(itemID))
            {
                this.clientService.RaiseReplySelectPlayerAvatarEvent(SelectionResult.InvalidID);
                return;
            }
            var avatarData = gameData.GetAvatarData(itemID);
            if (avatarData == null)
            {
                this.clientService.RaiseReplySelectPlayerAvatarEvent(SelectionResult.InvalidID);
                return;
            }

            var find = false;
            // OverTime is set only by VerifyTermlyData. A timed avatar whose time has passed still
            // counts until BeginGame or RefreshTermlyState runs.
            foreach (var item in inventory.TermlyItems)
            {
                if (item.Value.RefID == itemID)
                {
                    if(item.Value.State != TermlyState.OverTime)
                    {
                        find = true;
                    }
                }
            }
            if(find == false)
            {
                if (inventory.UnlockItems.ContainsKey(itemID))
                {
                    find = true;
                }
            }
            if (find == false)
            {
                this.clientService.RaiseReplySelectPlayerAvatarEvent(SelectionResult.InvalidID);
                return;
            }

            player.CurrentAvatar = itemID;
            SavePlayer();
            SyncPlayer();
            this.clientService.RaiseReplySelectPlayerAvatarEvent(SelectionResult.Success);
        }

        public void ClaimDailyReward()
        {
            var now = TimeUtility.Now();
            // One claim per calendar day, as TimeUtility counts days. The day to claim is one past
            // SignInDays.
            if (TimeUtility.IsSameDay(player.LastSignInTime, now))
            {
                this.clientService.RaiseReplyClaimDailyRewardEvent(DailyRewardResult.AlreadyClaimed, null);
                return;
            }

            var day = player.SignInDays + 1;

            // The highest key in the daily table ends the sign-in run. With days 1 to 7 and
            // SignInDays at 7, day 8 is past it and the reply reuses AlreadyClaimed.
            var maxDay = 0;

            foreach (var d in gameData.dailyRewardDictionary)
            {
                if (d.Key > maxDay)
                {
                    maxDay = d.Key;
                }
            }

            if (day > maxDay)
            {
                this.clientService.RaiseReplyClaimDailyRewardEvent(DailyRewardResult.AlreadyClaimed, null);
                return;
            }

            // Snapshot used to undo gold when an avatar reward turns out to be owned already.
            var originGold = player.Gold;

            var dailyData = gameData.GetDailyRewardData(day);
            if (dailyData == null)
            {
                this.clientService.RaiseReplyClaimDailyRewardEvent(DailyRewardResult.AlreadyClaimed, null);
                return;
            }

            foreach (var item in dailyData.Rewards)
            {
                // Only Currency and Avatar rewards act here. Other item types in the list are
                // passed over, though they still go out in the reply.
                switch (item.ItemType)
                {
                    case ItemType.Currency:
                        // Goes through AddGold, so a negative amount adds nothing.
                        this.AddGold(item.Amount);
                        break;
                    case ItemType.Avatar:
                        // Quits on an avatar the player already owns. Gold from Currency rewards
                        // listed earlier in the same day goes back to the snapshot, and the
                        // sign-in day is not advanced.
                        if (!inventory.UnlockItems.ContainsKey(item.ItemID))
                        {
                            var newUnlockItem = new UnlockItem
                            {
                                ItemID = item.ItemID,
                                IsNew = true,
                                IsUnlock = true,
                                UnlockRemainTimes = 0
                            };
                            inventory.UnlockItems.Add(item.ItemID, newUnlockItem);
                        }
                        else
                        {
                            //已经拥有物品,退出签到
                            player.Gold = originGold;
                            this.clientService.RaiseReplyClaimDailyRewardEvent(DailyRewardResult.AlreadyGainedAvatar, null);
                            return;
                        }
                        break;
                }
            }

            // The sign-in time and day are set only after the rewards are applied, so a refused
            // claim can be tried again.
            player.LastSignInTime = now;
            player.SignInDays = day;
            // The claimed day is also recorded in state, which is why all three records are saved
            // and pushed.
            state.AddDailyRewardItem(day, DailyRewardState.AlreadyClaimed);

            SaveState();
            SavePlayer();
            SaveInventory();
            SyncState();
            SyncPlayer();
            SyncInventory();
            this.clientService.RaiseReplyClaimDailyRewardEvent(DailyRewardResult.Success, new RewardReplyMessage { Rewards = dailyData.Rewards });
        }

        /// <summary>
        /// Grants a timed item. itemID keys both the timed reward table and TermlyItems, while the
        /// reward's ItemRef names the item it gives.
        /// </summary>
        public void ClaimTermlyReward(string itemID, ItemType itemType, int count)
        {
            if (string.IsNullOrEmpty(itemID))
            {
                this.clientService.RaiseReplyClaimTermlyRewardEvent(InventoryResult.InvalidItemID);
                return;
            }


            var termlyData = gameData.GetTermlyRewardData(itemID);
            if (termlyData == null)
            {
                this.clientService.RaiseReplyClaimTermlyRewardEvent(InventoryResult.InvalidItemID);
                return;
            }

            //Check if already bought
            if (inventory.UnlockItems.ContainsKey(termlyData.ItemRef.ItemID))
            {
                this.clientService.RaiseReplyClaimTermlyRewardEvent(InventoryResult.AlreadyBought);
                return;
            }

            var now = TimeUtility.Now();

            // One timed claim per day; this refusal reuses InvalidItemID.
            if (TimeUtility.IsSameDay(player.LastTermlyRewardTime, now))
            {
                this.clientService.RaiseReplyClaimTermlyRewardEvent(InventoryResult.InvalidItemID);
                return;
            }

            TermlyItem item;

            // The item runs out TermlyTime after this claim; a three-day term claimed now ends
            // three days from now.
            var termlyTime = now + termlyData.TermlyTime;
            // An existing entry is renewed from now and set OnTime whatever its old state. A new
            // entry starts as New.
            if (inventory.TermlyItems.TryGetValue(itemID, out item))
            {
                item.UnlockTime = termlyTime;
                item.State = TermlyState.OnTime;
            }
            else
            {
                item = new TermlyItem
                {
                    ItemID = itemID,
                    RefID = termlyData.ItemRef.ItemID,
                    State = TermlyState.New,
                    UnlockTime = termlyTime
                };
                inventory.TermlyItems.Add(itemID, item);
            }

            player.LastTermlyRewardTime = now;

            SaveInventory();
            SavePlayer();
            SyncInventory();
            SyncPlayer();
            this.clientService.RaiseReplyClaimTermlyRewardEvent(InventoryResult.Success);
        }

        /// <summary>
        /// Marks expired timed items OverTime, then saves and pushes the inventory even when
        /// nothing changed.
        /// </summary>
        public void RefreshTermlyState()
        {
            VerifyTermlyData();

            SaveInventory();
            SyncInventory();
        }

        /// <summary>
        /// Clears the first-game flag that BeginGame sets on the first start of a day. When the
        /// flag is already clear, nothing is written.
        /// </summary>
        public void RefreshDailyFirstGameState()
        {
            if (!player.DailyFirstGame) return;

            player.DailyFirstGame = false;

            SavePlayer();
            SyncPlayer();
        }

        /// <summary>
        /// Keeps a list of four virtual head indices in 0..199 on the player and replies with it.
        /// </summary>
        public void RandomVirtualHead()
        {
            {
                // Any index above 199 discards the whole list, which is then refilled from scratch
                // below.
                foreach (var index in player.VirtualHeadIcons.headIconsIndex)
                {
                    if(index > 199)
                    {
                        player.VirtualHeadIcons.headIconsIndex.Clear();
                        break;
                    }
                }
                var currentCount = player.VirtualHeadIcons.headIconsIndex.Count;
                // With exactly four entries the reply goes out at once, without saving.
                if (currentCount == 4)
                {
                    this.clientService.RaiseReplyRandomVirtualHeadEvent(InventoryResult.Success, player.VirtualHeadIcons);
                    return;
                }
                else if (currentCount > 4)
                {
                    // Removes count minus four entries starting at index 3. With six entries,
                    // indices 3 and 4 go, keeping 0, 1, 2 and the last one.
                    player.VirtualHeadIcons.headIconsIndex.RemoveRange(3, currentCount - 4);
                }
                else
                {
                    // The helper tops the saved list up to four, adding no head it already holds.
                    RandomVirtualIndex(4, 200, ref player.VirtualHeadIcons.headIconsIndex);
                }

                SavePlayer();
                SyncPlayer();

                this.clientService.RaiseReplyRandomVirtualHeadEvent(InventoryResult.Success, player.VirtualHeadIcons);
            }
        }

        /// <summary>
        /// For each day already signed in whose table row is of the Avatar type, re-grants avatar
        /// rewards missing from UnlockItems. With no days signed in it returns without saving.
        /// </summary>
        private void VerifyDailyReward()
        {
            if (player.SignInDays == 0)
                return;

            for (int i = 1; i <= player.SignInDays; i++)
            {
                var data = gameData.GetDailyRewardData(i);
                if (data == null)
                {
                    continue;
                }

                if (data.Type != DailyRewardType.Avatar)
                {
                    continue;
                }

                foreach (var item in data.Rewards)
                {
                    if (item.ItemType != ItemType.Avatar)
                    {
                        continue;
                    }

                    if (inventory.UnlockItems.ContainsKey(item.ItemID))
                    {
                        continue;
                    }
                    else
                    {
                        // Re-granted avatars leave IsNew at its default, while ClaimDailyReward
                        // sets it true.
                        var newUnlockItem = new UnlockItem
                        {
                            ItemID = item.ItemID,
                            IsUnlock = true,
                            UnlockRemainTimes = 0
                        };

                        inventory.UnlockItems.Add(item.ItemID, newUnlockItem);
                    }
                }
            }

            SaveInventory();
            SyncInventory();
        }

        /// <summary>
        /// Adds distinct random values below maxValue until the list holds count entries, drawing
        /// at most 100 times. A duplicate draw still uses up a try, so the list can end short. A
        /// list already at count or more is left alone.
        /// </summary>
        private void RandomVirtualIndex(int count, int maxValue, ref List<int> container)
        {
            if (count == 0)
            {
                return;
            }

            var loopLimit = 100;
            while (loopLimit>0)
            {
                loopLimit--;
                if (container.Count >= count)
                {
                    break;
                }

                // Unity's int Range excludes the upper bound, so values fall in 0..maxValue-1.
                var value = UnityEngine.Random.Range(0, maxValue);

                if (container.Contains(value))
                {
                    continue;
                }
                else
                {
                    container.Add(value);
                }
            }
        }

        /// <summary>
        /// Only moves items to OverTime once now is past UnlockTime. Only ClaimTermlyReward sets an
        /// item back to OnTime.
        /// </summary>
        private void VerifyTermlyData()
        {
            var now = TimeUtility.Now();

            foreach (var item in inventory.TermlyItems)
            {
                if (now > item.Value.UnlockTime)
                {
                    item.Value.State = TermlyState.OverTime;
                }
            }
        }

        /// <summary>
        /// Checks the cost without charging it. A Currency cost must exist and be affordable, an Ad
        /// cost must exist, and any other unlock type passes. Each failure raises its own
        /// UnlockItems reply before returning false.
        /// </summary>
        private bool VerifyUnlock(string unlockID, UnlockType unlockType)
        {
            switch (unlockType)
            {
                case UnlockType.Currency:
                    var data = gameData.GetCurrencyUnlockData(unlockID);
                    if (data == null)
                    {
                        this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                        return false;
                    }

                    if (!CanAfford(data.CurrencyType, data.count))
                    {
                        this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.NotEnoughGold);
                        return false;
                    }
                    break;
                case UnlockType.Ad:
                    var adData = gameData.GetAdUnlockData(unlockID);
                    if (adData == null)
                    {
                        this.clientService.RaiseReplyUnlockItemsEvent(InventoryResult.InvalidItemID);
                        return false;
                    }
                    break;
                default:
                    break;
            }
            return true;
        }

        /// <summary>
        /// Must follow a true VerifyUnlock for the same arguments, since it uses the looked-up cost
        /// data without checking it again. Currency charges the price and records one unlock; Ad
        /// records the ad data's times value as the count.
        /// </summary>
        private void SpendUnlockCost(string unlockID, UnlockType unlockType, string itemID)
        {
            switch (unlockType)
            {
                case UnlockType.Currency:
                    var data = gameData.GetCurrencyUnlockData(unlockID);
                    Spend(data.CurrencyType, data.count);
                    inventory.AddUnlockItem(itemID, 1);
                    break;
                case UnlockType.Ad:
                    {
                        var adData = gameData.GetAdUnlockData(unlockID);
                        inventory.AddUnlockItem(itemID, adData.times);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Grants each avatar and asset whose unlock type is None and which is not in UnlockItems
        /// yet, marked not new, so free items show as owned without a claim. BeginGame runs this
        /// every session, which picks up free items newly added to the tables.
        /// </summary>
        private void VerifyDefaultUnlockItemToInventory()
        {
            //头像
            var avatarData = gameData.avatarDataDictionary;
            foreach (var item in avatarData)
            {
                if (item.Value.UnlockType != UnlockType.None)
                {
                    continue;
                }
                if (inventory.UnlockItems.ContainsKey(item.Key))
                {
                    continue;
                }

                var unlockItem = new UnlockItem
                {
                    ItemID = item.Value.ItemID,
                    IsNew = false,
                    IsUnlock = true,
                    UnlockRemainTimes = 0
                };
                inventory.UnlockItems.Add(item.Value.ItemID, unlockItem);
            }

            //scenes
            var assetData = gameData.assetsDataDictionary;
            foreach (var item in assetData)
            {
                if (item.Value.UnlockType != UnlockType.None)
                {
                    continue;
                }
                if (inventory.UnlockItems.ContainsKey(item.Key))
                {
                    continue;
                }

                var unlockItem = new UnlockItem
                {
                    ItemID = item.Value.ItemID,
                    IsNew = false,
                    IsUnlock = true,
                    UnlockRemainTimes = 0
                };
                inventory.UnlockItems.Add(item.Value.ItemID, unlockItem);
            }
        }

        // Runtime Data
        private GameStateMessage gameStateMessage;
        /// <summary>
        /// Both messages are created at each login and set to null by ClearRemote. Null means there
        /// is nothing for server pushes to fill.
        /// </summary>
        private AccountMessage accountMessage;

        // Service
        internal ClientService clientService;
        internal IServerNetworkService remoteServerService;
        /// <summary>
        /// Created fresh in Init and dropped in Shutdown; ClaimNormalReward posts KPI events to it.
        /// </summary>
        internal ObjectiveManager objectiveManager;

        private TimeService timeService;
        private DatabaseService database;
        private GameDataSet gameData;

        /// <summary>
        /// Seeded in Init from Utility.GenerateRandomInt32. The virtual head draws use
        /// UnityEngine.Random instead.
        /// </summary>
        private Random random;

        // Network
        private void InitRemote()
        {
            var remoteService = ClientNetworkService.Instance;
            // The pushed data goes into the messages LoggedIn creates. The same lambda gives equal
            // delegates on this instance, so removing first keeps a second Init from adding twice.
            Action<Lidgren.Network.NetBuffer> pushAccountData = buffer => { if (accountMessage != null) accountMessage.Deserialize(buffer); };
            Action<Lidgren.Network.NetBuffer> pushGameStateData = buffer => { if (gameStateMessage != null) gameStateMessage.Deserialize(buffer); };
            remoteService.PushAccountDataEvent -= pushAccountData;
            remoteService.PushAccountDataEvent += pushAccountData;
            remoteService.PushGameStateDataEvent -= pushGameStateData;
            remoteService.PushGameStateDataEvent += pushGameStateData;
        }

        private void ClearRemote()
        {
            var remoteService = ClientNetworkService.Instance;
            // Without messages the pushes stop here.
            accountMessage = null;
            gameStateMessage = null;
        }

        /// <summary>
        /// Values above 1 are capped, so 3 becomes 1, while 0 and negative values are stored as
        /// given. The state is saved but not pushed, and the reply carries the stored value.
        /// </summary>
        public void SetTutorialState(int tutorialState)
        {
            if (tutorialState > 1)
            {
                tutorialState = 1;
            }
            state.TutorialState = tutorialState;
            SaveState();
            clientService.RaiseReplySetTutorialStateEvent(MissionResult.Success, state.TutorialState);
        }

        public void GetTutorialState()
        {
            clientService.RaiseReplyGetTutorialStateEvent(state.TutorialState);
        }

        /// <summary>
        /// Stored as given and saved but not pushed; the reply echoes the stored flag.
        /// </summary>
        public void SetTutorialFlag(uint flag)
        {
            state.TutorialFlag = flag;
            SaveState();
            clientService.RaiseReplySetTutorialFlagEvent(MissionResult.Success, state.TutorialFlag);
        }

        public void GetTutorialFlag()
        {
            clientService.RaiseReplyGetTutorialFlagEvent(state.TutorialFlag);
        }

        public GameStateMessage GameStateMessage
        {
            get { return gameStateMessage; }
        }

        public AccountMessage AccountMessage
        {
            get { return accountMessage; }
        }

        /// <summary>
        /// Raised at each login right after new message objects replace the old ones, before the
        /// server data requests go out.
        /// </summary>
        public event Action MessageCreated;

        // Server service
        #region ServerService
        public static LocalServerService Instance
        {
            get { return Nested.instance; }
        }

        /// <summary>
        /// The order matters. The database loads before the three records are read from it, the
        /// game data is initialized before InitIAP reads its product table, and the client service
        /// is set before any handler can reply.
        /// </summary>
        public void Init()
        {
            int seed = Utility.GenerateRandomInt32();
            random = new Random(seed);

            this.objectiveManager = new ObjectiveManager();
            this.clientService = ClientService.Instance;

            this.database = DatabaseService.Instance;
            this.database.Load();
            this.gameData = GameDataSet.Instance;
            this.gameData.Init();
            GameDataSet.Instance.Init();
            this.timeService = TimeService.Instance;

            // Try load cache data
            player = database.FindPlayer();
            inventory = database.FindInventory();
            state = database.FindState();

            // Login and logout later switch the network mode; Shutdown removes these two handlers.
            ConnectionController.Instance.SessionController.LoggedIn += SessionController_LoggedIn;
            ConnectionController.Instance.SessionController.LoggedOut += SessionController_LoggedOut;
            InitRemote();
            InitIAP();
        }

        /// <summary>
        /// Undoes Init's session subscriptions and clears the messages. gameData and
        /// objectiveManager become null, so Init must run again before any handler that uses them.
        /// </summary>
        public void Shutdown()
        {
            var controller = ConnectionController.Instance;
            if (controller != null && controller.SessionController != null)
            {
                ConnectionController.Instance.SessionController.LoggedIn -= SessionController_LoggedIn;
                ConnectionController.Instance.SessionController.LoggedOut -= SessionController_LoggedOut;
            }
            ClearRemote();
            this.objectiveManager = null;
            this.gameData = null;
            this.database.Shutdown();
        }

        private void SessionController_LoggedIn()
        {
            // The new messages are in place before the data requests below, so the pushes hooked
            // in InitRemote have somewhere to land.
            this.gameStateMessage = new GameStateMessage();
            this.accountMessage = new AccountMessage();

            if (MessageCreated != null)
            {
                MessageCreated();
            }

            ClientNetworkService.Instance.ServerService.GetGameStateData();
            ClientNetworkService.Instance.ServerService.GetAccountData();
            ClientNetworkService.Instance.ServerService.GetMailboxData();
            ClientNetworkService.Instance.ServerService.GetSocialData();
            ClientNetworkService.Instance.ServerService.GetPopup();
            // The mode turns Online only after all the requests are sent.
            networkMode = NetworkMode.Online;
            if (NetworkModeChanged != null)
            {
                NetworkModeChanged();
            }
        }

        private void SessionController_LoggedOut()
        {
            // Logout keeps the message objects; only the mode changes.
            networkMode = NetworkMode.Offline;
            if (NetworkModeChanged != null)
            {
                NetworkModeChanged();
            }
        }

        /// <summary>
        /// Prepares the records for a play session. It sets a default flag name, sets the daily
        /// first-game flag, restores daily avatars, expires timed items and grants free items, then
        /// saves and pushes all three records.
        /// </summary>
        public void BeginGame()
        {
            var now = TimeUtility.Now();

            if (player.FlagName == null)
            {
                player.FlagName = "ICON_qizi_1";
            }

            // The first-game check reads the player's LastStartGameTime before the line below
            // overwrites it.
            if (!TimeUtility.IsSameDay(player.LastStartGameTime, now))
            {
                player.DailyFirstGame = true;
            }
            player.LastStartGameTime = now;
            VerifyDailyReward();
            VerifyTermlyData();
            VerifyDefaultUnlockItemToInventory();

            SavePlayer();
            SaveState();
            SaveInventory();

            SyncPlayer();
            SyncState();
            SyncInventory();
        }

        public void EndGame()
        {
            // Writes the three records to the database without pushing them to the client.
            SavePlayer();
            SaveInventory();
            SaveState();
        }

        private void DailyReset()
        {
        }

        public void SyncPlayer()
        {
            // Each Sync method pushes a record's serialized buffer through the client service;
            // each Save method hands the record to the database's Update.
            clientService.RaisePushPlayerDataEvent(player.GetMessageBuffer());
        }

        public void SyncInventory()
        {
            clientService.RaisePushInventoryDataEvent(inventory.GetMessageBuffer());
        }

        public void SyncState()
        {
            clientService.RaisePushStateDataEvent(state.GetMessageBuffer());
        }

        public void SavePlayer()
        {
            database.Update(player);
        }

        public void SaveInventory()
        {
            database.Update(inventory);
        }

        public void SaveState()
        {
            database.Update(state);
        }

        public void CreateAccount(string username, string password)
        {
            // Account calls are answered locally with Success and an empty string, whatever the
            // arguments.
            this.clientService.RaiseReplyCreateAccountEvent(AccountResult.Success, string.Empty);
        }

        public void Login(string username, string password)
        {
            this.clientService.RaiseReplyLoginEvent(LoginResult.Success, string.Empty);
        }

        public void Logout()
        {
            this.clientService.RaiseReplyLogoutEvent(LoginResult.Success);
        }

        public void SetUsername(string username)
        {
            // A null or empty name is refused; any other string is saved and pushed.
            if (string.IsNullOrEmpty(username))
            {
                this.clientService.RaiseReplySetUsernameEvent(AccountResult.InvalidUsername);
                return;
            }
            player.Username = username;
            SavePlayer();
            SyncPlayer();
            this.clientService.RaiseReplySetUsernameEvent(AccountResult.Success);
        }

        public void GetPlayerData()
        {
            // The data requests only push the current record and raise no separate reply.
            SyncPlayer();
        }

        public void GetInventoryData()
        {
            SyncInventory();
        }

        public void GetStateData()
        {
            SyncState();
        }

        public void ClaimNormalReward(int count)
        {
            // Allows one claim per five minutes since LastRewardTime. A claim three minutes after
            // the last one replies InvalidPayment and changes nothing. A successful claim posts a
            // reward-video KPI event, adds count to gold and restarts the timer.
            var rewardInterval = new TimeSpan(0, 5, 0);
            if (TimeUtility.Now() - player.LastRewardTime < rewardInterval)
            {
                clientService.RaiseReplyClaimNormalRewardEvent(count, InventoryResult.InvalidPayment);
                return;
            }
            objectiveManager.PostEvent(KPIType.ViewRewardVideo, 1);
            this.player.Gold += count;
            player.LastRewardTime = TimeUtility.Now();
            SavePlayer();
            SyncPlayer();
            this.clientService.RaiseReplyClaimNormalRewardEvent(count, InventoryResult.Success);
        }

        public void ChangePlayerFlag(string flagName)
        {
            // The flag name is taken as given, with no check against any table.
            player.FlagName = flagName;
            SavePlayer();
            SyncPlayer();
            clientService.RaiseReplyChangePlayerFlagEvent(SelectionResult.Success, flagName);
        }
        #endregion
    }
}
