/*
 * Runs the PeekingFreak creature as a networked enemy, with the server making all decisions.
 * DoAIInterval fills a FreakSenses record from line-of-sight checks, and Update adds distance and
 * facing before passing it to FreakBrain.Tick each frame. The resulting decision drives state
 * changes, tongue lashes and hit checks, which reach clients through ClientRpcs. On every peer,
 * LateUpdate feeds FreakVisual with the smoothed ground speed, the replicated state and a local
 * lash timer. Start has to run first, because it creates the brain, the seeded random source and
 * the visual.
 */
using System;
using BepInEx.Logging;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Audio;
using Random = System.Random;

namespace PeekingFreak
{
    /// <summary>
    /// PeekingFreak's body. The pure behaviour lives in FreakBrain; this class decides when to run it and turns its
    /// decisions into movement, sound and network RPCs.
    /// </summary>
    public class PeekingFreakAI : EnemyAI
    {
        /// <summary>
        /// Sound kinds sent to VoiceClientRpc, which maps 1 to yaps, 0 to squeaks and anything else
        /// to wet clips.
        /// </summary>
        const int SoundSqueak = 0;
        const int SoundYap = 1;
        const int SoundWet = 2;

        /// <summary>Walking speed assumed for a player whose own movement speed is not known.</summary>
        const float AssumedPlayerWalkSpeed = 4.6f;

        /// <summary>
        /// Reads the replicated behaviour index, so clients can use it. The server's logic uses
        /// _brain.State instead.
        /// </summary>
        FreakState State => (FreakState)currentBehaviourStateIndex;

        FreakBrain _brain;
        FreakVisual _visual;
        Random _random;
        /// <summary>
        /// Written by DoAIInterval, Update, HitEnemy and OnStateChanged, and consumed by the brain
        /// on the next Tick.
        /// </summary>
        FreakSenses _senses;
        PlayerControllerB _seenPlayer;
        /// <summary>
        /// Horizontal speed measured from frame-to-frame movement and smoothed. It is computed on
        /// every peer and animates the visual.
        /// </summary>
        float _observedSpeed;
        Vector3 _lastPosition;
        /// <summary>
        /// Countdown in seconds until the server picks the next vocal sound.
        /// </summary>
        float _nextSound;
        /// <summary>
        /// Makes sure a dead creature's agent is stopped only once on the server.
        /// </summary>
        bool _stoppedForDeath;

        public override void Start()
        {
            gameObject.hideFlags = HideFlags.None;

            // If the model fails to build, the error is logged and _visual stays null, so
            // LateUpdate skips animation while the AI still runs.
            try
            {
                FreakAssets.EnsureUnityObjects();
                _visual = new FreakVisual(transform);
                dieSFX = FreakAssets.Die;
            }
            catch (Exception exception)
            {
                Plugin.Log.LogError("PeekingFreak model could not be built: " + exception);
            }

            SetUpAudio();
            base.Start();

            // HitEnemy subtracts the hit force, so three hits of force 1 kill it.
            enemyHP = 3;
            // Seeds with the round's map seed plus the enemy index, so each creature in a round
            // gets its own sequence.
            _random = new Random(StartOfRound.Instance.randomMapSeed + thisEnemyIndex);
            _brain = new FreakBrain(_random);
            _lastPosition = transform.position;
            // The first noise comes after 2 to 6 seconds.
            _nextSound = 2f + (float)_random.NextDouble() * 4f;

            currentBehaviourStateIndex = (int)FreakState.Wandering;
            if (IsServer)
            {
                agent.speed = WanderSpeed();
                StartSearch(transform.position);
            }
        }

        /// <summary>
        /// Uses the target's movementSpeed, or the local player's when there is no target. It falls
        /// back to 4.6 when that speed is 0.1 or less, then scales by the clamped percentage.
        /// </summary>
        float ChaseSpeed()
        {
            PlayerControllerB target = targetPlayer;
            if (target == null && GameNetworkManager.Instance != null)
            {
                target = GameNetworkManager.Instance.localPlayerController;
            }

            float baseSpeed = target != null && target.movementSpeed > 0.1f ? target.movementSpeed : AssumedPlayerWalkSpeed;
            return baseSpeed * Mathf.Clamp(Plugin.Settings.ChasePercent.Value, 10f, 300f) / 100f;
        }

