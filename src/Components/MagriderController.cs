/*
 * Drives a hovering vehicle body through a Rigidbody and implements the game's motor, camera,
 * gravity and flight interfaces on its behalf. Awake caches the sibling components. GetMoveInfo
 * and ModifyJumpParams turn player or AI input into thrust and jump values that are paid for with
 * fuel. Physics changes and the horn and collision sounds are applied where this object has
 * effective authority and relayed to other peers through Command and ClientRpc pairs. FixedUpdate
 * runs the jump-pad drag timer and the shot timer, and updates the speed readout.
 */
using Lanrania;
using MotorAPI;
using RoR2;
using RoR2.CameraModes;
using RoR2.Networking;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace Magrider.Components
{
    [RequireComponent(typeof(CharacterBody), typeof(InputBankTest))]
    [RequireComponent(typeof(MagriderHover), typeof(MagFuel), typeof(MagriderCollision))]
    internal class MagriderController : NetworkBehaviour, IMotor, IPhysMotor, IDisplacementReceiver, ICameraModeProvider, ICharacterGravityParameterProvider, ICharacterFlightParameterProvider
    {
        internal static TextHud texthud;

        private static readonly ConfigVar<float> luminousCooldown = new("Stats", "luminous shot cooldown", 5f);
        private static readonly ConfigVar<float> collisionVolume = new("Misc", "collision volume", 8f);

        [SerializeField]
        private float waxStrength;
        [SerializeField]
        private string collisionSoundName;
        [SerializeField]
        private string collsionRtpcName;


        /// <summary>
        /// Cached once in Awake, so each required sibling component must already be on the object.
        /// </summary>
        internal Rigidbody rigidbody;
        internal MagFuel magFuel;
        internal MagriderCollision collision;
        internal MagriderHover hover;
        internal MagriderAnimator animator;
        internal MagriderThrust motor;
        internal CharacterBody body;
        internal InputBankTest inputBank;
        private CameraRigController cameraRig;
        private bool hasEffectiveAuthority;

        internal bool boost;
        internal float cameraPitch;

        private float dampingCooldown;
        private float honkCooldown;
        private float luminousTimer;

        private float origDrag;

        private CharacterGravityParameters _gravityParameters;
        private CharacterFlightParameters _flightParameters;

        private bool hasAirDrag = true;

        /// <summary>
        /// Refreshed by UpdateAuthority on Start and on every authority change.
        /// </summary>
        internal bool hasAuthority => hasEffectiveAuthority;
        internal bool allowedInput => !body.healthComponent.isInFrozenState;
        internal bool jumpDown => inputBank.jump.down;
        internal bool boosting => boost;
        internal float maxSpeed => body.moveSpeed;
        /// <summary>
        /// The geometric mean of current and base acceleration, so item bonuses count at half
        /// strength in log terms. For example, 80 and 20 give 40.
        /// </summary>
        internal float acceleration => MathF.Sqrt(body.acceleration * body.baseAcceleration);
        /// <summary>
        /// Falls back to the body's own transform when no camera rig was found by GetMoveInfo or
        /// the rig does not allow control.
        /// </summary>
        internal Transform camTransform 
        {
            get 
            { 
                if (!cameraRig || !cameraRig.isControlAllowed) 
                {
                    return transform;
                }
                return cameraRig.transform; 
            }
        }

        /// <summary>
        /// AI bodies use the smoothed move vector and aim direction. Players use raw move data, and
        /// the call also sets cameraRig, which camTransform reads. Sprinting comes from input: more
        /// than 0.5 squared magnitude for AI, or more than 0.5 forward for players.
        /// </summary>
        internal MagriderThrust.MoveType GetMoveInfo(out Vector3 move, out Vector3 look)
        {
            if (!body.master)
            {
                look = move = move = default;
                return MagriderThrust.MoveType.None;
            }
            if (!body.master.playerCharacterMasterController)
            {
                body.isSprinting = inputBank.moveVector.sqrMagnitude > .5f;
                move = inputBank.moveVector;
                look = inputBank.aimDirection;
                return MagriderThrust.MoveType.AI;
            }
            if (PlayerCharacterMasterController.CanSendBodyInput(body.master.playerCharacterMasterController.networkUser, out _, out _, out cameraRig, out var flag) || flag)
            {
                body.isSprinting = inputBank.rawMoveData.y > .5f;
                look = isFlying && cameraRig.isControlAllowed ? cameraRig.transform.forward : transform.forward;
                move = inputBank.rawMoveData;
                return MagriderThrust.MoveType.Player;
            }
            look = move = move = default;
            return MagriderThrust.MoveType.None;
        }
        /// <summary>
        /// Scales the jump by jump power, jump count and landing bonus, then charges fuel for this
        /// frame. Its return value says whether the fuel was available.
        /// </summary>
        internal bool ModifyJumpParams(ref MagriderThrust.JumpParams jumpParams)
        {
            // For example, 1 jump gives 0.5 and 4 jumps give 1.0.
            float slopeMult = .5f * MathF.Sqrt(body.maxJumpCount);
            float landMult = 0;
            if (isGrounded)
            {
                if (body.inventory?.GetItemCountEffective(RoR2Content.Items.FallBoots) > 0)
                {
                    // With every hover node touching and the body upright this is 8. It falls to 0
                    // when tilted 90 degrees or more.
                    landMult = 8 * hover.groundedPortion * Mathf.Max(Vector3.Dot(transform.up, Vector3.up), 0);
                }
            }
            jumpParams.force *= body.jumpPower * (slopeMult + landMult + motor.JumpMult()) * (.05f + hover.gravMult);
            
            // Adds waxStrength once per JumpBoost item.
            jumpParams.torque += waxStrength * (body.inventory ? body.inventory.GetItemCountEffective(RoR2Content.Items.JumpBoost) : 0);

            // Fuel cost per second. With slopeMult 0.5, landMult 0 and a jump duration of 0.5 it
            // is (1 + 1/3) / 0.5, about 2.67.
            float fuelMult = (1 + 2f / 3f * slopeMult + .3f * landMult) / Config.jumpDuration.value;
            return magFuel.TryConsumeMagFuel(fuelMult * Time.deltaTime);
        }

        void IDisplacementReceiver.AddDisplacement(Vector3 displacement)
        {
            // Applied as an instant velocity change of 1.4 times the displacement, regardless of
            // mass.
            rigidbody.AddForce(1.4f * displacement, ForceMode.VelocityChange);
        }
        public void ApplyForceImpulse(in PhysForceInfo physForceInfo)
        {
            // A server without authority forwards the impulse to the owning client. The RPC body
            // ignores it on the host, so it is never applied twice there.
            if (NetworkServer.active && !hasEffectiveAuthority)
            {
                RpcApplyForceImpulse(physForceInfo);
                return;
            }
            rigidbody.AddForce(physForceInfo.force, ForceMode.Impulse);
        }

        public bool ShouldJumpPadActivate(JumpVolume jumpPad)
        {
            if (dampingCooldown > 0)
            {
                return false;
            }
            // For a third of a second further pads are refused. Air drag is removed so the launch
            // is not damped, and FixedUpdate restores it after landing.
            dampingCooldown = 1f / 3f;
            if (hasEffectiveAuthority)
            {
                rigidbody.drag = 0;
                hasAirDrag = false;
            }
            return true;
        }

        CameraModePlayerBasic ICameraModeProvider.playerCameraMode => CameraModeMagrider.playerCamera;
        CameraModePlayerBasic ICameraModeProvider.spectatorCameraMode => CameraModeMagrider.spectatorCamera;

        public bool isGrounded => hover.isGrounded;
        public bool isColliding => collision.collidedThisFrame > 0;
        public Vector3 velocity => rigidbody.velocity;
        public Vector3 velocityAuthority { get => rigidbody.velocity; set => rigidbody.velocity = value; }
        public float mass => rigidbody.mass;

        [field: SerializeField]
        public MotorParams motorParams { get; set; }

        public CharacterGravityParameters gravityParameters
        {
            get => _gravityParameters;
            set
            {
                // Equality check skips redundant writes to the Rigidbody.
                if (_gravityParameters.Equals(value))
                {
                    return;
                }
                _gravityParameters = value;
                useGravity = _gravityParameters.CheckShouldUseGravity();
            }
        }
        public CharacterFlightParameters flightParameters
        {
            get => _flightParameters;
            set
            {
                if (_flightParameters.Equals(value))
                {
                    return;
                }
                _flightParameters = value;
                isFlying = _flightParameters.CheckShouldUseFlight();
            }
        }

        public bool useGravity 
        { 
            get => rigidbody.useGravity; 
            set => rigidbody.useGravity = value;
        }
        public bool isFlying { get; set; }

        private void Awake()
        {
            rigidbody = GetComponent<Rigidbody>();
            magFuel = GetComponent<MagFuel>();
            collision = GetComponent<MagriderCollision>();
            hover = GetComponent<MagriderHover>();
            animator = GetComponent<MagriderAnimator>();
            motor = GetComponent<MagriderThrust>();
            body = GetComponent<CharacterBody>();
            inputBank = GetComponent<InputBankTest>();
            origDrag = rigidbody.drag;
        }

        private void OnEnable()
        {
            InstanceTracker.Add(this);
        }

        private void OnDisable()
        {
            InstanceTracker.Remove(this);
        }

        private void Start()
        {
            UpdateAuthority();
        }
        private void Update()
        {
            CheckHonk();
        }

        /// <summary>
        /// Stickiness is off while the pad cooldown runs, so the hover does not pull the body back
        /// to the ground mid-launch.
        /// </summary>
        private void FixedUpdate()
        {
            hover.blockHover = body.healthComponent.isInFrozenState;
            hover.blockSticky = dampingCooldown > 0 || isFlying;

            if (dampingCooldown > 0)
            {
                dampingCooldown = Math.Max(0, dampingCooldown - Time.deltaTime);
            }
            
            // Drag comes back only once both conditions hold: the body is grounded and the
            // cooldown has reached zero.
            if (!hasAirDrag && isGrounded && dampingCooldown == 0)
            {
                rigidbody.drag = origDrag;
                hasAirDrag = true;
            }
            if (luminousTimer > 0)
            {
                luminousTimer = Math.Max(0, luminousTimer - Time.deltaTime);
            }

            if (texthud.enabled && TextHud.hud.targetBodyObject == gameObject)
            {
                // Converts m/s to km/h. 10 m/s shows "36 km/h", while speeds at or below 3 km/h
                // keep one decimal, such as "2.5 km/h".
                var kmh = velocity.magnitude * 3.6f;
                if (kmh > 3)
                {
                    texthud.UpdateText($"{kmh:0} km/h");
                }
                else
                {
                    texthud.UpdateText($"{kmh:0.0} km/h");
                }
            }
        }

        #region Authority

        /// <summary>
        /// Acts only on instances this peer has authority over. The optional first argument raises
        /// each one by that many units before flipping.
        /// </summary>
        [ConCommand(commandName = "magrider_flip", helpText = "Flips owned Magriders")]
        private static void CcFlipMagriders(ConCommandArgs args)
        {
            if (!InstanceTracker.Any<MagriderController>())
            {
                Debug.LogWarning($"No owned Magriders found");
                return;
            }
            float? height = args.TryGetArgFloat(0);
            foreach (var magrider in InstanceTracker.GetInstancesList<MagriderController>())
            {
                if (!magrider.hasAuthority)
                    continue;
                var rb = magrider.body.rigidbody;

                if (height.HasValue)
                {
                    var position = rb.position;
                    position.y += height.GetValueOrDefault();
                    rb.MovePosition(position);
                }
                // An upright body (up.y > 0) is rolled upside down. Any other body is set right
                // side up, keeping its forward direction.
                rb.MoveRotation(Quaternion.LookRotation(rb.transform.forward, rb.transform.up.y > 0 ? Vector3.down : Vector3.up));
            }
        }

        public override void OnStartAuthority()
        {
            UpdateAuthority();
        }

        public override void OnStopAuthority()
        {
            UpdateAuthority();
        }

        /// <summary>
        /// Hover physics runs only on the authoritative peer, and the KCC mover is told of the same
        /// state.
        /// </summary>
        private void UpdateAuthority()
        {
            hasEffectiveAuthority = Util.HasEffectiveAuthority(this.netIdentity);
            hover.enabled = hasEffectiveAuthority;
            KccBodyMover.OnAuthorityUpdated(gameObject, hasEffectiveAuthority);
        }

        [ClientRpc]
        private void RpcApplyForceImpulse(PhysForceInfo physForceInfo)
        {
            if (!NetworkServer.active)
            {
                ApplyForceImpulse(in physForceInfo);
            }
        }

        #endregion

        #region Honk

        /// <summary>
        /// Only the owning local player can honk. The cooldown length comes from the chosen horn
        /// sound.
        /// </summary>
        private void CheckHonk()
        {
            if (hasEffectiveAuthority && body.isPlayerControlled)
            {
                honkCooldown = Mathf.Max(honkCooldown - Time.deltaTime, 0);
                if (honkCooldown == 0 && Input.GetKeyDown(Config.hornKey.value.MainKey))
                {
                    PlayHonk();
                }
            }
        }
        /// <summary>
        /// Plays at once locally, then relays through the server. The horn enum travels as an int.
        /// </summary>
        private void PlayHonk()
        {
            var honk = Config.hornName.value;
            int index = MagriderHorn.GetRandomIndex(honk, out honkCooldown);
            MagriderHorn.PlaySound(honk, index, gameObject);

            if (!NetworkServer.active)
            {
                CmdPlayHonk((int)honk, index);

                return;
            }
            RpcPlayHonk((int)honk, index);
        }
        [Command]
        private void CmdPlayHonk(int honkName, int honkIndex)
        {
            RpcPlayHonk(honkName, honkIndex);
        }
        [ClientRpc]
        private void RpcPlayHonk(int honkName, int honkIndex)
        {
            // The owner already played the sound in PlayHonk, so it is skipped there to avoid a
            // double honk.
            if (!Util.HasEffectiveAuthority(this.netIdentity))
            {
                MagriderHorn.PlaySound((MagriderHorn.HornName)honkName, honkIndex, gameObject);
            }
        }
        #endregion

        #region Collision

        /// <summary>
        /// Same relay pattern as the horn: local playback first, then a Command from clients or a
        /// ClientRpc from the server.
        /// </summary>
        internal void PlayCollisionSoundNetworked(Vector3 position, float strength)
        {
            PlayCollisionSound(position, strength);

            if (!NetworkServer.active)
            {
                CmdPlayCollisionSound(position, strength);

                return;
            }
            RpcPlayCollisionSound(position, strength);
        }

        private void PlayCollisionSound(Vector3 position, float strength)
        {
            var emitterID = Audio.PointSoundManager.EmitSoundLocal(collisionSoundName, position);
            // Impact strength is scaled by the config volume into the RTPC. For example, 0.5 at
            // the default of 8 gives 4.
            AkSoundEngine.SetRTPCValueByPlayingID(collsionRtpcName, strength * collisionVolume, emitterID);
        }

        [Command]
        private void CmdPlayCollisionSound(Vector3 position, float strength)
        {
            RpcPlayCollisionSound(position, strength);
        }
        [ClientRpc]
        private void RpcPlayCollisionSound(Vector3 position, float strength)
        {
            if (!Util.HasEffectiveAuthority(this.netIdentity))
            {
                PlayCollisionSound(position, strength);
            }
        }

        #endregion

        #region Items

        internal void OnShotFired()
        {
            // The timer gains one cooldown per stack and blocks only once it exceeds one cooldown.
            // With 5 s, two quick shots give stacks (timer 0→5→10), then another stack is possible
            // once the timer decays back to 5.
            if (NetworkServer.active && body.inventory.GetItemCountEffective(DLC2Content.Items.IncreasePrimaryDamage) > 0 && luminousTimer <= luminousCooldown)
            {
                luminousTimer += luminousCooldown;
                body.AddIncreasePrimaryDamageStack();
            }
        }

        #endregion
    }
}
