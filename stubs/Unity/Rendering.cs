// Stand-in for UnityEngine's renderers and HDRP's material helper: only what the plug-in and its tests call.
namespace UnityEngine
{
    public enum SkinQuality
    {
        Bone1 = 1
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Transform[] bones { get; set; } = new Transform[0];
        public SkinQuality quality { get; set; }
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get; set; }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    // Writes HDRP Lit's own property and keyword names onto the material.
    public static class HDMaterial
    {
        public static void SetAlphaClipping(Material material, bool value)
        {
            material.SetFloat("_AlphaCutoffEnable", value ? 1f : 0f);
            SetKeyword(material, "_ALPHATEST_ON", value);
        }

        public static void SetAlphaCutoff(Material material, float cutoff) => material.SetFloat("_AlphaCutoff", cutoff);

        public static void SetEmissiveColor(Material material, Color value) => material.SetColor("_EmissiveColor", value);

        // Turns each keyword on or off to match the properties set so far.
        public static void ValidateMaterial(Material material)
        {
            SetKeyword(material, "_ALPHATEST_ON", material.GetFloat("_AlphaCutoffEnable") > 0f);
            SetKeyword(material, "_EMISSIVE_COLOR_MAP", material.GetTexture("_EmissiveColorMap") != null);
        }

        private static void SetKeyword(Material material, string keyword, bool on)
        {
            if (on) material.EnableKeyword(keyword);
            else material.DisableKeyword(keyword);
        }
    }
}
