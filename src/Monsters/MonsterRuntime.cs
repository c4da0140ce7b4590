/*
 * Bundles one creature's definition, MDL model, scan ID, sound clips and death causes, and keeps a
 * static registry of these bundles keyed by definition Id. The constructor loads every sound list
 * through MonsterAssets and parses the three cause names. Register must run before Get can find a
 * creature.
 */
using System;
using System.Collections.Generic;
using CryOfFearMonsters.GoldSrc;
using UnityEngine;

namespace CryOfFearMonsters.Monsters
{
    /// <summary>Loaded assets + config resolved for one monster.</summary>
    public sealed class MonsterRuntime
    {
        public MonsterDefinition Def;
        public MdlModel Model;
        public EnemyType EnemyType;
        /// <summary>
        /// Shared by the scan node and the bestiary file node that MonsterFactory builds.
        /// </summary>
        public int ScanId;
        public AudioClip[] Alert, Idle, Attack, Hit, Miss, Pain, Death, Ranged, Appear;
        public AudioClip MoveEvent, Loop;
        public CauseOfDeath MeleeCause, RangedCause, AuraCause;

        public MonsterRuntime(MonsterDefinition def, MdlModel model, int scanId)
        {
            Def = def;
            Model = model;
            ScanId = scanId;
            Alert = MonsterAssets.SoundSet(def.AlertSounds);
            Idle = MonsterAssets.SoundSet(def.IdleSounds);
            Attack = MonsterAssets.SoundSet(def.AttackSounds);
            Hit = MonsterAssets.SoundSet(def.HitSounds);
            Miss = MonsterAssets.SoundSet(def.MissSounds);
            Pain = MonsterAssets.SoundSet(def.PainSounds);
            Death = MonsterAssets.SoundSet(def.DeathSounds);
            Ranged = MonsterAssets.SoundSet(def.RangedSounds);
            Appear = MonsterAssets.SoundSet(def.AppearSounds);
            MoveEvent = MonsterAssets.Sound(def.MoveEventSound);
            Loop = MonsterAssets.Sound(def.LoopSound);
            MeleeCause = ParseCause(def.MeleeCause, CauseOfDeath.Bludgeoning);
            RangedCause = ParseCause(def.RangedCause, CauseOfDeath.Gunshots);
            AuraCause = ParseCause(def.AuraCause, CauseOfDeath.Electrocution);
        }

        /// <summary>
        /// Parses case-insensitively; null, empty or unrecognised names give the fallback, e.g.
        /// electrocution yields CauseOfDeath.Electrocution.
        /// </summary>
        private static CauseOfDeath ParseCause(string name, CauseOfDeath fallback)
        {
            return !string.IsNullOrEmpty(name) && Enum.TryParse(name, true, out CauseOfDeath cause) ? cause : fallback;
        }

        /// <summary>
        /// Static, so its entries outlive any single runtime object.
        /// </summary>
        private static readonly Dictionary<string, MonsterRuntime> ById = new Dictionary<string, MonsterRuntime>();

        /// <summary>
        /// Registering a second runtime with the same Id replaces the first.
        /// </summary>
        internal static void Register(MonsterRuntime rt) { ById[rt.Def.Id] = rt; }
        /// <summary>
        /// A null or unknown id returns null rather than throwing.
        /// </summary>
        public static MonsterRuntime Get(string id) { return id != null && ById.TryGetValue(id, out MonsterRuntime rt) ? rt : null; }
    }
}
