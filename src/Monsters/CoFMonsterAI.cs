/*
 * Runs a monster built from a GoldSrc model as a networked game enemy. The owning client makes the
 * decisions in DoAIInterval, a state machine of roam, chase, melee and ranged, plus emerge and
 * submerge for lurkers. Every client's Update notices state changes and reacts to them: it plays
 * clips and sounds, fits the hitbox to the bones, moves the hover node and deals damage only to
 * its own local player. Start must run first, because it resolves the definition and runtime data
 * from definitionId, builds the mesh from a seeded body choice and looks up every clip. Strikes
 * come from animation events, or from a timer set at half the clip's length.
 */
using System.Collections.Generic;
using CryOfFearMonsters.GoldSrc;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;
using Random = System.Random;

namespace CryOfFearMonsters.Monsters
{
    /// <summary>
    /// Behaviour states are the int constants below, passed to SwitchToBehaviourState; every client
    /// reads the current one back from currentBehaviourStateIndex and reacts in Update.
    /// </summary>
    public class CoFMonsterAI : EnemyAI
    {
        // Our states.
        public const int StateRoam = 0;
        public const int StateChase = 1;
        public const int StateMelee = 2;
        public const int StateRanged = 3;
        public const int StateEmerge = 4;
        public const int StateSubmerge = 5;
        public const int StateCount = 6;

        /// <summary>
        /// Key handed to MonsterRuntime.Get in Start; if no definition comes back, _def stays null
        /// and most methods return early, leaving the creature inert.
        /// </summary>
        public string definitionId;

        public MdlAnimator mdl;
        public SkinnedMeshRenderer body;
        /// <summary>
        /// Reshaped every frame by FitHitbox when it is a CapsuleCollider; disabled while a lurker
        /// is hidden and after death.
        /// </summary>
        public Collider hitbox;
        /// <summary>
        /// Plays _rt.Loop on repeat; ApplyVisibility starts it when the creature is visible and
        /// stops it while hidden or dead.
        /// </summary>
        public AudioSource loopSource;
        /// <summary>
        /// Only used when the definition has a positive HoverHeight; TickHover moves its local Y.
        /// </summary>
        public Transform hover;

        /// <summary>
        /// Runtime data for the definition: sound sets, the loop clip and the damage causes passed
        /// to DamagePlayer.
        /// </summary>
        private MonsterRuntime _rt;
        private MonsterDefinition _def;
        /// <summary>
        /// Seeded from the network id in Start so body and clip picks match across clients.
        /// </summary>
        private Random _rng;
        private float _scale = 1f;

        // Clips we use, looked up once in Start.
        private readonly List<MdlModel.Clip> _flinches = new List<MdlModel.Clip>();
        private readonly List<MdlModel.Clip> _deaths = new List<MdlModel.Clip>();
        /// <summary>
        /// Any of these can be null when the model lacks the clip, and later code checks before
        /// use; _idle falls back to the model's first clip instead.
        /// </summary>
        private MdlModel.Clip _idle, _walk, _run, _melee, _ranged, _stun, _hidden, _appear, _disappear;

        // Timing.
        private float _stateStarted;
        /// <summary>
        /// Time the chase target was last confirmed; non-lurkers give up after LoseTargetAfter
        /// seconds without it.
        /// </summary>
        private float _lastSeenTarget;
        /// <summary>
        /// Time a lurker's target first left LurkLoseRange; -1 while the target is in range.
        /// </summary>
        private float _outOfRangeSince = -1f;
        /// <summary>
        /// Earliest Time.time at which the next melee or ranged attack may start.
        /// </summary>
        private float _nextMelee, _nextRanged;
        /// <summary>
        /// Deadline for looking around a heard noise; 0 means not investigating.
        /// </summary>
        private float _investigateUntil;
        /// <summary>
        /// ChooseAnimation leaves the current clip alone until this time so a flinch can play out.
        /// </summary>
        private float _flinchUntil;

        // Movement measure, for picking walk or run animation.
        private Vector3 _lastPos;
        /// <summary>
        /// Smoothed ground speed in units per second, measured from position changes rather than
        /// read from the agent, so it is available on every client.
        /// </summary>
        private float _speed;

        // Sound pacing.
        private float _nextVoice;
        private float _nextAura;

        // State edges.
        private int _lastState = -1;
        /// <summary>
        /// Time at which a timed strike fires, or -1 when none is pending; _pendingRanged says
        /// which kind.
        /// </summary>
        private float _pendingStrike = -1f;
        private bool _pendingRanged;
        /// <summary>
        /// Time at which the body renderer gets switched off after death, or -1; while set,
        /// ApplyVisibility leaves body.enabled alone.
        /// </summary>
        private float _hideBodyAt = -1f;
        private bool _deathHandled;
        /// <summary>
        /// Current hover offset, eased toward its target by TickHover.
        /// </summary>
        private float _hoverY;
        /// <summary>
        /// Guards CleanUpLeftover so its teardown runs once even though Update keeps calling it.
        /// </summary>
        private bool _cleanedUp;

