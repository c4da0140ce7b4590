using System;
using System.Collections;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using Host;
using LethalLib.Modules;
using UnityEngine;
using Xunit;

// The plug-in keeps static state (settings, caches, registrations), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CryOfFearMonsters.Tests
{
    /// <summary>
    /// Starts each test from an empty world, and the plug-in as the start loads it.
    /// </summary>
    internal static class World
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cof-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void Reset()
        {
            PlayerLoop.Reset();
            NetworkPrefabs.Prefabs.Clear();
            Enemies.Registered.Clear();
            foreach (string cache in new[] { "Models", "Sounds" })
                ((IDictionary)typeof(MonsterAssets).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Plugin.Log = new ManualLogSource("Tests");
        }

        /// <summary>A copy of the built plug-in folder (the DLL and cryoffear/) that a test may change.</summary>
        public static string PluginFolder()
        {
            string dir = NewFolder();
            File.Copy(Path.Combine(AppContext.BaseDirectory, "CryOfFearMonsters.dll"), Path.Combine(dir, "CryOfFearMonsters.dll"));
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "cryoffear"), "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(dir, Path.GetRelativePath(AppContext.BaseDirectory, file));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(file, to);
            }
            return dir;
        }

        /// <summary>Starts the plug-in as the host does and returns what it logged.</summary>
        public static string Start(string pluginFolder = null, string configFolder = null)
        {
            Reset();
            return Logged(() => Program.LoadPlugin(pluginFolder ?? AppContext.BaseDirectory, configFolder ?? NewFolder()));
        }

        public static string Logged(Action action)
        {
            TextWriter console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>Writes a model into a fresh content folder and loads it through MonsterAssets.</summary>
        public static GoldSrc.MdlModel Load(ModelWriter writer, bool anchorRoot = false, string file = "test.mdl")
        {
            Reset();
            MonsterAssets.ContentRoot = NewFolder();
            Directory.CreateDirectory(Path.Combine(MonsterAssets.ContentRoot, "models"));
            File.WriteAllBytes(Path.Combine(MonsterAssets.ContentRoot, "models", file), writer.Build());
            return MonsterAssets.LoadModel(file, anchorRoot);
        }

        public static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }
    }
}
