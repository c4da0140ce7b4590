/*
 * Builds test inputs as bytes in memory: GoldSrc version 10 studio models made from plain lists of
 * bones, hitboxes, sequences, textures, skin families and body parts, and RIFF/WAVE audio. Build
 * writes a zeroed 244-byte header and then reserves zeroed record tables with Table. It fills
 * their fixed fields in place through the Put helpers and appends variable data (events, animation
 * values, pixels, vertices, triangle commands) after them, storing each piece's offset as it is
 * appended. Tests edit the public lists or the built bytes to produce both good and broken files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CryOfFearMonsters.Tests
{
    /// <summary>
    /// Writes GoldSrc studio model bytes (.mdl, version 10) and PCM .wav bytes for the tests.
    /// </summary>
    internal sealed class ModelWriter
    {
        /// <summary>
        /// Value holds the rest position then the rotation, and Scale holds the matching
        /// multipliers for stored animation values; a Parent of -1 marks a root.
        /// </summary>
        public sealed class Bone { public string Name; public int Parent = -1; public float[] Value = new float[6]; public float[] Scale = { 1, 1, 1, 1, 1, 1 }; }
        public sealed class Event { public int Frame, Id; public string Options; }
        public sealed class Sequence
        {
            public string Label;
            /// <summary>
            /// The tests' timing assumes these defaults, 10 fps and 11 frames, when a sequence
            /// leaves them unset.
            /// </summary>
            public float Fps = 10f;
            public int Frames = 11, SeqGroup;
            public float[] LinearMovement = new float[3];
            public List<Event> Events = new List<Event>();
            /// <summary>RLE channel data by (bone, channel), as written by Rle.</summary>
            public Dictionary<(int Bone, int Channel), byte[]> Channels = new Dictionary<(int, int), byte[]>();
        }
        /// <summary>
        /// A null Pixels or Palette is written as zeros of the right size: Width × Height bytes and
        /// 768 bytes.
        /// </summary>
        public sealed class Texture { public string Name = "skin.bmp"; public int Flags, Width = 4, Height = 4; public byte[] Pixels, Palette; }
        /// <summary>
        /// Each command is a short array from Command; SkinRef picks a column of the skin family
        /// rows.
        /// </summary>
        public sealed class Mesh { public int SkinRef; public List<short[]> Commands = new List<short[]>(); }
        public sealed class Model
        {
            public string Name;
            /// <summary>
            /// Each vertex and normal carries the index of the bone it moves with.
            /// </summary>
            public List<(byte Bone, float X, float Y, float Z)> Verts = new List<(byte, float, float, float)>();
            public List<(byte Bone, float X, float Y, float Z)> Norms = new List<(byte, float, float, float)>();
            public List<Mesh> Meshes = new List<Mesh>();
        }
        public sealed class BodyPart { public string Name; public List<Model> Models = new List<Model>(); }
        public sealed class Hitbox { public int Bone, Group; public float[] Min = new float[3], Max = new float[3]; }

        /// <summary>
        /// Written into the header's 64-byte name field.
        /// </summary>
        public string Name = "test";
        public int Version = 10;
        public List<Bone> Bones = new List<Bone>();
        public List<Hitbox> Hitboxes = new List<Hitbox>();
        public List<Sequence> Sequences = new List<Sequence>();
        public List<Texture> Textures = new List<Texture>();
        /// <summary>One row of texture indexes per skin family; empty means no skin table.</summary>
        public List<short[]> SkinFamilies = new List<short[]>();
        public List<BodyPart> BodyParts = new List<BodyPart>();

        /// <summary>Encodes runs of (frames covered, values stored) as GoldSrc RLE animation values.</summary>
        public static byte[] Rle(params (int Total, short[] Values)[] runs)
        {
            // Each run is a byte holding the count of stored values, a byte holding the frames
            // covered, then the values as shorts, so counts above 255 keep only their low byte.
            // The reader repeats the last stored value for any frames a run covers beyond those it
            // stores.
            var b = new List<byte>();
            foreach (var (total, values) in runs)
            {
                b.Add((byte)values.Length);
                b.Add((byte)total);
                foreach (short v in values) b.AddRange(BitConverter.GetBytes(v));
            }
            return b.ToArray();
        }

        /// <summary>A triangle command: count corners (negative for a fan), each (vert, norm, s, t).</summary>
        public static short[] Command(bool fan, params (short Vert, short Norm, short S, short T)[] corners)
        {
            // The leading count is negative for a fan and positive for a strip; a zero count
            // written after each mesh ends its list.
            var c = new List<short> { (short)(fan ? -corners.Length : corners.Length) };
            foreach (var k in corners) c.AddRange(new[] { k.Vert, k.Norm, k.S, k.T });
            return c.ToArray();
        }

        private readonly List<byte> _d = new List<byte>();

        public byte[] Build()
        {
            // Clearing first lets Build run again on edited lists.
            _d.Clear();
            // Header fields are written at fixed offsets into these 244 zeroed bytes; fields that
            // are never set stay zero.
            _d.AddRange(new byte[244]);
            PutStr(0, "IDST", 4);
            PutI(4, Version);
            PutStr(8, Name, 64);

            PutI(140, Bones.Count);
            // The bone table must be the first one reserved, because its records are addressed as
            // 244 + i × 112 rather than through the returned offset.
            PutI(144, Table(Bones.Count, 112));
            for (int i = 0; i < Bones.Count; i++)
            {
                int o = 244 + i * 112;
                PutStr(o, Bones[i].Name, 32);
                PutI(o + 32, Bones[i].Parent);
                // Bone record layout: name at 0, parent at 32, six values at 64 and six scales at
                // 88, 112 bytes in all.
                for (int c = 0; c < 6; c++) { PutF(o + 64 + c * 4, Bones[i].Value[c]); PutF(o + 88 + c * 4, Bones[i].Scale[c]); }
            }

            PutI(156, Hitboxes.Count);
            int hb = Table(Hitboxes.Count, 32);
            PutI(160, hb);
            for (int i = 0; i < Hitboxes.Count; i++)
            {
                int o = hb + i * 32;
                PutI(o, Hitboxes[i].Bone);
                PutI(o + 4, Hitboxes[i].Group);
                // Hitbox record layout: bone at 0, group at 4, min at 8 and max at 20.
                for (int c = 0; c < 3; c++) { PutF(o + 8 + c * 4, Hitboxes[i].Min[c]); PutF(o + 20 + c * 4, Hitboxes[i].Max[c]); }
            }

            PutI(164, Sequences.Count);
            int sq = Table(Sequences.Count, 176);
            PutI(168, sq);
            for (int i = 0; i < Sequences.Count; i++)
            {
                var s = Sequences[i];
                int o = sq + i * 176;
                PutStr(o, s.Label, 32);
                PutF(o + 32, s.Fps);
                PutI(o + 56, s.Frames);
                for (int c = 0; c < 3; c++) PutF(o + 76 + c * 4, s.LinearMovement[c]);
                // Offset 120 is the sequence's blend count, set to 1, so each sequence has one
                // animation block.
                PutI(o + 120, 1);
                PutI(o + 156, s.SeqGroup);
                // Each sequence's events are reserved after the whole sequence table, as 76-byte
                // records with frame at 0, id at 4 and the options string at 12.
                int ev = Table(s.Events.Count, 76);
                PutI(o + 48, s.Events.Count);
                PutI(o + 52, ev);
                for (int e = 0; e < s.Events.Count; e++)
                {
                    PutI(ev + e * 76, s.Events[e].Frame);
                    PutI(ev + e * 76 + 4, s.Events[e].Id);
                    PutStr(ev + e * 76 + 12, s.Events[e].Options, 64);
                }
                // One 12-byte record per bone holds six 16-bit offsets, one per channel. A channel
                // left at 0 has no data, and the bone keeps its rest value there.
                int anim = Table(Bones.Count, 12);
                PutI(o + 124, anim);
                foreach (var ch in s.Channels)
                {
                    int record = anim + ch.Key.Bone * 12;
                    // Offsets count from the start of the bone's record, not from the file: a
                    // record at 1000 with data appended at 1040 stores 40. They must stay below
                    // 65536, since only the low 16 bits are kept.
                    PutU16(record + ch.Key.Channel * 2, _d.Count - record);
                    _d.AddRange(ch.Value);
                }
            }

            PutI(180, Textures.Count);
            int tx = Table(Textures.Count, 80);
            PutI(184, tx);
            for (int i = 0; i < Textures.Count; i++)
            {
                var t = Textures[i];
                int o = tx + i * 80;
                PutStr(o, t.Name, 64);
                PutI(o + 64, t.Flags);
                PutI(o + 68, t.Width);
                PutI(o + 72, t.Height);
                // The pixels, one palette index per texel, start at the stored offset, and the
                // 768-byte palette follows straight after them.
                PutI(o + 76, _d.Count);
                _d.AddRange(t.Pixels ?? new byte[t.Width * t.Height]);
                _d.AddRange(t.Palette ?? new byte[768]);
            }

            // The reference count comes from the first family row, so every row must be that long;
            // with no families both counts are 0 and no shorts are appended.
            int families = SkinFamilies.Count, refs = families > 0 ? SkinFamilies[0].Length : 0;
            PutI(192, refs);
            PutI(196, families);
            PutI(200, _d.Count);
            foreach (var row in SkinFamilies)
                foreach (short t in row) _d.AddRange(BitConverter.GetBytes(t));

            PutI(204, BodyParts.Count);
            int bp = Table(BodyParts.Count, 76);
            PutI(208, bp);
            for (int i = 0; i < BodyParts.Count; i++)
            {
                int o = bp + i * 76;
                PutStr(o, BodyParts[i].Name, 64);
                PutI(o + 64, BodyParts[i].Models.Count);
                // Base is 1 for the first part and the previous part's model count after that; in
                // Sample, both the body and the weapon get base 1.
                PutI(o + 68, i == 0 ? 1 : BodyParts[i - 1].Models.Count);
                int mt = Table(BodyParts[i].Models.Count, 112);
                PutI(o + 72, mt);
                for (int m = 0; m < BodyParts[i].Models.Count; m++)
                    WriteModel(mt + m * 112, BodyParts[i].Models[m]);
            }
            // The file length at offset 72 is written last, after every table and block has been
            // appended.
            PutI(72, _d.Count);
            return _d.ToArray();
        }

        private void WriteModel(int o, Model m)
        {
            // Model record layout: mesh count at 72 and mesh index at 76; vertex count at 80, with
            // bone bytes at 84 and positions at 88; normals likewise at 92, 96 and 100.
            PutStr(o, m.Name, 64);
            PutI(o + 80, m.Verts.Count);
            PutI(o + 84, _d.Count);
            foreach (var v in m.Verts) _d.Add(v.Bone);
            PutI(o + 88, _d.Count);
            foreach (var v in m.Verts) AddF(v.X, v.Y, v.Z);
            PutI(o + 92, m.Norms.Count);
            PutI(o + 96, _d.Count);
            foreach (var n in m.Norms) _d.Add(n.Bone);
            PutI(o + 100, _d.Count);
            foreach (var n in m.Norms) AddF(n.X, n.Y, n.Z);
            PutI(o + 72, m.Meshes.Count);
            int mt = Table(m.Meshes.Count, 20);
            PutI(o + 76, mt);
            for (int i = 0; i < m.Meshes.Count; i++)
            {
                // Mesh record (20 bytes): command offset at 4 and skin reference at 8; the
                // triangle count at 0 stays zero.
                PutI(mt + i * 20 + 8, m.Meshes[i].SkinRef);
                PutI(mt + i * 20 + 4, _d.Count);
                foreach (var cmd in m.Meshes[i].Commands)
                    foreach (short s in cmd) _d.AddRange(BitConverter.GetBytes(s));
                // Two zero bytes form a zero command count, which ends this mesh's command list.
                _d.AddRange(new byte[2]);
            }
        }

        /// <summary>Reserves count records of the given size and returns their offset.</summary>
        private int Table(int count, int size)
        {
            // Records are zero-filled, so any field that is never written reads as 0.
            int at = _d.Count;
            _d.AddRange(new byte[count * size]);
            return at;
        }

        private void AddF(params float[] f) { foreach (float v in f) _d.AddRange(BitConverter.GetBytes(v)); }
        private void Put(int o, byte[] b) { for (int i = 0; i < b.Length; i++) _d[o + i] = b[i]; }
        private void PutI(int o, int v) => Put(o, BitConverter.GetBytes(v));
        private void PutU16(int o, int v) => Put(o, BitConverter.GetBytes((ushort)v));
        private void PutF(int o, float v) => Put(o, BitConverter.GetBytes(v));
        private void PutStr(int o, string s, int max)
        {
            // Null becomes an empty string. Names longer than max are cut, and a name of exactly
            // max bytes is left without a terminating zero; shorter names end on the field's
            // zeroed bytes.
            byte[] b = Encoding.ASCII.GetBytes(s ?? "");
            Put(o, b.Length > max ? b[..max] : b);
        }

        /// <summary>A RIFF/WAVE file with a fmt chunk (format, channels, rate, bits) and a data chunk.</summary>
        public static byte[] Wav(byte[] data, int bits = 16, int channels = 1, int format = 1, int rate = 22050, int declaredLength = -1)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size is 36 + data length, counting everything after the first 8 bytes. It
            // ignores declaredLength, which changes only the data chunk's size field, so tests can
            // claim more or fewer bytes than are present.
            w.Write(36 + data.Length);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            // 16 is the size of a PCM fmt chunk.
            w.Write(16);
            w.Write((short)format);
            w.Write((short)channels);
            w.Write(rate);
            // Byte rate and block align follow from the other fields: 22050 Hz mono 16-bit gives
            // 44100 bytes per second and 2 bytes per frame.
            w.Write(rate * channels * bits / 8);
            w.Write((short)(channels * bits / 8));
            w.Write((short)bits);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(declaredLength >= 0 ? declaredLength : data.Length);
            w.Write(data);
            return ms.ToArray();
        }
    }
}
