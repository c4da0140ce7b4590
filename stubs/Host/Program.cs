// The start: loads the plug-in as BepInEx would, lists its bestiary, then plays a short round with each monster.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using CryOfFearMonsters.Monsters;
using LethalLib.Modules;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        private const float Frame = 1f / 30f;

        public static BaseUnityPlugin LoadPlugin(string pluginFolder, string configFolder)
        {
            Paths.ConfigPath = configFolder;
            string location = Path.GetFullPath(Path.Combine(pluginFolder, "CryOfFearMonsters.dll"));
            // Only this one assembly is loaded here, reused if already in the domain; BepInEx
            // scans its plug-in folder for every assembly.
            var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "CryOfFearMonsters")
                ?? Assembly.LoadFrom(location);
            var type = assembly.GetTypes().First(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null);
            var metadata = type.GetCustomAttribute<BepInPlugin>();
            Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Location = location };
            // Each plug-in gets its own object named after it here; BepInEx adds every plug-in as
            // a component of one shared manager object.
            return (BaseUnityPlugin)new GameObject(metadata.Name).AddComponent(type);
        }

        public static void Main(string[] args)
        {
            string pluginFolder = args.FirstOrDefault(Directory.Exists) ?? AppContext.BaseDirectory;
            string only = args.FirstOrDefault(a => !Directory.Exists(a));
            var plugin = LoadPlugin(pluginFolder, Path.Combine(Environment.CurrentDirectory, "BepInEx", "config"));
            Console.WriteLine($"{plugin.Info.Metadata.Name} {plugin.Info.Metadata.Version}, bestiary:");
            foreach (var reg in Enemies.Registered)
            {
                Console.WriteLine($"  {reg.terminalKeyword.word,-14} {reg.terminalNode.creatureName,-24} Id {reg.enemyType.name}, scan id {reg.terminalNode.creatureFileID}, weight {reg.rarity}, "
                    + (reg.spawnType == Enemies.SpawnType.Outside ? "outside" : "inside"));
            }

            var rounds = Enemies.Registered.Where(r => only == null || string.Equals(r.enemyType.name, only, StringComparison.OrdinalIgnoreCase)).ToList();
            if (only != null && rounds.Count == 0)
                Console.WriteLine($"No registered monster with Id {only}.");
            foreach (var reg in rounds)
                PlayRound(reg);
        }

        // One player starts 10 m in front of the monster, walks up to it and swings a shovel each second
        // once close.
        private static void PlayRound(Enemies.Registration reg)
        {
            Console.WriteLine($"Round with {reg.enemyType.enemyName}:");
            var player = StartOfRound.CreateRound(1).allPlayerScripts[0];
            var monster = RoundManager.Instance.SpawnEnemy(reg.enemyType, Vector3.zero, 0f);
            var ai = monster.GetComponent<EnemyAI>();
            player.transform.position = new Vector3(0f, 0f, 10f);
            player.transform.rotation = Quaternion.LookRotation(Vector3.back);

            float start = Time.time, nextSwing = 0f;
            int state = ai.currentBehaviourStateIndex, health = player.health, swings = 0;
            Console.WriteLine($"   0.0s {ai.enemyBehaviourStates[state].name}");
            while (Time.time - start < 20f)
            {
                PlayerLoop.Run(Frame);
                string t = $"  {Time.time - start,4:0.0}s";
                if (ai.currentBehaviourStateIndex != state)
                {
                    state = ai.currentBehaviourStateIndex;
                    Console.WriteLine($"{t} {ai.enemyBehaviourStates[state].name}");
                }
                if (player.health < health)
                    Console.WriteLine($"{t} hits player for {health - player.health} ({player.causeOfDeath}), health {player.health}");
                health = player.health;
                if (player.isPlayerDead)
                {
                    Console.WriteLine($"{t} player dies");
                    break;
                }
                if (ai.isEnemyDead)
                {
                    Console.WriteLine($"{t} dies ({((CoFMonsterAI)ai).mdl.Current?.Name}) with health {ai.enemyHP} after {swings} shovel hits");
                    break;
                }

                Vector3 toMonster = monster.transform.position - player.transform.position;
                toMonster.y = 0f;
                float distance = toMonster.magnitude;
                if (distance > 0.01f)
                    player.transform.rotation = Quaternion.LookRotation(toMonster);
                if (distance > 1.8f)
                    player.transform.position += toMonster / distance * Mathf.Min(1.5f * Frame, distance - 1.8f);
                // A swing lands a second after the player comes within reach, then every second.
                if (distance >= 2.5f)
                    nextSwing = Time.time + 1f;
                else if (Time.time >= nextSwing)
                {
                    ai.HitEnemy(1, player, true);
                    swings++;
                    nextSwing = Time.time + 1f;
                }
            }
            UnityEngine.Object.Destroy(monster);
        }
    }
}
