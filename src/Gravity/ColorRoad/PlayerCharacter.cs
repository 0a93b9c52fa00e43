/*
 * Mirrors the player data the service pushes: Deserialize fills one PlayerMessage in place, and
 * the read-only properties pass its values through. The constructor makes the newest object the
 * static Instance, which stays null until GameDataManager's Init creates one and subscribes
 * Deserialize to PushPlayerDataEvent.
 */
using System;
using Lidgren.Network;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// The client's copy of the player data the game service pushes.
    /// </summary>
    public class PlayerCharacter
    {
        private static PlayerCharacter instance;

        public static PlayerCharacter Instance
        {
            get { return instance; }
        }

        private readonly PlayerMessage playerMsg = new PlayerMessage();

        public PlayerCharacter()
        {
            instance = this;
        }

        public PlayerMessage PlayerMsg
        {
            get { return playerMsg; }
        }

        public long Gold
        {
            get { return playerMsg.Gold; }
        }

        public int Level
        {
            get { return playerMsg.Level; }
        }

        public DateTime LastStartGameTime
        {
            get { return playerMsg.LastStartGameTime; }
        }

        public void Deserialize(NetBuffer buffer)
        {
            playerMsg.Deserialize(buffer);
        }
    }
}
