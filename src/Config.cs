/*
 * Binds the Magrider settings to the BepInEx config file in DoConfig, which has to run before
 * anything reads these static fields. A stored version string is compared first, so
 * Utilities.resetConfigs is already set when each ResetableConfig below is built. Stats that live
 * on the body are linked through AssignStat. Each resulting ConfigStat writes its value onto the
 * body prefab once BodyCatalog is available. On later changes it writes to the prefab and to each
 * live MagriderController object. When Risk of Options is present the same entries also get
 * in-game sliders, and a console command reloads the file from disk.
 */
using BepInEx.Configuration;
using HG;
using Magrider.Components;
using RoR2;
using System;
using UnityEngine;
using Lanrania;
using static Magrider.MagriderHorn;
using static Lanrania.RoO;

/*
 * Joint config for the magrider
 */

namespace Magrider
{
    static class Config
    {
        /// <summary>
        /// Kept so the reload console command can reach the same file; it stays null until DoConfig
        /// assigns it.
        /// </summary>
        private static ConfigFile configFile;

        // For resetting saved config options based on mod version, can change to have particular mod versions do different things
        internal static ConfigEntry<string> prevVersion;

        /// <summary>
        /// Magrider Weapon Configs 
        /// </summary>
        const string WEAPONS = "Weapons";
        // blaster and cannon stats
        internal static ResetableConfig<float> blasterDamage;
        internal static ResetableConfig<float> blasterReload;
        internal static ResetableConfig<float> cannonDamage;
        internal static ResetableConfig<float> cannonReload;

        /// <summary>
        /// Magrider Magburner Configs
        /// </summary>
        const string MAGBURNER = "Magburner";
        internal static ResetableConfig<float> magburnerDuration;
        internal static ResetableConfig<float> magburnerRecharge;
        internal static ResetableConfig<float> magburnerCost;

        internal static ResetableConfig<float> jumpDuration;
        internal static ResetableConfig<float> jumpStrength;
        internal static ResetableConfig<float> jumpTorque;

        /// <summary>
        /// Camera Configs
        /// </summary>
        internal static ConfigVar<float> mouseMult;
        internal static ConfigVar<bool> tpCameraRotate;

        internal static ConfigVar<bool> scopeToggle;

        const string STATS = "Stats";
        internal static ResetableConfig<float> acceleration;
        internal static ResetableConfig<float> stickStrength;
        internal static ResetableConfig<float> collisionDamage;
        internal static ResetableConfig<float> collisionCooldown;
        internal static ResetableConfig<float> flatArmorPerLevel;
        const string HORN = "Horn";
        internal static ConfigVar<HornName> hornName;
        internal static ConfigVar<KeyboardShortcut> hornKey;