        public override void Start()
        {
            // The runtime is resolved before base.Start, and the definition comes from it; a
            // missing runtime gives a null _def and the early return below.
            _rt = MonsterRuntime.Get(definitionId);
            _def = _rt?.Def;

            base.Start();

            if (_def == null)
            {
                Plugin.Log.LogError($"No monster definition '{definitionId}' on {name}.");
                return;
            }

            // Sets how often the base class runs DoAIInterval, here five decisions a second.
            AIIntervalTime = 0.2f;
            enemyHP = Plugin.Cfg.Health(_def);

            _scale = Plugin.Cfg.Scale(_def);

            // Animation and appearance work the same for every client, so everyone computes the
            // same drawing. The numbers that matter (position, target, health) are synced.
            mdl.Init();
            var model = mdl.Model;

            // The seed derives from NetworkObjectId, which all clients share. Draws in Start
            // happen in a fixed order, so adding or reordering a draw changes the picks, though
            // clients still agree with each other.
            _rng = new Random((int)(NetworkObjectId * 2654435761UL % int.MaxValue));
            var choices = PickBody(model);
            body.sharedMesh = model.GetMesh(choices, out var materials);
            body.sharedMaterials = materials;

            // A missing IdleClip falls back to the first clip, so _idle is set whenever the model
            // has any clips.
            _idle = model.FindClip(_def.IdleClip) ?? model.Clips[0];
            _walk = Pick(Prefixed(model, _def.WalkPrefix));
            _run = Pick(Prefixed(model, _def.RunPrefix));
            // Explicit AttackClips win over AttackPrefix. Named returns an empty list rather than
            // null when none of the names are found, so the prefix is not tried and _melee ends up
            // null. An empty AttackClips array likewise disables melee.
            _melee = Pick(Named(model, _def.AttackClips) ?? Prefixed(model, _def.AttackPrefix));
            _ranged = model.FindClip(_def.RangedClip);
            _hidden = model.FindClip(_def.HiddenClip);
            _appear = model.FindClip(_def.AppearClip);
            _disappear = model.FindClip(_def.DisappearClip);

            // Duplicate or unknown flinch names are dropped, so _flinches holds each clip that was
            // found once.
            foreach (var name in _def.FlinchClips)
            {
                var clip = model.FindClip(name);
                if (clip != null && !_flinches.Contains(clip)) _flinches.Add(clip);
            }
            // Stun falls back to the last flinch found, then to idle, so _stun is never null while
            // _idle is set.
            _stun = model.FindClip(_def.StunClip) ??
                    (_flinches.Count > 0 ? _flinches[_flinches.Count - 1] : _idle);

            // Prefixed returns null when nothing matches, so the empty list keeps _deaths usable,
            // with Count 0 meaning no death clip.
            _deaths.AddRange(Prefixed(model, _def.DeathPrefix) ?? new List<MdlModel.Clip>());

            _hoverY = _def.HoverHeight;

            mdl.OnAnimEvent += HandleAnimEvent;
            // A lurker with a hidden clip starts hidden; anything else starts idle.
            mdl.Play(_def.Lurker && _hidden != null ? _hidden : _idle, true, 0f, false);
            _lastPos = transform.position;

            // The first voice line waits 4 to 12 seconds after spawn.
            _nextVoice = Time.time + 4f + (float)_rng.NextDouble() * 8f;

            // Hides a lurker's body and hitbox from the start, since it begins in the roam state.
            ApplyVisibility();

            // The continuous loop for this creature, sent out through its speaker.
            if (loopSource != null && _rt.Loop != null)
            {
                loopSource.clip = _rt.Loop;
                loopSource.loop = true;
            }

            // Only the owner drives decisions.
            if (IsOwner)
            {
                // A stationary non-lurker gets speed 0 but still starts a search.
                agent.speed = Moves ? _def.RoamSpeed : 0f;
                StartSearch(transform.position);
            }
        }

        /// <summary>
        /// Lurkers count as moving even when Stationary is set.
        /// </summary>
        private bool Moves => !_def.Stationary || _def.Lurker;
        /// <summary>
        /// Chasing needs both a non-stationary definition and a walk or run clip; without them
        /// ChaseTick only turns toward the target.
        /// </summary>
        private bool CanChase => !_def.Stationary && (_walk != null || _run != null);
        /// <summary>
        /// Melee needs a found clip, and an explicitly empty AttackClips array turns it off.
        /// </summary>
        private bool HasMelee => _melee != null && (_def.AttackClips == null || _def.AttackClips.Length > 0);

        // ------------------------------------------------------------- appearance

        private int[] PickBody(MdlModel model)
        {
            // One chosen submodel index per body part, handed to GetMesh.
            var result = new int[model.File.BodyParts.Length];
            for (var bp = 0; bp < result.Length; bp++)
            {
                var models = model.File.BodyParts[bp].Models;
                // BodyPrefer is matched by position; parts beyond its length, or with a null or
                // empty entry, fall through to a random choice.
                var preferred = _def.BodyPrefer != null && bp < _def.BodyPrefer.Length
                    ? _def.BodyPrefer[bp] : null;

                var chosen = -1;
                if (!string.IsNullOrEmpty(preferred))
                    for (var m = 0; m < models.Length; m++)
                        if (string.Equals(models[m].Name, preferred, System.StringComparison.OrdinalIgnoreCase))
                        { chosen = m; break; }

                if (chosen < 0)
                {
                    // The random pick skips submodels whose name contains ExcludeBodyToken,
                    // compared without case. If every submodel is excluded, all are allowed again,
                    // and a part that offers no choices gets index 0.
                    var choices = model.ModelChoices(bp, name =>
                        string.IsNullOrEmpty(_def.ExcludeBodyToken) ||
                        name.IndexOf(_def.ExcludeBodyToken, System.StringComparison.OrdinalIgnoreCase) < 0);
                    if (choices.Count == 0) choices = model.ModelChoices(bp, null);
                    chosen = choices.Count > 0 ? choices[_rng.Next(choices.Count)] : 0;
                }
                result[bp] = chosen;
            }
            return result;
        }

