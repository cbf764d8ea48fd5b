// The one shared helper: what the game would hold for a test. It starts the plugin as BepInEx does
// (after undoing what earlier tests left in the stand-ins' static state) and builds a tank body with
// the components that the mod's prefab carries, in the order [RequireComponent] asks, and ground.
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using Magrider;
using Magrider.Components;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.Networking;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Magrider.Tests {
    static class Game {
        internal static Main Start(string configFolder = null) {
            // Hooks from earlier tests are undone so starting the plugin again does not stack
            // them; the list is copied so the loop holds even if Undo removes the hook from
            // applied.
            foreach(var hook in Hook.applied.ToList()) hook.Undo();
            foreach(var hook in ILHook.applied.ToList()) hook.Undo();
            // Every GameObject left by earlier tests is destroyed, the earlier plugin object among
            // them.
            foreach(var gameObject in GameObject.all.ToList()) Object.Destroy(gameObject);
            NetworkServer.active = NetworkClient.active = false;
            AkSoundEngine.postedEvents.Clear();
            BodyCatalog.availability.Reset();
            // A new temporary folder on each start keeps config files from earlier tests out,
            // unless a folder is passed in to reuse one.
            Paths.ConfigPath = configFolder ?? Directory.CreateTempSubdirectory().FullName;
            return new GameObject("Magrider").AddComponent<Main>();
        }

        /// <summary>What the action writes to the console, where the logs and the game's console go.</summary>
        internal static string Logged(System.Action action) {
            var output = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(output);
            try {
                action();
            }
            finally {
                // Restored in finally, so a throwing action still leaves the console as it was;
                // its exception then passes out and no text is returned.
                System.Console.SetOut(console);
            }
            return output.ToString();
        }

        internal static GameObject Ground(Vector3 center, Vector3 size) {
            var ground = new GameObject("Ground");
            ground.transform.position = center;
            // The box is centred on the object, so center zero and size (50, 1, 50) put its top at
            // y 0.5, one unit under a tank placed at 1.5.
            ground.AddComponent<BoxCollider>().size = size;
            return ground;
        }

        /// <summary>A tank body, built inactive like a prefab, then woken; it has authority unless told otherwise.</summary>
        internal static MagriderController Tank(Vector3 position, bool authority = true) {
            var tank = new GameObject("MagriderBody");
            // Kept inactive so waking happens only at SetActive(true), after the hover settings,
            // mass and authority below are filled in.
            tank.SetActive(false);
            tank.transform.position = position;
            var model = new GameObject("mdlMagrider");
            model.transform.parent = tank.transform;
            model.AddComponent<ChildLocator>();
            // One expression adds the CharacterBody to the tank and gives it to the model's
            // CharacterModel.
            model.AddComponent<CharacterModel>().body = tank.AddComponent<CharacterBody>();
            var cannonPitch = Child(model.transform, "CannonPitch");
            // BarrelExit sits three units along local z from BarrelAction, which hangs under
            // CannonPitch.
            Child(Child(cannonPitch, "BarrelAction"), "BarrelExit").localPosition = new Vector3(0, 0, 3);
            Child(model.transform, "KnobL");
            Child(model.transform, "KnobR");
            tank.AddComponent<ModelLocator>().modelTransform = model.transform;
            tank.AddComponent<BoxCollider>().size = new Vector3(3, 1, 5);
            tank.AddComponent<MeshCollider>();

            // Hover, Rigidbody and NetworkIdentity are never added here yet are fetched below, so
            // adding the controller must bring them.
            var controller = tank.AddComponent<MagriderController>();
            tank.AddComponent<MagriderThrust>();
            tank.AddComponent<MagriderAnimator>();
            tank.AddComponent<HealthComponent>();
            tank.AddComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            tank.AddComponent<EntityStateMachine>();
            tank.AddComponent<CameraTargetParams>();
            tank.AddComponent<NetworkedViewAngles>();
            tank.AddComponent<CharacterNetworkTransform>();
            var skills = tank.AddComponent<SkillLocator>();
            skills.primary = Skill(tank, "MagCannonDef", 3);
            skills.secondary = Skill(tank, "ScopeDef", 1);
            skills.utility = Skill(tank, "MagBurnerDef", 1);
            skills.special = Skill(tank, "MagRechargeDef", 1);

            var hover = tank.GetComponent<MagriderHover>();
            hover.hoverParams = new HoverParams { hEquilibrium = 1, hHeightMult = 2, hPower = 2, hMaxValue = 4, hStrength = 9.81f, d_a = 2, d_b = 0.5f, dUpMult = 2, torqueMult = 1 };
            hover.hoverLayerMask = ~0;
            hover.gravMult = 2;
            hover.nodesReference = ScriptableObject.CreateInstance<HoverNodesReference>();
            hover.nodesReference.hoverNodes = new[] { new Vector2(-1, -2), new Vector2(1, -2), new Vector2(-1, 2), new Vector2(1, 2) };
            // Mass 100, so a force of 200 in the driving tests gives a speed of 2.
            tank.GetComponent<Rigidbody>().mass = 100;
            tank.GetComponent<NetworkIdentity>().hasAuthority = authority;
            tank.SetActive(true);
            return controller;
        }

        static Transform Child(Transform parent, string name) {
            var child = new GameObject(name).transform;
            child.parent = parent;
            return child;
        }

        static GenericSkill Skill(GameObject tank, string name, int stocks) {
            var skill = tank.AddComponent<GenericSkill>();
            skill.skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skill.skillDef.name = name;
            skill.skillDef.baseMaxStock = stocks;
            // Stock starts at the maximum, so every skill begins full.
            skill.stock = stocks;
            return skill;
        }

        /// <summary>Sets a serialized field, as the prefab would carry it.</summary>
        internal static void Set(object component, string field, object value) => Field(component, field).SetValue(component, value);

        internal static object Get(object component, string field) => Field(component, field).GetValue(component);

        /// <summary>
        /// Looks up an instance field, public or not, on the object's runtime type; an unknown name
        /// gives a null FieldInfo, so Set and Get then throw NullReferenceException.
        /// </summary>
        static FieldInfo Field(object component, string field) =>
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        /// <summary>
        /// Reads fuelRemaining off the tank's fuel component and casts it, so that field must hold
        /// a float.
        /// </summary>
        internal static float Fuel(MagriderController tank) => (float)Get(tank.magFuel, "fuelRemaining");
    }
}
