// Stand-in for the Risk Of Options mod (RiskOfOptions): its settings manager keeps the options that
// mods register with it and their icons, as its menu would show them; a slider option with its
// config. An option's category is its entry's section unless one is given.
using System.Collections.Generic;
using BepInEx.Configuration;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace RiskOfOptions {
    public static class ModSettingsManager {
        public static readonly List<BaseOption> options = new List<BaseOption>();
        public static readonly Dictionary<string, Sprite> modIcons = new Dictionary<string, Sprite>();

        public static void AddOption(BaseOption option, string modGuid) {
            option.modGuid = modGuid;
            options.Add(option);
        }

        public static void SetModIcon(Sprite iconSprite, string modGuid) => modIcons[modGuid] = iconSprite;
    }
}

namespace RiskOfOptions.Options {
    public abstract class BaseOption {
        public ConfigEntryBase entry { get; }
        public string category { get; }
        public string modGuid { get; internal set; }

        protected BaseOption(ConfigEntryBase entry, string category) {
            this.entry = entry;
            this.category = string.IsNullOrEmpty(category) ? entry.Definition.Section : category;
        }
    }

    public class SliderOption : BaseOption {
        public SliderConfig config { get; }

        public SliderOption(ConfigEntry<float> configEntry, SliderConfig config) : base(configEntry, config.category) => this.config = config;
    }
}

namespace RiskOfOptions.OptionConfigs {
    public class SliderConfig {
        public float min;
        public float max;
        public string formatString;
        public string category;
    }
}
