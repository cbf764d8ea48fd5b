// Stand-in for the game's catalogs and registries (RoR2): body catalog, instance tracker, language
// folders, items, buffs and skill definitions. State is kept in plain collections; the host's part
// makes a catalog available, and unavailable again for a fresh game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2 {
    public enum BodyIndex { None = -1 }

    public class ResourceAvailability {
        event Action onAvailable;
        public bool available { get; private set; }

        public void CallWhenAvailable(Action callback) {
            if(available) callback();
            else onAvailable += callback;
        }

        public void MakeAvailable() {
            if(available) return;
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }

        internal void Reset() {
            available = false;
            onAvailable = null;
        }
    }

    public static class BodyCatalog {
        static GameObject[] bodyPrefabs = Array.Empty<GameObject>();
        public static readonly ResourceAvailability availability = new ResourceAvailability();

        /// <summary>Gives each body its index and makes the catalog available.</summary>
        public static void SetBodyPrefabs(GameObject[] prefabs) {
            bodyPrefabs = prefabs;
            for(int i = 0; i < prefabs.Length; i++) prefabs[i].GetComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            availability.MakeAvailable();
        }

        public static BodyIndex FindBodyIndex(string bodyName) {
            int i = Array.FindIndex(bodyPrefabs, p => p.name == bodyName);
            return i < 0 ? BodyIndex.None : (BodyIndex)i;
        }

        public static GameObject GetBodyPrefab(BodyIndex index) => index >= 0 && (int)index < bodyPrefabs.Length ? bodyPrefabs[(int)index] : null;
    }

    public static class InstanceTracker {
        static class Instances<T> {
            internal static readonly List<T> list = new List<T>();
        }

        public static void Add<T>(T instance) => Instances<T>.list.Add(instance);
        public static void Remove<T>(T instance) => Instances<T>.list.Remove(instance);
        public static List<T> GetInstancesList<T>() => Instances<T>.list;
        public static bool Any<T>() => Instances<T>.list.Count > 0;
    }

    public static class Language {
        public static event Action<List<string>> collectLanguageRootFolders;

        /// <summary>What the game does when it loads languages: asks every mod for its root folders.</summary>
        public static List<string> CollectLanguageRootFolders() {
            var folders = new List<string>();
            collectLanguageRootFolders?.Invoke(folders);
            return folders;
        }
    }

    public class ItemDef : ScriptableObject { }

    public class BuffDef : ScriptableObject {
        public bool isDebuff;
    }

    public static class RoR2Content {
        public static class Items {
            public static readonly ItemDef FallBoots = Named<ItemDef>("FallBoots");
            public static readonly ItemDef JumpBoost = Named<ItemDef>("JumpBoost");
        }
        public static class Buffs {
            public static readonly BuffDef HiddenInvincibility = Named<BuffDef>("HiddenInvincibility");
        }
        /// <summary>
        /// Each def here is a new bare object with only its name set, whereas the game's defs come
        /// from its loaded content with their fields filled in.
        /// </summary>
        internal static T Named<T>(string name) where T : ScriptableObject {
            var def = ScriptableObject.CreateInstance<T>();
            def.name = name;
            return def;
        }
    }

    public static class DLC2Content {
        public static class Items {
            public static readonly ItemDef IncreasePrimaryDamage = RoR2Content.Named<ItemDef>("IncreasePrimaryDamage");
        }
        public static class Buffs {
            public static readonly BuffDef IncreasePrimaryDamageBuff = RoR2Content.Named<BuffDef>("IncreasePrimaryDamageBuff");
        }
    }

    public class EffectDef {
        public EffectDef(GameObject prefab) => this.prefab = prefab;
        public GameObject prefab { get; }
        public string name => prefab.name;
    }
}

namespace RoR2.Skills {
    public class SkillDef : ScriptableObject {
        public Sprite icon;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
    }
}
