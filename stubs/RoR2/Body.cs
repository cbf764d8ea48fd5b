// Stand-in for the game's characters (RoR2): body with stats and buffs, health and damage, input
// bank, master, player controller and network user, inventory, team, skills, model and child
// locators, hurt boxes.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
    public class CharacterBody : MonoBehaviour {
        readonly List<(BuffDef buff, float until)> buffs = new List<(BuffDef, float)>();
        bool statsDirty;

        public BodyIndex bodyIndex = BodyIndex.None;
        public CharacterMaster master;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public Transform aimOriginTransform;

        public float baseMoveSpeed = 7, baseAcceleration = 80, baseDamage = 12, levelDamage = 2.4f, baseAttackSpeed = 1, baseCrit = 1, baseJumpPower = 15;
        public int baseJumpCount = 1;
        public float level = 1;
        public float moveSpeed, acceleration, damage, attackSpeed, crit, jumpPower;
        public int maxJumpCount;
        public bool isSprinting;

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Inventory inventory => master ? master.inventory : null;
        public bool isPlayerControlled => master && master.playerCharacterMasterController;
        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(GetComponent<NetworkIdentity>());
        public Vector3 corePosition => transform.position;

        void Awake() => RecalculateStats();

        void FixedUpdate() {
            buffs.RemoveAll(b => b.until <= Time.fixedTime);
            if(statsDirty) RecalculateStats();
        }

        public void MarkAllStatsDirty() => statsDirty = true;

        /// <summary>
        /// Unlike the game's RecalculateStats, which also folds in items, buffs and per-level
        /// growth of most stats, this stub resets each stat to its base value and scales only
        /// damage with level; for example, level 3 gives 12 + 2.4 * 2 = 16.8.
        /// </summary>
        public void RecalculateStats() {
            statsDirty = false;
            moveSpeed = baseMoveSpeed;
            acceleration = baseAcceleration;
            damage = baseDamage + levelDamage * (level - 1);
            attackSpeed = baseAttackSpeed;
            crit = baseCrit;
            jumpPower = baseJumpPower;
            maxJumpCount = baseJumpCount;
        }

        public void AddBuff(BuffDef buff) => buffs.Add((buff, float.PositiveInfinity));
        public void AddTimedBuff(BuffDef buff, float duration) => buffs.Add((buff, Time.fixedTime + duration));
        public void RemoveBuff(BuffDef buff) {
            int i = buffs.FindIndex(b => b.buff == buff);
            if(i >= 0) buffs.RemoveAt(i);
        }
        public int GetBuffCount(BuffDef buff) => buffs.Count(b => b.buff == buff);
        public bool HasBuff(BuffDef buff) => GetBuffCount(buff) > 0;
        internal IEnumerable<BuffDef> activeBuffs => buffs.Select(b => b.buff).ToList();

        public void AddIncreasePrimaryDamageStack() => AddBuff(DLC2Content.Buffs.IncreasePrimaryDamageBuff);
    }

    public class DamageInfo {
        public float damage;
        public Vector3 force;
    }

    public class HealthComponent : MonoBehaviour {
        public struct ItemCounts {
            public int armorPlate;
        }

        public ItemCounts itemCounts;
        public float health = 100;
        public bool isInFrozenState;

        public CharacterBody body => GetComponent<CharacterBody>();

        public void TakeDamage(DamageInfo damageInfo) => TakeDamageProcess(damageInfo);

        /// <summary>
        /// The plugin's IL hook anchors on the Mathf.Max before the first armorPlate read and subtracts
        /// its flat armor from the value that call clamps to at least one.
        /// </summary>
        public void TakeDamageProcess(DamageInfo damageInfo) {
            float damage = Mathf.Max(1, damageInfo.damage);
            if(itemCounts.armorPlate > 0) {
                damage = Mathf.Max(1, damage - 5 * itemCounts.armorPlate);
            }
            // Unlike the game, which also applies armor, shields and barrier and kills the body
            // when health runs out, this stub only lowers health, which can go below zero.
            health -= damage;
            var rigidbody = GetComponent<Rigidbody>();
            if(rigidbody) rigidbody.AddForce(damageInfo.force, ForceMode.Impulse);
        }
    }

    public struct ButtonState {
        public bool down;
        public bool wasDown;
        public bool hasPressBeenClaimed;
        public bool justPressed => down && !wasDown;

        public void PushState(bool newState) {
            hasPressBeenClaimed &= newState;
            wasDown = down;
            down = newState;
        }
    }

    public class InputBankTest : MonoBehaviour {
        public Vector3 moveVector;
        public Vector2 rawMoveData;
        public Vector3 aimDirection = Vector3.forward;
        public ButtonState skill1, skill2, skill3, skill4, jump;

        public Vector3 aimOrigin {
            get {
                var body = GetComponent<CharacterBody>();
                return body && body.aimOriginTransform ? body.aimOriginTransform.position : transform.position;
            }
        }

        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    public class CharacterMaster : MonoBehaviour {
        public Inventory inventory => GetComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => GetComponent<PlayerCharacterMasterController>();
    }

    public class NetworkUser : MonoBehaviour { }

    public class LocalUser { }

    public class PlayerCharacterMasterController : MonoBehaviour {
        public NetworkUser networkUser;

        /// <summary>
        /// Body input goes through when a camera rig views the game for this user and allows control;
        /// with a rig that doesn't allow control (a menu is open) only movement is allowed.
        /// </summary>
        public static bool CanSendBodyInput(NetworkUser networkUser, out LocalUser localUser, out object inputPlayer, out CameraRigController cameraRigController, out bool onlyAllowMovement) {
            localUser = null;
            inputPlayer = null;
            cameraRigController = networkUser ? CameraRigController.instancesList.FirstOrDefault(r => r.viewer == networkUser) : null;
            onlyAllowMovement = cameraRigController && !cameraRigController.isControlAllowed;
            return cameraRigController && cameraRigController.isControlAllowed;
        }
    }

    public class Inventory : MonoBehaviour {
        readonly Dictionary<ItemDef, int> items = new Dictionary<ItemDef, int>();
        public void GiveItem(ItemDef item, int count = 1) => items[item] = GetItemCountEffective(item) + count;
        public int GetItemCountEffective(ItemDef item) => items.TryGetValue(item, out int count) ? count : 0;
    }

    public enum TeamIndex { None = -1, Neutral, Player, Monster }

    public class TeamComponent : MonoBehaviour {
        public TeamIndex teamIndex;
    }

    public class SkillLocator : MonoBehaviour {
        public GenericSkill primary, secondary, utility, special;
        public GenericSkill utilityBonusStockSkill => utility;
        public GenericSkill secondaryBonusStockSkill => secondary;
    }

    public class GenericSkill : MonoBehaviour {
        public SkillDef skillDef;
        public int stock;
        public int bonusStockFromBody;
        public float cooldownScale = 1;
        public float flatCooldownReduction;
        public float rechargeStopwatch;

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public int maxStock => (skillDef ? skillDef.baseMaxStock : 1) + bonusStockFromBody;

        public bool CanApplyAmmoPack() =>
            MonoMod.RuntimeDetour.Hook.Chain<Func<GenericSkill, bool>>(System.Reflection.MethodBase.GetCurrentMethod(), self => self.stock < self.maxStock)(this);

        public void ApplyAmmoPack() {
            if(stock < maxStock) stock = Mathf.Min(stock + (skillDef ? skillDef.rechargeStock : 1), maxStock);
        }
    }

    public class ModelLocator : MonoBehaviour {
        public Transform modelTransform;
    }

    public class CharacterModel : MonoBehaviour {
        public CharacterBody body;
        public readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
    }

    /// <summary>Finds a named child among the descendants of its object.</summary>
    public class ChildLocator : MonoBehaviour {
        /// <summary>
        /// The game's ChildLocator looks names up in a name-to-transform list set on the component;
        /// this stub instead searches every descendant depth-first by object name, so the first
        /// match in that order wins.
        /// </summary>
        public Transform FindChild(string childName) => Find(transform, childName);

        static Transform Find(Transform parent, string childName) {
            foreach(var child in parent.children) {
                if(child.gameObject.name == childName) return child;
                var found = Find(child, childName);
                if(found) return found;
            }
            return null;
        }
    }

    public class HurtBox : MonoBehaviour {
        public enum DamageModifier { Normal }
        public HealthComponent healthComponent;
    }
}
