// Stand-in for UnityEngine's mesh, texture, shader, material and curve assets: only what the plug-in and its tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32
    }
}

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0;
        public float weight0;
    }

    public class Mesh : Object
    {
        private List<Vector3> _vertices = new List<Vector3>();
        private List<Vector3> _normals = new List<Vector3>();
        private readonly List<Vector2>[] _uvs = new List<Vector2>[8];
        private readonly List<int[]> _submeshes = new List<int[]> { new int[0] };

        public IndexFormat indexFormat { get; set; }
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public Bounds bounds { get; set; }
        public bool isReadable { get; private set; } = true;

        public Vector3[] vertices => _vertices.ToArray();
        public Vector3[] normals => _normals.ToArray();
        public Vector2[] uv => _uvs[0]?.ToArray() ?? new Vector2[0];
        public int[] triangles => _submeshes.SelectMany(t => t).ToArray();

        public int subMeshCount
        {
            get => _submeshes.Count;
            set
            {
                while (_submeshes.Count > value) _submeshes.RemoveAt(_submeshes.Count - 1);
                while (_submeshes.Count < value) _submeshes.Add(new int[0]);
            }
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = new List<Vector3>(inVertices);
        public void SetNormals(List<Vector3> inNormals) => _normals = new List<Vector3>(inNormals);
        public void SetUVs(int channel, List<Vector2> uvs) => _uvs[channel] = new List<Vector2>(uvs);
        /// <summary>
        /// Indices are stored unchecked and the bounds stay as they were, whereas Unity rejects
        /// indices beyond the vertex count and recalculates the bounds by default.
        /// </summary>
        public void SetTriangles(List<int> triangles, int submesh) => _submeshes[submesh] = triangles.ToArray();
        public int[] GetTriangles(int submesh) => (int[])_submeshes[submesh].Clone();

        public void RecalculateBounds()
        {
            if (_vertices.Count == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Tangents are never read here, so there is nothing to compute.
        public void RecalculateTangents()
        {
        }

        /// <summary>
        /// The getters still return the data after the mesh is marked unreadable, whereas Unity
        /// frees its CPU copy and reading a non-readable mesh then fails.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
            if (markNoLongerReadable) isReadable = false;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Bilinear
    }

    public enum TextureWrapMode
    {
        Repeat
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public bool isReadable { get; protected set; } = true;
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        /// <summary>
        /// An array of any length is taken here and becomes the pixels; Unity rejects one whose
        /// length is not width times height.
        /// </summary>
        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        // The pixels stay in memory even when made unreadable, so tests can still check them.
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives a shader here, made on first use and shared afterwards, whereas Unity
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!Shaders.TryGetValue(name, out Shader shader))
                Shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly List<string> _keywords = new List<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out Texture t) ? t : null;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public Color GetColor(string name) => _colors.TryGetValue(name, out Color c) ? c : default;
        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float f) ? f : 0f;

        public void EnableKeyword(string keyword)
        {
            if (!_keywords.Contains(keyword)) _keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword) => _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
    }

    // Only the curves AnimationCurve.Constant makes: two keys with flat tangents.
    public class AnimationCurve
    {
        private readonly float _timeStart, _timeEnd, _valueStart, _valueEnd;

        private AnimationCurve(float timeStart, float timeEnd, float valueStart, float valueEnd)
        {
            _timeStart = timeStart;
            _timeEnd = timeEnd;
            _valueStart = valueStart;
            _valueEnd = valueEnd;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
            => new AnimationCurve(timeStart, timeEnd, value, value);
    }
}
