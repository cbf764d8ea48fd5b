/*
 * Each ConfigVar adds its Bind to Utilities.configBinders and binds at once only if
 * Utilities.config is already set. Instances made before the plugin's Awake therefore give their
 * default until Awake runs every registered binder. value and the implicit conversion read the
 * bound entry, else the default. ResetableConfig wraps an existing entry and, when
 * Utilities.resetConfigs is set, writes the entry's default back into it on construction.
 */
using BepInEx.Configuration;
using System;

namespace Lanrania {
    /// <summary>
    /// Holds its default until the plugin's config file exists (Utilities.Awake), then reads its entry there.
    /// </summary>
    public class ConfigVar<T> {
        readonly string section;
        readonly string key;
        readonly T defaultValue;
        readonly ConfigDescription description;

        public ConfigEntry<T> configEntry { get; private set; }
        public T value => configEntry != null ? configEntry.Value : defaultValue;

        public ConfigVar(string section, string key, T defaultValue) : this(section, key, defaultValue, (ConfigDescription)null) { }

        public ConfigVar(string section, string key, T defaultValue, string description) : this(section, key, defaultValue, new ConfigDescription(description)) { }

        // The range type needs T : IComparable, which ConfigVar does not ask of every T.
        public ConfigVar(string section, string key, T defaultValue, string description, T min, T max)
            : this(section, key, defaultValue, new ConfigDescription(description,
                (AcceptableValueBase)Activator.CreateInstance(typeof(AcceptableValueRange<>).MakeGenericType(typeof(T)), min, max))) { }

        ConfigVar(string section, string key, T defaultValue, ConfigDescription description) {
            this.section = section;
            this.key = key;
            this.defaultValue = defaultValue;
            this.description = description;
            // The binder is registered even when it binds right away, so a later Utilities.Awake
            // binds it again. ConfigFile.Bind returns the entry already bound for the same section
            // and key.
            Utilities.configBinders.Add(Bind);
            if(Utilities.config != null) {
                Bind();
            }
        }

        /// <summary>
        /// This path neither registers nor binds; the given entry is used as it is.
        /// </summary>
        protected ConfigVar(ConfigEntry<T> configEntry) {
            this.configEntry = configEntry;
        }

        void Bind() {
            configEntry = Utilities.config.Bind(section, key, defaultValue, description);
        }

        public static implicit operator T(ConfigVar<T> configVar) => configVar.value;
    }

    public class ResetableConfig<T> : ConfigVar<T> {
        public ResetableConfig(ConfigEntry<T> configEntry) : base(configEntry) {
            if(Utilities.resetConfigs) {
                configEntry.Value = (T)configEntry.DefaultValue;
            }
        }
    }
}