        private static List<MdlModel.Clip> Prefixed(MdlModel m, string prefix)
        {
            // Returns null rather than an empty list so callers can chain with ??.
            if (string.IsNullOrEmpty(prefix)) return null;
            var list = m.ClipsStartingWith(prefix);
            return list.Count > 0 ? list : null;
        }

        private static List<MdlModel.Clip> Named(MdlModel m, string[] names)
        {
            if (names == null) return null;
            var list = new List<MdlModel.Clip>();
            foreach (var n in names)
            {
                var c = m.FindClip(n);
                if (c != null) list.Add(c);
            }
            return list;
        }

        private MdlModel.Clip Pick(List<MdlModel.Clip> list)
        {
            // Returns null for a missing or empty list; otherwise a uniform random entry from the
            // seeded _rng.
            return list == null || list.Count == 0 ? null : list[_rng.Next(list.Count)];
        }

        // ------------------------------------------------------------- states

        private static bool HoldsStill(int state)
        {
            // States in which the agent is stopped and its velocity held at zero.
            return state == StateMelee || state == StateRanged ||
                   state == StateEmerge || state == StateSubmerge;
        }

        private void SetState(int state)
        {
            // The timer restarts even when state is unchanged, so calling SetState again extends
            // the wait in DoAIInterval.
            _stateStarted = Time.time;
            // Agent calls are skipped when it is off the navmesh, where setting isStopped would
            // not work.
            if (agent != null && agent.enabled && agent.isOnNavMesh)
            {
                agent.isStopped = HoldsStill(state);
                if (agent.isStopped) agent.velocity = Vector3.zero;
            }
            // Switching only on a real change avoids resending the state over the network.
            if (currentBehaviourStateIndex != state)
                SwitchToBehaviourState(state);
        }

        private void TickMovement(int state)
        {
            // Runs every frame on the owner and overrides the speed set in DoAIInterval while
            // turning.
            if (!IsOwner || agent == null || !agent.enabled || !agent.isOnNavMesh) return;

            if (HoldsStill(state) || stunNormalizedTimer > 0f)
            {
                agent.velocity = Vector3.zero;
                return;
            }

            if (agent.isStopped) agent.isStopped = false;

            // A TurnSlowdown of 1 or more turns the corner slowdown off.
            if (_def.TurnSlowdown >= 1f) return;

            // Slow down while we are turning a sharp corner, then speed back up.
            var desired = agent.desiredVelocity;
            desired.y = 0f;
            if (desired.sqrMagnitude < 0.01f) return;

            var angle = Vector3.Angle(transform.forward, desired);
            // Scale goes from 1 at 15 degrees down to TurnSlowdown at 90 degrees. Example:
            // TurnSlowdown 0.4 and a 52.5 degree turn give InverseLerp 0.5 and factor 0.7, so a
            // chase speed of 6 becomes 4.2.
            var factor = Mathf.Lerp(1f, _def.TurnSlowdown, Mathf.InverseLerp(15f, 90f, angle));
            var full = state == StateChase ? Plugin.Cfg.ChaseSpeed(_def) : _def.RoamSpeed;
            agent.speed = full * factor;
        }

        public override void DoAIInterval()
        {
            base.DoAIInterval();
            if (_def == null || isEnemyDead || StartOfRound.Instance.allPlayersDead) return;

            // While stunned the agent is held still and no state logic runs.
            if (stunNormalizedTimer > 0f)
            {
                agent.speed = 0f;
                return;
            }

            // Seconds spent in the current state, used by the timed states below.
            var elapsed = Time.time - _stateStarted;

            switch (currentBehaviourStateIndex)
            {
                case StateRoam:
                    agent.speed = Moves ? _def.RoamSpeed : 0f;

                    if (_def.Lurker)
                    {
                        // Lurkers ignore sight and spring on whoever comes within
                        // LurkTriggerRange, height permitting.
                        var sprung = ClosestTargetablePlayer(_def.LurkTriggerRange);
                        if (sprung != null) BeginEmerge(sprung);
                        break;
                    }

                    // Sight check with a 70 degree cone, SightRange rounded to whole units, and a
                    // close-range radius of 3.
                    var seen = CheckLineOfSightForPlayer(70f, Mathf.RoundToInt(_def.SightRange), 3);
                    if (seen != null && PlayerIsTargetable(seen))
                    {
                        BeginChase(seen);
                        break;
                    }

                    // Looking about for a moment after hearing something, then back to walking.
                    if (_investigateUntil > 0f && Time.time > _investigateUntil)
                    {
                        _investigateUntil = 0f;
                        StartSearch(transform.position);
                    }
                    break;

                case StateEmerge:
                    agent.speed = 0f;
                    // Waits for the appear clip, but at least 0.3 seconds, before chasing.
                    if (elapsed >= Mathf.Max(0.3f, _appear?.Duration ?? 0.3f))
                        SetState(StateChase);
                    break;

                case StateChase:
                    ChaseTick();
                    break;

                case StateMelee:
                    agent.speed = 0f;
                    // Waits for the melee clip, at least 0.4 seconds and 1 second when there is no
                    // clip, so the strike can land first.
                    if (elapsed >= Mathf.Max(0.4f, _melee?.Duration ?? 1f))
                    {
                        // One-shot attackers die at the end of their attack instead of going on
                        // cooldown.
                        if (_def.DiesAfterAttack) { KillEnemyOnOwnerClient(); break; }
                        _nextMelee = Time.time + _def.AttackCooldown;
                        SetState(StateChase);
                    }
                    break;

                case StateRanged:
                    agent.speed = 0f;
                    if (elapsed >= Mathf.Max(0.5f, _ranged?.Duration ?? 1f))
                    {
                        _nextRanged = Time.time + _def.RangedCooldown;
                        SetState(StateChase);
                    }
                    break;

                case StateSubmerge:
                    agent.speed = 0f;
                    // After the disappear clip, the lurker drops its target and goes back to
                    // hidden roaming.
                    if (elapsed >= Mathf.Max(0.2f, _disappear?.Duration ?? 0.2f))
                    {
                        targetPlayer = null;
                        movingTowardsTargetPlayer = false;
                        SetState(StateRoam);
                        StartSearch(transform.position);
                    }
                    break;
            }
        }