        /// <summary>
        /// Worked example: with WalkSpeed 2.6 and ChasePercent 40, the chase speed is 4.6 × 0.4 =
        /// 1.84, so the creature wanders at 1.84.
        /// </summary>
        float WanderSpeed()
        {
            // Chasing is how it catches you, so wandering never outruns it.
            return Mathf.Min(Plugin.Settings.WalkSpeed.Value, ChaseSpeed());
        }

        /// <summary>
        /// Volume is a local setting applied to both sources. They are also routed through the
        /// local player's movement mixer group when that can be found; any exception leaves the
        /// default routing in place.
        /// </summary>
        void SetUpAudio()
        {
            float volume = Mathf.Clamp01(Plugin.Settings.SoundVolume.Value);

            AudioMixerGroup movementGroup = null;
            try
            {
                PlayerControllerB local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
                if (local != null && local.movementAudio != null) movementGroup = local.movementAudio.outputAudioMixerGroup;
            }
            catch (Exception) { }

            AudioSource[] sources = { creatureVoice, creatureSFX };
            foreach (AudioSource source in sources)
            {
                if (source == null) continue;
                source.volume = volume;
                if (movementGroup != null) source.outputAudioMixerGroup = movementGroup;
            }
        }

        public override void Update()
        {
            base.Update();

            float dt = Time.deltaTime;
            Vector3 delta = transform.position - _lastPosition;
            delta.y = 0;
            _lastPosition = transform.position;
            // Frame-rate independent exponential smoothing. At 60 fps the blend factor is 1 −
            // e^(−1/6) ≈ 0.15 per frame.
            if (dt > 0) _observedSpeed = Mathf.Lerp(_observedSpeed, delta.magnitude / dt, 1f - Mathf.Exp(-10f * dt));

            // The lash timer is started by LashClientRpc on every peer and counts up until
            // FreakBrain.LashSeconds. A value of −1 means no lash is in progress.
            if (_localLashTime >= 0) _localLashTime += dt;
            if (_localLashTime >= FreakBrain.LashSeconds) _localLashTime = -1f;

            if (isEnemyDead)
            {
                // The death branch returns before any AI work, so a dead creature neither thinks
                // nor makes noise.
                if (IsServer && !_stoppedForDeath)
                {
                    _stoppedForDeath = true;
                    StopMoving();
                }
                return;
            }

            // Clients stop here. Everything below is server-only decision making.
            if (!IsServer || StartOfRound.Instance == null || StartOfRound.Instance.allPlayersDead) return;

            if (targetPlayer != null)
            {
                Vector3 toTarget = targetPlayer.transform.position - transform.position;
                // Distance is measured in 3D, but facing uses the flattened direction. A target
                // within 30° counts as faced, as does one less than 0.1 m away horizontally.
                _senses.TargetDistance = toTarget.magnitude;
                toTarget.y = 0;
                _senses.FacingTarget = toTarget.sqrMagnitude < 0.01f || Vector3.Angle(transform.forward, toTarget) < 30f;
            }

            // The decision is applied in order: the state setup and its RPC first, then the lash
            // broadcast, then the hit check, all before steering for the new state.
            FreakDecision decision = _brain.Tick(dt, _senses, Plugin.Settings.AttackCooldown.Value);
            if (decision.StateChanged) OnStateChanged();
            if (decision.StartLash) LashClientRpc();
            if (decision.ResolveHit) ResolveTongueHit();

            Steer(dt, decision.Paused);
            MakeNoises(dt);
        }

