using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

namespace Magrider.Tests {
    public class ContentTests {
        /// <summary>
        /// Folder beside the test assembly where the bundle and sound bank are looked for; the
        /// tests create and delete it themselves.
        /// </summary>
        static readonly string assets = Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), "Assets");
        LoadStaticContentAsyncArgs args;
        /// <summary>
        /// Both are handed to the bundle so the test can check by reference what loading did to
        /// them: the material gets a shader and the icon is registered with the options mod.
        /// </summary>
        Material material = new Material { name = "matPhaseJump-Stubbed" };
        Sprite icon = new Sprite { name = "icon" };

        void Place() {
            AkSoundEngine.basePaths.Clear();
            AkBankManager.loadedBanks.Clear();
            var pack = new SerializableContentPack {
                name = "Magrider ContentPack",
                bodyPrefabs = new[] { new GameObject("MagriderBody", typeof(CharacterBody)) },
                projectilePrefabs = new[] { "MagCannon", "MagBlaster" }.Select(n => new GameObject(n, typeof(ProjectileImpactExplosion))).ToArray(),
                skillDefs = new[] { "MagRechargeDef", "MagCannonDef", "MagBlasterDef", "MagBurnerDef" }.Select(n => new SkillDef { name = n }).ToArray()
            };
            AssetBundle.Place(Path.Combine(assets, "magriderassets"), pack, material, icon);
            Addressables.Place("RoR2/Base/BleedOnHitAndExplode/BleedOnHitAndExplode_Explosion.prefab", new GameObject("Explosion", typeof(EffectComponent), typeof(VFXAttributes)));
        }

        string Load() => Game.Logged(() => {
            // Take(1) keeps at most one provider, so index 0 holds this mod's load arguments;
            // twenty steps give the asynchronous loading frames to finish.
            args = ContentManager.LoadContent(ContentManager.CollectContentPackProviders().Where(p => p.identifier == Main.ModGuid).Take(1).ToList())[0];
            PlayerLoop.Step(20);
            Assert.True(ContentManager.loaded);
        });

        static T Asset<T>(string key) where T : Object {
            var load = Addressables.LoadAssetAsync<T>(key);
            // One step lets the handle complete before its result is read.
            PlayerLoop.Step();
            return load.Result;
        }

        [Fact]
        public void ContentManagerLoadsTheBundle() {
            // Marks the options mod as loaded so content loading also registers the mod icon,
            // which is checked near the end.
            Chainloader.PluginInfos["com.rune580.riskofoptions"] = new BepInEx.PluginInfo();
            Directory.CreateDirectory(assets);
            File.WriteAllText(Path.Combine(assets, "MagriderSoundBank.bnk"), "");
            try {
                Game.Start();
                Place();
                Load();
            }
            finally {
                Chainloader.PluginInfos.Remove("com.rune580.riskofoptions");
                Directory.Delete(assets, true);
            }
            Assert.NotEmpty(args.progressReports);
            var pack = ContentManager.allLoadedContentPacks.Last();
            var character = Assert.Single(pack.bodyPrefabs).GetComponent<CharacterBody>();
            Assert.Same(Asset<GameObject>("RoR2/Base/Bandit2/Bandit2Crosshair.prefab"), character._defaultCrosshairPrefab);
            Assert.Same(Asset<GameObject>("RoR2/Base/Toolbot/RoboCratePod.prefab"), character.preferredPodPrefab);
            Assert.Equal(21, character.baseAcceleration);
            foreach(var (projectile, effect, sound) in new[] { ("MagCannon", "CannonExplosion", "magrider_explosion_medium"), ("MagBlaster", "BlasterExplosion", "magrider_explosion_small") }) {
                var impact = pack.projectilePrefabs.Find(projectile).GetComponent<ProjectileImpactExplosion>().impactEffect;
                Assert.Equal((effect, sound, VFXAttributes.VFXPriority.Always), (impact.name, impact.GetComponent<EffectComponent>().soundName, impact.GetComponent<VFXAttributes>().vfxPriority));
                Assert.Same(impact, pack.effectDefs.Find(effect).prefab);
            }
            Assert.Same(Asset<Sprite>("RoR2/Base/Cleanse/texWaterPackIcon.png"), pack.skillDefs.Find("MagRechargeDef").icon);
            // The pack's skill defs, looked up by name, must be the very objects held in Content's
            // static fields, in this order.
            Assert.Equal(new[] { "MagCannonDef", "MagBlasterDef", "MagBurnerDef" }.Select(pack.skillDefs.Find), new[] { Content.cannonDef, Content.blasterDef, Content.magburnerDef });
            Assert.Same(Asset<Shader>("RoR2/Base/Shaders/HGIntersectionCloudRemap.shader"), material.shader);
            Assert.Same(icon, ModSettingsManager.modIcons[Main.ModGuid]);
            // The icon registry is static, so it is emptied for the tests that follow.
            ModSettingsManager.modIcons.Clear();
            Assert.Single(AkBankManager.loadedBanks);
        }

        [Fact]
        public void MissingSoundBankIsLoggedAndLoadingGoesOn() {
            // With no folder, adding the base path fails with AK_PathNotFound; the log must show
            // it while Load still asserts that loading completed.
            if(Directory.Exists(assets)) Directory.Delete(assets, true);
            Game.Start();
            Place();
            Assert.Contains($"Error adding base path: {assets}, Error code: AK_PathNotFound", Load());
            // With the folder but no bank file, the bank lookup finds nothing and reports
            // AK_FileNotFound.
            Directory.CreateDirectory(assets);
            try { Assert.Contains("Error loading bank: MagriderSoundBank.bnk, Error code: AK_FileNotFound", Load()); } finally { Directory.Delete(assets, true); }
        }
    }
}
