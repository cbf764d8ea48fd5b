/*
 * Configuration tests. They cover the one-time stat reset when the saved version differs, and
 * config changes reaching both body prefabs and live tanks. They also cover the reload console
 * command, the options menu that is registered only when Risk of Options is loaded, and the HUD
 * speed label. Some tests write a cfg file into a temp folder before Game.Start reads it.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using Lanrania;
using Magrider.Components;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

namespace Magrider.Tests {
    public class SettingsTests {
        [Fact]
        public void OtherVersionResetsStatsOnce() {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var file = Path.Combine(folder, Main.ModGuid + ".cfg");
            // The file claims version 1 and holds non-default values in three sections.
            File.WriteAllText(file, "last saved version = 1\n[Weapons]\nBlaster damage = 9\n[Camera]\nMouse mult = 2\n[Horn]\nHorn Name = Bus\n");
            Game.Start(folder);
            // The blaster damage stat resets to 6.5, while the camera and horn entries keep 2 and
            // Bus. The version stamp is then rewritten to 1.2.4.
            Assert.Equal((6.5f, 2f, MagriderHorn.HornName.Bus), (Config.blasterDamage.value, Config.mouseMult.value, Config.hornName.value));
            Assert.Contains("last saved version = 1.2.4", File.ReadAllText(file));
            File.WriteAllText(file, File.ReadAllText(file).Replace("damage = 6.5", "damage = 9"));
            // A second start with the now-current stamp keeps the edited 9, so the reset happens
            // only once.
            Game.Start(folder);
            Assert.Equal(9f, Config.blasterDamage.value);
        }

        [Fact]
        public void StatChangesReachPrefabAndSpawnedTanks() {
            Game.Start();
            // Set before the prefab is registered, so registration must apply it to the prefab's
            // thrust component.
            Config.jumpStrength.configEntry.Value = 2;
            var prefab = Game.Tank(Vector3.zero).gameObject;
            prefab.SetActive(false);
            BodyCatalog.SetBodyPrefabs(new[] { prefab });
            Assert.Equal(2, prefab.GetComponent<MagriderThrust>().jumpForce);

            var tank = Game.Tank(Vector3.zero).gameObject;
            // These changes come after registration. They must reach a fresh instance of the
            // inactive prefab as well as a tank that already exists, within two steps.
            Config.jumpTorque.configEntry.Value = 5;
            Config.stickStrength.configEntry.Value = 3;
            Config.acceleration.configEntry.Value = 30;
            var spawned = Object.Instantiate(prefab);
            spawned.SetActive(true);
            PlayerLoop.Step(2);
            foreach(var body in new[] { spawned, tank })
                Assert.Equal((5f, 3f, 30f), (body.GetComponent<MagriderThrust>().jumpTorque, body.GetComponent<MagriderHover>().stickStrength, body.GetComponent<CharacterBody>().acceleration));
        }

        [Fact]
        public void ReloadCommandReadsTheFile() {
            var file = Game.Start().Config.ConfigFilePath;
            var tank = Game.Tank(Vector3.zero);
            // Edits the file on disk rather than the entry, so only the console command can bring
            // the new value in.
            File.WriteAllText(file, File.ReadAllText(file).Replace("Jump Strength = 1", "Jump Strength = 3"));
            var output = Game.Logged(() => Assert.True(RoR2.Console.SubmitCmd("magrider_reloadconfig")));
            Assert.Equal(3, tank.GetComponent<MagriderThrust>().jumpForce);
            Assert.Contains("Reloaded Magrider config", output);
        }

        [Fact]
        public void OptionsMenuOnlyWithRiskOfOptions() {
            ModSettingsManager.options.Clear();
            // A fake entry under the Risk of Options GUID makes the mod treat that plugin as
            // loaded. The finally block removes it, so later starts see the plugin as absent.
            Chainloader.PluginInfos["com.rune580.riskofoptions"] = new BepInEx.PluginInfo();
            try { Game.Start(); } finally { Chainloader.PluginInfos.Remove("com.rune580.riskofoptions"); }
            var options = ModSettingsManager.options.Where(o => o.modGuid == Main.ModGuid);
            // Each slider is rendered as "key min-max format category" so its range, format and
            // section can be checked in one string.
            var sliders = options.OfType<SliderOption>().Select(o => $"{o.entry.Definition.Key} {o.config.min}-{o.config.max} {o.config.formatString} {o.category}");
            Assert.Equal(14, sliders.Count());
            Assert.Contains("Collision Cooldown 0-0.6 {0:0.00}s Stats", sliders);
            Assert.Contains("Jump Torque 0-15 {0:f2} Magburner", sliders);
            Assert.Equal("Stats", Assert.Single(options.OfType<RoO.Vector2ScreenOption>()).category);

            ModSettingsManager.options.Clear();
            // Without the plugin entry, starting registers no options at all.
            Game.Start();
            Assert.Empty(ModSettingsManager.options);
        }

        [Fact]
        public void HudShowsFollowedTankSpeed() {
            // BepInEx Bind returns the existing entry for this section and key, so setting shown
            // toggles the label.
            var shown = Game.Start().Config.Bind("Magrider Text", "Shown", true);
            var hud = new GameObject("HUD").AddComponent<HUD>();
            var tank = Game.Tank(Vector3.zero).GetComponent<Rigidbody>();
            // A second tank moving at 20 checks that the label follows the HUD's target body and
            // not some other tank.
            var other = Game.Tank(Vector3.one * 20).GetComponent<Rigidbody>();
            tank.useGravity = other.useGravity = false;
            other.velocity = new Vector3(0, 0, 20);
            hud.targetBodyObject = tank.gameObject;
            HGTextMeshProUGUI label = null;
            // Sets the tank's speed, steps once, and finds the label on the first call.
            void Drive(float speed) {
                tank.velocity = new Vector3(0, 0, speed);
                PlayerLoop.Step();
                label ??= hud.mainContainer.GetComponentInChildren<HGTextMeshProUGUI>();
            }
            Drive(10);
            // 10 m/s shows as 36 km/h (×3.6), and 0.5 m/s as 1.8 km/h with one decimal.
            Assert.Equal("36 km/h", label.text);
            Drive(0.5f);
            Assert.Equal("1.8 km/h", label.text);

            shown.Value = false;
            Drive(10);
            // While hidden, the label keeps its old text and is deactivated.
            Assert.Equal("1.8 km/h", label.text);
            Assert.False(label.gameObject.activeSelf);
            shown.Value = true;
            Object.Destroy(hud.gameObject);
            // Steps with the HUD destroyed, so the test fails if updating without a HUD throws.
            Drive(10);
        }
    }
}