        private void ChaseTick()
        {
            // A lost or untargetable target is first replaced by a nearby player (lurkers) or one
            // in sight (others) before the chase is abandoned.
            if (targetPlayer == null || !PlayerIsTargetable(targetPlayer))
            {
                var spotted = _def.Lurker
                    ? ClosestTargetablePlayer(_def.LurkLoseRange)
                    : CheckLineOfSightForPlayer(70f, Mathf.RoundToInt(_def.SightRange), 3);
                if (spotted != null && PlayerIsTargetable(spotted))
                {
                    targetPlayer = spotted;
                    _lastSeenTarget = Time.time;
                }
                else { LoseTarget(); return; }
            }

            var eyePoint = targetPlayer.gameplayCamera.transform.position;
            // Range is 1.5 times the larger of SightRange and RangedMax, so a chase sees farther
            // than roaming. Example: SightRange 20 and RangedMax 30 give 45.
            var visible = CheckLineOfSightForPosition(eyePoint, 100f,
                Mathf.RoundToInt(Mathf.Max(_def.SightRange, _def.RangedMax) * 1.5f), 3f, null);

            if (visible) _lastSeenTarget = Time.time;

            var distance = Vector3.Distance(transform.position, targetPlayer.transform.position);

            // Lurkers let go once no one has been near for a while.
            if (_def.Lurker)
            {
                if (distance > _def.LurkLoseRange)
                {
                    if (_outOfRangeSince < 0f) _outOfRangeSince = Time.time;
                }
                else _outOfRangeSince = -1f;

                // A lurker gives up once its target has stayed beyond LurkLoseRange for more than
                // 4 seconds; coming back in range resets the timer.
                if (_outOfRangeSince > 0f && Time.time - _outOfRangeSince > 4f)
                {
                    _outOfRangeSince = -1f;
                    LoseTarget();
                    return;
                }
            }
            else if (Time.time - _lastSeenTarget > _def.LoseTargetAfter)
            {
                LoseTarget();
                return;
            }

            // Reach grows with scale but never shrinks below AttackRange. Example: AttackRange 2
            // gives 3 at scale 1.5 and stays 2 at scale 0.5.
            if (HasMelee && distance <= _def.AttackRange * Mathf.Max(1f, _scale) && Time.time >= _nextMelee)
            {
                agent.speed = 0f;
                SetState(StateMelee);
                return;
            }

            // Ranged attacks need line of sight, a distance between RangedMin and RangedMax, and
            // the cooldown to have passed; melee is checked first and wins when both apply.
            if (_ranged != null && visible &&
                distance >= _def.RangedMin && distance <= _def.RangedMax && Time.time >= _nextRanged)
            {
                agent.speed = 0f;
                SetState(StateRanged);
                return;
            }

            if (CanChase)
            {
                agent.speed = Plugin.Cfg.ChaseSpeed(_def);
                SetMovingTowardsTargetPlayer(targetPlayer);
            }
            else
            {
                agent.speed = 0f;
                movingTowardsTargetPlayer = false;
                moveTowardsDestination = false;
            }
        }

        private PlayerControllerB ClosestTargetablePlayer(float range)
        {
            PlayerControllerB found = null;
            // best starts at range, so only players strictly closer than range qualify, and each
            // later match must be closer still.
            var best = range;
            foreach (var player in StartOfRound.Instance.allPlayerScripts)
            {
                if (player == null || !PlayerIsTargetable(player)) continue;
                var d = Vector3.Distance(transform.position, player.transform.position);
                if (d >= best) continue;
                // Mind the height, so someone on another floor is not noticed through a ceiling.
                if (Mathf.Abs(player.transform.position.y - transform.position.y) >= (_def.Outside ? 8f : 3f)) continue;
                best = d;
                found = player;
            }
            return found;
        }

        private void BeginChase(PlayerControllerB player)
        {
            // The running search is stopped so it does not compete with the chase destination.
            if (currentSearch != null && currentSearch.inProgress) StopSearch(currentSearch);
            _investigateUntil = 0f;
            _lastSeenTarget = Time.time;
            targetPlayer = player;
            if (CanChase) SetMovingTowardsTargetPlayer(player);
            SetState(StateChase);
        }

        private void BeginEmerge(PlayerControllerB player)
        {
            if (currentSearch != null && currentSearch.inProgress) StopSearch(currentSearch);
            targetPlayer = player;
            _lastSeenTarget = Time.time;
            // No SetMovingTowardsTargetPlayer here; the emerge state holds still and hands over to
            // chase once its clip has played.
            agent.speed = 0f;
            SetState(StateEmerge);
        }

