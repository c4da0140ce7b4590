/*
 * Runs once at plugin startup. It binds the settings and finds the content folder beside the DLL.
 * For each catalogued monster that is enabled, it loads the model, assigns a unique scan id, and
 * passes a MonsterRuntime to registration and MonsterFactory.Build. The nested Settings class
 * binds per-monster config entries lazily, caching one entry per monster id and setting. When the
 * stored config version is older than the current one, it resets most values to their defaults,
 * and FinishMigration then records the new version and saves the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using CryOfFearMonsters.Monsters;
using GameNetcodeStuff;
using LethalLib.Modules;
using UnityEngine;

namespace CryOfFearMonsters
{
    /// <summary>
    /// Cry of Fear monsters in Lethal Company.
    ///
    /// The .mdl/.wav files ship in a "cryoffear" folder next to this DLL.
    /// Every enabled monster is loaded at startup and registered as an enemy.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("evaisa.lethallib", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "SolsaTo.CryOfFearMonsters";
        public const string Name = "Cry of Fear Monsters";
        public const string Version = "1.0.1";

        internal static ManualLogSource Log;
        internal static Settings Cfg;

        private void Awake()
        {
            // Log is assigned first because MonsterAssets, WavLoader and Settings all write
            // through Plugin.Log.
            Log = Logger;
            Cfg = new Settings(Config);

            string pluginFolder = Path.GetDirectoryName(Info.Location);
            string contentRoot = Path.Combine(pluginFolder ?? "", "cryoffear");
            // Only the models subfolder is checked. When it is missing, Awake returns before
            // ContentRoot is set, nothing is registered and FinishMigration never runs, so the
            // stored config version stays old.
            if (!Directory.Exists(Path.Combine(contentRoot, "models")))
            {
                Log.LogError("Monster files missing: expected " + contentRoot + "\\models and \\sound. No Cry of Fear monsters will spawn.");
                return;
            }
            MonsterAssets.ContentRoot = contentRoot;
            Log.LogInfo("Using Cry of Fear content from " + contentRoot);

            // Scan ids are derived from the monster id in a 7,000,000+ band;
            // collisions are bumped to the next free id.
            var used = new HashSet<int>();
            int registered = 0;
            var total = Stopwatch.StartNew();
            foreach (var d in MonsterCatalog.All())
            {
                // Calling Enabled binds the monster's Enabled entry, so every catalogued monster
                // gets one in the config file, disabled ones included.
                if (!Cfg.Enabled(d)) continue;
                var timer = Stopwatch.StartNew();
                // Each monster loads in its own try block, so a bad model or a registration error
                // is logged and the remaining monsters still load.
                try
                {
                    var model = MonsterAssets.LoadModel(d.ModelFile, d.AnchorRoot);
                    int id = ScanIdFor(d.Id);
                    // Add returns false for a taken id, so two monsters hashing to 7,000,810 get
                    // 7,000,810 and 7,000,811. The id is reserved before construction and stays
                    // reserved if a later step throws.
                    while (!used.Add(id))
                        id++;

                    var m = new MonsterRuntime(d, model, id);
                    MonsterRuntime.Register(m);
                    MonsterFactory.Build(m);

                    registered++;
                    Log.LogInfo($"Registered {d.DisplayName} ({model.BoneCount} bones, {model.Clips.Length} animations) in {timer.ElapsedMilliseconds} ms");
                }
                catch (Exception e)
                {
                    Log.LogError($"Failed to load {d.DisplayName} from {d.ModelFile}: {e}");
                }
            }
            Cfg.FinishMigration();
            Log.LogInfo($"Loaded {registered} Cry of Fear monsters in {total.ElapsedMilliseconds} ms");
        }

        private static int ScanIdFor(string id)
        {
            // For id "a": 23*31+97 = 810, giving 7,000,810. The remainder keeps the sign of hash,
            // so Math.Abs maps it into 0-999,999 and the result lies in 7,000,000-7,999,999.
            int hash = 23;
            foreach (char ch in id)
                hash = hash * 31 + ch;
            return 7_000_000 + Math.Abs(hash % 1_000_000);
        }

        internal sealed class Settings
        {
            private const int CurrentConfigVersion = 4;

            private readonly ConfigEntry<int> _configVersion;
            /// <summary>
            /// Set at construction and never cleared, so an entry first bound later in this session
            /// is still reset to its default, even after FinishMigration.
            /// </summary>
            private readonly bool _migrate;
            private readonly ConfigEntry<float> _volume;
            private readonly ConfigEntry<float> _sizeMultiplier;
            private readonly ConfigFile _file;
            private readonly Dictionary<string, ConfigEntry<bool>> _enabled = new Dictionary<string, ConfigEntry<bool>>();
            private readonly Dictionary<string, ConfigEntry<int>> _rarity = new Dictionary<string, ConfigEntry<int>>();
            private readonly Dictionary<string, ConfigEntry<int>> _health = new Dictionary<string, ConfigEntry<int>>();
            private readonly Dictionary<string, ConfigEntry<int>> _damage = new Dictionary<string, ConfigEntry<int>>();
            private readonly Dictionary<string, ConfigEntry<int>> _rangedDamage = new Dictionary<string, ConfigEntry<int>>();
            private readonly Dictionary<string, ConfigEntry<float>> _chase = new Dictionary<string, ConfigEntry<float>>();
            private readonly Dictionary<string, ConfigEntry<float>> _power = new Dictionary<string, ConfigEntry<float>>();
            private readonly Dictionary<string, ConfigEntry<int>> _max = new Dictionary<string, ConfigEntry<int>>();
            private readonly Dictionary<string, ConfigEntry<float>> _scale = new Dictionary<string, ConfigEntry<float>>();

            public Settings(ConfigFile file)
            {
                _file = file;
                _configVersion = file.Bind("General", "Config version", 0,
                    "Used by the mod to update old settings. Don't edit.");
                // A file with no stored version binds it as 0, so an unversioned or fresh file
                // counts as needing migration.
                _migrate = _configVersion.Value < CurrentConfigVersion;
                _volume = file.Bind("General", "Monster volume", 0.60f,
                    "Volume of monster voices and sounds (0-1).");
                if (_migrate) _volume.Value = (float)_volume.DefaultValue;
                _sizeMultiplier = file.Bind("General", "Size multiplier", 1f,
                    "Extra size multiplier applied to every monster on top of its own Size setting.");
            }

            public float Volume => Mathf.Clamp01(_volume.Value);
            public bool Enabled(MonsterDefinition d) => Get(_enabled, d, "Enabled", true, "Whether this monster can spawn.").Value;
            public int Rarity(MonsterDefinition d) => Get(_rarity, d, "Spawn weight", d.Rarity, "Spawn weight on every moon (vanilla enemies range ~1-100).").Value;
            public int Health(MonsterDefinition d) => Get(_health, d, "Health", d.Health, "Hit points (a shovel hit does 1).").Value;
            public int Damage(MonsterDefinition d) => Get(_damage, d, "Damage", d.Damage, "Damage per melee hit to players (players have 100).").Value;
            public float ChaseSpeed(MonsterDefinition d) => Get(_chase, d, "Chase speed", d.ChaseSpeed, "Movement speed while chasing, in m/s.").Value;
            public float PowerLevel(MonsterDefinition d) => Get(_power, d, "Power level", d.PowerLevel, "How much of a moon's enemy power budget one of these uses.").Value;
            public int MaxCount(MonsterDefinition d) => Get(_max, d, "Max count", d.MaxCount, "Maximum alive at once.").Value;
            /// <summary>
            /// Monsters without a ranged clip never bind this entry and use the definition's value.
            /// </summary>
            public int RangedDamage(MonsterDefinition d) => string.IsNullOrEmpty(d.RangedClip) ? d.RangedDamage : Get(_rangedDamage, d, "Ranged damage", d.RangedDamage, "Damage per ranged hit (spit, gunshot).").Value;
            /// <summary>
            /// Both factors are clamped to 0.2-4 before multiplying, so Size 5 with multiplier 0.1
            /// gives 4 × 0.2 = 0.8.
            /// </summary>
            public float Scale(MonsterDefinition d) =>
                Mathf.Clamp(Get(_scale, d, "Size", d.Scale, "Size relative to Cry of Fear (1.0 = original).").Value, 0.2f, 4f)
                * Mathf.Clamp(_sizeMultiplier.Value, 0.2f, 4f);

            private ConfigEntry<T> Get<T>(Dictionary<string, ConfigEntry<T>> cache, MonsterDefinition d, string key, T def, string desc)
            {
                // Entries are cached by monster id but bound with the display name as section, so
                // the first Bind for a monster and key is reused afterwards.
                if (!cache.TryGetValue(d.Id, out var entry))
                {
                    cache[d.Id] = entry = _file.Bind(d.DisplayName, key, def, desc);
                    // During migration every setting except Enabled and Spawn weight is
                    // overwritten with the definition's default, which keeps the player's on/off
                    // and spawn-weight choices.
                    if (_migrate && key != "Enabled" && key != "Spawn weight")
                        entry.Value = def;
                }
                return entry;
            }

            public void FinishMigration()
            {
                if (!_migrate) return;
                _configVersion.Value = CurrentConfigVersion;
                // Writes the new version and any reset values to disk.
                _file.Save();
                Plugin.Log.LogInfo($"Updated {Plugin.Guid}.cfg to settings version {CurrentConfigVersion} (new sizes, speeds, health, volume).");
            }
        }
    }
}
