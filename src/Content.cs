/*
 * Supplies the Magrider content pack to the game's content manager. LoadStaticContentAsync loads
 * the asset bundle from the Assets folder next to the plugin and builds the ContentPack from the
 * serializable pack inside it. It then starts the sound bank load and runs DoBody, DoProjectiles
 * and DoSkills one after another, each filling in references on assets found in that pack by name.
 * GenerateContentPackAsync later copies the finished pack to the game, and the static skill
 * definitions become usable by other code once loading completes.
 */
using System;
using System.Collections;
using UnityEngine;
using RoR2;
using UnityEngine.AddressableAssets;
using System.IO;
using System.Reflection;
using Lanrania;
using RoR2.ContentManagement;
using RoR2.Skills;
using static Lanrania.RiskofOptions;

namespace Magrider
{
    class Content : IContentPackProvider
    {
        /// <summary>
        /// Kept after the first load because DoSkills and DoRiskOfOptions load further assets from
        /// it.
        /// </summary>
        static AssetBundle assetBundle;
        internal static ContentPack contentPack;
        internal static SkillDef cannonDef;
        internal static SkillDef blasterDef;
        internal static SkillDef magburnerDef;

        public string identifier => "lanrania.magrdier";

        /// <summary>
        /// The Assets folder beside the executing assembly; both the bundle and the sound bank base
        /// path are read from here.
        /// </summary>
        static string directory => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Assets");

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            AssetBundleCreateRequest assetBundleRequest = AssetBundle.LoadFromFileAsync(Path.Combine(directory, "magriderassets"));
            // ar yields once per frame while reporting progress, so assetBundle is read only after
            // the request has finished.
            yield return ar(assetBundleRequest, args);
            assetBundle = assetBundleRequest.assetBundle;

            AssetBundleRequest serializableContentPack = assetBundle.LoadAssetAsync<SerializableContentPack>("Magrider ContentPack");
            yield return ar(serializableContentPack, args);
            // If the named asset is missing or of another type, the as-cast gives null and the
            // CreateContentPack call throws.
            contentPack = (serializableContentPack.asset as SerializableContentPack).CreateContentPack();

            // sound bank async after async load so it doesn't throw an error for a race condition (doesn't need to happen in the async methods tho so it gets async clause)
            LoadSoundbankAsync();

            //joint concurrency if needed
            yield return DoBody();
            // These run in sequence because each works on contentPack from above; DoBody also
            // reads Config.acceleration, so Config must already be set up.
            yield return DoProjectiles();
            yield return DoSkills();

