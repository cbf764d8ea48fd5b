/*
 * Acts as the plugin entry point. Awake sets up shared utilities, defers the Magrider body-index
 * lookup until the body catalog is available, builds the config, applies every hook declared in
 * Hooks, registers the content pack and language folder, and then loads the Burst-compiled library
 * that sits next to the plugin.
 */
using BepInEx;
using BepInEx.Configuration;
using Lanrania;
using RiskOfOptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Unity.Burst;

namespace Magrider {
    [BepInDependency("com.rune580.riskofoptions", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(ModGuid, "Magrider", Version)]
    public class Main : BaseUnityPlugin {
        public const string ModGuid = "lanrania.magrdier";
        public const string Version = "1.2.4";
        /// <summary>
        /// Used by the hooks and components to recognize Magrider. It is assigned only after
        /// BodyCatalog becomes available.
        /// </summary>
        public static RoR2.BodyIndex bodyIndex {
            get; private set;
        }
        
        private void Awake() {
            Utilities.Awake(this);
            RoR2.BodyCatalog.availability.CallWhenAvailable(SetBodyIndex);

            Magrider.Config.DoConfig(Config);

            HookAttribute.ScanAndApply(typeof(Hooks));

            RoR2.ContentManagement.ContentManager.collectContentPackProviders += CollectContentPack;
            RoR2.Language.collectLanguageRootFolders += CollectLanguageFolder;

            LoadBurst();
        }

        private void LoadBurst() {
            string dllpath = Assembly.GetExecutingAssembly().Location;
            // Inserts ".Bursted" ahead of the final four characters, the ".dll" extension, so
            // "Magrider.dll" becomes "Magrider.Bursted.dll".
            dllpath = dllpath.Insert(dllpath.Length - 4, ".Bursted");
            // A missing library is logged and skipped, and the plugin still loads.
            if(!File.Exists(dllpath)) {
                log.error($"Missing {Path.GetFileName(dllpath)}");
                return;
            }

            if(!BurstRuntime.LoadAdditionalLibrary(dllpath)) {
                log.error("Failed to load bursted assembly");
            }
            else {
                log.info($"Loaded bursted assembly");
            }
        }

        #region Content-related

        static void CollectContentPack(RoR2.ContentManagement.ContentManager.AddContentPackProviderDelegate addContentPackProvider) {
            addContentPackProvider.Invoke(new Content());
        }

        void CollectLanguageFolder(List<string> list) {
            // Points at a "Language" folder in the same directory as the plugin assembly.
            list.Add(Path.Combine(Path.GetDirectoryName(Info.Location), "Language"));
        }
        static void SetBodyIndex() {
            bodyIndex = RoR2.BodyCatalog.FindBodyIndex("MagriderBody");
        }

        #endregion

    }
}
