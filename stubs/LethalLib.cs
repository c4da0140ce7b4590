// Stand-in for LethalLib: network prefabs and enemy registration, kept in lists the game stand-in and the host read.
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace LethalLib.Modules
{
    public static class NetworkPrefabs
    {
        public static List<GameObject> Prefabs = new List<GameObject>();

        public static GameObject CreateNetworkPrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            prefab.AddComponent<NetworkObject>();
            Prefabs.Add(prefab);
            return prefab;
        }
    }

    public static class Enemies
    {
        public enum SpawnType
        {
            Default,
            Outside
        }

        public class Registration
        {
            public EnemyType enemyType;
            public int rarity;
            public Levels.LevelTypes levelTypes;
            public SpawnType spawnType;
            public TerminalNode terminalNode;
            public TerminalKeyword terminalKeyword;
        }

        public static List<Registration> Registered = new List<Registration>();

        /// <summary>
        /// Only records the registration here; LethalLib also adds the enemy to the matching
        /// levels' spawn lists and its node and keyword to the terminal.
        /// </summary>
        public static void RegisterEnemy(EnemyType enemy, int rarity, Levels.LevelTypes levelFlags, SpawnType spawnType,
            TerminalNode infoNode = null, TerminalKeyword infoKeyword = null)
        {
            Registered.Add(new Registration
            {
                enemyType = enemy,
                rarity = rarity,
                levelTypes = levelFlags,
                spawnType = spawnType,
                terminalNode = infoNode,
                terminalKeyword = infoKeyword
            });
        }
    }

    public static class Levels
    {
        [Flags]
        public enum LevelTypes
        {
            All = ~0
        }
    }
}