        /// <summary>
        /// Line-of-sight sensing, run on the AI interval; movement and animation respond to its last result every frame.
        /// </summary>
        public override void DoAIInterval()
        {
            base.DoAIInterval();
            if (isEnemyDead || !IsServer || StartOfRound.Instance.allPlayersDead) return;

            switch (_brain.State)
            {
                // A seen player is only remembered here. OnStateChanged promotes _seenPlayer to
                // targetPlayer when the brain switches to Peeking.
                case FreakState.Wandering:
                    PlayerControllerB seen = CheckLineOfSightForPlayer(70f, 16, 2);
                    if (seen != null && PlayerIsTargetable(seen, false, false, true))
                    {
                        _seenPlayer = seen;
                        _senses.SeesPlayer = true;
                    }
                    else
                    {
                        _senses.SeesPlayer = false;
                    }
                    break;

                case FreakState.Peeking:
                case FreakState.Attacking:
                    bool valid = targetPlayer != null && PlayerIsTargetable(targetPlayer, false, false, true);
                    bool visible = valid && CanSee(targetPlayer);
                    // While attacking, losing sight of the target triggers a wider 90° search for
                    // another targetable player. Because the brain's state does not change,
                    // clients are told about the new target directly.
                    if (_brain.State == FreakState.Attacking && !visible)
                    {
                        PlayerControllerB alternative = CheckLineOfSightForPlayer(90f, 16, 2);
                        if (alternative != null && alternative != targetPlayer && PlayerIsTargetable(alternative, false, false, true))
                        {
                            targetPlayer = alternative;
                            SetMovingTowardsTargetPlayer(alternative);
                            SetStateClientRpc((int)FreakState.Attacking, (int)alternative.playerClientId);
                            valid = visible = true;
                        }
                    }
                    _senses.TargetValid = valid;
                    _senses.TargetVisible = visible;
                    break;
            }
        }

