/*
 * Builds the monster list the rest of the game reads. Raw() yields one MonsterDefinition per
 * monster with its stats, animation names and sound paths. All() walks that sequence, scales the
 * chase and roam speeds of every entry except two by the class constants, and passes each
 * definition on. Sound banks used by several monsters are held in static arrays or in locals
 * inside Raw(), and Zombie() builds a five-kind bank from any folder name. Nothing is cached: each
 * enumeration of All() reruns Raw() and builds new objects, so each object is scaled exactly once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CryOfFearMonsters.Monsters
{
    // The catalog: one definition per monster. Sounds live here as paths relative to the
    // resource root.
    public static class MonsterCatalog
    {
        // Applied to every monster's chase speed by All(). The Taller and the Crazy Woman opt out.
        public const float ChaseBoost = 1.3f;

        // Applied to every monster's roam speed by All(), with the same two exceptions.
        public const float RoamBoost = 1.25f;
        /// <summary>
        /// Shared by Slower, SlowerC, SlowerD, CrawlingSlower and Cutter. As a static readonly
        /// field it is built once, when the type is initialised, so every enumeration and all five
        /// of those definitions hold the same array object. Readonly fixes only the field, not the
        /// elements, so writing an element through any one definition changes it for all five.
        /// </summary>
        static readonly string[] SlowerAlert = { "slower/slower_alert10.wav", "slower/slower_alert20.wav", "slower/slower_alert30.wav" };
        /// <summary>
        /// Same five users as SlowerAlert. SlowerB is the one Slower that uses its own slower3
        /// attack, alert and pain files instead.
        /// </summary>
        static readonly string[] SlowerAttack = { "slower/slower_attack1.wav", "slower/slower_attack2.wav" };
        /// <summary>
        /// Pain set for the same five definitions; it is never built per entry, so all five compare
        /// equal by reference.
        /// </summary>
        static readonly string[] SlowerPain = { "slower/slower_pain1.wav", "slower/slower_pain2.wav" };
        /// <summary>
        /// Hammer impacts go to all four plain Slowers and to both Psycho entries, six definitions
        /// sharing one array. CrawlingSlower and Cutter keep the Slower voice but switch to the
        /// fist and knife banks for impacts.
        /// </summary>
        static readonly string[] HammerHit = { "slower/hammer_strike1.wav", "slower/hammer_strike2.wav", "slower/hammer_strike3.wav" };
        /// <summary>
        /// Paired with HammerHit wherever it appears, so the same six definitions use it.
        /// </summary>
        static readonly string[] HammerMiss = { "slower/hammer_miss1.wav", "slower/hammer_miss2.wav" };
        /// <summary>
        /// Used by CrawlingSlower, RunningCrazy, CrazyRumpel, Faceless and FacelessB. The folder a
        /// path sits in does not limit which monster may use it: the paths are plain strings, and
        /// any entry may point at them.
        /// </summary>
        static readonly string[] FistHit = { "faceless/fist_strike1.wav", "faceless/fist_strike2.wav", "faceless/fist_strike3.wav" };
        /// <summary>
        /// Always assigned alongside FistHit, to the same five definitions.
        /// </summary>
        static readonly string[] FistMiss = { "faceless/fist_miss1.wav", "faceless/fist_miss2.wav" };
        /// <summary>
        /// Knife impacts for Cutter and CrazyWoman, the two entries that pair these with a Stabbing
        /// melee cause. Children also stab but carry their own slice file.
        /// </summary>
        static readonly string[] KnifeHit = { "crazylady/knife_hitbody1.wav", "crazylady/knife_hitbody2.wav" };
        /// <summary>
        /// With one element, any pick from this bank can only return that one swing file. Shared by
        /// Cutter and CrazyWoman.
        /// </summary>
        static readonly string[] KnifeMiss = { "crazylady/knife_swing.wav" };
        /// <summary>
        /// Shared by all four chainsaw entries: Sawrunner, Duorunner, Sawcrazy and Sawer.
        /// </summary>
        static readonly string[] ChainsawHit = { "sawrunner/chainsaw_attack_hit.wav" };
        /// <summary>
        /// Sawrunner, Duorunner and Sawcrazy use this. Sawer sets its own miss sound from its boss
        /// folder, so changing this array does not reach Sawer.
        /// </summary>
        static readonly string[] ChainsawMiss = { "sawrunner/chainsaw_attack_miss.wav" };

        // A standard zombie sound bank from one folder: alert, attack, pain, claw hit and claw miss.
        static string[] Zombie(string folder, string kind)
        {
            // Matches kind by exact, case-sensitive string comparison. The four named cases return
            // their own sets. Anything else, including "miss" but also a misspelt or capitalised
            // kind such as "Alert", falls through to the claw-miss set rather than failing. Each
            // call allocates new arrays, so two entries calling Zombie with the same arguments get
            // equal contents but distinct array objects.
            switch (kind)
            {
                // Three files per folder. Example: Zombie("zombie3", "alert") yields
                // zombie3/zo_alert10.wav, zombie3/zo_alert20.wav and zombie3/zo_alert30.wav, which
                // Twister and TwisterV use. The folder is joined with a slash, so pass it without
                // a trailing slash or the path will contain two. Upper is the only other entry
                // that takes this alert set, from the zombie folder.
                case "alert": return new[] { folder + "/zo_alert10.wav", folder + "/zo_alert20.wav", folder + "/zo_alert30.wav" };
                // Two attack voices. The zombie2 version feeds RunningCrazy, CrazyRumpel and
                // Krypande; the zombie version feeds Upper; the zombie3 version feeds both
                // Twisters.
                case "attack": return new[] { folder + "/zo_attack1.wav", folder + "/zo_attack2.wav" };
                // Pain set. Besides the entries that take a whole zombie bank, the zombie2 version
                // is also given to Suicider, whose other sounds come from the crazylady and
                // weapons folders.
                case "pain": return new[] { folder + "/zo_pain1.wav", folder + "/zo_pain2.wav" };
                // Claw impacts, three per folder. Baby takes these from the zombie folder while
                // keeping its own voice files, and Krypande takes the zombie2 set.
                case "hit": return new[] { folder + "/claw_strike1.wav", folder + "/claw_strike2.wav", folder + "/claw_strike3.wav" };
                // Reached for "miss" and for every unmatched kind. Zombie("zombie3", "miss")
                // returns zombie3/claw_miss1.wav and zombie3/claw_miss2.wav, and any typo in kind
                // silently returns the same two paths, so a wrong kind shows up only as the wrong
                // sound, not as an error.
                default: return new[] { folder + "/claw_miss1.wav", folder + "/claw_miss2.wav" };
            }
        }

        /// <summary>
        /// Public entry point. Because it is an iterator, calling it runs nothing: the work happens
        /// as the caller enumerates, one definition at a time. Each fresh enumeration restarts
        /// Raw() and builds new MonsterDefinition objects with raw speeds, which is why the
        /// multiplication below does not compound. Enumerating twice gives two separate sets, each
        /// scaled once. A caller that wants one shared set, or wants its own edits to persist, must
        /// keep the results, for example in a list.
        /// </summary>
        public static IEnumerable<MonsterDefinition> All()
        {
            // Takes definitions in the order Raw() yields them, Slower first and SewerBoss last,
            // and yields them in that same order. Nothing here filters, sorts or removes
            // duplicates.
            foreach (var m in Raw())
            {
                // The exemption is by exact Id text, so renaming either Id, or changing its case,
                // would quietly start scaling that monster. Of the 35 entries in Raw(), these two
                // keep their raw speeds and the other 33 are scaled. The Taller stays at 1.4 roam
                // and 2.8 chase, and the Crazy Woman at 1.0 and 2.2.
                if (m.Id != "Taller" && m.Id != "CrazyWoman")
                {
                    // Scales in place on the object Raw() has just built. Example: Slower's 3.4
                    // becomes about 4.42, and Faster's 6 becomes 7.8, the highest chase speed
                    // after scaling. Watro sets no ChaseSpeed, so its chase is whatever default
                    // MonsterDefinition gives, multiplied by 1.3. Both properties must be settable
                    // for the compound assignments to compile.
                    m.ChaseSpeed *= ChaseBoost;
                    // Example: Slower's roam of 1.6 times 1.25 gives 2.0. Stranger's 1.0 gives
                    // 1.25, so after scaling it roams faster than the exempt Crazy Woman, who
                    // stays at 1.0. Watro's 1.2 becomes 1.5 even though it is marked Stationary.
                    m.RoamSpeed *= RoamBoost;
                }

                // The speeds change before the yield, so a caller only ever sees scaled values for
                // the 33 scaled entries and raw values for the two exempt ones.
                yield return m;
            }
        }

        /// <summary>
        /// Produces the unscaled definitions and is private, so callers reach them only through
        /// All(). Each yield return builds a new MonsterDefinition with an object initializer, so
        /// only the members listed are set and every other member keeps whatever default
        /// MonsterDefinition gives it. Two entries can therefore differ only in what one leaves
        /// out: Sewmo sets AttackReach but not AttackRange. The 35 Ids are all distinct, though
        /// nothing in this code checks that. Locals such as fasterAlert are created when
        /// enumeration reaches their line.
        /// </summary>
        private static IEnumerable<MonsterDefinition> Raw()
        {
            // The everyday one.
            yield return new MonsterDefinition
            {
                Id = "Slower",
                DisplayName = "Slower",
                ModelFile = "slower.mdl",
                TerminalWord = "slower",
                BestiaryText =
                    "Hunched, shambling figure that wanders the halls swinging a blunt tool. Slow on its feet" +
                    " but it never gives up once it has seen you, and it follows noise.\n\n" +
                    "Keep corners between you and it. A few solid hits put it down.",
                Health = 4,
                Damage = 20,
                RoamSpeed = 1.6f,
                ChaseSpeed = 3.4f,
                Rarity = 35,
                MaxCount = 5,
                AlertSounds = SlowerAlert,
                AttackSounds = SlowerAttack,
                HitSounds = HammerHit,
                MissSounds = HammerMiss,
                PainSounds = SlowerPain
            };

            // Same health and damage as Slower with a slightly slower pace, 1.5 roam and 3.3
            // chase, which All() turns into about 1.88 and 4.29. It is the only Slower variant
            // with its own voice files, built inline from the slower3 folder, while the hammer
            // banks stay shared with the others. Those inline arrays belong to this entry alone.
            yield return new MonsterDefinition
            {
                Id = "SlowerB",
                DisplayName = "Slower (Ragged)",
                ModelFile = "slower3.mdl",
                TerminalWord = "raggedslower",
                BestiaryText = "A Slower in worse shape than most. Same slow, stubborn hunt and the same heavy swing.",
                Health = 4,
                Damage = 20,
                RoamSpeed = 1.5f,
                ChaseSpeed = 3.3f,
                Rarity = 20,
                MaxCount = 4,
                AlertSounds = new[] { "slower3/slower_alert10.wav", "slower3/slower_alert20.wav", "slower3/slower_alert30.wav" },
                AttackSounds = new[] { "slower3/slower_attack1.wav", "slower3/slower_attack2.wav" },
                PainSounds = new[] { "slower3/slower_pain1.wav", "slower3/slower_pain2.wav" },
                HitSounds = HammerHit,
                MissSounds = HammerMiss
            };

            // Identical to Slower in health, damage, speeds and every sound array. Only the Id,
            // names, model, terminal word, Rarity 15 and MaxCount 3 differ. Because it assigns the
            // static banks rather than copies, it holds the very same array objects as Slower.
            yield return new MonsterDefinition
            {
                Id = "SlowerC",
                DisplayName = "Slower (Pale)",
                ModelFile = "slowerno.mdl",
                TerminalWord = "paleslower",
                BestiaryText = "A pale Slower variant. Behaves like the others: wanders, listens, and swings hard at close range.",
                Health = 4,
                Damage = 20,
                RoamSpeed = 1.6f,
                ChaseSpeed = 3.4f,
                Rarity = 15,
                MaxCount = 3,
                AlertSounds = SlowerAlert,
                AttackSounds = SlowerAttack,
                HitSounds = HammerHit,
                MissSounds = HammerMiss,
                PainSounds = SlowerPain
            };

            // The sturdiest and slowest of the plain Slowers, with Health 5 and Damage 22. Its 1.4
            // roam and 3.1 chase scale to 1.75 and about 4.03. It shares all five sound banks with
            // Slower and SlowerC.
            yield return new MonsterDefinition
            {
                Id = "SlowerD",
                DisplayName = "Slower (Bound)",
                ModelFile = "tenslower.mdl",
                TerminalWord = "boundslower",
                BestiaryText = "A Slower variant that tends to turn up in groups. Its swings are slower but land hard.",
                Health = 5,
                Damage = 22,
                RoamSpeed = 1.4f,
                ChaseSpeed = 3.1f,
                Rarity = 15,
                MaxCount = 4,
                AlertSounds = SlowerAlert,
                AttackSounds = SlowerAttack,
                HitSounds = HammerHit,
                MissSounds = HammerMiss,
                PainSounds = SlowerPain
            };

            // Crawls along the floor.
            yield return new MonsterDefinition
            {
                Id = "CrawlingSlower",
                DisplayName = "Crawling Slower",
                ModelFile = "slower2.mdl",
                TerminalWord = "crawler",
                BestiaryText =
                    "A Slower that drags itself along the floor. Low to the ground and easy to miss in the" +
                    " dark: watch your feet.",
                Health = 3,
                Damage = 15,
                RoamSpeed = 1.2f,
                ChaseSpeed = 2.6f,
                AttackRange = 1.3f,
                AttackReach = 1.8f,
                Rarity = 15,
                MaxCount = 4,
                WalkPrefix = "walk2",
                AttackClips = new[] { "attack1" },
                AlertSounds = SlowerAlert,
                AttackSounds = SlowerAttack,
                PainSounds = SlowerPain,
                HitSounds = FistHit,
                MissSounds = FistMiss
            };

            // A Slower with a blade.
            yield return new MonsterDefinition
            {
                Id = "Cutter",
                DisplayName = "Cutter",
                ModelFile = "monster_cutter.mdl",
                TerminalWord = "cutter",
                BestiaryText =
                    "Moves like a Slower but carries a blade. Quicker to close the gap, and its cuts hurt.",
                Health = 4,
                Damage = 25,
                RoamSpeed = 1.7f,
                ChaseSpeed = 3.6f,
                Rarity = 15,
                MaxCount = 3,
                MeleeCause = "Stabbing",
                AlertSounds = SlowerAlert,
                AttackSounds = SlowerAttack,
                HitSounds = KnifeHit,
                MissSounds = KnifeMiss,
                PainSounds = SlowerPain
            };

            // Declared here so the three Faster entries that follow share one alert array. As a
            // local inside the iterator it is created anew on each run of Raw(), unlike the static
            // banks above, so two enumerations of All() give Faster two different alert arrays.
            string[] fasterAlert = { "faster/faster_alert1.wav", "faster/faster_alert2.wav" };
            // Four hit files, shared the same way by Faster, FasterB and FasterClown. Their
            // attack, miss, pain and death banks are written inline instead, so each of those
            // three definitions gets its own array objects for those, and changing one does not
            // touch the others.
            string[] fasterHit = { "faster/faster_hit1.wav", "faster/faster_hit2.wav", "faster/faster_hit3.wav", "faster/faster_hit4.wav" };

            // The all-fours sprinter and its variants.
            yield return new MonsterDefinition
            {
                Id = "Faster",
                DisplayName = "Faster",
                ModelFile = "faster.mdl",
                TerminalWord = "faster",
                BestiaryText =
                    "Sprints on all fours and hits in quick bursts. You won't outrun it in a straight line." +
                    " Fight it in a doorway.",
                Health = 3,
                Damage = 15,
                RoamSpeed = 2.2f,
                ChaseSpeed = 6f,
                AttackCooldown = 0.3f,
                Rarity = 20,
                MaxCount = 3,
                MeleeCause = "Mauling",
                WalkPrefix = null,
                RunPrefix = "run",
                DeathPrefix = "death",
                StunClip = null,
                AlertSounds = fasterAlert,
                AttackSounds = new[] { "faster/faster_attack.wav" },
                HitSounds = fasterHit,
                MissSounds = new[] { "faster/faster_miss.wav" },
                PainSounds = new[] { "faster/faster_pain.wav" },
                DeathSounds = new[] { "faster/faster_death.wav" },
                MoveEventSound = "faster/faster_step.wav"
            };

            // Matches Faster in every stat and sound path, including the 0.3 attack cooldown and
            // the null walk prefix and stun clip. Only the Id, names, model, terminal word and
            // Rarity 12 against Faster's 20 set it apart. Its 6 chase also becomes 7.8.
            yield return new MonsterDefinition
            {
                Id = "FasterB",
                DisplayName = "Faster (Scarred)",
                ModelFile = "faster3.mdl",
                TerminalWord = "scarredfaster",
                BestiaryText = "A scarred Faster with an extra attack in its repertoire. Just as quick, just as aggressive.",
                Health = 3,
                Damage = 15,
                RoamSpeed = 2.2f,
                ChaseSpeed = 6f,
                AttackCooldown = 0.3f,
                Rarity = 12,
                MaxCount = 3,
                MeleeCause = "Mauling",
                WalkPrefix = null,
                RunPrefix = "run",
                DeathPrefix = "death",
                StunClip = null,
                AlertSounds = fasterAlert,
                AttackSounds = new[] { "faster/faster_attack.wav" },
                HitSounds = fasterHit,
                MissSounds = new[] { "faster/faster_miss.wav" },
                PainSounds = new[] { "faster/faster_pain.wav" },
                DeathSounds = new[] { "faster/faster_death.wav" },
                MoveEventSound = "faster/faster_step.wav"
            };
            // A third copy of the Faster profile, with Rarity 6 and MaxCount 2 in place of
            // Faster's 20 and 3. Among the three it carries the lowest Rarity value.
            yield return new MonsterDefinition
            {
                Id = "FasterClown",
                DisplayName = "Faster (Clown)",
                ModelFile = "faster_clown.mdl",
                TerminalWord = "clown",
                BestiaryText = "A Faster in clown paint. Nothing about it is funny once it starts running.",
                Health = 3,
                Damage = 15,
                RoamSpeed = 2.2f,
                ChaseSpeed = 6f,
                AttackCooldown = 0.3f,
                Rarity = 6,
                MaxCount = 2,
                MeleeCause = "Mauling",
                WalkPrefix = null,
                RunPrefix = "run",
                DeathPrefix = "death",
                StunClip = null,
                AlertSounds = fasterAlert,
                AttackSounds = new[] { "faster/faster_attack.wav" },
                HitSounds = fasterHit,
                MissSounds = new[] { "faster/faster_miss.wav" },
                PainSounds = new[] { "faster/faster_pain.wav" },
                DeathSounds = new[] { "faster/faster_death.wav" },
                MoveEventSound = "faster/faster_step.wav"
            };

            // Small, quick ones with something sharp.
            yield return new MonsterDefinition
            {
                Id = "Children",
                DisplayName = "Children",
                ModelFile = "children.mdl",
                TerminalWord = "children",
                BestiaryText =
                    "Small, quick, and armed with something sharp. Weak on its own but easy to lose track" +
                    " of in a crowd.",
                Scale = 1.15f,
                Health = 2,
                Damage = 12,
                RoamSpeed = 1.8f,
                ChaseSpeed = 4.2f,
                AttackRange = 1.2f,
                AttackReach = 1.7f,
                Rarity = 20,
                MaxCount = 5,
                MeleeCause = "Stabbing",
                AlertSounds = new[] { "children/child_alert10.wav", "children/child_alert20.wav", "children/child_alert30.wav" },
                AttackSounds = new[] { "children/child_attack1.wav", "children/child_attack2.wav" },
                HitSounds = new[] { "children/child_slice.wav" },
                MissSounds = new[] { "children/child_slash.wav" },
                PainSounds = new[] { "children/child_pain1.wav", "children/child_pain2.wav" }
            };

            // A lunging attack, and a flinch when it is hit.
            yield return new MonsterDefinition
            {
                Id = "Baby",
                DisplayName = "Baby",
                ModelFile = "baby.mdl",
                TerminalWord = "baby",
                BestiaryText = "A small, malformed thing that lunges once it is close. Kill it before it reaches you.",
                Health = 2,
                Damage = 15,
                RoamSpeed = 1.4f,
                ChaseSpeed = 3f,
                AttackRange = 1.3f,
                AttackReach = 1.9f,
                Rarity = 12,
                MaxCount = 3,
                MeleeCause = "Mauling",
                AttackClips = new[] { "attack" },
                StunClip = "flinch",
                AlertSounds = new[] { "baby/b_alert1.wav", "baby/b_alert2.wav", "baby/b_alert3.wav" },
                AttackSounds = new[] { "baby/b_attack1.wav", "baby/b_attack2.wav" },
                HitSounds = Zombie("zombie", "hit"),
                MissSounds = Zombie("zombie", "miss"),
                PainSounds = new[] { "baby/b_pain1.wav", "baby/b_pain2.wav" },
                DeathSounds = new[] { "baby/b_death1.wav", "baby/b_death2.wav" }
            };

            // A slow walk, then stabs. Keeps its raw speeds (see All).
            yield return new MonsterDefinition
            {
                Id = "CrazyWoman",
                DisplayName = "Crazy Woman",
                ModelFile = "crazywoman.mdl",
                TerminalWord = "crazywoman",
                BestiaryText = "Wanders slowly, then stabs twice in quick succession. Back off after the first strike.",
                Health = 3,
                Damage = 18,
                RoamSpeed = 1.0f,
                ChaseSpeed = 2.2f,
                Rarity = 12,
                MaxCount = 2,
                MeleeCause = "Stabbing",
                AttackClips = new[] { "attack" },
                DeathPrefix = "death",
                StunClip = null,
                AlertSounds = new[] { "crazylady/lady_alert10.wav", "crazylady/lady_alert20.wav", "crazylady/lady_alert30.wav" },
                AttackSounds = new[] { "crazylady/lady_attack1.wav", "crazylady/lady_attack2.wav" },
                HitSounds = KnifeHit,
                MissSounds = KnifeMiss,
                PainSounds = new[] { "crazylady/lady_pain1.wav", "crazylady/lady_pain2.wav" }
            };

            // The running crazies: faster on their feet than the walking Crazy Woman.
            string[] rcAlert = { "rcrazy/rc_alert1.wav", "rcrazy/rc_alert2.wav", "rcrazy/rc_alert3.wav" };
            // Alert comes from the shared rcAlert local, attack and pain from the zombie2 bank,
            // and impacts from the fist banks. Its 5.4 chase becomes about 7.02 after All(), more
            // than three times the Crazy Woman's unscaled 2.2, and second only to the three Faster
            // entries.
            yield return new MonsterDefinition
            {
                Id = "RunningCrazy",
                DisplayName = "Running Crazy",
                ModelFile = "runningcrazy.mdl",
                TerminalWord = "runningcrazy",
                BestiaryText = "Screams, charges, and swings. It doesn't stop to think, and neither should you.",
                Health = 3,
                Damage = 15,
                RoamSpeed = 2f,
                ChaseSpeed = 5.4f,
                Rarity = 14,
                MaxCount = 3,
                AttackClips = new[] { "attack" },
                StunClip = null,
                AlertSounds = rcAlert,
                AttackSounds = Zombie("zombie2", "attack"),
                HitSounds = FistHit,
                MissSounds = FistMiss,
                PainSounds = Zombie("zombie2", "pain")
            };

            // Same profile as RunningCrazy and shares the rcAlert array, with Rarity 8 and
            // MaxCount 2 in place of 14 and 3. Its Zombie calls return arrays separate from
            // RunningCrazy's even though the paths match.
            yield return new MonsterDefinition
            {
                Id = "CrazyRumpel",
                DisplayName = "Running Crazy (Torn)",
                ModelFile = "crazyrumpel.mdl",
                TerminalWord = "torncrazy",
                BestiaryText = "Another Running Crazy, in torn clothes. Same reckless charge.",
                Health = 3,
                Damage = 15,
                RoamSpeed = 2f,
                ChaseSpeed = 5.4f,
                Rarity = 8,
                MaxCount = 2,
                AttackClips = new[] { "attack" },
                StunClip = null,
                AlertSounds = rcAlert,
                AttackSounds = Zombie("zombie2", "attack"),
                HitSounds = FistHit,
                MissSounds = FistMiss,
                PainSounds = Zombie("zombie2", "pain")
            };

            // A slow axe swinger that soaks damage.
            yield return new MonsterDefinition
            {
                Id = "DavidMonster",
                DisplayName = "David Monster",
                ModelFile = "david_monster.mdl",
                TerminalWord = "david",
                BestiaryText =
                    "A lurching brute carrying an axe. Slow, but one clean hit takes a big chunk out of you.",
                Health = 5,
                Damage = 30,
                RoamSpeed = 1.1f,
                ChaseSpeed = 2.4f,
                AttackRange = 1.6f,
                AttackReach = 2.2f,
                AttackCooldown = 1.0f,
                Rarity = 10,
                PowerLevel = 2.0f,
                MaxCount = 2,
                AttackClips = new[] { "attack_axe", "attack" },
                DeathPrefix = "death",
                StunClip = null,
                AlertSounds = new[] { "davidbad/db_alert10.wav", "davidbad/db_alert20.wav", "davidbad/db_alert30.wav" },
                AttackSounds = new[] { "davidbad/david_attack.wav" },
                HitSounds = new[] { "davidbad/Axe_hitbody.wav", "davidbad/axe_hit.wav" },
                MissSounds = new[] { "davidbad/Axe_swing.wav" },
                PainSounds = new[] { "davidbad/db_pain1.wav", "davidbad/db_pain2.wav", "davidbad/david_hurt.wav", "davidbad/david_hurt2.wav" }
            };

            // The faceless brawler: walks up and punches.
            string[] facelessAlert = { "faceless/faceless_alert10.wav", "faceless/faceless_alert20.wav", "faceless/faceless_alert30.wav" };
            // Together with facelessAlert just above, these locals serve four entries: Faceless,
            // FacelessB, Psycho and PsychoPumpkin. The two Psycho entries therefore use the
            // Faceless voice while striking with the hammer banks.
            string[] facelessAttack = { "faceless/faceless_attack1.wav", "faceless/faceless_attack2.wav" };
            // Pain files for the same four entries, created once per run of Raw() and held by
            // reference in each.
            string[] facelessPain = { "faceless/faceless_pain1.wav", "faceless/faceless_pain2.wav" };

            // Sets no MeleeCause, so it keeps the MonsterDefinition default, as do the plain
            // Slowers, the Running Crazies, DavidMonster and the Psychos. Its 1.5 roam and 3.4
            // chase scale to about 1.88 and 4.42.
            yield return new MonsterDefinition
            {
                Id = "Faceless",
                DisplayName = "Faceless",
                ModelFile = "Faceless.mdl",
                TerminalWord = "faceless",
                BestiaryText = "No face, no hesitation. Walks straight at you and punches hard.",
                Health = 4,
                Damage = 20,
                RoamSpeed = 1.5f,
                ChaseSpeed = 3.4f,
                Rarity = 14,
                MaxCount = 3,
                AlertSounds = facelessAlert,
                AttackSounds = facelessAttack,
                HitSounds = FistHit,
                MissSounds = FistMiss,
                PainSounds = facelessPain
            };
            // Copy of Faceless that shares every sound array with it, with Rarity 8 and MaxCount 2
            // in place of 14 and 3.
            yield return new MonsterDefinition
            {
                Id = "FacelessB",
                DisplayName = "Faceless (Bandaged)",
                ModelFile = "faceless3.mdl",
                TerminalWord = "bandaged",
                BestiaryText = "A Faceless variant wrapped in bandages. Behaves the same.",
                Health = 4,
                Damage = 20,
                RoamSpeed = 1.5f,
                ChaseSpeed = 3.4f,
                Rarity = 8,
                MaxCount = 2,
                AlertSounds = facelessAlert,
                AttackSounds = facelessAttack,
                HitSounds = FistHit,
                MissSounds = FistMiss,
                PainSounds = facelessPain
            };

            // Two bodies, one zombie soundset.
            yield return new MonsterDefinition
            {
                Id = "Twister",
                DisplayName = "Twister",
                ModelFile = "twister.mdl",
                TerminalWord = "twister",
                BestiaryText = "A contorted body that moves faster than it looks like it should. Claws at close range.",
                Health = 4,
                Damage = 20,
                RoamSpeed = 1.6f,
                ChaseSpeed = 3.7f,
                Rarity = 12,
                MaxCount = 3,
                MeleeCause = "Mauling",
                AlertSounds = Zombie("zombie3", "alert"),
                AttackSounds = Zombie("zombie3", "attack"),
                HitSounds = Zombie("zombie3", "hit"),
                MissSounds = Zombie("zombie3", "miss"),
                PainSounds = Zombie("zombie3", "pain")
            };
            // Mirror of Twister with Rarity 8 and MaxCount 2. All five banks come from
            // Zombie("zombie3", ...), one call per kind, so each is a new array even though the
            // paths equal Twister's. Its 3.7 chase becomes about 4.81 after All().
            yield return new MonsterDefinition
            {
                Id = "TwisterV",
                DisplayName = "Twister (Veiled)",
                ModelFile = "twisterv.mdl",
                TerminalWord = "veiled",
                BestiaryText = "A veiled Twister. Same twisted gait, same claws.",
                Health = 4,
                Damage = 20,
                RoamSpeed = 1.6f,
                ChaseSpeed = 3.7f,
                Rarity = 8,
                MaxCount = 2,
                MeleeCause = "Mauling",
                AlertSounds = Zombie("zombie3", "alert"),
                AttackSounds = Zombie("zombie3", "attack"),
                HitSounds = Zombie("zombie3", "hit"),
                MissSounds = Zombie("zombie3", "miss"),
                PainSounds = Zombie("zombie3", "pain")
            };

            // A heavy charger that turns slowly.
            yield return new MonsterDefinition
            {
                Id = "Psycho",
                DisplayName = "Psycho",
                ModelFile = "psycho.mdl",
                TerminalWord = "psycho",
                BestiaryText =
                    "Tall and heavy. It charges fast in a straight line but turns like a truck, so sidestep and make" +
                    " it come around. Its swings hit harder than almost anything else down here.",
                Scale = 1.1f,
                Health = 6,
                Damage = 35,
                RoamSpeed = 1.5f,
                ChaseSpeed = 4.2f,
                TurnSlowdown = 0.3f,
                AngularSpeed = 150f,
                Acceleration = 8f,
                AttackRange = 1.7f,
                AttackReach = 2.3f,
                AttackCooldown = 1.0f,
                Rarity = 8,
                PowerLevel = 2.0f,
                MaxCount = 2,
                StunClip = "flinch",
                AlertSounds = facelessAlert,
                AttackSounds = facelessAttack,
                HitSounds = HammerHit,
                MissSounds = HammerMiss,
                PainSounds = facelessPain
            };

            // The same brute with a pumpkin.
            yield return new MonsterDefinition
            {
                Id = "PsychoPumpkin",
                DisplayName = "Psycho (Pumpkin)",
                ModelFile = "psychopumpkin.mdl",
                TerminalWord = "pumpkin",
                BestiaryText = "A Psycho wearing a carved pumpkin. Just as heavy-handed.",
                Scale = 1.1f,
                Health = 6,
                Damage = 35,
                RoamSpeed = 1.5f,
                ChaseSpeed = 4.2f,
                TurnSlowdown = 0.3f,
                AngularSpeed = 150f,
                Acceleration = 8f,
                AttackRange = 1.7f,
                AttackReach = 2.3f,
                AttackCooldown = 1.0f,
                Rarity = 4,
                PowerLevel = 2.0f,
                MaxCount = 1,
                StunClip = "flinch",
                AlertSounds = facelessAlert,
                AttackSounds = facelessAttack,
                HitSounds = HammerHit,
                MissSounds = HammerMiss,
                PainSounds = facelessPain
            };

            // Uses only its own sewmo files, including a third claw-miss file the shared Zombie
            // bank lacks. It sets AttackReach 2.2 but no AttackRange, so the range is
            // MonsterDefinition's default. Health 5 with a 3.6 chase, about 4.68 after All().
            yield return new MonsterDefinition
            {
                Id = "Sewmo",
                DisplayName = "Sewmo",
                ModelFile = "sewmo.mdl",
                TerminalWord = "sewmo",
                BestiaryText = "A stitched-together body that hunts in damp places. Claws and a long reach.",
                Health = 5,
                Damage = 20,
                RoamSpeed = 1.6f,
                ChaseSpeed = 3.6f,
                AttackReach = 2.2f,
                Rarity = 10,
                MaxCount = 3,
                MeleeCause = "Mauling",
                AlertSounds = new[] { "sewmo/sewmo_alert10.wav", "sewmo/sewmo_alert20.wav", "sewmo/sewmo_alert30.wav" },
                AttackSounds = new[] { "sewmo/sewmo_attack1.wav", "sewmo/sewmo_attack2.wav" },
                HitSounds = new[] { "sewmo/claw_strike1.wav", "sewmo/claw_strike2.wav", "sewmo/claw_strike3.wav" },
                MissSounds = new[] { "sewmo/claw_miss1.wav", "sewmo/claw_miss2.wav", "sewmo/claw_miss3.wav" },
                PainSounds = new[] { "sewmo/sewmo_pain1.wav", "sewmo/sewmo_pain2.wav" }
            };

            // The top half alone, dragging itself on its hands.
            yield return new MonsterDefinition
            {
                Id = "Upper",
                DisplayName = "Upper",
                ModelFile = "upper.mdl",
                TerminalWord = "upper",
                BestiaryText = "Mostly torso, hauling itself along on its arms. Faster than you'd expect from something with no legs.",
                Scale = 1.0f,
                Health = 4,
                Damage = 20,
                RoamSpeed = 1.6f,
                ChaseSpeed = 3.6f,
                Rarity = 10,
                MaxCount = 3,
                MeleeCause = "Mauling",
                StunClip = null,
                AlertSounds = Zombie("zombie", "alert"),
                AttackSounds = Zombie("zombie", "attack"),
                HitSounds = Zombie("zombie", "hit"),
                MissSounds = Zombie("zombie", "miss"),
                PainSounds = Zombie("zombie", "pain")
            };

            // Skitters on all fours; crawl noises serve as its alert and idle sounds.
            yield return new MonsterDefinition
            {
                Id = "Krypande",
                DisplayName = "Krypande",
                ModelFile = "krypande.mdl",
                TerminalWord = "krypande",
                BestiaryText = "Skitters on all fours like an insect. Low, quick, and hard to hit. Listen for it before you see it.",
                Health = 3,
                Damage = 15,
                RoamSpeed = 1.7f,
                ChaseSpeed = 3.6f,
                AttackRange = 1.3f,
                AttackReach = 1.8f,
                Rarity = 12,
                MaxCount = 3,
                MeleeCause = "Mauling",
                DeathPrefix = "death",
                StunClip = "flinch",
                AlertSounds = new[] { "slower/k_crawl1.wav", "slower/k_crawl2.wav", "slower/k_crawl3.wav" },
                IdleSounds = new[] { "slower/k_crawl4.wav", "slower/k_crawl5.wav", "slower/k_crawl6.wav", "slower/k_crawl7.wav" },
                AttackSounds = Zombie("zombie2", "attack"),
                HitSounds = Zombie("zombie2", "hit"),
                MissSounds = Zombie("zombie2", "miss"),
                PainSounds = Zombie("zombie2", "pain")
            };

            // Chainsaw carriers, each with a looping saw sound.
            string[] sawrunnerAlert = { "sawrunner/sawrunner_alert10.wav", "sawrunner/sawrunner_alert20.wav", "sawrunner/sawrunner_alert30.wav" };
            // Health 12 and Damage 60 with a 1.2 attack cooldown and PowerLevel 3. Its LoopSound
            // path is the same one Sawer uses. Its chase of 3.3 becomes about 4.29, faster than
            // the boss Sawer's 2.9, which scales to about 3.77. The Snipping cause is shared with
            // Duorunner, Sawcrazy and Sawer.
            yield return new MonsterDefinition
            {
                Id = "Sawrunner",
                DisplayName = "Sawrunner",
                ModelFile = "sawrunner.mdl",
                TerminalWord = "sawrunner",
                BestiaryText =
                    "Walks toward you with a running chainsaw and takes a lot of punishment. If you hear" +
                    " the saw, leave.\n\nIts swing is close to lethal.",
                Health = 12,
                Damage = 60,
                RoamSpeed = 1.5f,
                ChaseSpeed = 3.3f,
                AttackRange = 1.6f,
                AttackReach = 2.2f,
                AttackCooldown = 1.2f,
                Rarity = 6,
                PowerLevel = 3.0f,
                MaxCount = 1,
                MeleeCause = "Snipping",
                LoopSound = "boss/sawer/chainsaw_loop.wav",
                AlertSounds = sawrunnerAlert,
                AttackSounds = new[] { "sawrunner/sawrunner_attack1.wav", "sawrunner/sawrunner_attack2.wav" },
                HitSounds = ChainsawHit,
                MissSounds = ChainsawMiss,
                PainSounds = new[] { "sawrunner/sawrunner_pain1.wav", "sawrunner/sawrunner_pain2.wav" }
            };

            // Same numbers as Sawrunner with Rarity 4 in place of 6. Its loop sound is the
            // double-saw file that Sawcrazy also uses. In the entries after it, through SewerBoss,
            // Taller is exempt from scaling in All(), and Stranger sets Damage 0 and an empty
            // AttackClips array alongside its aura values.
            yield return new MonsterDefinition
            {
                Id = "Duorunner",
                DisplayName = "Sawrunner (Twin Saw)",
                ModelFile = "duorunner.mdl",
                TerminalWord = "twinsaw",
                BestiaryText = "A Sawrunner with a second blade. Everything said about the Sawrunner applies, twice.",
                Health = 12,
                Damage = 60,
                RoamSpeed = 1.5f,
                ChaseSpeed = 3.3f,
                AttackRange = 1.6f,
                AttackReach = 2.2f,
                AttackCooldown = 1.2f,
                Rarity = 4,
                PowerLevel = 3.0f,
                MaxCount = 1,
                MeleeCause = "Snipping",
                LoopSound = "sawcrazy/dblsawloop.wav",
                AlertSounds = sawrunnerAlert,
                AttackSounds = new[] { "sawrunner/sawrunner_attack1.wav", "sawrunner/sawrunner_attack2.wav" },
                HitSounds = ChainsawHit,
                MissSounds = ChainsawMiss,
                PainSounds = new[] { "sawrunner/sawrunner_pain1.wav", "sawrunner/sawrunner_pain2.wav" }
            };

            // The rare fast one: a runner with both blades out.
            yield return new MonsterDefinition
            {
                Id = "Sawcrazy",
                DisplayName = "Sawcrazy",
                ModelFile = "sawcrazy.mdl",
                TerminalWord = "sawcrazy",
                BestiaryText =
                    "Runs at full speed with two saws held out. Its attack is short-ranged but brutal." +
                    " Sidestep, don't backpedal.",
                Scale = 1.1f,
                Health = 8,
                Damage = 50,
                RoamSpeed = 2f,
                ChaseSpeed = 5f,
                AttackCooldown = 0.8f,
                Rarity = 5,
                PowerLevel = 2.0f,
                MaxCount = 1,
                MeleeCause = "Snipping",
                WalkPrefix = null,
                RunPrefix = "run",
                StunClip = null,
                LoopSound = "sawcrazy/dblsawloop.wav",
                AlertSounds = new[] { "sawcrazy/random1.wav", "sawcrazy/random2.wav" },
                HitSounds = ChainsawHit,
                MissSounds = ChainsawMiss,
                PainSounds = new[] { "sawcrazy/random1.wav" },
                DeathSounds = new[] { "sawcrazy/death.wav" }
            };

            // The slow chainsaw boss.
            yield return new MonsterDefinition
            {
                Id = "Sawer",
                DisplayName = "Sawer",
                ModelFile = "chainsawguy.mdl",
                TerminalWord = "sawer",
                BestiaryText =
                    "A huge figure with a chainsaw, built to soak up damage. Treat it like weather:" +
                    " get out of its way.",
                Scale = 1.0f,
                Health = 20,
                Damage = 70,
                RoamSpeed = 1.4f,
                ChaseSpeed = 2.9f,
                AttackRange = 1.8f,
                AttackReach = 2.5f,
                AttackCooldown = 1.4f,
                Rarity = 3,
                PowerLevel = 3.0f,
                MaxCount = 1,
                Boss = true,
                MeleeCause = "Snipping",
                RunPrefix = "run",
                StunClip = "flinch",
                DeathPrefix = "hurt",
                LoopSound = "boss/sawer/chainsaw_loop.wav",
                AlertSounds = new[] {
                    "boss/sawer/sawer_alert10.wav",
                    "boss/sawer/sawer_alert20.wav",
                    "boss/sawer/sawer_alert30.wav" },
                AttackSounds = new[] { "boss/sawer/sawer_attack1.wav", "boss/sawer/sawer_attack2.wav" },
                HitSounds = ChainsawHit,
                MissSounds = new[] { "boss/sawer/chainsaw_attack.wav" },
                PainSounds = new[] { "boss/sawer/sawer_pain1.wav", "boss/sawer/sawer_pain2.wav" },
            };

            // The outdoor giant. Keeps its raw speeds (see All).
            yield return new MonsterDefinition
            {
                Id = "Taller",
                DisplayName = "Taller",
                ModelFile = "taller.mdl",
                TerminalWord = "taller",
                BestiaryText =
                    "A giant that walks the grounds outside at night, about as tall as a two-storey house." +
                    " It smashes or stamps whatever is in front of it, its reach is enormous, and it takes a" +
                    " huge amount of punishment.\n\nDon't fight it in the open. Get inside.",
                Outside = true,
                Scale = 1.45f,
                Health = 30,
                Damage = 60,
                RoamSpeed = 1.4f,
                ChaseSpeed = 2.8f,
                AttackRange = 2.6f,
                AttackReach = 3.4f,
                AttackCooldown = 1.4f,
                SightRange = 45f,
                LoseTargetAfter = 12f,
                Rarity = 10,
                PowerLevel = 3.0f,
                MaxCount = 1,
                Boss = true,
                AttackClips = new[] { "attack", "stamp" },
                DeathPrefix = "death",
                StunClip = "flinch",
                AlertSounds = new[] { "taller/taller_alert.wav" },
                AttackSounds = new[] { "taller/taller_swing.wav" },
                HitSounds = new[] { "taller/taller_player_punch.wav", "taller/taller_player_impact.wav" },
                MissSounds = new[] { "taller/taller_wall_punch.wav" },
                PainSounds = new[] { "taller/taller_pain.wav" },
                DeathSounds = new[] { "taller/taller_die.wav" },
                MoveEventSound = "taller/taller_step.wav"
            };

            // No attack: an aura hurts anyone who stands within its range.
            yield return new MonsterDefinition
            {
                Id = "Stranger",
                DisplayName = "Stranger",
                ModelFile = "stranger.mdl",
                TerminalWord = "stranger",
                BestiaryText =
                    "Drifts slowly toward you. It doesn't attack: being near it is what hurts. Don't" +
                    " let it corner you.",
                Scale = 1.1f,
                Health = 6,
                Damage = 0,
                RoamSpeed = 1.0f,
                ChaseSpeed = 1.7f,
                Rarity = 6,
                PowerLevel = 2.0f,
                MaxCount = 1,
                AttackClips = new string[0],
                StunClip = null,
                AuraDamagePerSecond = 8f,
                AuraRange = 3.5f,
                LoopSound = "stranger/st_voiceloop.wav",
                AlertSounds = new[] { "stranger/st_hearbeat.wav" },
                DeathSounds = new[] { "stranger/st_death.wav" }
            };

            // Runs at you and fires once at close range, dying with the attack.
            yield return new MonsterDefinition
            {
                Id = "Suicider",
                DisplayName = "Suicider",
                ModelFile = "suicider.mdl",
                TerminalWord = "suicider",
                BestiaryText =
                    "Runs at you with a pistol. When it gets close it pulls the trigger and the shot goes" +
                    " through whoever is in front of it. Keep your distance.",
                Health = 2,
                Damage = 40,
                RoamSpeed = 2.0f,
                ChaseSpeed = 5.0f,
                AttackRange = 2.0f,
                AttackReach = 3.0f,
                Rarity = 8,
                MaxCount = 2,
                MeleeCause = "Gunshots",
                BodyPrefer = new[] { "", "ref_gun" },
                WalkPrefix = null,
                RunPrefix = "run",
                AttackClips = new[] { "suicide" },
                DiesAfterAttack = true,
                DeathPrefix = "death",
                StunClip = null,
                AlertSounds = new[] { "crazylady/suicide_attempt.wav" },
                AttackSounds = new[] { "weapons/glock/suicide_prime.wav" },
                HitSounds = new[] { "weapons/glock/glock_fire.wav" },
                MissSounds = new[] { "weapons/glock/glock_fire.wav" },
                PainSounds = Zombie("zombie2", "pain")
            };

            // An outdoor ambusher: hidden underground, appears when a player comes near.
            yield return new MonsterDefinition
            {
                Id = "Watro",
                DisplayName = "Watro",
                ModelFile = "watro.mdl",
                TerminalWord = "watro",
                BestiaryText =
                    "Lurks under the ground outside and erupts when you walk past. It's huge and its strike" +
                    " reaches a long way. Once it surfaces, back away. It won't follow.",
                Outside = true,
                Scale = 1.8f,
                Health = 15,
                Damage = 45,
                Rarity = 10,
                PowerLevel = 2.0f,
                MaxCount = 2,
                Stationary = true,
                Lurker = true,
                RoamSpeed = 1.2f,
                WalkPrefix = null,
                AttackClips = new[] { "attack" },
                AttackRange = 2.6f,
                AttackReach = 3.2f,
                AttackCooldown = 0.9f,
                HiddenClip = "under",
                AppearClip = "appear",
                DisappearClip = "disappear",
                DeathPrefix = "disappear",
                StunClip = null,
                LurkTriggerRange = 9f,
                LurkLoseRange = 16f,
                MeleeCause = "Mauling",
                AppearSounds = new[] { "sewmo/out_water.wav" },
                AttackSounds = new[] { "watro/watro_swing.wav" },
                HitSounds = new[] { "watro/watro_hit.wav" },
                MissSounds = new[] { "watro/watro_swing.wav" }
            };

            // The flying one: hovers outside, spits acid from range and slashes up close.
            yield return new MonsterDefinition
            {
                Id = "Flygare",
                DisplayName = "Flygare",
                ModelFile = "flygare.mdl",
                TerminalWord = "flygare",
                BestiaryText =
                    "A winged thing that circles high over the grounds at night. It spits acid from above" +
                    " and dives down to slash when you're close. Look up.",
                Outside = true,
                HoverHeight = 4f,
                HoverLow = 0.8f,
                Health = 5,
                Damage = 20,
                RoamSpeed = 2.0f,
                ChaseSpeed = 4.0f,
                AttackRange = 1.8f,
                AttackReach = 2.6f,
                SightRange = 35f,
                Rarity = 12,
                PowerLevel = 2.0f,
                MaxCount = 2,
                MeleeCause = "Scratching",
                IdleClip = "idle1",
                WalkPrefix = "forward",
                AttackClips = new[] { "punch" },
                DeathPrefix = "die1",
                StunClip = "hit",
                RangedClip = "shoot",
                RangedMin = 4f,
                RangedMax = 22f,
                RangedDamage = 15,
                RangedCooldown = 3f,
                RangedCause = "Burning",
                AlertSounds = new[] { "flygare/flygare_alert1.wav", "flygare/flygare_alert2.wav" },
                IdleSounds = new[] { "flygare/flygare_idle2.wav", "flygare/flygare_idle3.wav" },
                AttackSounds = new[] { "flygare/flygare_attack1.wav", "flygare/flygare_attack2.wav" },
                HitSounds = new[] { "flygare/flygare_slice.wav" },
                MissSounds = new[] { "flygare/flygare_slash.wav" },
                RangedSounds = new[] { "flygare/flygare_acid_hit.wav" },
                PainSounds = new[] { "flygare/flygare_pain.wav" },
                DeathSounds = new[] { "flygare/flygare_death.wav" }
            };

            // A sledgehammer boss that sprints.
            yield return new MonsterDefinition
            {
                Id = "BookSimon",
                DisplayName = "Book Simon",
                ModelFile = "booksimon.mdl",
                TerminalWord = "booksimon",
                BestiaryText =
                    "A tall figure with a sledgehammer that sprints straight at you. Rare, tough," +
                    " and it hits like a truck.",
                Scale = 1.1f,
                Health = 15,
                Damage = 40,
                RoamSpeed = 2.0f,
                ChaseSpeed = 5.0f,
                AttackRange = 1.6f,
                AttackReach = 2.3f,
                AttackCooldown = 0.7f,
                Rarity = 3,
                PowerLevel = 3.0f,
                MaxCount = 1,
                Boss = true,
                IdleClip = "idle_sledgehammer",
                WalkPrefix = null,
                RunPrefix = "run_sledgehammer",
                AttackClips = new[] { "attack_sledgehammer" },
                DeathPrefix = "sledgeflare_death",
                StunClip = null,
                BodyPrefer = new[] { "ref_sledgehammer", "blank", "blank", "simon_body" },
                AttackSounds = new[] { "weapons/sledgehammer/sledgehammer_swing.wav" },
                HitSounds = new[] { "weapons/sledgehammer/sledgehammer_hitbody.wav" },
                MissSounds = new[] { "weapons/sledgehammer/sledgehammer_hit.wav" }
            };

            // The mace boss: slow swing, electrocution stun.
            yield return new MonsterDefinition
            {
                Id = "SewerBoss",
                DisplayName = "Sewer Mace",
                ModelFile = "sewer_boss.mdl",
                TerminalWord = "mace",
                BestiaryText =
                    "A hulking brute dragging a spiked mace. Slow to swing, slow to walk, and very slow to die.",
                Scale = 1.05f,
                Health = 15,
                Damage = 40,
                RoamSpeed = 1.2f,
                ChaseSpeed = 2.6f,
                AttackRange = 1.9f,
                AttackReach = 2.6f,
                AttackCooldown = 1.2f,
                Rarity = 3,
                PowerLevel = 3.0f,
                MaxCount = 1,
                Boss = true,
                AttackClips = new[] { "attack1" },
                DeathPrefix = "death2",
                StunClip = "electrocute",
                BodyPrefer = new[] { "blank", "sewer_boss" },
                AlertSounds = new[] { "boss/sewer/mace_scream.wav" },
                AttackSounds = new[] { "boss/sewer/mace_swing.wav" },
                HitSounds = new[] { "boss/sewer/mace_hitflesh.wav" },
                MissSounds = new[] { "boss/sewer/mace_hitwall.wav" }
            };
        }
    }
}
