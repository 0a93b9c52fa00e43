/*
 * Round-trips server-side models through their client message types and checks several game
 * helpers. Each message test fills a Player, Inventory or State, passes its GetMessageBuffer to a
 * new client message's Deserialize, then changes the model and sends again, so later buffers hold
 * only what changed since the last send. Other tests post KPI events to missions through
 * ObjectiveManager, run jobs on a WorkerThread, generate unused keys, and walk dotted property
 * paths. Tests that touch engine-wide state call EngineHost.Reset first.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gravity;
using Gravity.ColorRoad;
using UnityEngine;
using Xunit;

namespace ColorRoad.Tests
{
    public class MessageTests
    {
        [Fact]
        public void PlayerMessageSendsOnlyTheFieldsChangedSinceTheLastSend()
        {
            // The first buffer from a new Player carries every field that was set, so the client
            // starts as a full copy.
            var player = new Player();
            // The kind is UTC so that the later Kind assertion checks the kind itself survives,
            // not only the ticks.
            var signIn = new DateTime(2026, 3, 1, 8, 30, 0, DateTimeKind.Utc);
            player.Username = "hole";
            // This value is larger than int.MaxValue, so Gold must travel as 64 bits to compare
            // equal.
            player.Gold = 1234567890123L;
            player.Level = 7;
            player.LastSignInTime = signIn;
            // The repeated 1 checks that list order and duplicates are both kept.
            player.VirtualHeadIcons = new VirtualHeadData { headIconsIndex = new List<int> { 3, 1, 4, 1 } };

            var client = new PlayerMessage();
            client.Deserialize(player.GetMessageBuffer());

            Assert.Equal("hole", client.Username);
            Assert.Equal(1234567890123L, client.Gold);
            Assert.Equal(7, client.Level);
            Assert.Equal(signIn, client.LastSignInTime);
            Assert.Equal(DateTimeKind.Utc, client.LastSignInTime.Kind);
            Assert.Equal(new[] { 3, 1, 4, 1 }, client.VirtualHeadIcons.headIconsIndex);

            // Only Gold changes: 1234567890123 - 100 = 1234567890023.
            player.Gold -= 100;
            var buffer = player.GetMessageBuffer();
            // The int mask and one long.
            Assert.Equal(4 + 8, buffer.LengthBytes);
            // The same client applies the delta in place, so Level and Username keep their values
            // from the first buffer.
            client.Deserialize(buffer);
            Assert.Equal(1234567890023L, client.Gold);
            Assert.Equal(7, client.Level);
            Assert.Equal("hole", client.Username);

            // Nothing changed: only the mask goes out.
            Assert.Equal(4, player.GetMessageBuffer().LengthBytes);
        }

        [Fact]
        public void InventoryDeltaCarriesAddedChangedAndRemovedItemsOnly()
        {
            var inventory = new Inventory();
            // The second argument comes back as UnlockRemainTimes on the client, as the car_1
            // assertion shows.
            inventory.AddUnlockItem("avatar_1", 1);
            inventory.AddUnlockItem("car_1", 3);
            var expiry = new DateTime(2026, 3, 8, 0, 0, 0, DateTimeKind.Local);
            // The termly item goes straight into the dictionary, not through a helper, and is
            // still expected in the first buffer. Its expiry is Local time.
            inventory.TermlyItems.Add("termly_1", new TermlyItem { ItemID = "termly_1", RefID = "avatar_9", State = TermlyState.New, UnlockTime = expiry });

            var client = new InventoryMessage();
            client.Deserialize(inventory.GetMessageBuffer());
            Assert.Equal(2, client.UnlockItems.Count);
            Assert.Equal(3, client.UnlockItems["car_1"].UnlockRemainTimes);
            Assert.True(client.UnlockItems["avatar_1"].IsUnlock);
            Assert.True(client.UnlockItems["avatar_1"].IsNew);
            Assert.Equal("avatar_9", client.TermlyItems["termly_1"].RefID);
            Assert.Equal(expiry, client.TermlyItems["termly_1"].UnlockTime);

            // One change of each kind follows: a field edit, a removal, an addition and a state
            // change.
            inventory.UnlockItems["avatar_1"].IsNew = false;
            inventory.UnlockItems.Remove("car_1");
            inventory.AddUnlockItem("avatar_2", 2);
            inventory.TermlyItems["termly_1"].State = TermlyState.OverTime;
            // The client gets only the delta, yet ends with car_1 gone and termly_1 still holding
            // the RefID from the first send.
            client.Deserialize(inventory.GetMessageBuffer());

            Assert.False(client.UnlockItems.ContainsKey("car_1"));
            Assert.False(client.UnlockItems["avatar_1"].IsNew);
            Assert.True(client.UnlockItems["avatar_1"].IsUnlock);
            Assert.Equal(2, client.UnlockItems["avatar_2"].UnlockRemainTimes);
            Assert.Equal(TermlyState.OverTime, client.TermlyItems["termly_1"].State);
            Assert.Equal("avatar_9", client.TermlyItems["termly_1"].RefID);

            // With nothing changed, each of the three dictionaries sends two zero counts.
            Assert.Equal(3 * 8, inventory.GetMessageBuffer().LengthBytes);
        }

        [Fact]
        public void StateDeltaUsesIntKeysAndUpdatesAClaimedDayInPlace()
        {
            var state = new State();
            state.AddDailyRewardItem(1, DailyRewardState.AlreadyClaimed);
            // State 0 is cast because the value only has to round-trip and differ from
            // AlreadyClaimed.
            state.AddDailyRewardItem(2, (DailyRewardState)0);

            var client = new StateMessage();
            client.Deserialize(state.GetMessageBuffer());
            Assert.Equal(2, client.DailyRewardItems[2].Day);
            Assert.Equal((DailyRewardState)0, client.DailyRewardItems[2].State);

            var day2 = client.DailyRewardItems[2];
            // Adding day 2 again updates the existing entry instead of adding a second one.
            state.AddDailyRewardItem(2, DailyRewardState.AlreadyClaimed);
            client.Deserialize(state.GetMessageBuffer());
            // The client updates the object it already holds, so references taken before the delta
            // see the new state.
            Assert.Same(day2, client.DailyRewardItems[2]);
            Assert.Equal(DailyRewardState.AlreadyClaimed, day2.State);
            Assert.Equal(DailyRewardState.AlreadyClaimed, client.DailyRewardItems[1].State);
        }

        [Fact]
        public void ObjectiveManagerTracksRewardVideoGoalsAndStages()
        {
            EngineHost.Reset();
            var manager = new ObjectiveManager();
            var missionItem = new MissionItem { MissionID = 1 };
            var mission = new Mission(missionItem, KPIType.ViewRewardVideo, KPIValueOperation.Add, KPICompleteFunction.GreaterEqual, 3);
            var stagedItem = new MissionItem { MissionID = 2 };
            // After two events of 1, the log shows that the first stage of this LevelMission is
            // complete.
            var staged = new LevelMission(stagedItem, KPIType.ViewRewardVideo, KPIValueOperation.Add, KPICompleteFunction.GreaterEqual, 4, 2);
            var log = new List<string>();
            mission.MissionCompleted += () => log.Add("mission");
            staged.CurrentLevelMissionCompleted += () => log.Add("stage");
            staged.MissionCompleted += () => log.Add("staged");
            manager.ObjectiveStateChanged += () => log.Add("changed");
            manager.AddObjective(mission);
            manager.AddObjective(staged);

            // Two events of 1: the plain mission is at 2 of 3 and stays silent. The staged mission
            // only raises its stage event, with no "changed" and no removal from the manager.
            manager.PostEvent(KPIType.ViewRewardVideo, 1);
            manager.PostEvent(KPIType.ViewRewardVideo, 1);
            Assert.Equal(new[] { "stage" }, log);
            Assert.Same(staged, manager.FindWithTag(stagedItem));

            // The next stage is opened by the caller.
            staged.State = MissionState.Process;
            // The caller reopens the mission for its next stage by setting State and the new
            // target.
            staged.CurrentTargetValue = 4;
            // The third event brings the plain mission to 3 >= 3. MissionCompleted fires before
            // the manager's ObjectiveStateChanged, the item is marked Completed and the mission is
            // no longer found.
            manager.PostEvent(KPIType.ViewRewardVideo, 1);
            Assert.Equal(new[] { "stage", "mission", "changed" }, log);
            Assert.Equal(MissionState.Completed, missionItem.State);
            Assert.Null(manager.FindWithTag(missionItem));

            // The fourth event brings the staged value to 4 >= 4. The stage event comes before
            // MissionCompleted and then "changed", and the mission leaves the manager.
            manager.PostEvent(KPIType.ViewRewardVideo, 1);
            Assert.Equal(new[] { "stage", "mission", "changed", "stage", "staged", "changed" }, log);
            Assert.Equal(4, stagedItem.CurrentValue);
            Assert.Null(manager.FindWithTag(stagedItem));
        }

        [Theory]
        [InlineData(KPIValueOperation.Add, KPICompleteFunction.Equal, 9, false)]
        [InlineData(KPIValueOperation.Add, KPICompleteFunction.Greater, 7, true)]
        [InlineData(KPIValueOperation.Overwrite, KPICompleteFunction.Equal, 3, true)]
        [InlineData(KPIValueOperation.Overwrite, KPICompleteFunction.NotEqual, 3, false)]
        [InlineData(KPIValueOperation.OverTop, KPICompleteFunction.GreaterEqual, 5, true)]
        [InlineData(KPIValueOperation.OverTop, KPICompleteFunction.Less, 5, false)]
        [InlineData(KPIValueOperation.Add, KPICompleteFunction.Never, 0, false)]
        [InlineData(KPIValueOperation.Add, KPICompleteFunction.Always, 99, true)]
        public void MissionFoldsValuesAndComparesWithItsTarget(KPIValueOperation operation, KPICompleteFunction function, int target, bool completed)
        {
            // Events 5 then 3: Add gives 8, Overwrite 3, OverTop 5.
            var mission = new Mission(new MissionItem(), KPIType.ViewRewardVideo, operation, function, target);
            mission.ReceiveEvent(KPIType.ViewRewardVideo, 5);
            mission.ReceiveEvent(KPIType.ViewRewardVideo, 3);
            // An event of another KPI type must be ignored. If it were folded in, Overwrite would
            // give 100 and the Overwrite/Equal row would fail.
            mission.ReceiveEvent((KPIType)(-1), 100);
            Assert.Equal(completed, mission.Completed);
        }

        [Fact]
        public void WorkerThreadRunsEachSignalledJobAndSurvivesAFailingOne()
        {
            EngineHost.Reset();
            var runs = 0;
            var done = new SemaphoreSlim(0);
            // The job counts the run and releases the semaphore before it throws, so the test sees
            // the failing first run as well.
            var worker = new WorkerThread(() =>
            {
                var run = Interlocked.Increment(ref runs);
                done.Release();
                if (run == 1)
                    throw new InvalidOperationException("first run fails");
            });
            worker.Start();

            worker.DoWork();
            Assert.True(done.Wait(5000));
            // A second run after a throwing first shows the thread's loop outlives the exception.
            worker.DoWork();
            Assert.True(done.Wait(5000));
            Assert.Equal(2, runs);

            // After Stop, a DoWork signal runs nothing, which the short 200 ms wait checks.
            worker.Stop();
            worker.DoWork();
            Assert.False(done.Wait(200));
        }

        /// <summary>
        /// Only ICollection&lt;int&gt;.Contains is reimplemented, so code that sees this list
        /// through that interface finds every key taken. The List&lt;int&gt; method of the same
        /// name is unchanged.
        /// </summary>
        private class FullKeys : List<int>, ICollection<int>
        {
            bool ICollection<int>.Contains(int item) { return true; }
        }

        [Fact]
        public void KeyGenerationGivesFreePositiveKeysAndGivesUpWhenAllAreTaken()
        {
            var keys = new HashSet<int>();
            for (int i = 0; i < 200; i++)
            {
                // Each key is checked against the growing set and an empty second collection.
                // HashSet.Add returning true shows no repeat across 200 calls.
                var key = NetworkObjectUtility.GenerateKey(keys, new List<int>());
                Assert.InRange(key, 1, int.MaxValue);
                Assert.True(keys.Add(key));
            }

            // A full collection in either argument position makes GenerateKey throw
            // ApplicationException instead of returning.
            Assert.Throws<ApplicationException>(() => NetworkObjectUtility.GenerateKey(new FullKeys()));
            Assert.Throws<ApplicationException>(() => NetworkObjectUtility.GenerateKey(new List<int>(), new FullKeys()));
        }

        private class Owner
        {
            public Inner Inner { get; set; }
        }

        private class Inner
        {
            public string Name { get; set; }
        }

        [Fact]
        public void DottedPropertyPathsWalkLiveObjectsAndDeclaredTypes()
        {
            var owner = new Owner { Inner = new Inner { Name = "a" } };
            // GetPropertyValue and SetPropertyValue step through each dotted segment on the live
            // objects. FindProperty walks declared property types and gives null for an unknown
            // name, where GetPropertyValue throws ArgumentException.
            Assert.Equal("a", Utility.GetPropertyValue(owner, "Inner.Name"));
            Assert.True(Utility.SetPropertyValue(owner, "Inner.Name", "b"));
            Assert.Equal("b", owner.Inner.Name);
            Assert.Equal(typeof(string), Utility.FindProperty(typeof(Owner), "Inner.Name").PropertyType);
            Assert.Null(Utility.FindProperty(typeof(Owner), "Inner.Missing"));
            Assert.Throws<ArgumentException>(() => Utility.GetPropertyValue(owner, "Inner.Missing"));

            // With a null link in the path, reading gives null and writing returns false rather
            // than throwing.
            owner.Inner = null;
            Assert.Null(Utility.GetPropertyValue(owner, "Inner.Name"));
            Assert.False(Utility.SetPropertyValue(owner, "Inner.Name", "c"));
        }
    }
}
