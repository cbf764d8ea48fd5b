// Stand-in for the game's combat and effect parts (RoR2): effects, projectiles, blast-attack damage,
// utilities, cleanse, temporary overlays, teleport effects, the run, the random generator, layers,
// HUD overlays and point sounds. Effects and projectiles are spawned as objects that can be read.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
    public enum DamageColorIndex { Default }

    public struct DamageTypeCombo {
        public static DamageTypeCombo GenericUtility => default;
    }

    public struct ProcChainMask { }

    public class EffectComponent : MonoBehaviour {
        public string soundName;
    }

    public class VFXAttributes : MonoBehaviour {
        public enum VFXPriority { Low, Medium, Always }
        public VFXPriority vfxPriority;
    }

    public static class EffectManager {
        /// <summary>
        /// The transmit argument is ignored and the effect is only instantiated locally, while the
        /// game passes it on so that the effect can be sent over the network.
        /// </summary>
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) {
            var effect = UnityEngine.Object.Instantiate(effectPrefab, position, rotation);
            effect.SetActive(true);
        }
    }

    public class BlastAttack {
        public struct BlastAttackDamageInfo {
            public float damage;
            public DamageColorIndex damageColorIndex;
            public DamageTypeCombo damageType;
            public HurtBox.DamageModifier damageModifier;
            public bool crit;
            public GameObject attacker;
            public Vector3 position;
            public Vector3 force;
            public float procCoefficient;
            public ProcChainMask procChainMask;
            public bool canRejectForce;
            public HealthComponent hitHealthComponent;
        }

        /// <summary>
        /// Only damage and force reach the DamageInfo here; the game also fills in the attacker,
        /// crit, position, damage type, color and proc fields and runs its on-hit events.
        /// </summary>
        public static void PerformDamageServer(ref BlastAttackDamageInfo info) {
            if(!info.hitHealthComponent) return;
            info.hitHealthComponent.TakeDamage(new DamageInfo { damage = info.damage, force = info.force });
        }

        /// <summary>A client's report reaches the server, which performs the damage.</summary>
        public static void ClientReportDamage(ref BlastAttackDamageInfo info) => PerformDamageServer(ref info);
    }

    public static class Util {
        public static bool HasEffectiveAuthority(NetworkIdentity networkIdentity) =>
            networkIdentity && (networkIdentity.hasAuthority || NetworkServer.active && !networkIdentity.localPlayerAuthority);

        public static uint PlaySound(string soundString, GameObject gameObject) => AkSoundEngine.PostEvent(soundString, gameObject);

        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) {
            uint id = PlaySound(soundString, gameObject);
            AkSoundEngine.SetRTPCValueByPlayingID("attackSpeed", attackSpeedStat, id);
            return id;
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);

        /// <summary>Rolls a percent chance with the run's generator.</summary>
        public static bool CheckRoll(float percentChance, CharacterMaster master) =>
            percentChance > 0 && RoR2Application.rng.nextNormalizedFloat * 100 < percentChance;
    }

    public static class CleanseSystem {
        /// <summary>
        /// Only the buff and debuff flags are acted on; the cooldown, dot, stun and projectile
        /// flags are ignored here, unlike the game, which clears those as well.
        /// </summary>
        public static void CleanseBodyServer(CharacterBody body, bool removeDebuffs, bool removeBuffs, bool removeCooldownBuffs, bool removeDots, bool removeStun, bool removeNearbyProjectiles) {
            foreach(var buff in body.activeBuffs) {
                if(buff.isDebuff ? removeDebuffs : removeBuffs) body.RemoveBuff(buff);
            }
        }
    }

    public class TemporaryOverlayInstance {
        CharacterModel model;

        public float duration;
        public Material originalMaterial;

        public void AddToCharacterModel(CharacterModel characterModel) {
            model = characterModel;
            model.temporaryOverlays.Add(this);
        }

        public void Destroy() {
            if(model) model.temporaryOverlays.Remove(this);
        }
    }

    public static class TemporaryOverlayManager {
        /// <summary>
        /// The owner is ignored and a detached instance is returned; only AddToCharacterModel links
        /// it to a model in this stub.
        /// </summary>
        public static TemporaryOverlayInstance AddOverlay(GameObject owner) => new TemporaryOverlayInstance();
    }

    public static class TeleportOutController {
        public static Material tpOutMaterial = new Material { name = "matTPInOut" };

        public static void AddTPOutEffect(CharacterModel characterModel, float beginAlpha, float endAlpha, float duration) {
            if(!characterModel) return;
            var overlay = TemporaryOverlayManager.AddOverlay(characterModel.gameObject);
            overlay.duration = duration;
            overlay.originalMaterial = tpOutMaterial;
            overlay.AddToCharacterModel(characterModel);
        }
    }

    public class Run : MonoBehaviour {
        public static Run instance { get; private set; }
        public GameObject teleportEffectPrefab;

        void OnEnable() => instance = this;
        void OnDisable() {
            if(instance == this) instance = null;
        }

        public GameObject GetTeleportEffectPrefab(GameObject bodyObject) => teleportEffectPrefab;
    }

    /// <summary>The xoroshiro128+ generator.</summary>
    public class Xoroshiro128Plus {
        ulong s0, s1;

        public Xoroshiro128Plus(ulong seed) {
            s0 = SplitMix(ref seed);
            s1 = SplitMix(ref seed);
        }

        static ulong SplitMix(ref ulong x) {
            ulong z = x += 0x9E3779B97F4A7C15;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EB;
            return z ^ (z >> 31);
        }

        public ulong nextUlong {
            get {
                ulong a = s0, b = s1, result = a + b;
                b ^= a;
                s0 = (a << 24 | a >> 40) ^ b ^ (b << 16);
                s1 = b << 37 | b >> 27;
                return result;
            }
        }

        public float nextNormalizedFloat => (nextUlong >> 40) / (float)(1UL << 24);

        /// <summary>An int in [minInclusive, maxExclusive).</summary>
        public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
    }

    public static class RoR2Application {
        public static Xoroshiro128Plus rng { get; set; } = new Xoroshiro128Plus((ulong)DateTime.UtcNow.Ticks);
    }

    public static class LayerIndex {
        /// <summary>Which layers each layer collides with; here every layer collides with every other.</summary>
        public static readonly int[] collisionMasks = Enumerable.Repeat(~0, 32).ToArray();
    }
}

