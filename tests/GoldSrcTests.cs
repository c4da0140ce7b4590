/*
 * Checks the GoldSrc studio model path from end to end: ModelWriter builds .mdl bytes in memory,
 * MdlFile parses them into tables, World.Load turns them into an MdlModel with clips, a bind pose
 * and meshes, and MdlAnimator plays those clips on bone transforms. Most tests start from Sample
 * and change a field or add a sequence before building, so each expected number can be traced back
 * to values written there. Studio inches are scaled by M. The assertions show studio x landing on
 * Unity z, studio z on Unity y, and studio y on Unity negative x.
 */
using System;
using System.Linq;
using CryOfFearMonsters.GoldSrc;
using UnityEngine;
using Xunit;

namespace CryOfFearMonsters.Tests
{
    public class GoldSrcTests
    {
        /// <summary>
        /// Inches-to-metres factor, so expected positions can be written in studio inches.
        /// </summary>
        private const float M = MdlModel.InchesToMetres;

        /// <summary>
        /// Two bones (the child 10 in up), a hitbox, a sequence with events and RLE values, a masked
        /// and a fullbright texture, two skin families, and two body parts, the second holding an
        /// empty "none" model and a "gun".
        /// </summary>
        private static ModelWriter Sample()
        {
            var w = new ModelWriter();
            w.Bones.Add(new ModelWriter.Bone { Name = "root" });
            // The rest position is 10 in along studio z. The 0.5 scale on channel 0 halves every
            // stored x value, which is why the animated x values in these tests come out at half.
            w.Bones.Add(new ModelWriter.Bone { Name = "neck Head", Parent = 0, Value = new float[] { 0, 0, 10, 0, 0, 0 }, Scale = new float[] { 0.5f, 1, 1, 1, 1, 1 } });
            w.Hitboxes.Add(new ModelWriter.Hitbox { Bone = 1, Group = 2, Min = new float[] { -1, -2, -3 }, Max = new float[] { 1, 2, 3 } });
            var idle = new ModelWriter.Sequence { Label = "idle", Frames = 7 };
            idle.Events.Add(new ModelWriter.Event { Frame = 2, Id = 5004, Options = "npc/step.wav" });
            idle.Events.Add(new ModelWriter.Event { Frame = 3, Id = 1, Options = "x" });
            // Channel 0 (x) of bone 1: the first run covers 3 frames with 2 stored values and the
            // second covers 4 frames with 2, so 7 frames in all, matching Frames.
            idle.Channels[(1, 0)] = ModelWriter.Rle((3, new short[] { 10, 20 }), (4, new short[] { 30, 40 }));
            w.Sequences.Add(idle);
            var palette = new byte[768];
            // Palette entry n is (21n, 21n + 7, 21n + 14) mod 256, so texture colours can be
            // traced: index 1 gives 21, 28, 35.
            for (int i = 0; i < 768; i++) palette[i] = (byte)(i * 7);
            // Rows are (0, 255) then (1, 2); index 255 is the texel a masked texture makes clear.
            w.Textures.Add(new ModelWriter.Texture { Name = "skin.bmp", Flags = MdlFile.NF_MASKED, Width = 2, Height = 2, Pixels = new byte[] { 0, 255, 1, 2 }, Palette = palette });
            w.Textures.Add(new ModelWriter.Texture { Name = "eye.bmp", Flags = MdlFile.NF_FULLBRIGHT, Width = 1, Height = 1, Pixels = new byte[] { 255 }, Palette = palette });
            // One row per family and one column per skin reference; family 1 swaps the two
            // textures.
            w.SkinFamilies.Add(new short[] { 0, 1 });
            w.SkinFamilies.Add(new short[] { 1, 0 });

            var body = new ModelWriter.Model { Name = "body" };
            // Verts are (bone, x, y, z) in studio inches; verts 2 and 3 ride on the child bone.
            body.Verts.Add((0, 0, 0, 0));
            body.Verts.Add((0, 10, 0, 0));
            body.Verts.Add((1, 0, 10, 0));
            body.Verts.Add((1, 0, 0, 10));
            body.Verts.Add((0, 10, 10, 0));
            body.Norms.Add((0, 0, 0, 1));
            var strip = new ModelWriter.Mesh { SkinRef = 0 };
            // Corners are (vert, norm, s, t); the strip's 5 corners give 3 triangles and the fan's
            // 4 give 2.
            strip.Commands.Add(ModelWriter.Command(false, (0, 0, 0, 0), (1, 0, 1, 0), (2, 0, 0, 1), (3, 0, 1, 1), (4, 0, 0, 0)));
            var fan = new ModelWriter.Mesh { SkinRef = 1 };
            fan.Commands.Add(ModelWriter.Command(true, (0, 0, 0, 0), (1, 0, 0, 0), (2, 0, 0, 0), (3, 0, 0, 0)));
            body.Meshes.Add(strip);
            body.Meshes.Add(fan);
            var gun = new ModelWriter.Model { Name = "gun" };
            gun.Verts.Add((0, 0, 0, 0));
            gun.Verts.Add((0, 0, 5, 0));
            gun.Verts.Add((0, 5, 0, 0));
            var gunMesh = new ModelWriter.Mesh();
            gunMesh.Commands.Add(ModelWriter.Command(false, (0, 0, 0, 0), (1, 0, 0, 0), (2, 0, 0, 0)));
            gun.Meshes.Add(gunMesh);
            w.BodyParts.Add(new ModelWriter.BodyPart { Name = "body", Models = { body } });
            // Body part 1 offers an empty first model, so choice 0 there adds nothing and choice 1
            // adds the gun.
            w.BodyParts.Add(new ModelWriter.BodyPart { Name = "weapon", Models = { new ModelWriter.Model { Name = "none" }, gun } });
            return w;
        }