        /// <summary>
        /// Looks from the eye, or 1 m above the body, to the player's camera, or 1.5 m above their
        /// feet. Anything beyond 25 m is never seen, and colliders in the round's mask block the
        /// line while triggers are ignored.
        /// </summary>
        bool CanSee(PlayerControllerB player)
        {
            Vector3 from = eye != null ? eye.position : transform.position + Vector3.up;
            Vector3 to = player.gameplayCamera != null ? player.gameplayCamera.transform.position : player.transform.position + Vector3.up * 1.5f;
            if (Vector3.Distance(from, to) > 25f) return false;

            return !Physics.Linecast(from, to, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// Runs on the server after the brain changes state. It configures movement for the new
        /// state, then broadcasts the state and target id, using −1 when there is no target.
        /// </summary>
        void OnStateChanged()
        {
            switch (_brain.State)
            {
                case FreakState.Peeking:
                    targetPlayer = _seenPlayer;
                    // Keep the target and its line of sight across the boundary; whether the player is still there is
                    // DoAIInterval's job.
                    _senses.SeesPlayer = false;
                    _senses.TargetValid = targetPlayer != null;
                    _senses.TargetVisible = targetPlayer != null;
                    StopMoving();
                    break;

                case FreakState.Attacking:
                    // The target is already known; the peek was what established it.
                    if (targetPlayer != null) SetMovingTowardsTargetPlayer(targetPlayer);
                    _nextSound = 0.4f;
                    break;

                default:
                    targetPlayer = null;
                    _seenPlayer = null;
                    // Clearing the senses stops stale sightings or target flags from immediately
                    // re-triggering the brain.
                    _senses = default;
                    movingTowardsTargetPlayer = false;
                    agent.speed = WanderSpeed();
                    StartSearch(transform.position);
                    // After a chase ends, the next wandering noise comes after 2 to 5 seconds.
                    _nextSound = 2f + (float)_random.NextDouble() * 3f;
                    break;
            }

            SetStateClientRpc((int)_brain.State, targetPlayer != null ? (int)targetPlayer.playerClientId : -1);
        }

        void StopMoving()
        {
            if (currentSearch != null && currentSearch.inProgress) StopSearch(currentSearch);
            movingTowardsTargetPlayer = false;
            if (agent != null && agent.enabled)
            {
                agent.speed = 0f;
                // Zeroing the velocity as well as the speed makes the agent halt at once instead
                // of coasting.
                agent.velocity = Vector3.zero;
            }
        }

        void Steer(float dt, bool paused)
        {
            if (agent == null || !agent.enabled) return;

            switch (_brain.State)
            {
                case FreakState.Wandering:
                    agent.speed = paused ? 0f : WanderSpeed();
                    break;

                case FreakState.Peeking:
                    agent.speed = 0f;
                    FaceTarget(dt, 6f);
                    break;

                case FreakState.Attacking:
                    float chase = ChaseSpeed();
                    // A lash slows the chase to a quarter. At the default 3.68 m/s the creature
                    // closes in at 0.92 m/s while lashing.
                    agent.speed = _brain.IsLashing ? chase * 0.25f : chase;
                    if (_senses.TargetDistance < 3.5f) FaceTarget(dt, 10f);
                    break;
            }
        }

        /// <summary>
        /// Exponential turn toward the target on the flat plane. At rate 6 and 60 fps, each frame
        /// covers about 10% of the remaining angle.
        /// </summary>
        void FaceTarget(float dt, float rate)
        {
            if (targetPlayer == null) return;
            Vector3 to = targetPlayer.transform.position - transform.position;
            to.y = 0;
            if (to.sqrMagnitude < 0.01f) return;
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(to), 1f - Mathf.Exp(-rate * dt));
        }

        /// <summary>Server-side scheduling only; clips are chosen on every client from the replicated index.</summary>
        void MakeNoises(float dt)
        {
            _nextSound -= dt;
            if (_nextSound > 0) return;

            // Pitch ranges from 0.9 to 1.15. Attacking yaps add 0.15.
            float pitch = 0.9f + (float)_random.NextDouble() * 0.25f;
            switch (_brain.State)
            {
                case FreakState.Wandering:
                    double roll = _random.NextDouble();
                    // Roll split: 45% squeak, 30% yap, 25% wet.
                    int kind = roll < 0.45 ? SoundSqueak : roll < 0.75 ? SoundYap : SoundWet;
                    // Clip index 0–2 is wrapped by each client's pool size.
                    VoiceClientRpc(kind, _random.Next(0, 3), pitch);
                    _nextSound = 3.5f + (float)_random.NextDouble() * 5f;
                    break;

                case FreakState.Attacking:
                    VoiceClientRpc(SoundYap, _random.Next(0, 3), pitch + 0.15f);
                    _nextSound = 0.55f + (float)_random.NextDouble() * 0.6f;
                    break;

                default:
                    // Peeking stays silent and checks again every 0.5 s.
                    _nextSound = 0.5f;
                    break;
            }
        }

        // ------------------------------------------------------------------ tongue

        void ResolveTongueHit()
        {
            // The tongue starts 0.8 m up and 0.35 m in front of the body and points along its
            // facing. FreakMath.TongueHits tests each living, controlled player's feet position
            // against it. A wall on the line to 1.2 m above the feet blocks the hit, and the
            // damage itself is applied on the victim's client.
            Vector3 origin = transform.position + Vector3.up * 0.8f + transform.forward * 0.35f;
            Vector3 direction = transform.forward;
            int damage = Mathf.Max(0, Plugin.Settings.TongueDamage.Value);

            foreach (PlayerControllerB player in StartOfRound.Instance.allPlayerScripts)
            {
                if (player == null || !player.isPlayerControlled || player.isPlayerDead) continue;
                Vector3 p = player.transform.position;
                if (!FreakMath.TongueHits(origin.x, origin.y, origin.z, direction.x, direction.y, direction.z, p.x, p.y, p.z)) continue;

                // A wall between the pad and the player spares them.
                if (Physics.Linecast(origin, p + Vector3.up * 1.2f, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore)) continue;

                TongueHitClientRpc((int)player.playerClientId, damage);
            }
        }

        /// <summary>
        /// Lowers HP by the force and plays a squeak wherever it runs, using index 2 wrapped by the
        /// pool size. Only the owner kills the creature at zero HP. On the server, a hit while
        /// wandering marks the hitter as seen so the next Tick can start a peek.
        /// </summary>
        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
            if (isEnemyDead) return;

            enemyHP -= force;
            if (creatureSFX != null && FreakAssets.Squeaks.Length > 0)
            {
                creatureSFX.PlayOneShot(FreakAssets.Squeaks[SoundWet % FreakAssets.Squeaks.Length]);
            }

            if (!IsOwner) return;
            if (enemyHP <= 0)
            {
                StopMoving();
                KillEnemyOnOwnerClient();
            }
            else if (IsServer && _brain.State == FreakState.Wandering && playerWhoHit != null && PlayerIsTargetable(playerWhoHit, false, false, true))
            {
                // Hitting it is how you notice it; don't make it wait for the AI interval to see you.
                _seenPlayer = playerWhoHit;
                _senses.SeesPlayer = true;
            }
        }