namespace RoR2 {
    public static class HudOverlay {
        public struct OverlayCreationParams {
            public GameObject prefab;
            public string childLocatorEntry;
        }

        public class OverlayController {
            internal readonly GameObject owner;
            internal readonly OverlayCreationParams creationParams;
            internal readonly List<GameObject> instances = new List<GameObject>();
            internal OverlayController(GameObject owner, OverlayCreationParams creationParams) {
                this.owner = owner;
                this.creationParams = creationParams;
            }

            public event Action<OverlayController, GameObject> onInstanceAdded;
            internal void InstanceAdded(GameObject instance) {
                instances.Add(instance);
                onInstanceAdded?.Invoke(this, instance);
            }
        }

        public static class HudOverlayManager {
            internal static readonly List<OverlayController> controllers = new List<OverlayController>();

            public static OverlayController AddOverlay(GameObject owner, OverlayCreationParams creationParams) {
                var controller = new OverlayController(owner, creationParams);
                controllers.Add(controller);
                return controller;
            }

            /// <summary>Gives each overlay (with a prefab) of the HUD's target body its instance on that HUD.</summary>
            internal static void UpdateHud(UI.HUD hud) {
                foreach(var c in controllers.ToList()) {
                    if(hud.targetBodyObject && c.owner == hud.targetBodyObject && c.creationParams.prefab && !c.instances.Exists(i => i && i.transform.parent == hud.mainContainer.transform)) {
                        c.InstanceAdded(UnityEngine.Object.Instantiate(c.creationParams.prefab, hud.mainContainer.transform));
                    }
                }
            }

            public static void RemoveOverlay(OverlayController controller) {
                controllers.Remove(controller);
                foreach(var instance in controller.instances) UnityEngine.Object.Destroy(instance);
            }
        }
    }
}

namespace RoR2 {
    public static class Audio {
        public static class PointSoundManager {
            /// <summary>Plays a sound at a point, on an emitter object of its own.</summary>
            public static uint EmitSoundLocal(string soundName, Vector3 position) {
                var emitter = new GameObject("PointSoundEmitter");
                emitter.transform.position = position;
                return AkSoundEngine.PostEvent(soundName, emitter);
            }
        }
    }
}

namespace RoR2.WwiseUtils {
    /// <summary>Sets a Wwise RTPC on an object; here only so that the namespace the plugin names exists.</summary>
    public struct RtpcSetter { }
}
