/*
 * Runs the plugin the way BepInEx starts it and checks the result in one pass. It checks the
 * config file's sections, version stamp and a default value, and that the listed game methods are
 * hooked without an IL failure in the log. It also checks that the content pack provider and the
 * Language folder are registered, and that the missing Magrider.Bursted.dll is reported.
 */
using System.IO;
using System.Linq;
using MonoMod.RuntimeDetour;
using Language = RoR2.Language;
using RoR2.ContentManagement;
using Xunit;

namespace Magrider.Tests {
    public class StartTests {
        [Fact]
        public void PluginStartsAsBepInExStartsIt() {
            Main plugin = null;
            var output = Game.Logged(() => plugin = Game.Start());

            var file = File.ReadAllText(plugin.Config.ConfigFilePath);
            foreach(var section in new[] { "[Weapons]", "[Magburner]", "[Jump]", "[Stats]", "[Camera]", "[Horn]", "[Magrider Text]" }) {
                Assert.Contains(section, file);
            }
            Assert.Contains("last saved version = 1.2.4", file);
            Assert.Contains("Blaster damage = 6.5", file);

            var hooked = Hook.applied.Select(h => h.target.Name).Concat(ILHook.applied.Select(h => h.target.Name)).ToList();
            // Superset requires every listed target to be among the hooked method names. Other
            // hooks may also be present.
            Assert.Superset(new[] { "TakeDamageProcess", "CanApplyAmmoPack", "FindAttachedBodyMainRenderer", "SafeOnTriggerEnter", "SafeOnTriggerExit" }.ToHashSet(), hooked.ToHashSet());
            Assert.DoesNotContain("failed to il", output);

            Assert.Contains(ContentManager.CollectContentPackProviders(), p => p.identifier == "lanrania.magrdier");
            Assert.Contains(Path.Combine(Path.GetDirectoryName(typeof(Main).Assembly.Location), "Language"), Language.CollectLanguageRootFolders());
            Assert.Contains("Missing Magrider.Bursted.dll", output);
        }
    }
}