        private void LoseTarget()
        {
            // Lurkers keep their target until the submerge state ends, which clears it in
            // DoAIInterval.
            if (_def.Lurker)
            {
                SetState(StateSubmerge);
                return;
            }

            targetPlayer = null;
            movingTowardsTargetPlayer = false;
            SetState(StateRoam);
            StartSearch(transform.position);
        }

        public override void DetectNoise(Vector3 noisePosition, float noiseLoudness, int timesPlayedInOneSpot = 0, int noiseID = 0)
        {
            base.DetectNoise(noisePosition, noiseLoudness, timesPlayedInOneSpot, noiseID);

            // Only the owner reacts, and only when roaming and able to move; lurkers ignore noise.
            if (!IsOwner || isEnemyDead || _def == null) return;
            if (_def.Lurker || !Moves) return;
            if (currentBehaviourStateIndex != StateRoam) return;
            // Ignores quiet noises (loudness below 0.25), sounds repeated more than 5 times in one
            // spot, and anything farther than 25 units.
            if (noiseLoudness < 0.25f || timesPlayedInOneSpot > 5) return;
            if (Vector3.Distance(transform.position, noisePosition) > 25f) return;

            if (currentSearch != null && currentSearch.inProgress) StopSearch(currentSearch);
            // Walks to the noise and sets an 8 second window, after which DoAIInterval starts a
            // fresh search unless something was seen first.
            SetDestinationToPosition(noisePosition, true);
            _investigateUntil = Time.time + 8f;
        }

        // ------------------------------------------------------------- visual side

        public override void Update()
        {
            // Leftover instances from an old round can still be updated while the game tears
            // its session down, or once the ship is back in orbit. Clean them up here.
            if (StartOfRound.Instance == null || RoundManager.Instance == null ||
                NetworkManager.Singleton == null || !NetworkManager.Singleton.IsListening ||
                StartOfRound.Instance.inShipPhase)
            {
                // Only a vanished session or stopped network destroys the object locally; a
                // creature still present in orbit goes through a despawn instead.
                CleanUpLeftover(sessionGone: StartOfRound.Instance == null ||
                                             RoundManager.Instance == null ||
                                             NetworkManager.Singleton == null ||
                                             !NetworkManager.Singleton.IsListening);
                return;
            }

            base.Update();
            if (_def == null || mdl == null || mdl.Model == null) return;

            // Measure how fast it is really moving, for walk or run choice.
            var dt = Mathf.Max(Time.deltaTime, 0.0001f);
            var speed = (transform.position - _lastPos).magnitude / dt;
            // Exponential smoothing with rate 10 per second; at dt 0.02 each frame moves about 18
            // percent toward the measured speed.
            _speed = Mathf.Lerp(_speed, speed, 1f - Mathf.Exp(-10f * dt));
            _lastPos = transform.position;

            if (_hideBodyAt > 0f && Time.time >= _hideBodyAt)
            {
                _hideBodyAt = -1f;
                if (body != null) body.enabled = false;
            }

            // A dead creature only plays its death once and settles its hover; everything below is
            // skipped.
            if (isEnemyDead)
            {
                if (!_deathHandled) HandleDeath();
                TickHover(currentBehaviourStateIndex);
                return;
            }

            var state = currentBehaviourStateIndex;
            // Every client detects state changes here, because the state index is synced while the
            // effects in OnStateChanged are local.
            if (state != _lastState)
            {
                OnStateChanged(_lastState, state);
                _lastState = state;
            }

            // Face the target while attacking, or while chasing without being able to move.
            if (IsOwner && targetPlayer != null && (state == StateMelee || state == StateRanged || (state == StateChase && !CanChase)))
                FaceTowards(targetPlayer.transform.position);

            // Fallback strike for clips without their own event timing; each client tests its own
            // local player.
            if (_pendingStrike > 0f && Time.time >= _pendingStrike)
            {
                _pendingStrike = -1f;
                if (_pendingRanged) TryRangedOnLocalPlayer();
                else TryMeleeOnLocalPlayer();
            }

            // Order matters: the animation is chosen before the hitbox is fitted to this frame's
            // bones.
            ChooseAnimation(state);
            TickMovement(state);
            TickHover(state);
            FitHitbox();
            TickAura();
            TickVoice(state);
        }

        private void ChooseAnimation(int state)
        {
            // A stun overrides any other animation, flinches included.
            if (stunNormalizedTimer > 0f)
            {
                mdl.Speed = 1f;
                mdl.Play(_stun, true, 0.15f, false);
                return;
            }

            if (Time.time < _flinchUntil) return;   // let the flinch finish before judging again

            // These states play their clip once in OnStateChanged and must not be replaced here.
            if (state == StateMelee || state == StateRanged || state == StateEmerge || state == StateSubmerge) return;

            if (state == StateRoam && _def.Lurker)
            {
                mdl.Speed = 1f;
                mdl.Play(_hidden ?? _idle, true, 0.2f, false);
                return;
            }

            // Chase prefers run and roam prefers walk, each falling back to the other.
            var clip = state == StateChase ? _run ?? _walk : _walk ?? _run;
            if (_speed > 0.2f && clip != null)
            {
                // Keep feet roughly in step with the ground they cover.
                var authored = clip.MoveSpeed * _scale;
                // Example: a clip authored at 3 units/s at scale 1 while moving 4.5 units/s plays
                // at speed 1.5, clamped to between 0.6 and 2.5.
                mdl.Speed = authored > 0.01f ? Mathf.Clamp(_speed / authored, 0.6f, 2.5f) : 1f;
                mdl.Play(clip, true, 0.25f, false);
            }
            else
            {
                mdl.Speed = 1f;
                mdl.Play(_idle, true, 0.3f, false);
            }
        }