        internal static void DoConfig(ConfigFile bepConfigFile)
        {
            configFile = bepConfigFile;

            /// <summary>
            /// Reset Configs for new mod versions
            /// </summary>

            prevVersion = configFile.Bind("", $"last saved version", "1.2.4", "If this is different from current mod version, overwrite config exluding camera settings");
            // This comparison happens before any ResetableConfig is constructed, so those
            // constructors see the final flag. Example: a file saved with "1.2.3" sets the flag to
            // true, while a fresh file gets the default "1.2.4" and leaves it false.
            Utilities.resetConfigs = prevVersion.Value != "1.2.4";

            if (Utilities.resetConfigs)
            {
                // Writing the current version back means the next launch finds a matching value,
                // so the flag is raised only on the first launch after the stored value differs.
                prevVersion.Value = "1.2.4";
            }

            /// <summary>
            /// Camera Input
            /// </summary>

            mouseMult = new ConfigVar<float>("Camera", "Mouse mult", 1f, "Multiplier for mouse torque", 0f, 5f);
            // These camera entries are ConfigVar rather than ResetableConfig. CameraModeMagrider
            // reads tpCameraRotate every frame to decide whether the third-person view keeps the
            // ship's roll and whether the pivot offset is held at least 0.5 above the ship.
            tpCameraRotate = new ConfigVar<bool>("Camera", "Third Person Camera Roll", true, "If the third person camera should be affected by the Magrider's roll");
            scopeToggle = new ConfigVar<bool>("Camera", "Scope Toggle", true, "If scope should be a toggle instead of a hold");

            /// <summary>
            /// Magrider Horn
            /// </summary>

            hornKey = new ConfigVar<KeyboardShortcut>(HORN, "Horn Key", new KeyboardShortcut(KeyCode.X), "Key to activate horn");
            hornName = new ConfigVar<HornName>(HORN, $"Horn Name", HornName.Colossus, "Which horn to use");
            // MagriderHorn.OnHornChanged runs on later changes to the selected horn; binding the
            // entry here does not raise it.
            hornName.configEntry.SettingChanged += MagriderHorn.OnHornChanged;

            /// <summary>
            /// Magrider HUD
            /// </summary>

            MagriderController.texthud = new TextHud(configFile, "Magrider Text", new Vector2(600, 500));

            /// <summary>
            /// Weapon Statistics
            /// </summary>

            blasterDamage = new ResetableConfig<float>(configFile.Bind(WEAPONS, "Blaster damage", 6.5f, "Blaster's damage coefficient"));
            blasterReload = new ResetableConfig<float>(configFile.Bind(WEAPONS, "Blaster reload time", 0.66f, "Time to reload a blaster shot in seconds"));

            cannonDamage = new ResetableConfig<float>(configFile.Bind(WEAPONS, "Cannon damage", 11f, "Cannon's damage coefficient"));
            cannonReload = new ResetableConfig<float>(configFile.Bind(WEAPONS, "Cannon reload time", 1.5f, "Time to reload a cannon shot in seconds"));

            /// <summary>
            /// Magburner Statistics
            /// </summary>

            magburnerDuration = new ResetableConfig<float>(configFile.Bind(MAGBURNER, "Magburner Capacity", 1.5f, "The duration capacity of Magburner in seconds"));
            magburnerCost = new ResetableConfig<float>(configFile.Bind(MAGBURNER, "Magburner Activation Cost", 0.3f, "The activation cost of Magburner in seconds"));
            magburnerRecharge = new ResetableConfig<float>(configFile.Bind(MAGBURNER, "Magburner Recharge", 10f, "How long it takes to recharge Magburner in seconds"));

            /// <summary>
            /// Jump Statistics
            /// </summary>

            jumpDuration = new ResetableConfig<float>(configFile.Bind("Jump", $"Jump Duration", 3f, "The duration capacity of Jump in seconds"));
            jumpStrength = new ResetableConfig<float>(configFile.Bind("Jump", $"Jump Strength", 1f, "Vertical acceleration multiplier of Jump"));
            jumpTorque = new ResetableConfig<float>(configFile.Bind("Jump", $"Jump Torque", 4f, "Torque multiplier of Jump"));

            /// <summary>
            /// General Statistics
            /// </summary>

            acceleration = new ResetableConfig<float>(configFile.Bind(STATS, "Acceleration", 21f, "Base acceleration of the Magrider"));
            stickStrength = new ResetableConfig<float>(configFile.Bind(STATS, "Stick Strength", 1.5f, "How much the magrider will try to stick to walls"));
            collisionDamage = new ResetableConfig<float>(configFile.Bind(STATS, "Collision Damage", 0.7f, "Damage multiplier for collisions against enemies"));
            collisionCooldown = new ResetableConfig<float>(configFile.Bind(STATS, "Collision Cooldown", 0.2f, "Repeated collisions against the same enemy will have this cooldown in seconds"));
            flatArmorPerLevel = new ResetableConfig<float>(configFile.Bind(STATS, "Flat Armor Per Level", 0.4f, "How much flat armor (same mechanic as Repulsion Plate) to gain per level"));

            // values for acceleration to be set only at configging anytime, speeds etc. for stats onyl changeable with config

            acceleration.AssignStat((a, b) => { var body = a.GetComponent<CharacterBody>(); body.baseAcceleration = b; body.MarkAllStatsDirty(); });

            // AssignStat is declared for ConfigVar<T>, so ResetableConfig<T> has to be a
            // ConfigVar<T> for these calls to compile. Each lambda receives either the body prefab
            // or a live Magrider GameObject and must find its own component on it. Unlike the
            // acceleration setter above, which calls MarkAllStatsDirty so the CharacterBody
            // recalculates its stats, these write straight into component fields.
            jumpStrength.AssignStat((a, b) => a.GetComponent<MagriderThrust>().jumpForce = b);
            jumpTorque.AssignStat((a, b) => a.GetComponent<MagriderThrust>().jumpTorque = b);

            // Collision, armor, weapon, magburner and jump duration values get no setter here.
            stickStrength.AssignStat((a, b) => a.GetComponent<MagriderHover>().stickStrength = b);

            // Sliders are registered only when RiskofOptions.enabled is true; without it the
            // entries still exist and are edited in the file.
            if (RiskofOptions.enabled)
            {
                DoRiskOfOptions();
            }
        }

