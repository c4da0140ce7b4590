/*
 * Runs the plug-in's start-up through World.Start and checks what it registers with LethalLib's
 * Enemies. The tests cover how many monsters load, what happens when model files are missing or
 * broken, how a config file written beforehand is migrated or obeyed, and what prefab, enemy type
 * and bestiary entry a registration carries. World.Start returns the log, which several tests
 * search. Config tests write the .cfg into a new folder first and read it back with a small
 * section-aware parser.
 */
using System.IO;
using System.Linq;
using CryOfFearMonsters.Monsters;
using LethalLib.Modules;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace CryOfFearMonsters.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Single throws when no registration, or more than one, has this enemy type name, so each
        /// lookup also checks that the name is unique.
        /// </summary>
        internal static Enemies.Registration Registered(string id) => Enemies.Registered.Single(r => r.enemyType.name == id);

        // ---- J1 start

        [Fact]
        public void StartRegistersEveryShippedMonsterWithItsOwnScanId()
        {
            string log = World.Start();

            Assert.Contains("Loaded 35 Cry of Fear monsters", log);
            Assert.Equal(35, Enemies.Registered.Count);
            // Scan ids come from each terminal node; they must be unique and fall in the 7,000,000
            // range.
            int[] ids = Enemies.Registered.Select(r => r.terminalNode.creatureFileID).ToArray();
            Assert.Equal(35, ids.Distinct().Count());
            Assert.All(ids, id => Assert.InRange(id, 7_000_000, 7_999_999));
        }

        [Fact]
        public void WithoutTheModelsFolderNothingRegisters()
        {
            string folder = World.PluginFolder();
            // Removes only the models folder; the rest of the plug-in folder stays in place.
            Directory.Delete(Path.Combine(folder, "cryoffear", "models"), true);

            string log = World.Start(folder);

            Assert.Contains("Monster files missing", log);
            Assert.Empty(Enemies.Registered);
        }

        [Fact]
        public void ABrokenModelIsLoggedAndSkipped()
        {
            string folder = World.PluginFolder();
            // The file keeps its name but not its format, so its load fails and only Slower is
            // lost.
            File.WriteAllText(Path.Combine(folder, "cryoffear", "models", "slower.mdl"), "not a model");

            string log = World.Start(folder);

            Assert.Contains("Failed to load Slower from slower.mdl", log);
            Assert.Equal(34, Enemies.Registered.Count);
            Assert.DoesNotContain(Enemies.Registered, r => r.enemyType.name == "Slower");
        }

        // ---- J2 settings

        private static string Config(string text)
        {
            string folder = World.NewFolder();
            // The file is named after the plug-in's Guid, the name start-up reads its settings
            // from.
            File.WriteAllText(Path.Combine(folder, Plugin.Guid + ".cfg"), text);
            return folder;
        }

        private static string Value(string cfg, string section, string key)
        {
            string current = null;
            foreach (string line in File.ReadAllLines(cfg))
            {
                // A line starting with [ opens a new section. Within the wanted section, a line
                // must begin with the key followed by " = ", so a key that only prefixes another
                // does not match.
                if (line.StartsWith("[")) current = line.Trim('[', ']');
                else if (current == section && line.StartsWith(key + " = ")) return line.Substring(key.Length + 3);
            }
            // Null when the section or key is absent.
            return null;
        }

        [Fact]
        public void AnOldConfigIsResetButForEnabledSpawnWeightAndSizeMultiplier()
        {
            string folder = Config("[General]\nConfig version = 3\nMonster volume = 0.9\nSize multiplier = 2\n\n" +
                                   "[Slower]\nEnabled = true\nSpawn weight = 77\nHealth = 9\nDamage = 50\nSize = 2\n");

            World.Start(configFolder: folder);

            string cfg = Path.Combine(folder, Plugin.Guid + ".cfg");
            // Version 3 is older than the current 4, so only Enabled, Spawn weight and Size
            // multiplier survive. Everything else returns to its default: 0.6 volume and Slower's
            // 4 health, 20 damage and 1.15 size.
            Assert.Equal("4", Value(cfg, "General", "Config version"));
            Assert.Equal("0.6", Value(cfg, "General", "Monster volume"));
            Assert.Equal("2", Value(cfg, "General", "Size multiplier"));
            Assert.Equal(("true", "77", "4", "20", "1.15"), (Value(cfg, "Slower", "Enabled"), Value(cfg, "Slower", "Spawn weight"),
                Value(cfg, "Slower", "Health"), Value(cfg, "Slower", "Damage"), Value(cfg, "Slower", "Size")));
            // Ranged damage is written for Flygare but not for Slower, so the per-monster keys
            // differ between monsters.
            Assert.Equal("15", Value(cfg, "Flygare", "Ranged damage"));
            Assert.Null(Value(cfg, "Slower", "Ranged damage"));
            // The kept spawn weight reaches the registration as its rarity.
            Assert.Equal(77, Registered("Slower").rarity);
        }

        [Fact]
        public void EditedSettingsReachThePrefabTypeAndRegistration()
        {
            // Version 4 is current, so every value written here is kept.
            string folder = Config("[General]\nConfig version = 4\nMonster volume = 0.3\nSize multiplier = 1\n\n" +
                                   "[Slower]\nSpawn weight = 5\nPower level = 2.5\nSize = 2\n\n[Faster]\nEnabled = false\n");

            string log = World.Start(configFolder: folder);

            Assert.Contains("Loaded 34 Cry of Fear monsters", log);
            Assert.DoesNotContain(Enemies.Registered, r => r.enemyType.name == "Faster");
            var slower = Registered("Slower");
            Assert.Equal(5, slower.rarity);
            Assert.Equal(2.5f, slower.enemyType.PowerLevel);
            GameObject prefab = slower.enemyType.enemyPrefab;
            // Slower's Size of 2, with a multiplier of 1, shows up as the model's local scale.
            Assert.Equal(Vector3.one * 2f, prefab.transform.Find("Hover").Find("Model").localScale);
            // Monster volume lands on the creature voice source.
            Assert.Equal(0.3f, prefab.GetComponent<CoFMonsterAI>().creatureVoice.volume, 4);
        }

        // ---- J7 enemy registration

        [Fact]
        public void BuildMakesThePrefabEnemyTypeAndBestiaryEntry()
        {
            World.Start();

            var slower = Registered("Slower");
            GameObject prefab = slower.enemyType.enemyPrefab;
            // The prefab is kept inactive and is added to the network prefab list.
            Assert.Equal(("CoF_Slower", false), (prefab.name, prefab.activeSelf));
            Assert.Contains(prefab, NetworkPrefabs.Prefabs);
            var ai = prefab.GetComponent<CoFMonsterAI>();
            Transform model = prefab.transform.Find("Hover").Find("Model");
            Assert.NotNull(model.Find("Bip01").Find("Bip01 Head"));
            Assert.Same(model.Find("Body").GetComponent<SkinnedMeshRenderer>(), ai.body);
            Assert.Equal(12, ai.body.sharedMesh.triangles.Length / 3);
            Assert.Single(ai.body.sharedMaterials);
            Assert.Equal(2, ai.body.bones.Length);
            // Agent speed is the monster's 1.6 times the catalogue's roam boost.
            Assert.Equal(1.6f * MonsterCatalog.RoamBoost, prefab.GetComponent<NavMeshAgent>().speed, 4);
            Assert.Equal(new[] { "CreatureVoice", "CreatureSFX", "Loop" },
                new[] { ai.creatureVoice, ai.creatureSFX, ai.loopSource }.Select(a => a.gameObject.name));
            var capsule = (CapsuleCollider)ai.hitbox;
            Assert.True(capsule.isTrigger);
            Assert.Same(ai, capsule.GetComponent<EnemyAICollisionDetect>().mainScript);
            var scan = prefab.GetComponentInChildren<ScanNodeProperties>(true);
            // The search includes inactive children, because the prefab is inactive; the scan id
            // matches the bestiary entry's.
            Assert.Equal(("Slower", "", slower.terminalNode.creatureFileID), (scan.headerText, scan.subText, scan.creatureScanID));
            // The ordinary case: power 1, at most 5, spawns inside, normal stun time, and a rarity
            // that defaults to 35.
            Assert.Equal((1f, 5, false, 1f), (slower.enemyType.PowerLevel, slower.enemyType.MaxCount, slower.enemyType.isOutsideEnemy, slower.enemyType.stunTimeMultiplier));
            Assert.StartsWith("SLOWER\n\n", slower.terminalNode.displayText);
            Assert.Equal(("slower", 35, Enemies.SpawnType.Default), (slower.terminalKeyword.word, slower.rarity, slower.spawnType));
            Assert.Equal("Roam,Chase,Melee,Ranged,Emerge,Submerge", string.Join(",", ai.enemyBehaviourStates.Select(s => s.name)));

            // Taller is the boss case: subtitle Boss, power 3, a single spawn, outside, and half
            // the stun time.
            var taller = Registered("Taller");
            scan = taller.enemyType.enemyPrefab.GetComponentInChildren<ScanNodeProperties>(true);
            Assert.Equal(("Taller", "Boss"), (scan.headerText, scan.subText));
            Assert.Equal((3f, 1, true, 0.5f), (taller.enemyType.PowerLevel, taller.enemyType.MaxCount, taller.enemyType.isOutsideEnemy, taller.enemyType.stunTimeMultiplier));
            Assert.Equal(Enemies.SpawnType.Outside, taller.spawnType);
        }
    }
}