        // ------------------------------------------------------------------ visuals

        void LateUpdate()
        {
            // Clients turn toward the target while peeking, or while attacking within 3.5 m, at a
            // fixed rate of 8. The server steers with rates 6 and 10.
            if (!IsServer && !isEnemyDead)
            {
                // Clients turn the body towards the target locally with the same threshold the server steers with.
                float dt = Time.deltaTime;
                bool closing = targetPlayer != null
                    && (State == FreakState.Peeking
                        || (State == FreakState.Attacking && Vector3.Distance(transform.position, targetPlayer.transform.position) < 3.5f));
                if (closing) FaceTarget(dt, 8f);
            }

            // The visual is ticked on every peer, including the server, and while dead.
            _visual?.Tick(Time.deltaTime, _observedSpeed, State, _localLashTime, isEnemyDead, creatureVoice != null && creatureVoice.isPlaying);
        }

        // ------------------------------------------------------------------ networking

        float _localLashTime = -1f;

        [ClientRpc]
        public void SetStateClientRpc(int state, int targetPlayerId)
        {
            // Runs on all clients, including the host. The server keeps its own targetPlayer, and
            // the alert plays only on an actual transition into Peeking, cutting off any current
            // voice.
            bool changed = currentBehaviourStateIndex != state;
            previousBehaviourStateIndex = currentBehaviourStateIndex;
            currentBehaviourStateIndex = state;

            if (!IsServer) targetPlayer = PlayerById(targetPlayerId);

            if (changed && state == (int)FreakState.Peeking && creatureVoice != null && FreakAssets.Alert != null)
            {
                creatureVoice.Stop();
                creatureVoice.pitch = 1f;
                creatureVoice.PlayOneShot(FreakAssets.Alert);
            }
        }

        [ClientRpc]
        public void VoiceClientRpc(int kind, int index, float pitch)
        {
            if (isEnemyDead || creatureVoice == null) return;

            // An out-of-range index is made non-negative and wrapped, so any int selects a clip.
            AudioClip[] pool = kind == SoundYap ? FreakAssets.Yaps : kind == SoundSqueak ? FreakAssets.Squeaks : FreakAssets.Wets;
            if (pool.Length == 0) return;

            creatureVoice.pitch = Mathf.Clamp(pitch, 0.5f, 2f);
            creatureVoice.PlayOneShot(pool[Mathf.Abs(index) % pool.Length]);
        }

        [ClientRpc]
        public void LashClientRpc()
        {
            _localLashTime = 0f;
            if (creatureSFX != null && FreakAssets.Lash != null)
            {
                creatureSFX.PlayOneShot(FreakAssets.Lash);
            }
        }

        /// <summary>
        /// The slap clip depends on the victim's id, so the same player always hears the same slap.
        /// Damage and a 3-unit push along the creature's facing are applied only on the victim's
        /// own client.
        /// </summary>
        [ClientRpc]
        public void TongueHitClientRpc(int playerId, int damage)
        {
            // Everyone hears the smack; only the victim takes it.
            if (creatureSFX != null && FreakAssets.Slaps.Length > 0)
            {
                creatureSFX.PlayOneShot(FreakAssets.Slaps[Mathf.Abs(playerId) % FreakAssets.Slaps.Length]);
            }

            PlayerControllerB player = PlayerById(playerId);
            if (player == null || GameNetworkManager.Instance == null || player != GameNetworkManager.Instance.localPlayerController) return;
            if (player.isPlayerDead || !player.isPlayerControlled || damage <= 0) return;

            Vector3 push = transform.forward * 3f;
            player.DamagePlayer(damage, true, true, CauseOfDeath.Mauling, 0, false, push);
        }

        /// <summary>
        /// Returns null for −1, any out-of-range id, or when there is no round instance.
        /// </summary>
        static PlayerControllerB PlayerById(int id)
        {
            if (StartOfRound.Instance == null) return null;
            var players = StartOfRound.Instance.allPlayerScripts;
            return id >= 0 && id < players.Length ? players[id] : null;
        }
    }
}
