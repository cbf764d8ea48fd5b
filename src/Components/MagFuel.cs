/*
 * Keeps a fuel pool for the utility skill and shows it on the body and the HUD. On the authority
 * instance, FixedUpdate refills fuelRemaining over time, at a rate scaled by stock counts and
 * cooldown modifiers. TryConsumeMagFuel drains the pool and RefillMagFuel tops it up. The
 * authority sends its value to the server through CmdSyncFuel into a SyncVar, and the other
 * instances read that value for display. Each step then sets the animator's knob depression and
 * the HUD bar's fill, colour and width. A static hook on scene change sets the shared
 * syncCooldown, which pauses syncing.
 */
using MonoMod.RuntimeDetour;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Magrider.Components
{
    class MagFuel : NetworkBehaviour
    {
        /// <summary>
        /// Shared by every instance and created only outside the editor; in the editor it stays
        /// null, and the null-conditional checks in Start and OnDestroy skip it.
        /// </summary>
        static readonly IDetour detour;
        
        /// <summary>
        /// Seconds for which the authority skips CmdSyncFuel. The scene-change hook sets it to 5,
        /// Start resets it to 0 and authority FixedUpdate counts it down. Being static, one value
        /// serves every instance.
        /// </summary>
        static float syncCooldown;

        [SerializeField]
        float barWidth;
        
        [SerializeField]
        float barHeight;

        [SerializeField]
        Color barActiveColor;

        [SerializeField]
        Color barInactiveColor;

        [SerializeField]
        GameObject overlayPrefab;
        GameObject overlayInstance;
        HudOverlay.OverlayController overlayController;
        RectTransform overlayRectTransform;
        Image frontImage;

        MagriderController controller;

        static float fuelBaseDuration => Config.magburnerDuration;

        static float fuelBaseRecharge => Config.magburnerRecharge;

        float fuelMaxDuration;
        /// <summary>
        /// Time left before regeneration resumes after a consumption. TryConsumeMagFuel sets it to
        /// two frames' worth of time.
        /// </summary>
        float consumedRecently;

        /// <summary>
        /// The server's copy of the authority's fuel. Non-authority instances display this instead
        /// of their own fuelRemaining.
        /// </summary>
        [SyncVar]
        float networkedFuelRemaining;

        float fuelRemaining;

        /// <summary>
        /// The stock-based width last applied to the bar. It starts at 1, which is the value for
        /// one utility stock and no secondary bonus, so the bar is resized only once the value
        /// differs from that.
        /// </summary>
        float currentBarWidth = 1f;

        CharacterBody characterBody => controller.body;

        static MagFuel() {
            if (!Application.isEditor) {
                // HACK: undo detour on scene change so that it only happens once
                detour = Lanrania.HookManager.ManualDetour(typeof(RoR2.Networking.NetworkManagerSystem), nameof(RoR2.Networking.NetworkManagerSystem.ChangeSceneImplementation),
                    new Func<Func<RoR2.Networking.NetworkManagerSystem, string, object>, RoR2.Networking.NetworkManagerSystem, string, object>(NetworkManagerSystem_ChangeSceneImplementation));
            }
        }

        void Awake() {
            controller = GetComponent<MagriderController>();
            fuelMaxDuration = fuelBaseDuration;
            fuelRemaining = fuelBaseDuration;
        }

        void FixedUpdate() {
            var skill = characterBody.skillLocator.utilityBonusStockSkill;
            if (skill) {
                var secondary = characterBody.skillLocator.secondaryBonusStockSkill;
                float sBonus = secondary ? 0.6f * (secondary.maxStock - 1) : 0;
                // Example with a base duration of 3: one utility stock and no secondary bonus
                // gives 3 * (1 + 1 + 0) / 2 = 3. Three utility stocks and two secondary stocks
                // (sBonus 0.6) give 3 * 4.6 / 2 = 6.9.
                fuelMaxDuration = fuelBaseDuration * (1 + skill.maxStock + sBonus) / 2;

                float fillPortion;
                if (Util.HasEffectiveAuthority(netIdentity)) {
                    // Regeneration runs when nothing was consumed recently, on the step the
                    // consume timer runs out, or when cooldownScale is zero. Short-circuiting
                    // means the timer is only ticked while it is positive.
                    if (consumedRecently <= 0 || TickDownConsumeTimer() || skill.cooldownScale == 0) {
                        float cooldown = skill.cooldownScale;
                        // A zero cooldownScale is replaced by 0.1 so that 1 / cooldown below stays
                        // finite, giving a tenfold rate.
                        if (cooldown == 0)
                            cooldown = 0.1f;
                        // At cooldownScale 1 with no flat reduction, the base pool refills in
                        // fuelBaseRecharge seconds. For example, base 3 and recharge 6 give 0.5
                        // per second, and a cooldownScale of 0.5 doubles that. The result is
                        // clamped to the current maximum.
                        if (fuelRemaining < fuelMaxDuration)
                            fuelRemaining = Mathf.Min(fuelRemaining + Time.deltaTime * fuelBaseDuration / fuelBaseRecharge * (1 / cooldown + skill.flatCooldownReduction / 1.5f), fuelMaxDuration);
                    }

                    // With no pause active, the value is sent every fixed step.
                    if (syncCooldown == 0) {
                        CmdSyncFuel(fuelRemaining);
                    } else {
                        syncCooldown = Mathf.Max(syncCooldown - Time.deltaTime, 0);
                    }

                    // magburner stocks
                    if (skill.skillDef == Content.magburnerDef) {
                        // Stock is all-or-nothing: full stock while fuel exceeds 1.3 times the
                        // magburner cost, otherwise zero. The bar colour below follows this stock.
                        skill.stock = fuelRemaining > Config.magburnerCost * 1.3f ? skill.maxStock : 0;
                    }

                    fillPortion = fuelRemaining / fuelMaxDuration;
                } else {
                    // Non-authority instances derive the maximum locally from the same skill
                    // stocks and use the synced fuel.
                    fillPortion = networkedFuelRemaining / fuelMaxDuration;
                }

                controller.animator.SetKnobDepression(fillPortion);

                if (overlayInstance) {
                    frontImage.fillAmount = fillPortion;
                    frontImage.color = skill.stock > 0 ? barActiveColor : barInactiveColor;
                
                    // The bar is resized only when the stock-derived width changes.
                    if (currentBarWidth != skill.maxStock + sBonus) {
                        currentBarWidth = skill.maxStock + sBonus;
                        // Width is ln(w * (e - 1) + 1) * barWidth. For w = 1 this is ln(e) = 1,
                        // giving exactly barWidth; w = 2 gives about 1.49 times barWidth, so each
                        // extra stock adds less.
                        overlayRectTransform.sizeDelta = new Vector2(MathF.Log(currentBarWidth * (Mathf.Exp(1) - 1) + 1) * barWidth, barHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true on the step the timer reaches zero, so regeneration resumes within that
        /// same step.
        /// </summary>
        private bool TickDownConsumeTimer() {
            consumedRecently -= Time.deltaTime;
            return consumedRecently <= 0;
        }

        /// <summary>
        /// Rejects any amount larger than the remaining fuel and leaves the pool unchanged;
        /// draining to exactly zero is allowed. A consumption every step keeps regeneration paused.
        /// </summary>
        public bool TryConsumeMagFuel(float amount) {
            if (fuelRemaining - amount < 0) {
                return false;
            }
            fuelRemaining -= amount;
            consumedRecently = 2 * Time.deltaTime;
            return true;
        }

        /// <summary>
        /// Adds the base duration times (1 + maxStock) / 2, which is the maximum formula without
        /// the secondary bonus. It is clamped to the maximum computed in the last FixedUpdate and
        /// does nothing without a utility skill.
        /// </summary>
        public void RefillMagFuel() {
            var skill = characterBody.skillLocator.utilityBonusStockSkill;
            if (skill) {
                fuelRemaining = Mathf.Min(fuelRemaining + fuelBaseDuration * (1 + skill.maxStock) / 2, fuelMaxDuration);
            }
        }

        /// <summary>
        /// Runs on the server; the SyncVar then carries the value to the other clients.
        /// </summary>
        [Command]
        void CmdSyncFuel(float fuel) {
            networkedFuelRemaining = fuel;
        }

        /// <summary>
        /// Clears any pause left from a scene change and reapplies the detour if another instance's
        /// OnDestroy undid it.
        /// </summary>
        void Start() {
            syncCooldown = 0;
            if (detour?.IsApplied == false)
                detour.Apply();
        }

        void OnDestroy() {
            if (detour?.IsApplied == true)
                detour.Undo();
        }

        /// <summary>
        /// Sets a 5-second sync pause before the original scene change runs, then returns the
        /// original result unchanged.
        /// </summary>
        static object NetworkManagerSystem_ChangeSceneImplementation(Func<RoR2.Networking.NetworkManagerSystem, string, object> orig, RoR2.Networking.NetworkManagerSystem self, string newSceneName) {
            syncCooldown = 5;
            return orig(self, newSceneName);
        }

        void OnEnable() {
            HudOverlay.OverlayCreationParams overlayCreationParams = new HudOverlay.OverlayCreationParams {
                prefab = overlayPrefab,
                childLocatorEntry = "CrosshairExtras"
            };
            // The overlay's GameObject is not returned here; it arrives later through
            // onInstanceAdded.
            overlayController = HudOverlay.HudOverlayManager.AddOverlay(gameObject, overlayCreationParams);
            overlayController.onInstanceAdded += OnOverlayInstanceAdded;
        }

        void OnDisable() {
            if (overlayController != null) {
                overlayController.onInstanceAdded -= OnOverlayInstanceAdded;
                HudOverlay.HudOverlayManager.RemoveOverlay(overlayController);
            }
        }

        /// <summary>
        /// Caches the references FixedUpdate uses. Until this runs, overlayInstance is unset and
        /// bar updates are skipped. The instance needs a ChildLocator entry "Front" holding an
        /// Image.
        /// </summary>
        void OnOverlayInstanceAdded(HudOverlay.OverlayController controller, GameObject instance) {
            overlayInstance = instance;
            overlayRectTransform = instance.GetComponent<RectTransform>();
            ChildLocator locator = instance.GetComponent<ChildLocator>();
            frontImage = locator.FindChild("Front").GetComponent<Image>();
        }
    }
}