        // ---- J3 import

        [Fact]
        public void ImportReadsEveryTable()
        {
            var f = new MdlFile(Sample().Build());

            Assert.Equal(new[] { "root", "neck Head" }, f.Bones.Select(b => b.Name));
            Assert.Equal(new[] { -1, 0 }, f.Bones.Select(b => b.Parent));
            Assert.Equal(10f, f.Bones[1].Value[2]);
            Assert.Equal((1, 2, 2f), (f.Hitboxes[0].Bone, f.Hitboxes[0].Group, f.Hitboxes[0].Max[1]));
            var seq = f.Sequences[0];
            // Fps 10 is the writer's default for sequences that leave it unset.
            Assert.Equal(("idle", 10f, 7), (seq.Label, seq.Fps, seq.NumFrames));
            Assert.Equal((2, 5004, "npc/step.wav"), (seq.Events[0].Frame, seq.Events[0].Id, seq.Events[0].Options));
            Assert.Equal((MdlFile.NF_MASKED, 2, 2), (f.Textures[0].Flags, f.Textures[0].Width, f.Textures[0].Height));
            Assert.Equal("eye.bmp", f.Textures[1].Name);
            Assert.Equal((2, 2), (f.NumSkinRef, f.NumSkinFamilies));
            // The arguments read as (skin reference, family): reference 0 in family 1 takes row
            // {1, 0} and gives texture 1, while reference 1 in family 9 falls back to family 1's
            // row and gives 0.
            Assert.Equal(1, f.TextureForSkinRef(0, 1));
            Assert.Equal(0, f.TextureForSkinRef(1, 9));   // families past the last clamp to it
            Assert.Equal(new[] { "none", "gun" }, f.BodyParts[1].Models.Select(m => m.Name));
            Assert.Equal(0, f.BodyParts[1].Models[0].NumVerts);

            var body = f.BodyParts[0].Models[0];
            // A strip swaps the first two corners of every second triangle to keep one winding:
            // 0-1-2, then 2-1-3, then 2-3-4. A fan pivots on its first corner: 0-1-2, then 0-2-3.
            Assert.Equal(new short[] { 0, 1, 2, 2, 1, 3, 2, 3, 4 }, f.Triangles(body.Meshes[0]).Select(c => c.Vert));
            Assert.Equal(new short[] { 0, 1, 2, 0, 2, 3 }, f.Triangles(body.Meshes[1]).Select(c => c.Vert));
        }

        [Fact]
        public void AnimationValuesRepeatTheLastStoredValueAndRunOn()
        {
            var f = new MdlFile(Sample().Build());
            // Select is lazy: BoneFrame runs only when Assert.Equal enumerates xs, and each call
            // refills this one shared buffer, so it ends holding frame 6.
            var six = new float[6];
            // Frames 0 to 2 read the first run (10, 20, then 20 again) and frames 3 to 6 read the
            // second (30, 40, 40, 40).
            var xs = Enumerable.Range(0, 7).Select(frame => { f.BoneFrame(f.Sequences[0], 1, frame, six); return six[0]; });
            // Stored values times the bone's scale of 0.5, on a rest value of 0.
            Assert.Equal(new[] { 5f, 10f, 10f, 15f, 20f, 20f, 20f }, xs);
            // Channel 2 has no stored data, so it keeps bone 1's rest z of 10.
            Assert.Equal(10f, six[2]);
        }

