using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lanrania {
    public static class Utilities {
        internal static BaseUnityPlugin plugin;
        internal static ConfigFile config;
        internal static ManualLogSource logSource;
        // Every ConfigVar's bind, run again on each Awake so that ConfigVars made before it land in the file.
        internal static readonly List<Action> configBinders = new List<Action>();
        static GameObject prefabHolder;

        public static bool resetConfigs;

        internal static string guid => plugin.Info.Metadata.GUID;

        public static void Awake(BaseUnityPlugin plugin) {
            Utilities.plugin = plugin;
            config = plugin.Config;
            logSource = BepInEx.Logging.Logger.CreateLogSource(plugin.Info.Metadata.Name);
            foreach(var bind in configBinders) {
                bind();
            }
        }

        /// <summary>
        /// The copy sits under an inactive holder, so it neither runs nor is hit, and instances made
        /// from it are active.
        /// </summary>
        public static GameObject CreatePrefab(GameObject original, string name) {
            if(!prefabHolder) {
                prefabHolder = new GameObject("Lanrania Prefabs");
                prefabHolder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(prefabHolder);
            }
            var prefab = UnityEngine.Object.Instantiate(original, prefabHolder.transform);
            prefab.name = name;
            return prefab;
        }
    }

    public static partial class log {
        public static void info(string text) => Write(LogLevel.Info, text);
        public static void warning(string text) => Write(LogLevel.Warning, text);
        public static void error(string text) => Write(LogLevel.Error, text);

        static void Write(LogLevel level, string text) {
            if(Utilities.logSource != null) {
                Utilities.logSource.Log(level, text);
            }
            else {
                Console.WriteLine($"[{level}] {text}");
            }
        }
    }
}
