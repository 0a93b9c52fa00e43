namespace Gravity.ColorRoad
{
    /// <summary>
    /// The game state record the local service keeps and saves. The tutorial values are saved but
    /// not part of the message.
    /// </summary>
    public class State : StateMessage
    {
        public int TutorialState { get; set; }

        public uint TutorialFlag { get; set; }

        public void AddDailyRewardItem(int day, DailyRewardState state)
        {
            DailyRewardItem item;
            if (DailyRewardItems.TryGetValue(day, out item))
            {
                item.State = state;
                return;
            }

            DailyRewardItems.Add(day, new DailyRewardItem
            {
                Day = day,
                State = state
            });
        }
    }
}
