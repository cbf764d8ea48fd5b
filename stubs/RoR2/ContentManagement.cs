// Stand-in for the game's content manager (RoR2.ContentManagement): mods add content-pack providers
// when the game collects them; the game then runs each provider's three steps as coroutines,
// reporting progress, and keeps the packs they give.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement {
    public interface IContentPackProvider {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class LoadStaticContentAsyncArgs {
        public readonly List<float> progressReports = new List<float>();
        /// <summary>
        /// Progress is only recorded in a list here, where the game feeds it into its overall
        /// loading progress.
        /// </summary>
        public void ReportProgress(float progress) => progressReports.Add(progress);
    }

    public class GetContentPackAsyncArgs {
        public ContentPack output { get; } = new ContentPack();
    }

    public class FinalizeAsyncArgs { }

    public static class ContentManager {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        public static readonly List<ContentPack> allLoadedContentPacks = new List<ContentPack>();

        /// <summary>What the game does first: asks every mod for its providers.</summary>
        public static List<IContentPackProvider> CollectContentPackProviders() {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            return providers;
        }

        public static bool loaded { get; private set; }

        /// <summary>
        /// Runs the providers' steps one after another as a coroutine of the engine loop; the host's
        /// part steps the loop until <see cref="loaded"/>.
        /// </summary>
        public static LoadStaticContentAsyncArgs[] LoadContent(List<IContentPackProvider> providers) {
            loaded = false;
            var args = providers.Select(_ => new LoadStaticContentAsyncArgs()).ToArray();
            PlayerLoop.StartCoroutine(null, Load(providers, args));
            return args;
        }

        static IEnumerator Load(List<IContentPackProvider> providers, LoadStaticContentAsyncArgs[] args) {
            // Each provider's static load starts only after the one before it has finished here,
            // while the game runs the providers' loads side by side and combines their progress.
            for(int i = 0; i < providers.Count; i++) yield return providers[i].LoadStaticContentAsync(args[i]);
            foreach(var provider in providers) {
                var packArgs = new GetContentPackAsyncArgs();
                yield return provider.GenerateContentPackAsync(packArgs);
                allLoadedContentPacks.Add(packArgs.output);
            }
            foreach(var provider in providers) yield return provider.FinalizeAsync(new FinalizeAsyncArgs());
            loaded = true;
        }
    }

    public class NamedAssetCollection<T> : IEnumerable<T> {
        readonly List<T> assets = new List<T>();
        readonly Func<T, string> nameOf;
        internal NamedAssetCollection(Func<T, string> nameOf) => this.nameOf = nameOf;

        public int Length => assets.Count;
        public T Find(string name) => assets.FirstOrDefault(a => nameOf(a) == name);
        public void Add(T[] newAssets) => assets.AddRange(newAssets);
        public IEnumerator<T> GetEnumerator() => assets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ContentPack {
        public NamedAssetCollection<GameObject> bodyPrefabs { get; } = new NamedAssetCollection<GameObject>(a => a.name);
        public NamedAssetCollection<GameObject> projectilePrefabs { get; } = new NamedAssetCollection<GameObject>(a => a.name);
        public NamedAssetCollection<SkillDef> skillDefs { get; } = new NamedAssetCollection<SkillDef>(a => a.name);
        public NamedAssetCollection<EffectDef> effectDefs { get; } = new NamedAssetCollection<EffectDef>(a => a.name);

        public static void Copy(ContentPack src, ContentPack dest) {
            dest.bodyPrefabs.Add(src.bodyPrefabs.ToArray());
            dest.projectilePrefabs.Add(src.projectilePrefabs.ToArray());
            dest.skillDefs.Add(src.skillDefs.ToArray());
            dest.effectDefs.Add(src.effectDefs.ToArray());
        }
    }

    public class SerializableContentPack : ScriptableObject {
        public GameObject[] bodyPrefabs = Array.Empty<GameObject>();
        public GameObject[] projectilePrefabs = Array.Empty<GameObject>();
        public SkillDef[] skillDefs = Array.Empty<SkillDef>();

        public ContentPack CreateContentPack() {
            var pack = new ContentPack();
            pack.bodyPrefabs.Add(bodyPrefabs);
            pack.projectilePrefabs.Add(projectilePrefabs);
            pack.skillDefs.Add(skillDefs);
            return pack;
        }
    }
}
