/*
 * Drives spawned monsters through simulated one-player rounds and checks their behaviour states,
 * sounds, damage and settings. Spawn restarts the plug-in through World.Start and then calls
 * SpawnInRound, which builds a round with StartOfRound.CreateRound and spawns the registered enemy
 * type through RoundManager.SpawnEnemy. SpawnAnother adds more copies to the current round. Run
 * steps the frame loop at 30 frames per second and returns the state names the monster passes
 * through. All spawned monsters are kept in one static list, so the next SpawnInRound destroys
 * them before the new round starts.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CryOfFearMonsters.Monsters;
using GameNetcodeStuff;
using UnityEngine;
using Xunit;

namespace CryOfFearMonsters.Tests
{
    /// <summary>
    /// Monsters in a round: a copy of the registered prefab spawned as the host spawns it, after the
    /// plug-in started, with one player.
    /// </summary>
    public class RoundTests
    {
        /// <summary>
        /// Read through StartOfRound.Instance on each access, so it always refers to the player of
        /// the round created last.
        /// </summary>
        private static PlayerControllerB Player => StartOfRound.Instance.allPlayerScripts[0];

        /// <summary>
        /// Restarts the plug-in from an empty config folder, then begins a round. Given settings
        /// are written after a header declaring config version 4; with null, nothing is written.
        /// </summary>
        private static CoFMonsterAI Spawn(string id, Vector3 playerAt, string settings = null)
        {
            string folder = World.NewFolder();
            if (settings != null)
                File.WriteAllText(Path.Combine(folder, Plugin.Guid + ".cfg"), "[General]\nConfig version = 4\n\n" + settings);
            World.Start(configFolder: folder);
            return SpawnInRound(id, playerAt);
        }

        /// <summary>
        /// Static, so it also holds monsters from an earlier test until the next SpawnInRound
        /// clears them.
        /// </summary>
        private static readonly List<GameObject> Spawned = new List<GameObject>();

        /// <summary>A new round, without the monsters of the last one.</summary>
        private static CoFMonsterAI SpawnInRound(string id, Vector3 playerAt)
        {
            // Destroys the last round's monsters first, so they cannot keep acting during the new
            // round's frames.
            foreach (GameObject old in Spawned) Object.Destroy(old);
            Spawned.Clear();
            // The player is moved only after CreateRound(1), so the position lands on the new
            // round's single player.
            StartOfRound.CreateRound(1);
            Player.transform.position = playerAt;
            return SpawnAnother(id);
        }

        private static CoFMonsterAI SpawnAnother(string id)
        {
            // Every monster spawns at the origin with yaw 0, so tests place the player along z:
            // positive is ahead and negative is behind.
            GameObject monster = RoundManager.Instance.SpawnEnemy(PluginTests.Registered(id).enemyType, Vector3.zero, 0f);
            Spawned.Add(monster);
            return monster.GetComponent<CoFMonsterAI>();
        }

        /// <summary>Runs frames for that long and returns the states the monster went through.</summary>
        private static string Run(CoFMonsterAI ai, float seconds)
        {
            var states = new List<string>();
            // Each iteration runs one 1/30 s frame, so 7.5 s is about 225 frames.
            for (float t = 0f; t < seconds; t += 1f / 30f)
            {
                PlayerLoop.Run(1f / 30f);
                // A destroyed monster, or the null passed after a round ends, is reported as
                // "gone"; Unity's equality makes a destroyed object compare equal to null.
                string state = ai == null ? "gone" : ai.enemyBehaviourStates[ai.currentBehaviourStateIndex].name;
                // Only changes are kept. A run that stays in Roam returns "Roam", however many
                // frames it lasts.
                if (states.Count == 0 || states[states.Count - 1] != state) states.Add(state);
            }
            return string.Join(",", states);
        }

        private static IEnumerable<string> Names(AudioSource source) => source.playedClips.Select(c => c.name);

        /// <summary>
        /// A player 10 units ahead is seen within a few frames: an alert clip plays and that player
        /// becomes the target. At 300 units the chase holds through the 7 s loss delay, then the
        /// monster roams and starts a search.
        /// </summary>
        [Fact]
        public void APlayerInSightStartsTheChaseUntilLostForLong()
        {
            CoFMonsterAI ai = Spawn("Slower", new Vector3(0f, 0f, 10f));
            Assert.Equal("Chase", Run(ai, 0.1f));
            Assert.Contains(Names(ai.creatureVoice), n => n.StartsWith("slower_alert"));
            Assert.Same(Player, ai.targetPlayer);

            Player.transform.position = new Vector3(0f, 0f, 300f);
            Assert.Equal("Chase,Roam", Run(ai, 7.5f));   // LoseTargetAfter is 7 s
            Assert.True(ai.currentSearch.inProgress);
        }

        /// <summary>
        /// A player 10 units behind the spawn facing, or 25 ahead, stays unseen: the monster keeps
        /// roaming and voices nothing.
        /// </summary>
        [Theory]
        [InlineData(-10f)]   // behind
        [InlineData(25f)]    // past SightRange
        public void APlayerBehindOrOutOfRangeIsNotSeen(float z)
        {
            CoFMonsterAI ai = Spawn("Slower", new Vector3(0f, 0f, z));
            Assert.Equal("Roam", Run(ai, 0.1f));
            Assert.Empty(ai.creatureVoice.playedClips);
        }

        /// <summary>
        /// At 1.2 units the monster goes from chase to melee within 0.3 s and has hit by 0.9 s: 100
        /// minus 20 leaves 80, with a hammer sound. A second hit after the cooldown leaves 60.
        /// </summary>
        [Fact]
        public void MeleeHitsInReachThenWaitsForItsCooldown()
        {
            CoFMonsterAI ai = Spawn("Slower", new Vector3(0f, 0f, 1.2f));
            Assert.Equal("Chase,Melee", Run(ai, 0.3f));
            Run(ai, 0.6f);
            Assert.Equal((80, CauseOfDeath.Bludgeoning), (Player.health, Player.causeOfDeath));
            Assert.Contains(Names(ai.creatureSFX), n => n.StartsWith("hammer_strike"));
            // The attack ends at 1.2 s and the 0.6 s cooldown holds the next until 1.8 s.
            Assert.Equal("Melee,Chase", Run(ai, 0.5f));
            Assert.Equal("Chase,Melee", Run(ai, 0.8f));
            Run(ai, 0.5f);
            Assert.Equal(60, Player.health);
        }

        /// <summary>
        /// After the melee starts, either the player moves to 4 units or a thin box collider on
        /// layer 8 is placed at z 0.6 between them. Either way health stays 100 and a miss sound
        /// plays.
        /// </summary>
        [Theory]
        [InlineData("wall")]
        [InlineData("reach")]
        public void MeleeMissesBehindAWallOrOutOfReach(string why)
        {
            CoFMonsterAI ai = Spawn("Slower", new Vector3(0f, 0f, 1.2f));
            Run(ai, 0.3f);
            if (why == "reach")
                Player.transform.position = new Vector3(0f, 0f, 4f);
            else
            {
                var wall = new GameObject("Wall") { layer = 8 };
                wall.transform.position = new Vector3(0f, 1.5f, 0.6f);
                wall.AddComponent<BoxCollider>().size = new Vector3(3f, 3f, 0.1f);
            }
            Run(ai, 0.6f);
            Assert.Equal(100, Player.health);
            Assert.Contains(Names(ai.creatureSFX), n => n.StartsWith("hammer_miss"));
        }

        /// <summary>
        /// At 10 units Flygare switches to its ranged state and burns the player for 15, with its
        /// hover child at height 4. Once the player is at 3 units, the hover drops to 0.8 within 2
        /// s.
        /// </summary>
        [Fact]
        public void FlygareShootsFromRangeAndDropsWhenAPlayerIsNear()
        {
            CoFMonsterAI ai = Spawn("Flygare", new Vector3(0f, 0f, 10f));
            Assert.Equal("Chase,Ranged", Run(ai, 0.3f));
            Run(ai, 0.6f);
            Assert.Equal((85, CauseOfDeath.Burning), (Player.health, Player.causeOfDeath));
            Assert.Equal(4f, ai.hover.localPosition.y);

            Player.transform.position = new Vector3(0f, 0f, 3f);
            Run(ai, 2f);
            Assert.Equal(0.8f, ai.hover.localPosition.y, 3);
        }

        /// <summary>
        /// At 12 units Watro roams with its body renderer and hitbox disabled and plays no voice.
        /// At 8 units it emerges and chases. After the player moves out, 3.5 s is still short of
        /// the 4 s hold, so the state stays Chase. The next 2.5 s brings the total to 6 s, covering
        /// the hold plus the 1 s clip.
        /// </summary>
        [Fact]
        public void WatroHidesEmergesAndSubmerges()
        {
            CoFMonsterAI ai = Spawn("Watro", new Vector3(0f, 0f, 12f));
            Assert.Equal("Roam", Run(ai, 1f));
            Assert.False(ai.body.enabled);
            Assert.False(ai.hitbox.enabled);
            Assert.Empty(ai.creatureVoice.playedClips);

            // It roams while hidden, so the player steps up to where it is now.
            Player.transform.position = ai.transform.position + new Vector3(0f, 0f, 8f);
            Assert.Equal("Emerge,Chase", Run(ai, 1.5f));
            Assert.True(ai.body.enabled);

            // Beyond LurkLoseRange (16) for 4 s, then the 1 s disappear clip.
            Player.transform.position = ai.transform.position + new Vector3(0f, 0f, 20f);
            Assert.Equal("Chase", Run(ai, 3.5f));
            Assert.Equal("Chase,Submerge,Roam", Run(ai, 2.5f));
            Assert.False(ai.body.enabled);
        }

        /// <summary>
        /// Stranger at 2 units never leaves Chase, yet electrocution takes 8 health in 1 s.
        /// Suicider is then spawned in a fresh round without restarting the plug-in. Its attack
        /// leaves the player at 60 by gunshots, and it dies itself, ending on the "suicide" clip.
        /// </summary>
        [Fact]
        public void StrangerHurtsByItsAuraAndSuiciderDiesWithItsAttack()
        {
            CoFMonsterAI stranger = Spawn("Stranger", new Vector3(0f, 0f, 2f));
            Assert.Equal("Chase", Run(stranger, 1f));
            Assert.Equal((92, CauseOfDeath.Electrocution), (Player.health, Player.causeOfDeath));

            CoFMonsterAI suicider = SpawnInRound("Suicider", new Vector3(0f, 0f, 1f));
            Run(suicider, 1.5f);
            Assert.Equal((60, CauseOfDeath.Gunshots), (Player.health, Player.causeOfDeath));
            Assert.True(suicider.isEnemyDead);
            Assert.Equal("suicide", suicider.mdl.Current.Name);
        }

        /// <summary>
        /// The monster starts unaware, with the player behind it. A hit of 1 takes HP from 4 to 3,
        /// plays a flinch clip and a pain voice, and turns it to Chase. A further 3 brings HP to 0
        /// and it dies on the "die" clip.
        /// </summary>
        [Fact]
        public void HitsFlinchWakeAndKillOnTheOwner()
        {
            CoFMonsterAI ai = Spawn("Slower", new Vector3(0f, 0f, -10f));
            Run(ai, 0.1f);
            ai.HitEnemy(1, Player, true);
            Assert.Equal(3, ai.enemyHP);
            Assert.StartsWith("flinch", ai.mdl.Current.Name);
            Assert.Contains(Names(ai.creatureVoice), n => n.StartsWith("slower_pain"));
            Assert.Equal("Chase", Run(ai, 0.1f));

            ai.HitEnemy(3, Player, true);
            Run(ai, 0.1f);
            Assert.True(ai.isEnemyDead);
            Assert.Equal("die", ai.mdl.Current.Name);
        }

        /// <summary>
        /// With ownership moved to client 1, a hit of 5 still lowers HP from 4 to -1, but the
        /// monster does not die.
        /// </summary>
        [Fact]
        public void AClientThatIsNotTheOwnerDoesNotKill()
        {
            CoFMonsterAI ai = Spawn("Slower", new Vector3(0f, 0f, -10f));
            Run(ai, 0.1f);
            ai.NetworkObject.ChangeOwnership(1);
            ai.HitEnemy(5, Player, true);
            Assert.Equal(-1, ai.enemyHP);
            Assert.False(ai.isEnemyDead);
        }

        /// <summary>
        /// The monster roams at the origin, with the player 30 units behind it. A noise at x 10
        /// with loudness 0.5 becomes its destination. Loudness 0.1, or the same noise at x 30, does
        /// not.
        /// </summary>
        [Theory]
        [InlineData(0.5f, 10f, true)]
        [InlineData(0.1f, 10f, false)]   // faint
        [InlineData(0.5f, 30f, false)]   // far
        public void ALoudNoiseNearbySendsARoamingMonsterToIt(float loudness, float x, bool goes)
        {
            CoFMonsterAI ai = Spawn("Slower", new Vector3(0f, 0f, -30f));
            Run(ai, 0.1f);
            var noise = new Vector3(x, 0f, 0f);
            ai.DetectNoise(noise, loudness);
            Run(ai, 0.3f);
            Assert.Equal(goes, ai.agent.destination == noise);
        }

        /// <summary>
        /// Stunned for 1 s, Slower plays flinch3 and is still stunned and unmoved 0.6 s in. Taller
        /// plays flinch, and recovering at twice the rate, after 1 × 0.5 = 0.5 s, it is no longer
        /// stunned at 0.6 s.
        /// </summary>
        [Theory]
        [InlineData("Slower", "flinch3", true)]
        [InlineData("Taller", "flinch", false)]   // a boss recovers in half the time
        public void AStunStopsTheMonsterAndPlaysItsStunClip(string id, string clip, bool stillStunned)
        {
            CoFMonsterAI ai = Spawn(id, new Vector3(0f, 0f, -30f));
            Run(ai, 0.5f);
            ai.SetEnemyStunned(true, 1f);
            Run(ai, 0.3f);
            Assert.Equal(clip, ai.mdl.Current.Name);
            Vector3 at = ai.transform.position;
            Run(ai, 0.3f);
            Assert.Equal(stillStunned, ai.stunNormalizedTimer > 0f);
            if (stillStunned) Assert.Equal(at, ai.transform.position);
        }

        /// <summary>
        /// Setting inShipPhase marks the round as over. Within one frame the leftover monster is
        /// logged and destroyed, and Unity's null check then reports it gone.
        /// </summary>
        [Fact]
        public void ALeftoverMonsterIsRemovedWhenTheRoundIsOver()
        {
            CoFMonsterAI ai = Spawn("Slower", new Vector3(0f, 0f, 10f));
            Run(ai, 0.1f);
            StartOfRound.Instance.inShipPhase = true;
            string log = World.Logged(() => Run(null, 0.1f));

            Assert.Contains("was still around after the round ended", log);
            Assert.True(ai == null);
        }

        /// <summary>
        /// Replaces slower.mdl in a copy of the plug-in folder with a model that has three
        /// submodels and a clip list of idle plus three walk variants, then starts from that
        /// folder. Six copies, by spawn index, are each recorded after 1 s. A second pass must
        /// match exactly, while the six themselves must show more than one mesh and more than one
        /// clip.
        /// </summary>
        [Fact]
        public void TheSameNetworkIdGivesTheSameBodyAndClips()
        {
            string folder = World.PluginFolder();
            var w = new ModelWriter();
            w.Bones.Add(new ModelWriter.Bone { Name = "Bip01" });
            w.Textures.Add(new ModelWriter.Texture());
            foreach (string clip in new[] { "idle", "walk_a", "walk_b", "walk_c" })
                w.Sequences.Add(new ModelWriter.Sequence { Label = clip, LinearMovement = { [0] = 50f } });
            var part = new ModelWriter.BodyPart { Name = "body" };
            foreach (string name in new[] { "a", "b", "c" })
            {
                var m = new ModelWriter.Model { Name = name };
                m.Verts.Add((0, 0, 0, 0));
                m.Verts.Add((0, 0, 10, 0));
                m.Verts.Add((0, 10, 0, 0));
                m.Meshes.Add(new ModelWriter.Mesh { Commands = { ModelWriter.Command(true, (0, 0, 0, 0), (1, 0, 0, 0), (2, 0, 0, 0)) } });
                part.Models.Add(m);
            }
            w.BodyParts.Add(part);
            File.WriteAllBytes(Path.Combine(folder, "cryoffear", "models", "slower.mdl"), w.Build());
            World.Start(folder);

            // Network ids restart at 1 with each round, so the n-th copy of a round gets id n.
            (Mesh, string) Copy(int index)
            {
                CoFMonsterAI ai = SpawnInRound("Slower", new Vector3(0f, 0f, -100f));
                // Each extra spawn moves the returned monster one place later, so index 5 gives
                // the sixth copy of its round.
                for (int i = 0; i < index; i++)
                    ai = SpawnAnother("Slower");
                Run(ai, 1f);
                return (ai.body.sharedMesh, ai.mdl.Current.Name);
            }
            var first = Enumerable.Range(0, 6).Select(Copy).ToList();
            Assert.Equal(first, Enumerable.Range(0, 6).Select(Copy));
            Assert.True(first.Select(c => c.Item1).Distinct().Count() > 1);
            Assert.True(first.Select(c => c.Item2).Distinct().Count() > 1);
        }

        /// <summary>
        /// Slower's settings give 7 HP and speed 5, and after 3 s one 33-point hit leaves 100 - 33
        /// = 67. Flygare, spawned in a new round under the same settings, leaves 91, one 9-point
        /// ranged hit.
        /// </summary>
        [Fact]
        public void ASpawnedMonsterUsesItsSettings()
        {
            CoFMonsterAI slower = Spawn("Slower", new Vector3(0f, 0f, 10f),
                "[Slower]\nHealth = 7\nDamage = 33\nChase speed = 5\n\n[Flygare]\nRanged damage = 9\n");
            Run(slower, 0.5f);
            Assert.Equal(7, slower.enemyHP);
            Assert.Equal(5f, slower.agent.speed);
            Run(slower, 2.5f);
            Assert.Equal(67, Player.health);

            CoFMonsterAI flygare = SpawnInRound("Flygare", new Vector3(0f, 0f, 10f));
            Run(flygare, 1f);
            Assert.Equal(91, Player.health);
        }
    }
}