        [Theory]
        [InlineData("magic")]
        [InlineData("version")]
        [InlineData("table")]
        [InlineData("parent")]
        public void ImportRefusesABadFile(string fault)
        {
            var w = Sample();
            if (fault == "version") w.Version = 11;
            // Only bones 0 and 1 exist, so parent 2 points past the table.
            if (fault == "parent") w.Bones[1].Parent = 2;
            byte[] bytes = w.Build();
            if (fault == "magic") bytes[0] = (byte)'X';
            // Offset 168 holds the sequence table offset; writing the file length there points the
            // table at the end of the file.
            if (fault == "table") BitConverter.GetBytes(bytes.Length).CopyTo(bytes, 168);
            Assert.Throws<FormatException>(() => new MdlFile(bytes));
        }

        // ---- J4 build

        [Fact]
        public void ClipsDecodeFramesFpsGroupsRootAnchorAndSpeed()
        {
            var w = Sample();
            // The root's rest x of 4 in is added to every stored x value of the root.
            w.Bones[0].Value = new float[] { 4, 0, 0, 0, 0, 0 };
            // Fps 0 is written as it stands; the clip reports 30 instead.
            var walk = new ModelWriter.Sequence { Label = "walk", Fps = 0f, Frames = 31, LinearMovement = new float[] { 64, 0, 0 } };
            // Root x is 10 in frame 0 and 20 in every later frame.
            walk.Channels[(0, 0)] = ModelWriter.Rle((31, new short[] { 10, 20 }));
            w.Sequences.Add(walk);
            // A sequence in group 1 with no channel data.
            w.Sequences.Add(new ModelWriter.Sequence { Label = "remote", Frames = 9, SeqGroup = 1 });

            var plain = World.Load(w);
            // The lookup ignores case, since the label is walk.
            MdlModel.Clip c = plain.FindClip("WALK");
            Assert.Equal((30f, 31), (c.Fps, c.Frames));
            Assert.Equal(64 * M, c.MoveSpeed, 4);
            // Root frame 0 is the stored 10 plus the rest 4, so 14 in of studio x, which lands on
            // Unity z.
            World.Near(new Vector3(0, 0, 14 * M), c.Pos[0]);
            Assert.Equal(1, plain.FindClip("remote").Frames);
            World.Near(new Vector3(0, 0, 4 * M), plain.FindClip("remote").Pos[0]);
            // Bone 1's x in idle frame 0 is 10 × 0.5 = 5 and its rest z is 10, giving Unity (0,
            // 10, 5) in metres.
            World.Near(new Vector3(0, 10 * M, 5 * M), plain.BindPos[1]);   // rest pose is clip 0, frame 0

            // The expected values match subtracting the root's frame-0 position from every frame:
            // frame 0 goes to zero and frame 1 is (20 + 4) − 14 = 10 in.
            var anchored = World.Load(w, anchorRoot: true);
            c = anchored.FindClip("walk");
            World.Near(Vector3.zero, c.Pos[0]);
            // Pos runs frame by frame with BoneCount entries per frame, so this index is the root
            // in frame 1.
            World.Near(new Vector3(0, 0, 10 * M), c.Pos[anchored.BoneCount]);
        }

