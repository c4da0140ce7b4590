/*
 * Describes each imported creature as plain data and turns one loaded MonsterRuntime into a
 * registered LethalLib enemy. MonsterDefinition holds tuning values, clip names and sound names.
 * Build reads it together with the runtime's MDL model and creates a network prefab whose Hover
 * child carries the scaled model pivot, bones, skinned body, eye, hitbox and scan node. It then
 * adds the animator, nav agent, audio sources and CoFMonsterAI, fills in an EnemyType, bestiary
 * node and keyword, and registers them. Build needs rt.Def, rt.Model, rt.ScanId and rt.Pain set
 * beforehand and stores the new EnemyType back on rt.
 */
using System;
using UnityEngine;

namespace CryOfFearMonsters.Monsters
{
    /// <summary>
    /// Plain-data description of one imported creature.
    /// </summary>
    public sealed class MonsterDefinition
    {
        public string Id;                 // stable asset key (ASCII)
        public string DisplayName;
        public string ModelFile;
        public string TerminalWord;
        public string BestiaryText;
        /// <summary>
        /// Raises the Hover child by this much; when above zero it also turns off the automatic
        /// ground offset in Build.
        /// </summary>
        public float HoverHeight;
        public float HoverLow;
        /// <summary>
        /// Build reads the scale through Plugin.Cfg.Scale, which is given this definition.
        /// </summary>
        public float Scale = 1.15f;
        public int Health = 4;
        public int Damage = 20;
        public float RoamSpeed = 1.6f;
        public float ChaseSpeed = 3.4f;
        public float AttackRange = 1.5f;  // enter melee state
        public float AttackReach = 2f;    // must still be within this to land the hit
        public float AttackCooldown = 0.6f;
        public float TurnSlowdown = 1f;
        public float AngularSpeed = 420f;
        public float Acceleration = 18f;
        public float SightRange = 20f;
        public float LoseTargetAfter = 7f;
        public bool AnchorRoot;
        /// <summary>
        /// Selects outside spawning and allows a larger nav-agent radius and height in Build.
        /// </summary>
        public bool Outside;
        /// <summary>
        /// Adds a Boss subtitle to the scan node and halves stun time.
        /// </summary>
        public bool Boss;
        public int Rarity = 25;           // LethalLib weight, higher = more common
        public float PowerLevel = 1f;
        public int MaxCount = 4;
        public string RunPrefix;

        public string[] AttackClips;      // preferred attack clips, in order
        public string[] BodyPrefer;       // preferred bodygroup choice name fragments
        /// <summary>
        /// Parsed case-insensitively into a CauseOfDeath by MonsterRuntime; an empty or unknown
        /// name falls back to the default shown here.
        /// </summary>
        public string MeleeCause = "Bludgeoning";
        public string RangedClip;         // makes a ranged attacker
        public bool Stationary;           // never moves
        /// <summary>
        /// Also stops Build from lifting the model onto the ground.
        /// </summary>
        public bool Lurker;               // spawns hidden, pops up to attack
        public string HiddenClip;         // idle while concealed
        public string AppearClip;
        public string DisappearClip;
        public bool DiesAfterAttack;      // suicide attack
        public float AuraDamagePerSecond; // passive contact aura
        public string IdleClip = "idle";
        public string WalkPrefix = "walk";
        public string AttackPrefix = "attack";
        public string[] FlinchClips = new[] { "flinchsmall", "flinchsmall_1", "flinchsmall_2", "flinch", "flinch3", "bigflinch", "smlflinch" };
        public string StunClip = "flinch3";
        public string DeathPrefix = "die";
        public string ExcludeBodyToken = "headless";
        public float RangedMin = 3f;
        public float RangedMax = 16f;
        public int RangedDamage = 15;
        public float RangedCooldown = 2.5f;
        public string RangedCause = "Gunshots";
        public float LurkTriggerRange = 7f;
        public float LurkLoseRange = 14f;
        public float AuraRange = 3.5f;
        public string AuraCause = "Electrocution";
        /// <summary>
        /// Sound lists default to empty arrays rather than null, and each is turned into clips by
        /// MonsterAssets.SoundSet.
        /// </summary>
        public string[] AlertSounds = Array.Empty<string>();
        public string[] IdleSounds = Array.Empty<string>();
        public string[] AttackSounds = Array.Empty<string>();
        public string[] HitSounds = Array.Empty<string>();
        public string[] MissSounds = Array.Empty<string>();
        public string[] PainSounds = Array.Empty<string>();
        public string[] DeathSounds = Array.Empty<string>();
        public string[] RangedSounds = Array.Empty<string>();
        public string[] AppearSounds = Array.Empty<string>();
        public string MoveEventSound;
        public string LoopSound;
    }
    internal static class MonsterFactory
    {
        /// <summary>
        /// Layer indices given to the creature's parts and to its scan node.
        /// </summary>
        private const int LayerEnemies = 19;
        private const int LayerScanNode = 22;