        private void FitHitbox()
        {
            if (!(hitbox is CapsuleCollider capsule) || !capsule.enabled) return;
            if (mdl == null || mdl.bones == null) return;

            var t = capsule.transform;
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var count = 0;
            // Bones below the feet are ignored, except for creatures that hover.
            var floor = _def.HoverHeight > 0 ? float.MinValue : -0.1f;
            foreach (var tr in mdl.bones)
            {
                if (tr == null) continue;
                // Bounds are gathered in the capsule's local space, and the height test against the
                // root uses the bone's world position.
                var p = t.InverseTransformPoint(tr.position);
                if (tr.position.y - transform.position.y < floor) continue;
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
                count++;
            }
            // Fewer than two bones cannot give a box, so the capsule keeps its last shape.
            if (count < 2) return;

            // A little padding so a limb sticking out the side still gets hit.
            var pad = 0.25f * Mathf.Max(0.5f, _scale);
            min -= new Vector3(pad, 0f, pad);
            max += new Vector3(pad, pad, pad);
            // For grounded creatures the bottom is pulled down to at most 0.1 but not below 0, so
            // the capsule touches the floor.
            if (_def.HoverHeight <= 0) min.y = Mathf.Max(0f, Mathf.Min(min.y, 0.1f));

            var size = max - min;
            capsule.center = (min + max) * 0.5f;
            // The capsule runs along its longest axis. Example: a size of (1, 2, 0.5) gives a Y
            // capsule of height 2 with radius 0.5; (3, 1, 1) gives an X capsule of length 3 with
            // radius 0.5.
            if (size.y >= Mathf.Max(size.x, size.z))
            {
                capsule.direction = 1;
                capsule.height = size.y;
                capsule.radius = Mathf.Max(0.2f, Mathf.Max(size.x, size.z) * 0.5f);
            }
            else
            {
                var alongX = size.x >= size.z;
                capsule.direction = alongX ? 0 : 2;
                capsule.height = Mathf.Max(size.x, size.z);
                capsule.radius = Mathf.Max(0.2f, Mathf.Max(size.y, Mathf.Min(size.x, size.z)) * 0.5f);
            }
        }

        private void TickHover(int state)
        {
            if (hover == null || _def.HoverHeight <= 0f) return;
            var wanted = _def.HoverHeight;
            // Targets the full hover height, or HoverLow when attacking or when any living player
            // is within three times AttackRange.
            if (isEnemyDead) wanted = 0f;                       // drops when it dies midair
            else if (state == StateMelee) wanted = _def.HoverLow;
            else
            {
                var close = false;
                foreach (var p in StartOfRound.Instance.allPlayerScripts)
                {
                    if (p == null || !p.isPlayerControlled || p.isPlayerDead) continue;
                    if (Vector3.Distance(p.transform.position, transform.position) < _def.AttackRange * 3f)
                    { close = true; break; }
                }
                if (close) wanted = _def.HoverLow;
            }
            // Falls at 6 units/s when dead and eases at 2.5 otherwise, both framerate-independent
            // through deltaTime.
            var speed = isEnemyDead ? 6f : 2.5f;
            _hoverY = Mathf.MoveTowards(_hoverY, wanted, speed * Time.deltaTime);
            hover.localPosition = new Vector3(0f, _hoverY, 0f);
        }

        private void OnStateChanged(int from, int to)
        {
            ApplyVisibility();

            // Any pending timed strike from the previous state is cancelled, so leaving an attack
            // early does no damage.
            _pendingStrike = -1f;

            switch (to)
            {
                case StateChase:
                    // The alert cry plays only when a chase begins, not when returning from an
                    // attack.
                    if (from == StateRoam || from == StateEmerge || from == -1)
                    {
                        PlayVoice(_rt.Alert);
                        _nextVoice = Time.time + 6f + (float)_rng.NextDouble() * 6f;
                    }
                    break;

                case StateEmerge:
                    mdl.Speed = 1f;
                    // Clips played here are single plays; ChooseAnimation skips these states so
                    // they are not overwritten.
                    mdl.Play(_appear ?? _idle, false, 0.05f, true);
                    PlaySfx(_rt.Appear);
                    break;

                case StateSubmerge:
                    mdl.Speed = 1f;
                    if (_disappear != null) mdl.Play(_disappear, false, 0.1f, true);
                    break;

                case StateMelee:
                    mdl.Speed = 1f;
                    mdl.Play(_melee, false, 0.1f, true);
                    PlayVoice(_rt.Attack);
                    ScheduleStrikeIfNoEvents(_melee, false);
                    break;

                case StateRanged:
                    mdl.Speed = 1f;
                    mdl.Play(_ranged, false, 0.1f, true);
                    ScheduleStrikeIfNoEvents(_ranged, true);
                    break;
            }
        }

        private void ScheduleStrikeIfNoEvents(MdlModel.Clip clip, bool ranged)
        {
            if (clip == null) return;
            if (clip.Events != null)
                foreach (var e in clip.Events)
                    if (e.Id < 1000) return; // animation has its own timing
            _pendingRanged = ranged;
            // Without such events, the strike fires at half the clip's duration.
            _pendingStrike = Time.time + clip.Duration * 0.5f;
        }