        [Fact]
        public void MeshOfABodyChoiceIsBuiltInBindPose()
        {
            MdlModel model = World.Load(Sample());
            // One model index per body part: model 0 of part 0 and the gun of part 1.
            Mesh mesh = model.GetMesh(new[] { 0, 1 }, out Material[] materials);

            // Corners are shared within a mesh only: 5 (strip) + 4 (fan) + 3 (gun).
            Assert.Equal(12, mesh.vertices.Length);
            // The first vertex on the child bone: 10 in to its side plus the bone's rest offset.
            World.Near(new Vector3(-10 * M, 10 * M, 5 * M), mesh.vertices[2]);
            // UVs are texels over the texture size, T flipped as the rows are.
            Assert.Equal(new Vector2(0.5f, 1f), mesh.uv[1]);
            // Corner 1 has s = 1, t = 0 on a 2 × 2 texture, giving (0.5, 1 − 0). Corner 2 has s =
            // 0, t = 1, giving (0, 1 − 0.5).
            Assert.Equal(new Vector2(0f, 0.5f), mesh.uv[2]);
            Assert.All(mesh.boneWeights, b => Assert.Equal(1f, b.weight0));
            // The strip's vertices carry the bones of verts 0 to 4, which are 0, 0, 1, 1, 0; each
            // vertex rides one bone at full weight.
            Assert.Equal(new[] { 0, 0, 1, 1, 0 }, mesh.boneWeights.Take(5).Select(b => b.boneIndex0));
            // Mapping a bone's rest position through its bind pose gives the origin.
            World.Near(Vector3.zero, mesh.bindposes[1].MultiplyPoint3x4(model.BindPos[1]));

            // One submesh per texture in index order: texture 0 holds the strip and the gun.
            Assert.Equal(2, mesh.subMeshCount);
            // Texture 0 holds the strip's 3 triangles plus the gun's 1, so 12 indices; texture 1
            // holds the fan's 2, so 6.
            Assert.Equal(12, mesh.GetTriangles(0).Length);
            Assert.Equal(6, mesh.GetTriangles(1).Length);
            // Material names join the loaded file name and the texture name.
            Assert.Equal(new[] { "test.mdl_skin.bmp", "test.mdl_eye.bmp" }, materials.Select(m => m.name));

            // Asking again for the same body choice returns the cached mesh and the same materials
            // array.
            Assert.Same(mesh, model.GetMesh(new[] { 0, 1 }, out Material[] again));
            Assert.Same(materials, again);
            // Choice 0 in part 1 is the empty none model, which leaves only the body's 5 + 4
            // vertices.
            Assert.Equal(9, model.GetMesh(new[] { 0, 0 }, out _).vertices.Length);   // "none" draws nothing
        }

        [Theory]
        [InlineData(1f)]
        [InlineData(-1f)]
        public void WindingFollowsTheNormals(float normalZ)
        {
            var w = Sample();
            var tri = w.BodyParts[1].Models[1];
            // Every gun corner uses norm 0, so this single normal decides which way the gun's
            // triangle must face.
            tri.Norms.Add((0, 0, 0, normalZ));
            Mesh mesh = World.Load(w).GetMesh(new[] { 5, 1 }, out _);

            int[] t = mesh.GetTriangles(0);
            Vector3[] v = mesh.vertices;
            // The cross product of the first two edges gives the face direction under the mesh's
            // index order; it must agree with the vertex normal for both signs.
            Vector3 face = Vector3.Cross(v[t[1]] - v[t[0]], v[t[2]] - v[t[0]]);
            Assert.True(Vector3.Dot(face, mesh.normals[t[0]]) > 0f);
        }

        [Fact]
        public void TextureAndMaterialFollowTheTextureFlags()
        {
            MdlModel model = World.Load(Sample());
            model.GetMesh(new[] { 0, 0 }, out Material[] materials);
            var skin = (Texture2D)materials[0].GetTexture("_BaseColorMap");
            Color32[] px = skin.GetPixels32();

            // Source row 0 (indices 0, 255) is the top row, so it lands last; 255 is clear when masked.
            Assert.Equal(new Color32(21, 28, 35, 255), px[0]);
            // Unity row 0 is source row 1 (indices 1, 2), so px[0] is index 1, which is (21, 28,
            // 35). Row 1 starts with index 0, which is (0, 7, 14), and px[3] is index 255.
            Assert.Equal(new Color32(0, 7, 14, 255), px[2]);
            Assert.Equal(0, px[3].a);
            var eye = (Texture2D)materials[1].GetTexture("_BaseColorMap");
            // The eye's single texel is also index 255, but its texture is fullbright rather than
            // masked, so it stays opaque.
            Assert.Equal(255, eye.GetPixels32()[0].a);

            Assert.Equal("HDRP/Lit", materials[0].shader.name);
            // The masked texture turns on alpha clipping and has no emissive map; the fullbright
            // one uses its own texture as the emissive map.
            Assert.True(materials[0].IsKeywordEnabled("_ALPHATEST_ON"));
            Assert.Null(materials[0].GetTexture("_EmissiveColorMap"));
            Assert.False(materials[1].IsKeywordEnabled("_ALPHATEST_ON"));
            Assert.Same(eye, materials[1].GetTexture("_EmissiveColorMap"));
            Assert.Equal(0.6f, materials[1].GetColor("_EmissiveColor").g, 4);
        }

        // ---- J5 animation