            if (RiskofOptions.enabled)
            {
                yield return DoRiskOfOptions();
            }
        }
        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            // Copies the pack built during static loading into the output the game reads, relying
            // on LoadStaticContentAsync having finished.
            ContentPack.Copy(contentPack, args.output);
            yield break;
        }
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            yield break;
        }

        internal static void LoadSoundbankAsync()
        {
            // The bank file name below is resolved against this base path, so the bank is loaded
            // only when adding the path succeeds. Either failure is only logged and content
            // loading continues.
            AKRESULT result = AkSoundEngine.AddBasePath(directory);
            if (result == AKRESULT.AK_Success)
            {
                // The callback fires when the bank load ends, possibly after
                // LoadStaticContentAsync has moved on, and only reports failures.
                AkBankManager.LoadBankAsync("MagriderSoundBank.bnk", new AkCallbackManager.BankCallback(delegate (uint in_bankId, IntPtr in_inMemoryBankPtr, AKRESULT in_eLoadResult, object in_Cookie)
                {
                    if (in_eLoadResult != AKRESULT.AK_Success)
                    {
                        log.error($"Error loading bank: MagriderSoundBank.bnk, Error code: {in_eLoadResult}");
                    }
                }));
            }
            else
            {
                log.error($"Error adding base path: {Content.directory}, Error code: {result}");
            }
        }

        internal static IEnumerator ar(AsyncOperation request, LoadStaticContentAsyncArgs args)
        {
            // A request that is already done returns without yielding; progress is Unity's 0 to 1
            // value for the request.
            while (!request.isDone)
            {
                args.ReportProgress(request.progress);
                yield return null; // wait for next frame
            }
        }

        static IEnumerator DoBody()
        {
            var crosshair = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Bandit2/Bandit2Crosshair.prefab");
            var pod = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Toolbot/RoboCratePod.prefab");

            // Both Addressables loads start before either is awaited, so they overlap; yielding a
            // handle waits until its Result is ready.
            yield return crosshair;
            yield return pod;
            var body = contentPack.bodyPrefabs.Find("MagriderBody").GetComponent<CharacterBody>();

            // should be loaded by LoadAssetAsync
            body._defaultCrosshairPrefab = crosshair.Result;
            body.preferredPodPrefab = pod.Result;

            // Sets the prefab's starting acceleration from config; later changes go through the
            // acceleration setter in Config.
            body.baseAcceleration = Config.acceleration;
        }

        static IEnumerator DoProjectiles()
        {
            // explosion visual effect
            var explosion = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/BleedOnHitAndExplode/BleedOnHitAndExplode_Explosion.prefab");

            yield return explosion;
            var cannon = contentPack.projectilePrefabs.Find("MagCannon");
            // Two separate prefabs are made from the one loaded explosion, one per projectile, so
            // each can get its own sound name.
            var cannonImpactExplosion = Utilities.CreatePrefab(explosion.Result, "CannonExplosion");
            cannonImpactExplosion.GetComponent<EffectComponent>().soundName = "magrider_explosion_medium";
            cannonImpactExplosion.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            cannon.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().impactEffect = cannonImpactExplosion;

            var blaster = contentPack.projectilePrefabs.Find("MagBlaster");
            var blasterImpactExplosion = Utilities.CreatePrefab(explosion.Result, "BlasterExplosion");
            blasterImpactExplosion.GetComponent<EffectComponent>().soundName = "magrider_explosion_small";
            blasterImpactExplosion.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            blaster.GetComponent<RoR2.Projectile.ProjectileImpactExplosion>().impactEffect = blasterImpactExplosion;

            // Adding the new effects to the pack's effect list registers them with the rest of the
            // content.
            contentPack.effectDefs.Add(new EffectDef[] {
                new EffectDef(cannonImpactExplosion),
                new EffectDef(blasterImpactExplosion) });
        }

        static IEnumerator DoSkills()
        {
            var rechargesprite = Addressables.LoadAssetAsync<Sprite>("RoR2/Base/Cleanse/texWaterPackIcon.png");
            var cloudshader = Addressables.LoadAssetAsync<Shader>("RoR2/Base/Shaders/HGIntersectionCloudRemap.shader");
            var matphase = assetBundle.LoadAssetAsync<Material>("matPhaseJump-Stubbed");

            yield return rechargesprite;
            yield return cloudshader;
            yield return matphase;
            // The recharge skill's icon is a base-game sprite, assigned only after all three loads
            // above finish.
            contentPack.skillDefs.Find("MagRechargeDef").icon = rechargesprite.Result;

            // Cached in static fields so other code can reach these skill definitions without
            // searching the pack by name.
            cannonDef = contentPack.skillDefs.Find("MagCannonDef");
            blasterDef = contentPack.skillDefs.Find("MagBlasterDef");
            magburnerDef = contentPack.skillDefs.Find("MagBurnerDef");

            (matphase.asset as Material).shader = cloudshader.Result;
        }

        static IEnumerator DoRiskOfOptions()
        {
            var sprite = assetBundle.LoadAssetAsync<Sprite>("icon");

            yield return sprite;
            // SetSprite comes from the static import of RiskofOptions and receives the bundle's
            // icon sprite.
            SetSprite(sprite.asset as Sprite);
        }
    }
}