        private void ApplyVisibility()
        {
            // Hidden only as a live lurker in roam; emerging or chasing shows it.
            var hiddenNow = _def != null && _def.Lurker && currentBehaviourStateIndex == StateRoam && !isEnemyDead;

            // A pending death hide keeps control of the body, so this does not switch it back on.
            if (body != null && _hideBodyAt < 0f) body.enabled = !hiddenNow;
            if (hitbox != null) hitbox.enabled = !hiddenNow && !isEnemyDead;

            if (loopSource != null && _rt?.Loop != null)
            {
                if (hiddenNow || isEnemyDead) { loopSource.Stop(); return; }
                if (!loopSource.isPlaying) loopSource.Play();
            }
        }

        private void FaceTowards(Vector3 target)
        {
            var dir = target - transform.position;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f) return;
            // Turns at up to 300 degrees per second around the vertical axis only.
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation,
                Quaternion.LookRotation(dir),
                300f * Time.deltaTime);
        }

        // ------------------------------------------------------------- animation events & strikes

        private void HandleAnimEvent(MdlModel.Clip clip, MdlFile.Event e)
        {
            if (isEnemyDead) return;

            // Sound events are handled first and play at 0.7 volume from MonsterAssets.
            if (MonsterAssets.IsSoundEvent(e.Id))
            {
                PlaySfx(MonsterAssets.Sound(e.Options), 0.7f);
                return;
            }
            // Ids of 1000 and above are ignored here, matching the test in
            // ScheduleStrikeIfNoEvents.
            if (e.Id >= 1000) return;

            var state = currentBehaviourStateIndex;

            // A strike only counts when the clip matches the state, so a melee clip playing
            // elsewhere deals no damage.
            if (clip == _melee && state == StateMelee)
            {
                TryMeleeOnLocalPlayer();
                return;
            }
            if (clip == _ranged && state == StateRanged)
            {
                TryRangedOnLocalPlayer();
                return;
            }
            // Any other event on the walk or run clip plays a footstep-style sound, if one is
            // loaded.
            if (clip == _walk || clip == _run)
                if (_rt.MoveEvent != null) PlaySfx(_rt.MoveEvent, 0.6f);
        }

        // Damage is dealt only on the player's own machine, because it carries the player's
        // current position.
        private PlayerControllerB LocalTarget()
        {
            var local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            if (local == null || !local.isPlayerControlled || local.isPlayerDead) return null;
            // A stunned creature deals no damage at all, whether melee, ranged or aura.
            if (stunNormalizedTimer > 0f) return null;
            return local;
        }

        private bool ClearShot(PlayerControllerB p)
        {
            // Traces from the base class eye transform when there is one, otherwise from 1.5 units
            // above the root, and ignores triggers.
            var from = eye != null ? eye.position : transform.position + Vector3.up * 1.5f;
            return !Physics.Linecast(from, p.gameplayCamera.transform.position,
                StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore);
        }

        private void TryMeleeOnLocalPlayer()
        {
            var hit = false;
            var p = LocalTarget();
            if (p != null)
            {
                // The distance check uses the full 3D distance, and the facing check only the flat
                // direction, with a 75 degree half-angle.
                var to = p.transform.position - transform.position;
                var dist = to.magnitude;
                to.y = 0f;
                var inFront = to.sqrMagnitude < 0.01f || Vector3.Angle(transform.forward, to) < 75f;

                if (dist <= _def.AttackReach * Mathf.Max(1f, _scale) && inFront && ClearShot(p))
                {
                    p.DamagePlayer(Plugin.Cfg.Damage(_def), true, true, _rt.MeleeCause,
                        force: transform.forward * 6f);
                    hit = true;
                }
            }
            // Each client plays its own hit or miss sound, judged against its own local player.
            PlaySfx(hit ? _rt.Hit : _rt.Miss);
        }

        private void TryRangedOnLocalPlayer()
        {
            // The shot sound plays on every client whether or not it connects.
            PlaySfx(_rt.Ranged);

            var p = LocalTarget();
            if (p == null) return;

            var to = p.transform.position - transform.position;
            var dist = to.magnitude;
            to.y = 0f;
            // Leave a little slack so the moment it connects does not depend on a frame exactly.
            if (dist > _def.RangedMax * 1.15f || dist < _def.RangedMin * 0.8f) return;
            // The ranged cone is narrower than melee, at 45 degrees.
            if (to.sqrMagnitude > 0.01f && Vector3.Angle(transform.forward, to) > 45f) return;
            if (!ClearShot(p)) return;

            p.DamagePlayer(Plugin.Cfg.RangedDamage(_def), true, true, _rt.RangedCause,
                force: transform.forward * 3f);
        }

        private void TickAura()
        {
            if (_def.AuraDamagePerSecond <= 0f || Time.time < _nextAura) return;
            // Runs twice a second on each client against its own player, dealing half the
            // per-second damage each time.
            _nextAura = Time.time + 0.5f;

            var p = LocalTarget();
            if (p == null) return;
            if (Vector3.Distance(p.transform.position, transform.position) > _def.AuraRange * _scale) return;
            if (!ClearShot(p)) return;

            // At least 1 per tick, so low rates hit harder than stated: 1 per second gives 0.5,
            // which becomes 1 per tick (2 per second). 3 per second rounds 1.5 up to 2.
            var amount = Mathf.Max(1, Mathf.RoundToInt(_def.AuraDamagePerSecond * 0.5f));
            p.DamagePlayer(amount, true, true, _rt.AuraCause);
        }

        private void TickVoice(int state)
        {
            if (Time.time < _nextVoice) return;
            // A hidden lurker stays silent and checks again in 5 seconds.
            if (_def.Lurker && state == StateRoam) { _nextVoice = Time.time + 5f; return; }

            // Roaming uses idle lines when there are any, otherwise stays silent; other states use
            // the alert set.
            var set = state == StateRoam ? _rt.Idle.Length > 0 ? _rt.Idle : null : _rt.Alert;
            if (set != null) PlayVoice(set);

            // Next line comes after 10 to 18 seconds when roaming and 6 to 14 seconds otherwise.
            _nextVoice = Time.time + (state == StateRoam ? 10f : 6f) + (float)_rng.NextDouble() * 8f;
        }

        // ------------------------------------------------------------- hit & death

        public override void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false, int hitID = -1)
        {
            base.HitEnemy(force, playerWhoHit, playHitSFX, hitID);
            if (isEnemyDead || _def == null) return;

            // HP drops on every client that gets the hit, but only the owner acts on reaching
            // zero.
            enemyHP -= force;
            PlayVoice(_rt.Pain);

            var state = currentBehaviourStateIndex;

            // Flinch, unless it is in the middle of an attack or emerging.
            if (_flinches.Count > 0 && state != StateMelee && state != StateRanged && state != StateEmerge)
            {
                var clip = _flinches[UnityEngine.Random.Range(0, _flinches.Count)];
                mdl.Speed = 1f;
                mdl.Play(clip, false, 0.05f, true);
                _flinchUntil = Time.time + Mathf.Min(clip.Duration, 0.8f);
            }

            if (!IsOwner) return;

            if (enemyHP <= 0)
            {
                KillEnemyOnOwnerClient();
                return;
            }

            // Getting shot is a good way to be noticed.
            if (playerWhoHit != null && PlayerIsTargetable(playerWhoHit))
            {
                // A roaming creature that gets hit goes straight after the attacker, and lurkers
                // emerge to do so.
                if (state == StateRoam && !_def.Lurker) BeginChase(playerWhoHit);
                else if (state == StateRoam && _def.Lurker) BeginEmerge(playerWhoHit);
            }
        }

        public override void KillEnemy(bool destroy = false)
        {
            base.KillEnemy(destroy);
            // With destroy set, the object is being removed, so no death pose is played.
            if (!destroy) HandleDeath();
        }

        private void HandleDeath()
        {
            // Called both from KillEnemy and from Update once isEnemyDead is seen; the flag makes
            // it run once.
            if (_deathHandled || mdl == null || _def == null) return;
            _deathHandled = true;
            _pendingStrike = -1f;

            if (loopSource != null) loopSource.Stop();
            if (hitbox != null) hitbox.enabled = false;

            // A creature that dies after its attack keeps the attack clip's final frame as its
            // corpse.
            if (_def.DiesAfterAttack && mdl.Current == _melee) return;   // death already is the pose

            if (_deaths.Count > 0)
            {
                var clip = _deaths[_rng.Next(_deaths.Count)];
                mdl.Speed = 1f;
                mdl.Play(clip, false, 0.1f, true);
                // Lurkers vanish 0.1 seconds after their death clip ends; other creatures keep
                // their body.
                if (_def.Lurker) _hideBodyAt = Time.time + clip.Duration + 0.1f;
            }
            else
            {
                // No death animation: keep the last pose and go away rather than pop out of view.
                mdl.Paused = true;
                _hideBodyAt = Time.time + 0.4f;
            }

            // Pain lines stand in when there are no death lines.
            var set = _rt.Death.Length > 0 ? _rt.Death : _rt.Pain;
            if (set.Length > 0 && creatureVoice != null)
                creatureVoice.PlayOneShot(set[UnityEngine.Random.Range(0, set.Length)]);
        }

        // A creature can still be registered when its round has already been torn down, so we
        // make sure it is gone and say so.
        private void CleanUpLeftover(bool sessionGone)
        {
            if (_cleanedUp) return;
            _cleanedUp = true;

            StopAllCoroutines();
            if (loopSource != null) loopSource.Stop();
            if (creatureVoice != null) creatureVoice.Stop();
            if (creatureSFX != null) creatureSFX.Stop();
            if (body != null) body.enabled = false;
            if (hitbox != null) hitbox.enabled = false;
            if (agent != null) agent.enabled = false;

            // With no session left, nothing can be despawned over the network, so the object is
            // destroyed locally.
            if (sessionGone)
            {
                Destroy(gameObject);
                return;
            }

            Plugin.Log.LogWarning($"{name} was still around after the round ended; removing it.");
            var no = NetworkObject;
            // Only the server despawns a spawned object; other clients just keep it disabled until
            // the despawn reaches them.
            if (no != null && no.IsSpawned)
            {
                if (IsServer) no.Despawn();
            }
            else Destroy(gameObject);
        }

        // ------------------------------------------------------------- sound

        private void PlayVoice(AudioClip[] set)
        {
            if (set == null || set.Length == 0 || creatureVoice == null) return;
            var clip = set[UnityEngine.Random.Range(0, set.Length)];
            creatureVoice.PlayOneShot(clip);
            // Let it carry over walkie-talkies as well.
            WalkieTalkie.TransmitOneShotAudio(creatureVoice, clip, creatureVoice.volume);
        }

        private void PlaySfx(AudioClip[] set, float volume = 1f)
        {
            if (set == null || set.Length == 0) return;
            // Plays one random clip from the set through the single-clip overload.
            PlaySfx(set[UnityEngine.Random.Range(0, set.Length)], volume);
        }

        private void PlaySfx(AudioClip clip, float volume = 1f)
        {
            if (clip == null || creatureSFX == null) return;
            creatureSFX.PlayOneShot(clip, volume);
        }
    }
}
