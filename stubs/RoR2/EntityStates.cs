// Stand-in for the game's entity states (EntityStates) and their state machine (RoR2): a machine
// enters, runs, queues and exits states; SetNextStateToMain returns to its main state.
using System;
using System.Reflection;
using MonoMod.RuntimeDetour;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2 {
    public class EntityStateMachine : MonoBehaviour {
        EntityStates.EntityState nextState;

        public Type mainStateType = typeof(EntityStates.GenericCharacterMain);
        public EntityStates.EntityState state { get; private set; }

        public void SetState(EntityStates.EntityState newState) {
            nextState = null;
            state?.OnExit();
            state = newState;
            newState.outer = this;
            newState.OnEnter();
        }

        public void SetNextState(EntityStates.EntityState newState) => nextState = newState;

        /// <summary>
        /// mainStateType is a plain Type here, while the game keeps a serializable state type and
        /// instantiates the type it holds.
        /// </summary>
        public void SetNextStateToMain() => SetNextState((EntityStates.EntityState)Activator.CreateInstance(mainStateType));

        void FixedUpdate() {
            if(nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update() => state?.Update();
    }
}

namespace EntityStates {
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen, Vehicle, Death }

    public class EntityState {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public CameraTargetParams cameraTargetParams => GetComponent<CameraTargetParams>();
        public bool isAuthority => Util.HasEffectiveAuthority(GetComponent<NetworkIdentity>());

        public T GetComponent<T>() => outer.GetComponent<T>();

        public Transform GetModelTransform() {
            var locator = GetComponent<ModelLocator>();
            return locator ? locator.modelTransform : null;
        }

        protected static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }

    public class BaseState : EntityState {
        protected float damageStat, attackSpeedStat, critStat;

        /// <summary>
        /// Only damage, attack speed and crit are copied here; the game's base state also reads
        /// stats such as move speed, sprint multiplier, armor and level.
        /// </summary>
        public override void OnEnter() {
            var body = characterBody;
            if(body) {
                damageStat = body.damage;
                attackSpeedStat = body.attackSpeed;
                critStat = body.crit;
            }
        }

        protected bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);

        protected Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
    }

    public class BaseSkillState : BaseState {
        public GenericSkill activatorSkillSlot;

        /// <summary>Whether the button of the skill slot that started this state is held.</summary>
        protected bool IsKeyDownAuthority() {
            var locator = skillLocator;
            if(!locator || !activatorSkillSlot) return false;
            var input = inputBank;
            if(activatorSkillSlot == locator.primary) return input.skill1.down;
            if(activatorSkillSlot == locator.secondary) return input.skill2.down;
            if(activatorSkillSlot == locator.utility) return input.skill3.down;
            return activatorSkillSlot == locator.special && input.skill4.down;
        }
    }

    /// <summary>The body's main state; the tank's own components do its driving.</summary>
    public class GenericCharacterMain : BaseState { }

    public class SpawnTeleporterState : BaseState {
        public static float initialDelay = 2f;
        public static string soundString = "Play_UI_podImpact";
    }
}

namespace EntityStates.Bandit2.Weapon {
    public class Reload : BaseState {
        public static string enterSoundString = "Play_bandit2_R_load";
        public static string exitSoundString = "Play_bandit2_R_load_end";
    }
}

namespace EntityStates.VagrantNovaItem {
    public class BaseVagrantNovaItemState : BaseState {
        public CharacterBody attachedBody;
        public GameObject chargeSparks;

        /// <summary>The renderer that the nova charge draws on: the attached body's model's skinned mesh.</summary>
        public SkinnedMeshRenderer FindAttachedBodyMainRenderer() =>
            Hook.Chain<Func<BaseVagrantNovaItemState, SkinnedMeshRenderer>>(MethodBase.GetCurrentMethod(), self => {
                var locator = self.attachedBody ? self.attachedBody.GetComponent<ModelLocator>() : null;
                return locator && locator.modelTransform ? locator.modelTransform.gameObject.GetComponentInChildren<SkinnedMeshRenderer>() : null;
            })(this);
    }
}
