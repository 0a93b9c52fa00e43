using System.IO;
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace Gravity.ColorRoad
{
    /// <summary>
    /// Keeps the player, inventory and state in persistentDataPath as encrypted, HMAC-checked
    /// files, with Version.json beside them. A file that is missing or fails its check gives a
    /// fresh record.
    /// </summary>
    public class DatabaseService
    {
        private const string SaveVersion = "1.0.0";

        private class Nested
        {
            public static readonly DatabaseService instance = new DatabaseService();
        }

        public static DatabaseService Instance
        {
            get { return Nested.instance; }
        }

        private readonly StringEnumConverter enumConverter = new StringEnumConverter();
        private Player player;
        private Inventory inventory;
        private State state;

        /// <summary>
        /// True when a saved player was read back.
        /// </summary>
        public bool Load()
        {
            var versionPath = GetPath("Version.json");
            if (!File.Exists(versionPath))
            {
                SaveHelper.Save(new Version { saveVersion = SaveVersion }, versionPath, EncryptionService.Instance, enumConverter);
            }

            player = Load<Player>();
            inventory = Load<Inventory>();
            state = Load<State>();
            return player != null;
        }

        public Player FindPlayer()
        {
            if (player == null)
            {
                player = new Player { Level = 1 };
            }
            return player;
        }

        public Inventory FindInventory()
        {
            if (inventory == null)
            {
                inventory = new Inventory();
            }
            return inventory;
        }

        public State FindState()
        {
            if (state == null)
            {
                state = new State();
            }
            return state;
        }

        /// <summary>
        /// Saves a Player, Inventory or State to the file named after its type.
        /// </summary>
        public void Update(object data)
        {
            SaveHelper.Save(data, GetPath(data.GetType().Name + ".json"), EncryptionService.Instance, enumConverter);
        }

        public void Shutdown()
        {
            if (player != null)
                Update(player);
            if (inventory != null)
                Update(inventory);
            if (state != null)
                Update(state);
            player = null;
            inventory = null;
            state = null;
        }

        private T Load<T>() where T : class
        {
            var path = GetPath(typeof(T).Name + ".json");
            if (!File.Exists(path))
            {
                return null;
            }
            return SaveHelper.Load<T>(path, EncryptionService.Instance);
        }

        private static string GetPath(string fileName)
        {
            return string.Format("{0}/{1}", Application.persistentDataPath, fileName);
        }
    }
}
