/*
 * Loads Cry of Fear models and WAV sounds from folders under ContentRoot and keeps them in two
 * case-insensitive static caches. LoadModel parses a model once, stores it, then walks its
 * animation events and calls Sound for each sound event, so those clips are decoded during the
 * load; GetModel only reads the cache. Sound normalizes a path and looks it up. On a miss it
 * decodes the file through WavLoader, which reads the RIFF chunks and converts 8- or 16-bit PCM
 * into a Unity AudioClip. ContentRoot must be set before any load, since every path is built from
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CryOfFearMonsters.GoldSrc;
using UnityEngine;

namespace CryOfFearMonsters
{
    /// <summary>
    /// Loads and caches the parsed Cry of Fear model/sound files.
    /// </summary>
    public static class MonsterAssets
    {
        private static readonly Dictionary<string, MdlModel> Models = new Dictionary<string, MdlModel>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keys are normalized relative paths ending in .wav. A null value records a sound that was
        /// already looked for and not found.
        /// </summary>
        private static readonly Dictionary<string, AudioClip> Sounds = new Dictionary<string, AudioClip>(StringComparer.OrdinalIgnoreCase);

        public static string ContentRoot { get; internal set; }

        public static MdlModel LoadModel(string fileName, bool anchorRoot = false)
        {
            // The cache is checked by file name alone, so a later call with a different anchorRoot
            // returns the model built by the first call.
            if (Models.TryGetValue(fileName, out var m)) return m;

            string path = Path.Combine(ContentRoot, "models", fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException("Cry of Fear model not found: " + path);

            var model = new MdlModel(fileName, File.ReadAllBytes(path), anchorRoot);
            Models[fileName] = model;
            PreloadEventSounds(model);
            return model;
        }

        public static MdlModel GetModel(string key)
        {
            if (key != null && Models.TryGetValue(key, out var m)) return m;
            Plugin.Log.LogError("Model '" + key + "' was not loaded.");
            return null;
        }

        /// <summary>Returns a cached AudioClip for a relative path like "chicken/child_kill.wav".</summary>
        public static AudioClip Sound(string relative)
        {
            if (string.IsNullOrEmpty(relative)) return null;
            // Model sound events sometimes carry GoldSrc sentence prefixes
            // ("*path", "!sentence", leading "/") – strip them for file lookup.
            relative = relative.Replace('\\', '/').TrimStart('*', '!', '/');
            // For example "*chicken\child_kill" becomes "chicken/child_kill" above and gains
            // ".wav" here, giving both the cache key and the path under the sound folder.
            if (!relative.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) relative += ".wav";

            if (Sounds.TryGetValue(relative, out var c)) return c;
            string path = Path.Combine(ContentRoot, "sound", relative.Replace('/', Path.DirectorySeparatorChar));
            // WavLoader.Load also returns null for unreadable or unsupported files, which are then
            // cached as missing, the same as absent ones.
            c = File.Exists(path) ? WavLoader.Load(path) : null;
            if (c == null) Plugin.Log.LogDebug("Sound not available: " + relative);
            Sounds[relative] = c;   // cache nulls too, so missing names are one lookup
            return c;
        }

        /// <summary>Returns every available sound among the given relative paths.</summary>
        public static AudioClip[] SoundSet(params string[] relative)
        {
            var list = new List<AudioClip>();
            // Null, empty or missing names are skipped, so the array can be shorter than the
            // argument list, or empty.
            foreach (var r in relative)
                if (Sound(r) is AudioClip c) list.Add(c);
            return list.ToArray();
        }

        public static bool IsSoundEvent(int id) => id == 5004 || id == 1004 || id == 1008;

        private static void PreloadEventSounds(MdlModel m)
        {
            foreach (var clip in m.Clips)
                if (clip.Events != null)
                    foreach (var e in clip.Events)
                        if (IsSoundEvent(e.Id) && e.Options.EndsWith(".wav", StringComparison.OrdinalIgnoreCase))
                            Sound(e.Options);
        }
    }

    // ---- Small WAV decoder (8/16-bit PCM) -------------

    internal static class WavLoader
    {
        public static AudioClip Load(string path)
        {
            byte[] b;
            try { b = File.ReadAllBytes(path); }
            catch (Exception e) { Plugin.Log.LogWarning("Couldn't read sound " + path + ": " + e.Message); return null; }

            if (b.Length < 12 || System.Text.Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
            {
                Plugin.Log.LogWarning("Not a RIFF/WAVE file: " + path);
                return null;
            }

            int audioFormat = 0, channels = 1, sampleRate = 22050, bits = 16;
            int dataPos = -1, dataLen = 0;
            int pos = 12;
            // Walks the RIFF chunks from byte 12, each with a 4-byte id and a 4-byte size, padding
            // odd bodies to even length: a 7-byte chunk at pos 12 moves pos to 12+8+7+1 = 28.
            // Without a fmt chunk, audioFormat stays 0 and the file is rejected below.
            while (pos + 8 <= b.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    audioFormat = BitConverter.ToUInt16(b, body);
                    channels = BitConverter.ToUInt16(b, body + 2);
                    sampleRate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToUInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    dataPos = body;
                    dataLen = Math.Min(size, b.Length - body);
                }
                pos = body + size + (size & 1);
            }

            if (audioFormat != 1 || dataPos < 0 || channels < 1 || (bits != 8 && bits != 16))
            {
                Plugin.Log.LogWarning($"Unsupported wav ({path}): format {audioFormat}, {bits}-bit, {channels} ch");
                return null;
            }

            int sampleSize = bits / 8;
            // Frames count samples per channel: 1000 data bytes of 16-bit stereo give 1000/2/2 =
            // 250 frames, and a trailing partial frame is dropped.
            int frames = dataLen / sampleSize / channels;
            if (frames <= 0) return null;

            var data = new float[frames * channels];
            for (int i = 0; i < data.Length; i++)
            {
                int o = dataPos + i * sampleSize;
                // Samples stay interleaved, as AudioClip.SetData expects. 8-bit PCM is unsigned
                // around 128, so 255 maps to 127/128. 16-bit is signed and divided by 32768.
                data[i] = bits == 8 ? (b[o] - 128) / 128f : BitConverter.ToInt16(b, o) / 32768f;
            }

            var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), frames, channels, sampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
