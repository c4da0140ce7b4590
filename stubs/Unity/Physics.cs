// Stand-in for UnityEngine's colliders, rigidbodies and line casts: only what the plug-in and the game
// stand-in call. Line casts hit box colliders only.
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; }
        public Vector3 size { get; set; } = Vector3.one;

        // Slab test in the box's local space, where the segment keeps its parameter from 0 to 1.
        internal bool Crosses(Vector3 start, Vector3 end)
        {
            var from = transform.InverseTransformPoint(start) - center;
            var along = transform.InverseTransformPoint(end) - center - from;
            float enter = 0f, exit = 1f;
            return Slab(from.x, along.x, size.x, ref enter, ref exit) &&
                   Slab(from.y, along.y, size.y, ref enter, ref exit) &&
                   Slab(from.z, along.z, size.z, ref enter, ref exit);
        }

        private static bool Slab(float from, float along, float size, ref float enter, ref float exit)
        {
            var half = Mathf.Abs(size) * 0.5f;
            if (Mathf.Abs(along) < 1e-9f) return Mathf.Abs(from) <= half;
            float a = (-half - from) / along, b = (half - from) / along;
            enter = Mathf.Max(enter, Mathf.Min(a, b));
            exit = Mathf.Min(exit, Mathf.Max(a, b));
            return enter <= exit;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
    }

    public static class Physics
    {
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            foreach (var go in GameObject.Live)
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                // Triggers are skipped under UseGlobal just as under Ignore, unlike Unity, where
                // UseGlobal follows Physics.queriesHitTriggers, which is true by default.
                foreach (var c in go._components)
                    if (c is BoxCollider box && box.enabled &&
                        (!box.isTrigger || queryTriggerInteraction == QueryTriggerInteraction.Collide) &&
                        box.Crosses(start, end))
                        return true;
            }
            return false;
        }
    }
}
