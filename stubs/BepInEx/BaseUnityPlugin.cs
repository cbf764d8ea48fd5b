// Stand-in for the BepInEx mod loader's plugin side (BepInEx, BepInEx.Bootstrap): the plugin base
// class with its config file and info, the plugin attributes, the config folder and the chainloader's
// list of loaded plugins. The host's part sets Paths.ConfigPath and fills Chainloader.PluginInfos.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx {
    public abstract class BaseUnityPlugin : MonoBehaviour {
        public ConfigFile Config { get; }
        public PluginInfo Info { get; }

        protected BaseUnityPlugin() {
            // A class without BepInPlugin fails below with NullReferenceException; BepInEx throws
            // InvalidOperationException instead.
            var metadata = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Info = new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location };
            // The file is written at once (saveOnInit true); BepInEx passes false here, so its
            // file first appears on a bind.
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }
    }

    public class PluginInfo {
        public BepInPlugin Metadata { get; set; }
        public string Location { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }

        public BepInPlugin(string GUID, string Name, string Version) {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public static class Paths {
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }
}

namespace BepInEx.Bootstrap {
    public static class Chainloader {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
