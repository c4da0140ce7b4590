/*
 * Parses a version-10 GoldSrc studio model held in a byte array into typed records. The
 * constructor checks the IDST tag and the version, reads each count/offset pair from the fixed
 * header, and checks each table with CheckRange before walking its fixed-size records. The raw
 * buffer stays in Data, and later calls read it on demand. Triangles expands a mesh's packed strip
 * and fan commands into a flat corner list. BoneFrame decodes one bone's six channels for one
 * frame through AnimValue. TextureForSkinRef maps a mesh's skin reference to a texture index
 * through SkinTable.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CryOfFearMonsters.GoldSrc
{
    // Read-only reader for GoldSrc studio models (.mdl, format version 10).
    // Only the parts needed to rebuild a skinned mesh and play its sequences
    // are decoded: header, bones, sequences (with events), textures,
    // skin table, body parts, models, meshes, and mesh triangle command lists.
    // Animation frames are NOT pre-decoded here — compressed anim channels are
    // random-accessed by the owning MdlModel (the file stays authoritative).
    public sealed class MdlFile
    {
        /// <summary>
        /// Bits tested against Texture.Flags; MdlModel reads the chrome, fullbright and masked bits
        /// when it builds UVs and materials.
        /// </summary>
        public const int NF_FLATSHADE = 1 << 0;
        public const int NF_CHROME = 1 << 1;
        public const int NF_FULLBRIGHT = 1 << 2;
        public const int NF_ADDITIVE = 1 << 5;
        public const int NF_MASKED = 1 << 6;

        /// <summary>
        /// Bits of Sequence.MotionType; BoneFrame zeroes the matching position axis (0, 1, 2) on
        /// the sequence's motion bone.
        /// </summary>
        public const int STUDIO_X = 0x0001;
        public const int STUDIO_Y = 0x0002;
        public const int STUDIO_Z = 0x0004;

        /// <summary>
        /// The whole file. Records keep offsets into it, and Triangles, BoneFrame and MdlModel's
        /// vertex and texture readers index into it again after construction.
        /// </summary>
        public readonly byte[] Data;

        public readonly string Name;
        public readonly Bone[] Bones;
        public readonly Sequence[] Sequences;
        public readonly Texture[] Textures;
        public readonly short[] SkinTable; // length = NumSkinRef * NumSkinFamilies
        /// <summary>
        /// Row width of SkinTable: one entry per skin reference used by meshes.
        /// </summary>
        public readonly int NumSkinRef;
        /// <summary>
        /// Row count of SkinTable: one row per skin family.
        /// </summary>
        public readonly int NumSkinFamilies;
        public readonly BodyPart[] BodyParts;
        public readonly Hitbox[] Hitboxes;

        // ------------------------------------------------------------------
        // 244-byte header offsets (studiohdr_t):
        //   140 numbones        144 boneindex        156 numhitboxes
        //   160 hitboxindex     164 numseq           168 seqindex
        //   180 numtextures     184 textureindex     192 numskinref
        //   196 numskinfamilies 200 skinindex        204 numbodyparts
        //   208 bodypartindex
        public MdlFile(byte[] data)
        {
            // Assigned first because every reader helper below (I32, Str, F32Array) reads from
            // Data.
            Data = data;
            // The 244-byte minimum keeps every fixed header read below (the last is the int at
            // 208) inside the buffer before any table offset is trusted.
            if (data.Length < 244 || data[0] != 'I' || data[1] != 'D' || data[2] != 'S' || data[3] != 'T')
                throw new FormatException("Not a GoldSrc studio model (missing IDST header).");
            int version = I32(4);
            if (version != 10)
                throw new FormatException("Unsupported studio model version " + version + " (expected 10).");

            // The name is at most 64 bytes; Str stops at the first zero byte or at 64 bytes.
            Name = Str(8, 64);
            int numBones = I32(140), boneIndex = I32(144);
            int numHitboxes = I32(156), hitboxIndex = I32(160);
            int numSeq = I32(164), seqIndex = I32(168);
            int numTextures = I32(180), textureIndex = I32(184);
            NumSkinRef = I32(192); NumSkinFamilies = I32(196);
            int skinIndex = I32(200);
            int numBodyParts = I32(204), bodyPartIndex = I32(208);

            // Each table is checked as offset + count * stride inside the file before any record
            // is read, so a bad count or offset throws FormatException instead of reading past the
            // end.
            CheckRange(boneIndex, numBones, 112);
            Bones = new Bone[numBones];
            for (int i = 0; i < numBones; i++)
            {
                int o = boneIndex + i * 112;
                var b = new Bone();
                b.Name = Str(o + 0, 32);
                b.Parent = I32(o + 32);
                // -1 marks a root; any other value must be an existing bone index.
                if (b.Parent < -1 || b.Parent >= numBones)
                    throw new FormatException("Bone " + i + " has an invalid parent index " + b.Parent + ".");
                // Value holds the six rest channels (position x,y,z, then angles x,y,z). Scale
                // holds the per-channel multiplier that BoneFrame applies to decoded animation
                // values.
                b.Value = F32Array(o + 64, 6);
                b.Scale = F32Array(o + 88, 6);
                Bones[i] = b;
            }

            CheckRange(hitboxIndex, numHitboxes, 32);
            Hitboxes = new Hitbox[numHitboxes];
            for (int i = 0; i < numHitboxes; i++)
            {
                int o = hitboxIndex + i * 32;
                Hitboxes[i] = new Hitbox { Bone = I32(o + 0), Group = I32(o + 4),
                    Min = F32Array(o + 8, 3), Max = F32Array(o + 20, 3) };
            }

            CheckRange(seqIndex, numSeq, 176);
            Sequences = new Sequence[numSeq];
            for (int i = 0; i < numSeq; i++)
            {
                int o = seqIndex + i * 176;
                var s = new Sequence();
                s.Label = Str(o + 0, 32);
                s.Fps = F32(o + 32);
                s.Flags = I32(o + 36);
                s.Activity = I32(o + 40);
                s.NumFrames = I32(o + 56);
                s.MotionType = I32(o + 68);
                s.MotionBone = I32(o + 72);
                s.LinearMovement = F32Array(o + 76, 3);
                s.NumBlends = I32(o + 120);
                s.AnimIndex = I32(o + 124);   // offset into the ORIGINAL file
                s.SeqGroup = I32(o + 156);
                // Only sequences stored in this file (group 0) have their anim block checked. The
                // block holds one 12-byte entry per bone (six 16-bit channel offsets), which
                // BoneFrame reads at AnimIndex + bone * 12.
                if (s.SeqGroup == 0)
                    CheckRange(s.AnimIndex, numBones, 12);
                int numEvents = I32(o + 48), eventIndex = I32(o + 52);
                // Events are 76-byte records: frame at +0, id at +4 and an option string of up to
                // 64 bytes at +12.
                CheckRange(eventIndex, numEvents, 76);
                s.Events = new Event[numEvents];
                for (int e = 0; e < numEvents; e++)
                {
                    int eo = eventIndex + e * 76;
                    s.Events[e] = new Event { Frame = I32(eo + 0), Id = I32(eo + 4), Options = Str(eo + 12, 64) };
                }
                Sequences[i] = s;
            }

            CheckRange(textureIndex, numTextures, 80);
            Textures = new Texture[numTextures];
            for (int i = 0; i < numTextures; i++)
            {
                int o = textureIndex + i * 80;
                Textures[i] = new Texture { Name = Str(o + 0, 64), Flags = I32(o + 64),
                    Width = I32(o + 68), Height = I32(o + 72), Index = I32(o + 76) };
                // Negative sizes are rejected first so the pixel-plus-palette range check cannot
                // pass on a negative product. For example, a 64x32 texture needs 2048 index bytes
                // plus 768 palette bytes from Index.
                if (Textures[i].Width < 0 || Textures[i].Height < 0)
                    throw new FormatException("Texture " + i + " has invalid dimensions.");
                // 8-bit pixels followed by a 256-entry RGB palette.
                CheckRange(Textures[i].Index, (long)Textures[i].Width * Textures[i].Height + 768, 1);
            }

            // Both dimensions must be non-negative before they are multiplied for the range check
            // and the array size.
            if (NumSkinRef < 0 || NumSkinFamilies < 0)
                throw new FormatException("Invalid skin table dimensions.");
            // Entries are int16 in family-major rows. For example, 3 refs and 2 families give 6
            // entries (12 bytes). Because count * 2 must fit in the file, the int product on the
            // next line cannot overflow.
            CheckRange(skinIndex, (long)NumSkinRef * NumSkinFamilies, 2);
            SkinTable = new short[NumSkinRef * NumSkinFamilies];
            for (int i = 0; i < SkinTable.Length; i++)
                SkinTable[i] = BitConverter.ToInt16(data, skinIndex + i * 2);

            // Body parts are 76-byte records; each one points at its own table of 112-byte model
            // records.
            CheckRange(bodyPartIndex, numBodyParts, 76);
            BodyParts = new BodyPart[numBodyParts];
            for (int i = 0; i < numBodyParts; i++)
            {
                int o = bodyPartIndex + i * 76;
                int numModels = I32(o + 64), modelIndex = I32(o + 72);
                CheckRange(modelIndex, numModels, 112);
                var bp = new BodyPart { Name = Str(o + 0, 64), Base = I32(o + 68),
                    Models = new Model[numModels] };
                for (int m = 0; m < numModels; m++)
                {
                    int mo = modelIndex + m * 112;
                    var model = new Model {
                        Name = Str(mo + 0, 64),
                        NumVerts = I32(mo + 80), VertInfoIndex = I32(mo + 84), VertIndex = I32(mo + 88),
                        NumNorms = I32(mo + 92), NormInfoIndex = I32(mo + 96), NormIndex = I32(mo + 100),
                    };
                    // Vertex tables are parallel: one bone-index byte per vertex at VertInfoIndex
                    // and three floats (12 bytes) per vertex at VertIndex. Normals use the same
                    // layout.
                    CheckRange(model.VertInfoIndex, model.NumVerts, 1);
                    CheckRange(model.VertIndex, model.NumVerts, 12);
                    CheckRange(model.NormInfoIndex, model.NumNorms, 1);
                    CheckRange(model.NormIndex, model.NumNorms, 12);
                    int numMeshes = I32(mo + 72), meshIndex = I32(mo + 76);
                    // Meshes are 20-byte records; only the triangle count, the command offset and
                    // the skin reference are kept.
                    CheckRange(meshIndex, numMeshes, 20);
                    model.Meshes = new Mesh[numMeshes];
                    for (int me = 0; me < numMeshes; me++)
                    {
                        int mesho = meshIndex + me * 20;
                        model.Meshes[me] = new Mesh { NumTris = I32(mesho + 0), TriIndex = I32(mesho + 4),
                            SkinRef = I32(mesho + 8) };
                    }
                    bp.Models[m] = model;
                }
                BodyParts[i] = bp;
            }
        }

        // ------------------------------------------------------------------
        // Skin family resolution: skinref (index from triangles/headers) →
        // texture index, for the given skin family (0..NumSkinFamilies-1).
        public int TextureForSkinRef(int skinRef, int family = 0)
        {
            // Without a skin table the skin ref is returned as the texture index unchanged.
            if (NumSkinRef == 0 || SkinTable.Length == 0) return skinRef;
            // Out-of-range families are clamped rather than rejected. For example, family 5 with 2
            // families reads family 1, and a negative family reads family 0.
            family = Math.Max(0, Math.Min(family, NumSkinFamilies - 1));
            // Row-major lookup. With NumSkinRef 4, family 1 and skinRef 2, idx is 1 * 4 + 2 = 6.
            int idx = family * NumSkinRef + skinRef;
            // An index outside the table falls back to the raw skin ref.
            if (idx < 0 || idx >= SkinTable.Length) return skinRef;
            return SkinTable[idx];
        }

        // ------------------------------------------------------------------
        // Triangles are stored as fans: int16 count (negative = triangle fan,
        // positive = triangle strip) followed by count x {vert, norm, s, t}.
        // Returns corners expanded into a plain triangle list (winding flips
        // on odd strip triangles, which we undo).
        public List<Corner> Triangles(Mesh mesh)
        {
            var result = new List<Corner>();
            // Decoding starts at the mesh's command list and ends at the first zero count or when
            // the buffer runs out.
            int o = mesh.TriIndex;
            var fan = new List<Corner>(64);
            while (o >= 0 && o + 2 <= Data.Length)
            {
                int countS = BitConverter.ToInt16(Data, o);
                o += 2;
                // A zero count terminates the mesh's command list.
                if (countS == 0) break;
                bool fanMode = countS < 0;
                int count = Math.Abs(countS);
                // Each corner takes 8 bytes. A command whose corners would run past the end stops
                // decoding and keeps the triangles already produced.
                if ((long)o + count * 8 > Data.Length) break;
                // The corner buffer is reused across commands; each command's corners are expanded
                // before the next one overwrites them.
                fan.Clear();
                for (int i = 0; i < count; i++)
                {
                    fan.Add(new Corner {
                        Vert = BitConverter.ToInt16(Data, o),
                        Norm = BitConverter.ToInt16(Data, o + 2),
                        S = BitConverter.ToInt16(Data, o + 4),
                        T = BitConverter.ToInt16(Data, o + 6),
                    });
                    o += 8;
                }
                // A command of n corners yields n - 2 triangles. Fan triangles all share corner 0.
                // Strip triangles use the last three corners, swapping the first two on odd i. For
                // example, strip 0,1,2,3 gives (0,1,2),(2,1,3), and fan 0,1,2,3 gives
                // (0,1,2),(0,2,3).
                for (int i = 2; i < count; i++)
                {
                    if (fanMode) { result.Add(fan[0]); result.Add(fan[i - 1]); result.Add(fan[i]); }
                    else if ((i & 1) == 0) { result.Add(fan[i - 2]); result.Add(fan[i - 1]); result.Add(fan[i]); }
                    else { result.Add(fan[i - 1]); result.Add(fan[i - 2]); result.Add(fan[i]); }
                }
            }
            return result;
        }

        // ------------------------------------------------------------------
        // Sequence evaluation for one bone: compressed per-bone channels in the
        // anim block (RLE valid/total u8 pairs followed by int16 values scaled
        // and added to the rest pose). `outSix` gets position (x,y,z) and angles
        // (x,y,z) in GoldSrc space; on the sequence's motion bone the linear
        // axes flagged in MotionType are zeroed.
        public void BoneFrame(Sequence seq, int bone, int frame, float[] outSix)
        {
            Bone b = Bones[bone];
            // Each bone's entry holds six uint16 offsets, one per channel, measured from the
            // entry's own start. An offset of 0 leaves that channel at its rest value.
            int ao = seq.AnimIndex + bone * 12;
            for (int c = 0; c < 6; c++)
            {
                float v = b.Value[c];
                ushort off = BitConverter.ToUInt16(Data, ao + c * 2);
                if (off != 0)
                    v += AnimValue(ao + off, frame) * b.Scale[c];
                outSix[c] = v;
            }
            // On the motion bone, the flagged axes are zeroed outright, including the rest value,
            // so that axis carries no position.
            if (bone == seq.MotionBone)
            {
                if ((seq.MotionType & STUDIO_X) != 0) outSix[0] = 0;
                if ((seq.MotionType & STUDIO_Y) != 0) outSix[1] = 0;
                if ((seq.MotionType & STUDIO_Z) != 0) outSix[2] = 0;
            }
        }

        /// <summary>
        /// Walks a chain of runs. Each run starts with a two-byte header (valid count, total count)
        /// followed by `valid` int16 values covering `total` frames. Frames in a run beyond its
        /// stored values repeat the last stored value.
        /// </summary>
        private short AnimValue(int o, int frame)
        {
            while (true)
            {
                int valid = Data[o];
                int total = Data[o + 1];
                // A zero total ends the chain, and 0 means nothing is added to the rest value.
                if (total == 0) return 0; // no more runs
                // Example: for a run with valid 2 and total 5, frame 1 and frame 3 both read the
                // int16 at o + 4, the second and last stored value. Values start at o + 2, so
                // value k is at o + 2 + 2k.
                if (frame < total)
                {
                    if (frame >= valid)
                        return BitConverter.ToInt16(Data, o + 2 * valid); // repeat last
                    return BitConverter.ToInt16(Data, o + 2 + 2 * frame);
                }
                frame -= total;
                // Skips the header slot plus `valid` values, 2 * (valid + 1) bytes. For example,
                // frame 7 against a first run of total 5 becomes frame 2 of the next run.
                o += 2 * (valid + 1);
            }
        }

        // ------------------------------------------------------------------
        // Low-level readers
        private void CheckRange(int offset, long count, int stride)
        {
            // Evaluated in long because count is long, so a large count times stride cannot wrap.
            // An empty table passes as long as the offset is non-negative and within the file.
            if (offset < 0 || count < 0 || offset + count * stride > Data.Length)
                throw new FormatException("Studio model table at offset " + offset + " extends past the end of the file.");
        }
        private int I32(int o) => BitConverter.ToInt32(Data, o);
        private float F32(int o) => BitConverter.ToSingle(Data, o);
        private float[] F32Array(int o, int n)
        {
            var r = new float[n];
            for (int i = 0; i < n; i++)
                r[i] = BitConverter.ToSingle(Data, o + i * 4);
            return r;
        }
        /// <summary>
        /// Reads ASCII bytes up to max, stopping at the first zero byte or the end of the data, so
        /// an unterminated field yields exactly max characters.
        /// </summary>
        private string Str(int o, int max)
        {
            int n = o;
            while (n < o + max && n < Data.Length && Data[n] != 0) n++;
            return Encoding.ASCII.GetString(Data, o, n - o);
        }

        // ------------------------------------------------------------------
        // Records
        public struct Bone
        {
            public string Name;
            public int Parent; // -1 = root
            public float[] Value; // rest pos x,y,z + angles x,y,z (GoldSrc space)
            /// <summary>
            /// Multiplier per channel for the int16 animation values read in BoneFrame.
            /// </summary>
            public float[] Scale;
        }

        public struct Texture
        {
            public string Name; // e.g. "bp_leg_left_r.bmp"
            public int Flags;
            public int Width, Height;
            /// <summary>
            /// File offset of Width * Height palette-index bytes, immediately followed by a
            /// 768-byte RGB palette.
            /// </summary>
            public int Index;
        }

        public struct Hitbox
        {
            /// <summary>
            /// Bone index the box is attached to; Min and Max are three floats each.
            /// </summary>
            public int Bone;
            public int Group;
            public float[] Min, Max;
        }

        /// <summary>
        /// Vert and Norm index the owning model's vertex and normal arrays; S and T are texel
        /// coordinates that MdlModel divides by the texture size.
        /// </summary>
        public struct Corner { public short Vert, Norm, S, T; }

        public sealed class Sequence
        {
            public string Label;
            public float Fps;
            public int Flags;
            public int Activity;
            public int NumFrames;
            public int MotionType;   // STUDIO_X|Y|Z bitmask zeroed on the motion bone
            public int MotionBone;
            public float[] LinearMovement; // total root displacement over NumFrames (GoldSrc units)
            /// <summary>
            /// Read from the header only; BoneFrame always reads the single anim block at
            /// AnimIndex.
            /// </summary>
            public int NumBlends;
            public int AnimIndex;    // offset into original file
            public int SeqGroup;     // 0 = local to this model's file
            public Event[] Events;
        }

        public struct Event
        {
            public int Frame;      // anim event frame
            public int Id;
            public string Options; // e.g. "plr/metal4.wav"
        }

        public sealed class BodyPart
        {
            public string Name;
            public int Base;
            public Model[] Models;
        }

        public sealed class Model
        {
            public string Name;
            public int NumVerts;
            /// <summary>
            /// VertInfoIndex points at one bone-index byte per vertex; VertIndex points at three
            /// floats per vertex. The normal fields follow the same pattern.
            /// </summary>
            public int VertInfoIndex, VertIndex;
            public int NumNorms;
            public int NormInfoIndex, NormIndex;
            public Mesh[] Meshes;
        }

        /// <summary>
        /// TriIndex is the offset of the mesh's command list; SkinRef selects a column of
        /// SkinTable.
        /// </summary>
        public struct Mesh { public int NumTris; public int TriIndex; public int SkinRef; }
    }
}
