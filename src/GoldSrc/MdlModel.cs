/*
 * Turns one studio model into Unity assets. The constructor parses the bytes with MdlFile and
 * decodes every sequence into a Clip of per-frame local bone transforms in Unity's convention. It
 * then takes the first clip's first frame as the bind pose and multiplies it down the bone
 * hierarchy into world matrices. GetMesh merges one chosen submodel per body part into a single
 * skinned Mesh, baking vertices into bind-pose world space with one rigid bone weight each, and
 * caches the mesh and its material array by the choice list. Materials are built once per texture
 * from the file's palette data and configured by MaterialFactory as HDRP Lit materials.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace CryOfFearMonsters.GoldSrc
{
    // A GoldSrc studio model turned into Unity assets: a skinned mesh built
    // from the chosen submodel of each bodypart, a bone hierarchy matching
    // the model's bones, and pre-decoded per-clip bone transforms.
    //
    // Studio space is x = forward, y = left, z = up (inches); Unity is
    // left-handed (+x right, +y up, +z forward) at 0.0254 m/inch. The
    // conversion is:
    //     unity = (-studio.y, studio.z, studio.x) * 0.0254
    public sealed class MdlModel
    {
        public const float InchesToMetres = 0.0254f;

        /// <summary>
        /// Prefix of every generated mesh, material and texture name.
        /// </summary>
        public readonly string Key;
        public readonly MdlFile File;
        public readonly int BoneCount;
        public readonly string[] BoneNames;
        public readonly int[] BoneParents;      // -1 for roots
        public readonly Vector3[] BindPos;      // rest pose (clip 0, frame 0)
        public readonly Quaternion[] BindRot;   // rest pose (clip 0, frame 0)
        public readonly Clip[] Clips;

        /// <summary>
        /// World bind matrices, built by multiplying each local bind transform onto its parent's.
        /// GetMesh inverts them for bindposes, and AppendModel uses them to place vertices and
        /// normals.
        /// </summary>
        private readonly Matrix4x4[] _bindWorld;           // converted world rest pose
        /// <summary>
        /// Keyed by the comma-joined choice array; for example, choice {0, 2, 1} is stored as
        /// "0,2,1". Holds the matching material array under the same key.
        /// </summary>
        private readonly Dictionary<string, Mesh> _meshCache = new Dictionary<string, Mesh>();
        private readonly Dictionary<string, Material[]> _materialCache = new Dictionary<string, Material[]>();
        /// <summary>
        /// One slot per texture index. GetMaterial fills a slot the first time that texture is
        /// used.
        /// </summary>
        private readonly Material[] _materialsByTexture;   // lazily built per texture
        /// <summary>
        /// When true, BuildClip rebases the root bones' x/y position to frame 0 for sequences local
        /// to the file.
        /// </summary>
        public readonly bool AnchorRoot;

        public sealed class Clip
        {
            public string Name;
            public int Index;          // sequence index in the file
            /// <summary>
            /// Falls back to 30 when the sequence's rate is 0.01 or lower.
            /// </summary>
            public float Fps;
            /// <summary>
            /// Always at least 1. Sequences outside this file get a single frame of rest values.
            /// </summary>
            public int Frames;
            // Per (frame, bone) converted local transforms, index = frame*BoneCount + bone.
            public Vector3[] Pos;
            public Quaternion[] Rot;
            public MdlFile.Event[] Events;     // raw GoldSrc events (see MdlFile.Event)
            public float MoveSpeed;    // average root speed (m/s) from the sequence's linear movement
            /// <summary>
            /// Counts the intervals between frames. For example, 31 frames at 30 fps last 1 s; a
            /// single frame lasts 0.
            /// </summary>
            public float Duration => Frames > 1 ? (Frames - 1) / Fps : 0f;
        }

        public MdlModel(string key, byte[] bytes, bool anchorRoot = false)
        {
            Key = key;
            AnchorRoot = anchorRoot;
            // Throws FormatException before any Unity object is created if the bytes are not a
            // valid version-10 model.
            File = new MdlFile(bytes);
            BoneCount = File.Bones.Length;
            BoneNames = new string[BoneCount];
            BoneParents = new int[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                BoneNames[i] = File.Bones[i].Name;
                BoneParents[i] = File.Bones[i].Parent;
            }

            Clips = new Clip[File.Sequences.Length];
            // BuildClip reads AnchorRoot and BoneCount, so both must be set before this loop.
            // Clips must exist before the bind pose below, which copies clip 0's first frame.
            for (int i = 0; i < Clips.Length; i++)
                Clips[i] = BuildClip(i);

            // Use the first clip's first frame as the rest pose; the raw
            // per-bone rest values are only used when there is no clip.
            BindPos = new Vector3[BoneCount];
            BindRot = new Quaternion[BoneCount];
            _bindWorld = new Matrix4x4[BoneCount];
            Clip rest = Clips.Length > 0 ? Clips[0] : null;
            for (int i = 0; i < BoneCount; i++)
            {
                // Index i of a clip's arrays is frame 0, bone i.
                if (rest != null && rest.Frames > 0)
                {
                    BindPos[i] = rest.Pos[i];
                    BindRot[i] = rest.Rot[i];
                }
                else
                {
                    float[] v = File.Bones[i].Value;
                    BindPos[i] = ConvertPos(v[0], v[1], v[2]);
                    BindRot[i] = ConvertRot(v[3], v[4], v[5]);
                }
                Matrix4x4 local = Matrix4x4.TRS(BindPos[i], BindRot[i], Vector3.one);
                int parent = BoneParents[i];
                // Reads the parent's world matrix as already computed, so this expects each parent
                // to precede its children in bone order.
                _bindWorld[i] = parent >= 0 ? _bindWorld[parent] * local : local;
            }

            // Left empty here; GetMaterial fills each entry on first use.
            _materialsByTexture = new Material[File.Textures.Length];
        }

        // ------------------------------------------------------------------
        // Convention conversion (studio → Unity, left-handed)
        public static Vector3 ConvertPos(float x, float y, float z)
            => new Vector3(-y, z, x) * InchesToMetres;
        /// <summary>
        /// Same axis remap as ConvertPos without the inch scale, for normals and other directions.
        /// </summary>
        public static Vector3 ConvertDir(float x, float y, float z)
            => new Vector3(-y, z, x);

        // GoldSrc Euler angles → quaternion in studio space, then remapped
        // onto the converted Unity axes.
        public static Quaternion ConvertRot(float ax, float ay, float az)
        {
            // Angles are in radians; each axis contributes the sine and cosine of its half angle.
            float sx = Mathf.Sin(ax * 0.5f), cx = Mathf.Cos(ax * 0.5f);
            float sy = Mathf.Sin(ay * 0.5f), cy = Mathf.Cos(ay * 0.5f);
            float sz = Mathf.Sin(az * 0.5f), cz = Mathf.Cos(az * 0.5f);
            // Builds the quaternion for rotation about z, then y, then x (q = qz * qy * qx) in
            // studio space.
            float QX = sx * cy * cz - cx * sy * sz;
            float QY = cx * sy * cz + sx * cy * sz;
            float QZ = cx * cy * sz - sx * sy * cz;
            float QW = cx * cy * cz + sx * sy * sz;
            // The vector part is remapped like a position (-y, z, x) and then negated for the
            // handedness change, which gives (QY, -QZ, -QX) with w unchanged.
            return new Quaternion(QY, -QZ, -QX, QW);
        }

        // ------------------------------------------------------------------
        // Clip decoding
        private Clip BuildClip(int index)
        {
            MdlFile.Sequence seq = File.Sequences[index];
            var clip = new Clip
            {
                Name = seq.Label,
                Index = index,
                Fps = seq.Fps > 0.01f ? seq.Fps : 30f,
                Frames = seq.SeqGroup == 0 ? Math.Max(1, seq.NumFrames) : 1,
                Events = seq.Events,
            };
            // checked throws OverflowException instead of allocating a wrapped size when frames
            // times bones exceeds int.
            clip.Pos = new Vector3[checked(clip.Frames * BoneCount)];
            clip.Rot = new Quaternion[checked(clip.Frames * BoneCount)];

            float[] six = new float[6];
            // Holds an x, y pair per bone. Entries stay zero for non-root bones and when anchoring
            // is off, so the subtraction below leaves those bones unchanged.
            float[] anchor = new float[BoneCount * 2];
            if (AnchorRoot && seq.SeqGroup == 0)
            {
                // Rebase the root bones' x/y position to frame 0 so clips
                // play in place.
                for (int b = 0; b < BoneCount; b++)
                    if (File.Bones[b].Parent < 0)
                    {
                        // The frame-0 value comes from BoneFrame, so axes already zeroed for the
                        // motion bone anchor to 0.
                        File.BoneFrame(seq, b, 0, six);
                        anchor[b * 2] = six[0];
                        anchor[b * 2 + 1] = six[1];
                    }
            }
            for (int f = 0; f < clip.Frames; f++)
            {
                for (int b = 0; b < BoneCount; b++)
                {
                    if (seq.SeqGroup == 0) File.BoneFrame(seq, b, f, six);
                    else Array.Copy(File.Bones[b].Value, six, 6);
                    // Example: a root with x = 5 at frame 0 and x = 12 at frame 10 ends up at 0
                    // and 7, so the clip starts at the origin.
                    if (seq.SeqGroup == 0)
                    {
                        six[0] -= anchor[b * 2];
                        six[1] -= anchor[b * 2 + 1];
                    }
                    clip.Pos[f * BoneCount + b] = ConvertPos(six[0], six[1], six[2]);
                    clip.Rot[f * BoneCount + b] = ConvertRot(six[3], six[4], six[5]);
                }
            }

            // Travel comes from the sequence header's linear movement.
            float[] lm = seq.LinearMovement;
            // Length of the sequence's total displacement, converted from inches to metres.
            float travel = new Vector3(lm[0], lm[1], lm[2]).magnitude * InchesToMetres;
            // Example: 60 inches (1.524 m) over 31 frames at 30 fps (1 s) gives 1.524 m/s. A
            // one-frame clip gets 0.
            clip.MoveSpeed = clip.Duration > 0f ? travel / clip.Duration : 0f;
            return clip;
        }

        /// <summary>
        /// Returns the first clip whose name matches ignoring case, or null if none matches.
        /// </summary>
        public Clip FindClip(string name)
        {
            foreach (Clip c in Clips)
                if (string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
                    return c;
            return null;
        }

        /// <summary>
        /// Collects matches in file order, comparing ignoring case; the list is empty if none
        /// match.
        /// </summary>
        public List<Clip> ClipsStartingWith(string prefix)
        {
            var result = new List<Clip>();
            foreach (Clip c in Clips)
                if (c.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    result.Add(c);
            return result;
        }

        // ------------------------------------------------------------------
        // Mesh assembly: per bodypart choose one submodel, merge non-empty
        // parts into one Mesh with per-texture submeshes and rigid bone weights.
        public List<int> ModelChoices(int bodyPart, Func<string, bool> filter = null)
        {
            // Returns indices into the body part's model array, in file order. The filter receives
            // each submodel's name, and submodels with no vertices are never offered.
            var result = new List<int>();
            MdlFile.BodyPart bp = File.BodyParts[bodyPart];
            for (int i = 0; i < bp.Models.Length; i++)
            {
                MdlFile.Model m = bp.Models[i];
                if (m.NumVerts <= 0) continue; // nothing to draw (e.g. bp_gun "none")
                if (filter != null && !filter(m.Name)) continue;
                result.Add(i);
            }
            return result;
        }

        // choice[bodypart] = submodel index (0 = first non-empty in ModelChoices order is NOT
        // guaranteed; use ModelChoices). materials are created per textureIndex.
        public Mesh GetMesh(int[] choice, out Material[] materials)
        {
            // A repeated choice returns the same Mesh and the same Material array instance,
            // without rebuilding.
            string cacheKey = string.Join(",", choice);
            if (_meshCache.TryGetValue(cacheKey, out Mesh cached))
            {
                materials = _materialCache[cacheKey];
                return cached;
            }

            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var weights = new List<BoneWeight>();
            var trisByTex = new Dictionary<int, List<int>>(); // texture index → mesh indices

            for (int bp = 0; bp < File.BodyParts.Length; bp++)
            {
                MdlFile.BodyPart part = File.BodyParts[bp];
                // A choice array shorter than the body-part list uses submodel 0 for the missing
                // entries. An out-of-range pick leaves that body part out.
                int pick = bp < choice.Length ? choice[bp] : 0;
                if (pick < 0 || pick >= part.Models.Length) continue;
                MdlFile.Model model = part.Models[pick];
                if (model.NumVerts <= 0) continue;
                AppendModel(model, verts, norms, uvs, weights, trisByTex);
            }

            var mesh = new Mesh { name = Key + "_" + cacheKey };
            // 16-bit indices can address only 65536 vertices, so larger merged meshes switch to
            // 32-bit indices.
            mesh.indexFormat = verts.Count > 65000 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.SetVertices(verts);
            mesh.SetNormals(norms);
            mesh.SetUVs(0, uvs);
            mesh.boneWeights = weights.ToArray();
            // Every bone gets the inverse of its world bind matrix. Skinning at the bind pose then
            // reproduces the baked vertex positions.
            var bindposes = new Matrix4x4[BoneCount];
            for (int i = 0; i < BoneCount; i++)
                bindposes[i] = _bindWorld[i].inverse;
            mesh.bindposes = bindposes;

            // Sorted texture indices give a stable submesh order, and materials[s] lines up with
            // submesh s.
            var texIndices = new List<int>(trisByTex.Keys);
            texIndices.Sort();
            mesh.subMeshCount = texIndices.Count;
            materials = new Material[texIndices.Count];
            for (int s = 0; s < texIndices.Count; s++)
            {
                mesh.SetTriangles(trisByTex[texIndices[s]], s);
                materials[s] = GetMaterial(texIndices[s]);
            }
            mesh.RecalculateBounds();
            mesh.RecalculateTangents();
            // Passing false keeps the mesh's CPU-side data readable after upload.
            mesh.UploadMeshData(false);

            _meshCache[cacheKey] = mesh;
            _materialCache[cacheKey] = materials;
            return mesh;
        }

        private void AppendModel(MdlFile.Model model, List<Vector3> verts, List<Vector3> norms,
            List<Vector2> uvs, List<BoneWeight> weights, Dictionary<int, List<int>> trisByTexture)
        {
            byte[] d = File.Data;
            // Vertices are stored relative to their bone, so each one is moved into bind-pose
            // world space through that bone's world matrix.
            var posBone = new Vector3[model.NumVerts];
            var vBone = new int[model.NumVerts];
            for (int i = 0; i < model.NumVerts; i++)
            {
                int o = model.VertIndex + i * 12;
                // One byte per vertex names the vertex's only bone; AppendModel later uses it as
                // the vertex's single skin weight.
                int bone = d[model.VertInfoIndex + i];
                vBone[i] = bone;
                Vector3 local = ConvertPos(BitConverter.ToSingle(d, o), BitConverter.ToSingle(d, o + 4), BitConverter.ToSingle(d, o + 8));
                posBone[i] = _bindWorld[bone].MultiplyPoint3x4(local);
            }
            var nWorld = new Vector3[model.NumNorms];
            for (int i = 0; i < model.NumNorms; i++)
            {
                int o = model.NormIndex + i * 12;
                int bone = d[model.NormInfoIndex + i];
                Vector3 local = ConvertDir(BitConverter.ToSingle(d, o), BitConverter.ToSingle(d, o + 4), BitConverter.ToSingle(d, o + 8));
                // MultiplyVector applies only rotation and scale; the result is renormalized.
                nWorld[i] = _bindWorld[bone].MultiplyVector(local).normalized;
            }

            // Triangles are collected first so that one winding decision covers every mesh of this
            // submodel.
            var all = new List<(List<int> Tris, int A, int B, int C)>();
            int positive = 0, negative = 0;
            foreach (MdlFile.Mesh me in model.Meshes)
            {
                // Uses skin family 0. Meshes whose skin resolves outside the texture list are
                // skipped.
                int texIndex = File.TextureForSkinRef(me.SkinRef, 0);
                if (texIndex < 0 || texIndex >= File.Textures.Length) continue;
                MdlFile.Texture tex = File.Textures[texIndex];
                // Sizes are at least 1 so the UV division never divides by zero.
                float w = Mathf.Max(1, tex.Width), h = Mathf.Max(1, tex.Height);
                bool chrome = (tex.Flags & MdlFile.NF_CHROME) != 0;
                if (!trisByTexture.TryGetValue(texIndex, out List<int> tris))
                    trisByTexture[texIndex] = tris = new List<int>();

                // Per mesh, so corners repeated within this mesh share one output vertex, while
                // different meshes never share vertices.
                var remap = new Dictionary<long, int>();
                int Emit(MdlFile.Corner corner)
                {
                    // Packs the four 16-bit corner fields into one 64-bit key; two corners share a
                    // vertex only if all four fields match.
                    long key = ((long)corner.Vert & 0xFFFF) << 48 | ((long)corner.Norm & 0xFFFF) << 32
                             | ((long)corner.S & 0xFFFF) << 16 | ((long)corner.T & 0xFFFF);
                    if (remap.TryGetValue(key, out int existing)) return existing;
                    // Indices are clamped into the model's arrays. With no normals, the clamp
                    // range collapses to 0 and the next line uses up instead.
                    int vi = Mathf.Clamp(corner.Vert, 0, model.NumVerts - 1);
                    int ni = Mathf.Clamp(corner.Norm, 0, Math.Max(0, model.NumNorms - 1));
                    int index = verts.Count;
                    verts.Add(posBone[vi]);
                    norms.Add(model.NumNorms > 0 ? nWorld[ni] : Vector3.up);
                    // S and T are divided by the texture size, and V is flipped to match the
                    // bottom-up rows of BuildTexture. For example, S 32 on a 64-wide texture gives
                    // u 0.5. Chrome textures get zero UVs.
                    uvs.Add(chrome ? Vector2.zero : new Vector2(corner.S / w, 1f - corner.T / h));
                    // Rigid skinning: each vertex follows only its own bone, at full weight.
                    weights.Add(new BoneWeight { boneIndex0 = vBone[vi], weight0 = 1f });
                    remap[key] = index;
                    return index;
                }

                var corners = File.Triangles(me);
                for (int i = 0; i + 2 < corners.Count; i += 3)
                {
                    int a = Emit(corners[i]), b = Emit(corners[i + 1]), c = Emit(corners[i + 2]);
                    // Positive when the face normal from the winding agrees with the summed corner
                    // normals. The counts decide whether to flip.
                    float facing = Vector3.Dot(Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]),
                        norms[a] + norms[b] + norms[c]);
                    if (facing >= 0f) positive++; else negative++;
                    all.Add((tris, a, b, c));
                }
            }

            // If most triangles face away from their normals after the
            // axis-mirroring conversion, flip the winding of all of them.
            bool flipWinding = negative > positive;
            // Each triangle's indices go into its texture's list. The B and C corners are swapped
            // when the flip is chosen.
            foreach (var t in all)
            {
                t.Tris.Add(t.A);
                if (flipWinding) { t.Tris.Add(t.C); t.Tris.Add(t.B); }
                else { t.Tris.Add(t.B); t.Tris.Add(t.C); }
            }
        }

        private Material GetMaterial(int texIndex)
        {
            // Each texture is built at most once; later meshes reuse the same Material.
            if (_materialsByTexture[texIndex] != null)
                return _materialsByTexture[texIndex];
            MdlFile.Texture tex = File.Textures[texIndex];
            Texture2D t2d = BuildTexture(tex);
            Material m = MaterialFactory.Create(Key + "_" + tex.Name, t2d,
                masked: (tex.Flags & MdlFile.NF_MASKED) != 0,
                fullbright: (tex.Flags & MdlFile.NF_FULLBRIGHT) != 0 || tex.Name.IndexOf("fullbright", StringComparison.OrdinalIgnoreCase) >= 0);
            _materialsByTexture[texIndex] = m;
            return m;
        }

        // 8-bit paletted texture → RGBA Texture2D (index 255 keyed transparent when masked).
        private Texture2D BuildTexture(MdlFile.Texture t)
        {
            byte[] d = File.Data;
            int w = t.Width, h = t.Height;
            var pixels = new Color32[w * h];
            // The palette starts right after the w * h index bytes, with three bytes (RGB) per
            // index.
            int palOffset = t.Index + w * h;
            bool keyed = (t.Flags & MdlFile.NF_MASKED) != 0;
            for (int row = 0; row < h; row++)
            {
                // Source rows run top to bottom, so row 0 is written to the last destination row.
                int dstRow = (h - 1 - row) * w; // Unity textures start at the bottom row
                int srcRow = t.Index + row * w;
                for (int col = 0; col < w; col++)
                {
                    int idx = d[srcRow + col];
                    int p = palOffset + idx * 3;
                    // Only palette index 255 on a masked texture becomes transparent; every other
                    // pixel is opaque.
                    byte a = (byte)(keyed && idx == 255 ? 0 : 255);
                    pixels[dstRow + col] = new Color32(d[p], d[p + 1], d[p + 2], a);
                }
            }
            // Created with mipmaps so the Apply below can generate them.
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, true) { name = Key + "_" + t.Name };
            tex.filterMode = FilterMode.Bilinear;
            tex.wrapMode = TextureWrapMode.Repeat;
            tex.anisoLevel = 4;
            tex.SetPixels32(pixels);
            // Updates the mip levels and makes the texture non-readable, releasing the CPU copy of
            // the pixels.
            tex.Apply(true, true);
            return tex;
        }
    }

    // Thin HDRP lit material wrapper.
    internal static class MaterialFactory
    {
        /// <summary>
        /// Cached once found. While it stays null, every Create call searches for the shader again.
        /// </summary>
        private static Shader _lit;
        public static Material Create(string name, Texture2D tex, bool masked, bool fullbright)
        {
            if (_lit == null) _lit = Shader.Find("HDRP/Lit");
            Material mat;
            if (_lit != null)
            {
                mat = new Material(_lit);
            }
            else
            {
                Plugin.Log.LogWarning("HDRP/Lit shader not found; falling back to an existing material.");
                // Used only when HDRP/Lit cannot be found; the HDRP-specific setup below may then
                // fail and is caught.
                mat = new Material(Shader.Find("Standard") ?? Shader.Find("Hidden/InternalErrorShader"));
            }
            mat.name = name;
            mat.SetTexture("_BaseColorMap", tex);
            mat.SetColor("_BaseColor", Color.white);
            mat.SetFloat("_Metallic", 0f);
            mat.SetFloat("_Smoothness", 0.15f);
            // Any failure in the HDRP helpers is logged, and the material is still returned with
            // its base texture and colour set.
            try
            {
                if (masked)
                {
                    // A cutoff of 0.5 discards the alpha-0 pixels that BuildTexture keys out.
                    HDMaterial.SetAlphaClipping(mat, true);
                    HDMaterial.SetAlphaCutoff(mat, 0.5f);
                }
                if (fullbright)
                {
                    // The base texture is reused as the emissive map at 0.6 intensity, so lit
                    // areas glow in the texture's own colours.
                    mat.SetTexture("_EmissiveColorMap", tex);
                    HDMaterial.SetEmissiveColor(mat, Color.white * 0.6f);
                }
                HDMaterial.ValidateMaterial(mat);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Material setup for " + name + " partially failed: " + ex.Message);
            }
            return mat;
        }
    }
}
