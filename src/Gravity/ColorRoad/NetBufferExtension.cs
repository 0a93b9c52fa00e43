/*
 * Adds NetBuffer read and write helpers for the message types: a DateTime as the 64-bit value from
 * ToBinary, any object as one JSON string, and a delta format for dictionaries of IMessage values.
 * Each read helper must be called in the same order as its write counterpart, because the buffer
 * carries no field tags. The delta writer compares current against a lastSent dictionary and then
 * refreshes it, so one lastSent must be kept per receiver and passed in on every call.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Newtonsoft.Json;

namespace Gravity.ColorRoad
{
    public static class NetBufferExtension
    {
        public static void Write(this NetBuffer buffer, DateTime value)
        {
            // ToBinary keeps the DateTime's Kind, and FromBinary restores it.
            buffer.Write(value.ToBinary());
        }

        public static DateTime ReadDateTime(this NetBuffer buffer)
        {
            return DateTime.FromBinary(buffer.ReadInt64());
        }

        /// <summary>
        /// Objects travel as one JSON string.
        /// </summary>
        public static void WriteObject(this NetBuffer buffer, object value)
        {
            buffer.Write(JsonConvert.SerializeObject(value));
        }

        public static object ReadObject(this NetBuffer buffer, Type type)
        {
            return JsonConvert.DeserializeObject(buffer.ReadString(), type);
        }

        public static T ReadObject<T>(this NetBuffer buffer)
        {
            return (T)buffer.ReadObject(typeof(T));
        }

        /// <summary>
        /// Serialize on a MarkableObject-based message clears its dirty flags, so building this
        /// buffer uses up the marks.
        /// </summary>
        public static NetBuffer GetMessageBuffer(this IMessage message)
        {
            var buffer = new NetBuffer();
            message.Serialize(buffer);
            return buffer;
        }

        /// <summary>
        /// Writes the keys removed since lastSent, then each added, replaced or dirty entry with its
        /// serialized value, and makes lastSent a copy of current.
        /// </summary>
        public static void WriteMessageDictionaryDelta<TKey, TValue>(this NetBuffer buffer, IDictionary<TKey, TValue> current, IDictionary<TKey, TValue> lastSent) where TValue : IMessage
        {
            var removed = new List<TKey>();
            foreach (var pair in lastSent)
            {
                if (!current.ContainsKey(pair.Key))
                    removed.Add(pair.Key);
            }

            var changed = new List<KeyValuePair<TKey, TValue>>();
            foreach (var pair in current)
            {
                TValue sent;
                var markable = pair.Value as MarkableObject;
                // A pair counts as changed when its key is new, when its value is a different
                // instance, or when its MarkableObject has marked fields. Example: lastSent {1:A,
                // 2:B} and current {2:B2, 3:C}, with B2 a new object, give removed [1] and changed
                // [2, 3].
                if (!lastSent.TryGetValue(pair.Key, out sent) || !ReferenceEquals(sent, pair.Value) || (markable != null && markable.dirtyFlags != 0))
                    changed.Add(pair);
            }

            buffer.Write(removed.Count);
            foreach (var key in removed)
                WriteKey(buffer, key);

            buffer.Write(changed.Count);
            foreach (var pair in changed)
            {
                WriteKey(buffer, pair.Key);
                pair.Value.Serialize(buffer);
            }

            // lastSent now holds the same references as current, so the next call compares by
            // identity against these objects.
            lastSent.Clear();
            foreach (var pair in current)
                lastSent.Add(pair.Key, pair.Value);
        }

        public static void ReadMessageDictionaryDelta<TKey, TValue>(this NetBuffer buffer, IDictionary<TKey, TValue> dictionary) where TValue : IMessage, new()
        {
            int removedCount = buffer.ReadInt32();
            for (int i = 0; i < removedCount; i++)
                dictionary.Remove(ReadKey<TKey>(buffer));

            int changedCount = buffer.ReadInt32();
            for (int i = 0; i < changedCount; i++)
            {
                var key = ReadKey<TKey>(buffer);
                TValue value;
                // An existing value is updated in place, so fields missing from a flags-based
                // payload keep their values; a new key starts from new TValue().
                if (dictionary.TryGetValue(key, out value))
                {
                    value.Deserialize(buffer);
                }
                else
                {
                    value = new TValue();
                    value.Deserialize(buffer);
                    dictionary.Add(key, value);
                }
            }
        }

        // Keys are int or string.
        private static void WriteKey<TKey>(NetBuffer buffer, TKey key)
        {
            if (key is int)
                buffer.Write((int)(object)key);
            else
                buffer.Write((string)(object)key);
        }

        private static TKey ReadKey<TKey>(NetBuffer buffer)
        {
            if (typeof(TKey) == typeof(int))
                return (TKey)(object)buffer.ReadInt32();
            return (TKey)(object)buffer.ReadString();
        }
    }
}
