using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using System.IO;
using UnityEngine;

namespace Lanrania {
    /// <summary>
    /// The options mod is a soft dependency: its types are only touched once enabled says it is loaded.
    /// </summary>
    public static class RiskofOptions {
        public static bool enabled => Chainloader.PluginInfos.ContainsKey("com.rune580.riskofoptions");

        public static void AddOption(ConfigEntry<float> configEntry, float min, float max, string format, string category) {
            var slider = new SliderConfig { min = min, max = max, formatString = format, category = category };
            ModSettingsManager.AddOption(new SliderOption(configEntry, slider), Utilities.guid);
        }

        public static void SetSprite(Sprite sprite) {
            ModSettingsManager.SetModIcon(sprite, Utilities.guid);
        }
    }

    public static class RoO {
        /// <summary>
        /// A screen position setting (a ConfigEntry of Vector2) in the options menu.
        /// </summary>
        public class Vector2ScreenOption : BaseOption {
            // The option's menu art is not here; the folder it comes from is kept.
            public static string assetsFolder { get; private set; }

            public Vector2ScreenOption(ConfigEntry<Vector2> configEntry, string category) : base(configEntry, category) { }

            public static void LoadAssets(string folder) {
                assetsFolder = Path.Combine(Path.GetDirectoryName(Utilities.plugin.Info.Location), folder);
            }
        }
    }
}