        private static MdlAnimator Animator(out Transform head)
        {
            var w = Sample();
            // Head x stores 20 per frame, from 0 to 200, so at the default 10 fps each tenth of a
            // second adds 20.
            var loop = new ModelWriter.Sequence { Label = "loop", Frames = 11 };
            loop.Channels[(1, 0)] = ModelWriter.Rle((11, Enumerable.Range(0, 11).Select(i => (short)(i * 20)).ToArray()));
            loop.Events.Add(new ModelWriter.Event { Frame = 3, Id = 1, Options = "strike" });
            var once = new ModelWriter.Sequence { Label = "once", Frames = 3 };
            // All three frames hold 200, so the one-shot gives the same pose at any time.
            once.Channels[(1, 0)] = ModelWriter.Rle((3, new short[] { 200, 200, 200 }));
            w.Sequences.Add(loop);
            w.Sequences.Add(once);
            // The model is loaded under anim.mdl, the same key the animator is given below.
            MdlModel model = World.Load(w, file: "anim.mdl");

            var go = new GameObject("monster");
            // Bones and modelKey are set while the object is inactive, so both are in place when
            // it activates; the Same check shows the key resolved to the loaded model.
            go.SetActive(false);
            var anim = go.AddComponent<MdlAnimator>();
            // The order matches the model's bones: the head transform takes bone 1.
            anim.bones = new[] { new GameObject("root").transform, head = new GameObject("head").transform };
            anim.modelKey = "anim.mdl";
            go.SetActive(true);
            Assert.Same(model, anim.Model);
            return anim;
        }

        /// <summary>Unity z of the head for a studio x of value * 0.5 (the bone's scale).</summary>
        private static float Z(float value) => value * 0.5f * M;

        [Fact]
        public void LoopingClipPosesBetweenFramesWrapsAndFiresEachLoop()
        {
            MdlAnimator anim = Animator(out Transform head);
            int strikes = 0;
            // Counts only the strike event at frame 3.
            anim.OnAnimEvent += (clip, e) => strikes += e.Options == "strike" ? 1 : 0;
            anim.Play(anim.Model.FindClip("loop"), true);

            // 0.125 s at 10 fps is frame 1.25, a quarter of the way from 20 to 40, which gives 25.
            PlayerLoop.Run(0.125f);
            Assert.Equal(Z(25f), head.localPosition.z, 4);
            PlayerLoop.Run(1f);   // frame 11.25 wraps to 1.25
            Assert.Equal(Z(25f), head.localPosition.z, 4);
            for (int i = 0; i < 24; i++) PlayerLoop.Run(0.05f);   // on to frame 23.25: events at 3, 13 and 23
            // With the 10-frame period shown by the wrap, frames 3, 13 and 23 are all passed by
            // frame 23.25, each firing once.
            Assert.Equal(3, strikes);
            // The looping clip is not Finished even after passing its end twice.
            Assert.False(anim.Finished);
        }

        [Fact]
        public void OneShotHoldsItsLastFrameAndCrossfadesFromThePrevious()
        {
            MdlAnimator anim = Animator(out Transform head);
            anim.Play(anim.Model.FindClip("loop"), true);
            // 0.1 s puts the loop on frame 1.
            PlayerLoop.Run(0.1f);
            anim.Play(anim.Model.FindClip("once"), false, 0.2f);
            PlayerLoop.Run(0.1f);
            // Halfway through the fade: the loop at frame 2 (40) and the one-shot (200).
            Assert.Equal(Z(120f), head.localPosition.z, 3);
            // 0.5 s covers 5 frames, well past once's 3 frames, and the 0.2 s fade is over, so
            // only the held 200 shows.
            PlayerLoop.Run(0.5f);
            Assert.True(anim.Finished);
            Assert.Equal(Z(200f), head.localPosition.z, 4);
        }

        [Fact]
        public void SpeedScalesAndPausedStopsTime()
        {
            MdlAnimator anim = Animator(out Transform head);
            anim.Play(anim.Model.FindClip("loop"), true);
            anim.Speed = 2f;
            // At speed 2, 0.1 s advances 0.2 s of clip, which is frame 2, where 40 is stored.
            PlayerLoop.Run(0.1f);
            Assert.Equal(Z(40f), head.localPosition.z, 4);
            anim.Paused = true;
            PlayerLoop.Run(0.1f);
            // While paused, the clip time stays at the 0.2 s reached before.
            Assert.Equal(0.2f, anim.CurrentTime, 4);
        }
    }
}
