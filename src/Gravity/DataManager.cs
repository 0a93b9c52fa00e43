using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Gravity
{
    /// <summary>
    /// Holds the preloaded data tables by path: a table with a row type as a List of that type, a
    /// table without one as its text.
    /// </summary>
    public class DataManager
    {
        private class Nested
        {
            public static readonly DataManager instance = new DataManager();
        }

        public static DataManager Instance
        {
            get { return Nested.instance; }
        }

        private readonly Dictionary<string, object> dataDictionary = new Dictionary<string, object>();

        public void PreLoad(string path, Type type, TextAsset asset)
        {
            if (type == null)
            {
                dataDictionary[path] = asset.text;
                return;
            }

            var listType = typeof(List<>).MakeGenericType(type);
            dataDictionary[path] = JsonConvert.DeserializeObject(asset.text, listType);
        }

        /// <summary>
        /// An empty list when the table was not loaded.
        /// </summary>
        public List<T> GetDataList<T>(string path)
        {
            object data;
            if (dataDictionary.TryGetValue(path, out data) && data is List<T>)
            {
                return (List<T>)data;
            }
            return new List<T>();
        }
    }
}