        public static void Build(MonsterRuntime rt)
        {
            MonsterDefinition def = rt.Def;
            GoldSrc.MdlModel model = rt.Model;
            float scale = Plugin.Cfg.Scale(def);

            // Every part built below hangs off this prefab, which is named from the definition's
            // Id.
            GameObject prefab = LethalLib.Modules.NetworkPrefabs.CreateNetworkPrefab("CoF_" + def.Id);

            prefab.layer = LayerEnemies;
            // Hover holds the parts that move with the hover height; the audio sources sit on the
            // root instead.
            var hover = new GameObject("Hover").transform;
            hover.SetParent(prefab.transform, false);
            var pivot = new GameObject("Model");
            pivot.transform.SetParent(hover, false);
            pivot.transform.localScale = Vector3.one * scale;

            // Relies on every parent index being lower than its child's, because bones[parent]
            // must already exist when a child is parented. Root bones (parent < 0) hang off the
            // scaled pivot.
            var bones = new Transform[model.BoneCount];
            for (int i = 0; i < model.BoneCount; i++)
            {
                var b = new GameObject(model.BoneNames[i]);
                int parent = model.BoneParents[i];
                b.transform.SetParent(parent >= 0 ? bones[parent] : pivot.transform, false);
                b.transform.localPosition = model.BindPos[i];
                b.transform.localRotation = model.BindRot[i];
                b.layer = LayerEnemies;
                bones[i] = b.transform;
            }

            var bodyGO = new GameObject("Body");
            bodyGO.transform.SetParent(pivot.transform, false);
            bodyGO.layer = LayerEnemies;
            var smr = bodyGO.AddComponent<SkinnedMeshRenderer>();
            // For each body part, takes the first option ModelChoices returns, or 0 when it
            // returns none.
            var choice = new int[model.File.BodyParts.Length];
            for (int i = 0; i < choice.Length; i++)
            {
                var options = model.ModelChoices(i, null);
                choice[i] = options.Count > 0 ? options[0] : 0;
            }
            Mesh mesh = model.GetMesh(choice, out Material[] mats);
            smr.sharedMesh = mesh;
            smr.sharedMaterials = mats;
            smr.bones = bones;
            smr.quality = SkinQuality.Bone1;
            smr.updateWhenOffscreen = false;
            Bounds mb = mesh.bounds;
            // The bounds come from the bind-pose mesh and are not refreshed off screen, so they
            // are widened: a mesh 2 m tall gets bounds 3.7 m tall (2 × 1.6 + 0.5).
            smr.localBounds = new Bounds(mb.center, mb.size * 1.6f + Vector3.one * 0.5f);

            float groundOffset = 0f;
            // For ground-standing models whose lowest point is more than 5 cm off the origin, the
            // pivot is shifted so that point sits at the hover origin; e.g. min.y -0.8 at scale
            // 1.15 lifts the pivot by 0.92.
            if (!def.Lurker && def.HoverHeight <= 0f && Mathf.Abs(mb.min.y) > 0.05f)
                groundOffset = -mb.min.y * scale;
            pivot.transform.localPosition = new Vector3(0f, groundOffset, 0f);
            // Height and girth are in scaled units and size the agent, capsule, eye and scan node.
            // With max.y 1.2 and the lift above, height is 1.2 × 1.15 + 0.92 = 2.3.
            float height = Mathf.Clamp(mb.max.y * scale + groundOffset, 0.6f, 12f);
            float girth = Mathf.Clamp(Mathf.Max(mb.size.x, mb.size.z) * scale, 0.5f, 6f);
            var anim = prefab.AddComponent<GoldSrc.MdlAnimator>();
            anim.bones = bones;
            // The animator resolves its model from this key, not from the instance built here.
            anim.modelKey = model.Key;

            var agent = prefab.AddComponent<UnityEngine.AI.NavMeshAgent>();
            agent.speed = def.RoamSpeed;
            agent.angularSpeed = def.AngularSpeed;
            agent.acceleration = def.Acceleration;
            // Radius is 35% of girth, clamped to 0.3–0.9, or up to 1.5 for outside creatures;
            // height is likewise capped at 4, or 8 outside.
            agent.radius = Mathf.Clamp(girth * 0.35f, 0.3f, def.Outside ? 1.5f : 0.9f);
            agent.height = Mathf.Clamp(height, 0.8f, def.Outside ? 8f : 4f);
            agent.stoppingDistance = 0.4f;
            agent.autoBraking = true;
            agent.obstacleAvoidanceType = UnityEngine.AI.ObstacleAvoidanceType.LowQualityObstacleAvoidance;

            // The first bone whose name ends in Head, ignoring case, sets the eye height; without
            // one, 90% of body height is used.
            int headBone = Array.FindIndex(model.BoneNames, n =>
                n.EndsWith("Head", StringComparison.OrdinalIgnoreCase));
            // Measured while Hover is still at zero local height, so eyeY is relative to Hover and
            // excludes HoverHeight.
            float eyeY = headBone >= 0 ? bones[headBone].position.y - hover.position.y : height * 0.9f;
            eyeY = Mathf.Clamp(eyeY, 0.3f, height);
            var eye = new GameObject("Eye").transform;
            eye.SetParent(hover, false);
            eye.localPosition = new Vector3(0f, eyeY, 0.1f);

            // Set only after eyeY is measured. The voice source lives on the root, so it adds
            // HoverHeight back explicitly.
            hover.localPosition = new Vector3(0f, def.HoverHeight, 0f);
            var voice = MakeAudio(prefab.transform, "CreatureVoice", eyeY + def.HoverHeight);
            var sfx = MakeAudio(prefab.transform, "CreatureSFX", height * 0.5f);
            var loop = MakeAudio(prefab.transform, "Loop", height * 0.5f);
            // The looping source plays at half the configured volume.
            loop.volume = Plugin.Cfg.Volume * 0.5f;

            var collision = new GameObject("Collision");
            collision.transform.SetParent(hover, false);
            collision.layer = LayerEnemies;
            var cap = collision.AddComponent<CapsuleCollider>();
            cap.isTrigger = true;
            // The capsule stands upright (direction 1, Y) when height is at least girth. Otherwise
            // it lies along Z (direction 2) and is at least as long as girth and as its own
            // diameter; e.g. height 1.2 and girth 3 give radius 1.2 and length 3.
            float capHeight = Mathf.Max(0.6f, height);
            cap.center = new Vector3(0f, capHeight * 0.5f, 0f);
            cap.height = capHeight;
            cap.radius = Mathf.Clamp(girth * 0.4f, 0.3f, 1.2f);
            cap.direction = capHeight >= girth ? 1 : 2;
            if (cap.direction == 2)
                cap.height = Mathf.Max(girth, cap.radius * 2f);
            // A kinematic, gravity-free rigidbody lets the trigger report contacts without physics
            // moving it.
            var rb = collision.AddComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
            var detect = collision.AddComponent<EnemyAICollisionDetect>();

            var scanGO = new GameObject("ScanNode");
            scanGO.transform.SetParent(hover, false);
            // The scan node sits at 60% of height, never below 0.3, inside a solid 0.6 m box, and
            // can be scanned from 1 to 14 units with line of sight.
            scanGO.transform.localPosition = new Vector3(0f, Mathf.Max(0.3f, height * 0.6f), 0f);
            scanGO.layer = LayerScanNode;
            var box = scanGO.AddComponent<BoxCollider>();
            box.size = Vector3.one * 0.6f;
            box.isTrigger = false;
            var scan = scanGO.AddComponent<ScanNodeProperties>();
            scan.headerText = def.DisplayName;
            scan.subText = def.Boss ? "Boss" : "";
            scan.maxRange = 14;
            scan.minRange = 1;
            scan.requiresLineOfSight = true;
            scan.nodeType = 1;
            // The same ScanId is used as the bestiary file ID below.
            scan.creatureScanID = rt.ScanId;

            var enemyType = ScriptableObject.CreateInstance<EnemyType>();
            enemyType.name = def.Id;
            enemyType.enemyName = def.DisplayName;
            enemyType.enemyPrefab = prefab;
            // Spawn probability is a flat 1 over the whole 0–1 range. The falloff curve is set but
            // turned off by useNumberSpawnedFalloff.
            enemyType.probabilityCurve = AnimationCurve.Constant(0f, 1f, 1f);
            enemyType.numberSpawnedFalloff = AnimationCurve.Constant(0f, 10f, 1f);
            enemyType.useNumberSpawnedFalloff = false;
            enemyType.PowerLevel = Plugin.Cfg.PowerLevel(def);
            enemyType.MaxCount = Plugin.Cfg.MaxCount(def);
            enemyType.spawnInGroupsOf = 1;
            enemyType.isOutsideEnemy = def.Outside;
            enemyType.isDaytimeEnemy = false;
            enemyType.canDie = true;
            enemyType.canBeStunned = true;
            enemyType.canBeDestroyed = true;
            enemyType.destroyOnDeath = false;
            // Bosses stay stunned for half as long.
            enemyType.stunTimeMultiplier = def.Boss ? 0.5f : 1f;
            enemyType.doorSpeedMultiplier = 0.6f;
            enemyType.canSeeThroughFog = false;
            enemyType.disableAnimatorWhenFar = false;
            enemyType.pushPlayerForce = 0f;
            enemyType.pushPlayerDistance = 0f;
            enemyType.timeToPlayAudio = 0.5f;
            enemyType.loudnessMultiplier = 1f;
            enemyType.miscAnimations = Array.Empty<MiscAnimation>();
            enemyType.audioClips = Array.Empty<AudioClip>();
            enemyType.hitEnemyVoiceSFX = null;
            enemyType.hitBodySFX = null;
            // The first pain clip, if there is one, doubles as the stun sound.
            enemyType.stunSFX = rt.Pain.Length > 0 ? rt.Pain[0] : null;
            // Stored back on the runtime that was passed in.
            rt.EnemyType = enemyType;

            var ai = prefab.AddComponent<CoFMonsterAI>();
            ai.definitionId = def.Id;
            ai.enemyType = enemyType;
            ai.mdl = anim;
            ai.body = smr;
            ai.hitbox = cap;
            ai.loopSource = loop;
            ai.hover = hover;
            ai.eye = eye;
            ai.creatureVoice = voice;
            ai.creatureSFX = sfx;
            // Starting HP comes from config for this definition.
            ai.enemyHP = Plugin.Cfg.Health(def);
            // The AI reads these when it spawns. Binding them here puts them in the file, reset by a
            // migration, before FinishMigration writes the new version.
            Plugin.Cfg.Damage(def);
            Plugin.Cfg.ChaseSpeed(def);
            Plugin.Cfg.RangedDamage(def);
            ai.creatureAnimator = null;
            var states = new EnemyBehaviourState[CoFMonsterAI.StateCount]; // indices: 0 roam, 1 chase, 2 melee, 3 ranged, 4 emerge, 5 submerge
            // These names must cover CoFMonsterAI.StateCount entries, because the loop indexes
            // this array with the same counter.
            string[] stateNames = { "Roam", "Chase", "Melee", "Ranged", "Emerge", "Submerge" };
            for (int i = 0; i < states.Length; i++)
                states[i] = new EnemyBehaviourState { name = stateNames[i] };
            ai.enemyBehaviourStates = states;
            // Hits on the capsule are routed to this AI, and collisions with other enemies are
            // turned off.
            detect.mainScript = ai;
            detect.canCollideWithEnemies = false;

            var fileNode = ScriptableObject.CreateInstance<TerminalNode>();
            fileNode.name = def.Id + "File";
            fileNode.creatureName = def.DisplayName;
            fileNode.creatureFileID = rt.ScanId;
            // The bestiary text is the upper-cased display name, a blank line, then BestiaryText.
            fileNode.displayText = def.DisplayName.ToUpperInvariant() + "\n\n" + def.BestiaryText + "\n\n";
            fileNode.clearPreviousText = true;
            fileNode.maxCharactersToType = 35;

            var keyword = ScriptableObject.CreateInstance<TerminalKeyword>();
            keyword.name = def.Id + "Keyword";
            keyword.word = def.TerminalWord;
            keyword.isVerb = false;

            // Registers on all level types with the configured rarity; outside creatures use the
            // outside spawn type.
            LethalLib.Modules.Enemies.RegisterEnemy(enemyType, Plugin.Cfg.Rarity(def),
                LethalLib.Modules.Levels.LevelTypes.All,
                def.Outside ? LethalLib.Modules.Enemies.SpawnType.Outside : LethalLib.Modules.Enemies.SpawnType.Default, fileNode, keyword);
        }

        /// <summary>
        /// Each creature sound source is fully 3D, with linear falloff from 2 to 30 units and no
        /// doppler. It does not play on awake and starts at the configured volume.
        /// </summary>
        private static AudioSource MakeAudio(Transform parent, string name, float height)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, height, 0f);
            var src = go.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.spatialBlend = 1f;
            src.rolloffMode = AudioRolloffMode.Linear;
            src.minDistance = 2f;
            src.maxDistance = 30f;
            src.dopplerLevel = 0f;
            src.volume = Plugin.Cfg.Volume;
            return src;
        }
    }
}