        private static void DoRiskOfOptions()
        {
            // The Vector2 option assets are loaded before the HUD adds its position option, which
            // is given the Stats section name.
            Vector2ScreenOption.LoadAssets("Assets");

            MagriderController.texthud.AddRoOVector2Option(STATS);

            // Each slider gets a minimum, a maximum and a .NET format string: "{0:f2}" shows 0.7
            // as 0.70, and "{0:0.00}s" shows 0.2 as 0.20s. These ranges bound only the sliders;
            // nothing here clamps a value typed into the file.
            RiskofOptions.AddOption(collisionDamage.configEntry, 0f, 2f, "{0:f2}", "");
            RiskofOptions.AddOption(collisionCooldown.configEntry, 0f, 0.6f, "{0:0.00}s", "");
            RiskofOptions.AddOption(stickStrength.configEntry, 0f, 10f, "{0:f2}", "");
            RiskofOptions.AddOption(flatArmorPerLevel.configEntry, 0f, 1f, "{0:f2}", "");

            RiskofOptions.AddOption(blasterDamage.configEntry, 0f, 20f, "{0:f2}", "");
            RiskofOptions.AddOption(blasterReload.configEntry, 0f, 3f, "{0:0.00}s", "");
            RiskofOptions.AddOption(cannonDamage.configEntry, 0f, 30f, "{0:f2}", "");
            RiskofOptions.AddOption(cannonReload.configEntry, 0f, 5f, "{0:0.00}s", "");

            RiskofOptions.AddOption(magburnerDuration.configEntry, 0f, 5f, "{0:0.00}s", "");
            RiskofOptions.AddOption(magburnerCost.configEntry, 0f, 5f, "{0:0.00}s", "");
            RiskofOptions.AddOption(magburnerRecharge.configEntry, 0f, 30f, "{0:0.00}s", "");

            RiskofOptions.AddOption(jumpDuration.configEntry, 0f, 10f, "{0:0.00}s", MAGBURNER);
            RiskofOptions.AddOption(jumpStrength.configEntry, 0f, 5f, "{0:f2}", MAGBURNER);
            RiskofOptions.AddOption(jumpTorque.configEntry, 0f, 15f, "{0:f2}", MAGBURNER);
        }

        /// <summary>
        /// Code for reloading configs
        /// </summary>

        [ConCommand(commandName = $"magrider_reloadconfig", flags = ConVarFlags.None, helpText = $"Reloads the config file of Magrider")]
        private static void CcReloadConfig(ConCommandArgs args)
        {
            // Rereads the file from disk; it needs DoConfig to have stored configFile first.
            configFile.Reload();

            UnityEngine.Debug.Log($"Reloaded Magrider config");
        }

        /// <summary>
        /// The new ConfigStat is not stored. The SettingChanged handler added in its constructor
        /// keeps it reachable for as long as the config entry lives.
        /// </summary>
        private static void AssignStat<T>(this ConfigVar<T> config, Action<GameObject, T> setStat)
        {
            new ConfigStat<T>(config.configEntry, setStat);
        }

        /// <summary>
        /// Links one config entry to one setter, so a value reaches both the body prefab, which
        /// later spawns are instantiated from, and the Magrider objects that already exist.
        /// </summary>
        private class ConfigStat<T>
        {
            private readonly ConfigEntry<T> configEntry;
            private readonly Action<GameObject, T> setStat;

            internal ConfigStat(ConfigEntry<T> configEntry, Action<GameObject, T> setStat)
            {
                this.configEntry = configEntry;
                this.setStat = setStat;

                configEntry.SettingChanged += OnSettingChanged;
                // Defers the first prefab write until BodyCatalog can resolve Main.bodyIndex to a
                // prefab.
                BodyCatalog.availability.CallWhenAvailable(OnBodyAvailable);
            }

            private void OnBodyAvailable()
            {
                setStat(BodyCatalog.GetBodyPrefab(Main.bodyIndex), configEntry.Value);
            }

            private void OnSettingChanged(object sender, EventArgs args)
            {
                // Before the catalog is available, a change reaches only live instances. The
                // prefab still gets the newest value, because the callback registered in the
                // constructor reads configEntry.Value at the time it runs.
                if (BodyCatalog.availability.available)
                {
                    OnBodyAvailable();
                }

                // Live objects come from InstanceTracker's MagriderController list, and the setter
                // receives their GameObject rather than the controller.
                foreach (MagriderController instance in InstanceTracker.GetInstancesList<MagriderController>())
                {
                    setStat(instance.gameObject, configEntry.Value);
                }
            }
        }
    }
}
