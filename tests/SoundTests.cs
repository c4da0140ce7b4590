/*
 * Checks how MonsterAssets.Sound turns WAV files under a content root's sound folder into
 * AudioClips. Content resets the world and points ContentRoot at a fresh empty folder. Put then
 * writes files beneath its sound subfolder, and Samples reads a clip's interleaved data back. The
 * tests cover PCM decoding, refusal of other formats, name normalisation with caching, and sounds
 * that a model's events load.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace CryOfFearMonsters.Tests
{
    public class SoundTests
    {
        /// <summary>
        /// Must come before the Put calls. Reset clears the sound cache, so a clip loaded in an
        /// earlier test cannot answer.
        /// </summary>
        private static string Content()
        {
            World.Reset();
            MonsterAssets.ContentRoot = World.NewFolder();
            return MonsterAssets.ContentRoot;
        }

        private static void Put(string root, string relative, byte[] bytes)
        {
            string path = Path.Combine(root, "sound", relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// GetData fills interleaved samples, so the buffer holds frames times channels values.
        /// </summary>
        private static float[] Samples(AudioClip clip)
        {
            var data = new float[clip.samples * clip.channels];
            clip.GetData(data, 0);
            return data;
        }

        /// <summary>
        /// 8-bit samples are unsigned: (b - 128) / 128 maps 0, 128 and 255 to -1, 0 and 127/128.
        /// 16-bit little-endian values are divided by 32768, so 0x8000, 0 and 0x4000 give -1, 0 and
        /// 0.5. Six stereo bytes of 16-bit data are one and a half frames. A declared length of
        /// 1000 over four real bytes yields only the two samples present. Without a rate argument
        /// the clip reports 22050.
        /// </summary>
        [Fact]
        public void PcmDecodesToSampleValues()
        {
            string root = Content();
            Put(root, "a/eight.wav", ModelWriter.Wav(new byte[] { 0, 128, 255 }, bits: 8));
            Put(root, "a/sixteen.wav", ModelWriter.Wav(new byte[] { 0, 0x80, 0, 0, 0, 0x40 }, bits: 16, rate: 11025));
            Put(root, "a/stereo.wav", ModelWriter.Wav(new byte[] { 0, 0x40, 0, 0xC0, 0, 0 }, channels: 2));
            Put(root, "a/cut.wav", ModelWriter.Wav(new byte[] { 0, 0x40, 0, 0x40 }, declaredLength: 1000));

            AudioClip eight = MonsterAssets.Sound("a/eight.wav");
            Assert.Equal(new[] { -1f, 0f, 127f / 128f }, Samples(eight));
            Assert.Equal(("eight", 3, 1, 22050), (eight.name, eight.samples, eight.channels, eight.frequency));
            AudioClip sixteen = MonsterAssets.Sound("a/sixteen.wav");
            Assert.Equal(new[] { -1f, 0f, 0.5f }, Samples(sixteen));
            Assert.Equal(11025, sixteen.frequency);
            AudioClip stereo = MonsterAssets.Sound("a/stereo.wav");
            Assert.Equal((1, 2), (stereo.samples, stereo.channels));   // a trailing half frame is dropped
            Assert.Equal(new[] { 0.5f, -0.5f }, Samples(stereo));
            Assert.Equal(2, MonsterAssets.Sound("a/cut.wav").samples);
        }

        /// <summary>
        /// A file without a RIFF header, 24-bit PCM, and 32-bit float (format 3) each give null and
        /// a warning in the log.
        /// </summary>
        [Theory]
        [InlineData("riff")]
        [InlineData("24-bit")]
        [InlineData("float")]
        public void OtherFormatsAreRefusedWithAWarning(string kind)
        {
            string root = Content();
            byte[] bytes = kind == "24-bit" ? ModelWriter.Wav(new byte[6], bits: 24)
                : kind == "float" ? ModelWriter.Wav(new byte[8], bits: 32, format: 3)
                : System.Text.Encoding.ASCII.GetBytes("OggS and then some more bytes");
            Put(root, "bad.wav", bytes);

            string log = World.Logged(() => Assert.Null(MonsterAssets.Sound("bad.wav")));
            Assert.Contains("[Warning", log);
        }

        /// <summary>
        /// A leading "*" or "!", a missing ".wav" and backslashes are normalised, so both names
        /// reach the same cached clip. A missing file is logged, and the miss is cached: writing
        /// the file afterwards still returns null.
        /// </summary>
        [Fact]
        public void PrefixesAreStrippedAndMissesCached()
        {
            string root = Content();
            Put(root, "npc/voice.wav", ModelWriter.Wav(new byte[4]));

            AudioClip clip = MonsterAssets.Sound("*npc/voice");
            Assert.NotNull(clip);
            Assert.Same(clip, MonsterAssets.Sound("!/npc\\voice.wav"));

            string log = World.Logged(() => Assert.Null(MonsterAssets.Sound("npc/later.wav")));
            Assert.Contains("Sound not available: npc/later.wav", log);
            Put(root, "npc/later.wav", ModelWriter.Wav(new byte[4]));
            Assert.Null(MonsterAssets.Sound("npc/later.wav"));
        }

        /// <summary>
        /// Both sound files are deleted right after LoadModel, so any clip returned afterwards must
        /// have been cached while the model loaded. The event with id 1004 is loaded that way; the
        /// one with id 1 is not.
        /// </summary>
        [Fact]
        public void SoundEventsLoadWithTheModel()
        {
            var w = new ModelWriter();
            w.Bones.Add(new ModelWriter.Bone { Name = "root" });
            var seq = new ModelWriter.Sequence { Label = "walk" };
            seq.Events.Add(new ModelWriter.Event { Frame = 1, Id = 1004, Options = "npc/step.wav" });
            seq.Events.Add(new ModelWriter.Event { Frame = 2, Id = 1, Options = "npc/other.wav" });
            w.Sequences.Add(seq);
            string root = World.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "models"));
            File.WriteAllBytes(Path.Combine(root, "models", "m.mdl"), w.Build());
            Put(root, "npc/step.wav", ModelWriter.Wav(new byte[4]));
            Put(root, "npc/other.wav", ModelWriter.Wav(new byte[4]));
            World.Reset();
            MonsterAssets.ContentRoot = root;

            MonsterAssets.LoadModel("m.mdl");
            File.Delete(Path.Combine(root, "sound", "npc", "step.wav"));
            File.Delete(Path.Combine(root, "sound", "npc", "other.wav"));

            Assert.NotNull(MonsterAssets.Sound("npc/step.wav"));   // loaded with the model
            Assert.Null(MonsterAssets.Sound("npc/other.wav"));     // not a sound event
        }
    }
}
