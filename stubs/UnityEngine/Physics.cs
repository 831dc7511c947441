// Stand-in for the Unity engine: axis-aligned 2D colliders and the queries the scripts make.
using System;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Component
    {
        public bool isTrigger { get; set; }

        /// <summary>
        /// Only the transform position is used here. Unity also adds the collider's offset and
        /// applies the transform's scale and rotation, which this stub ignores.
        /// </summary>
        internal Vector2 center => transform.position;

        internal abstract Vector2 boundsSize { get; }

        internal abstract bool Overlaps(Vector2 boxCenter, Vector2 boxSize);

        internal bool Overlaps(Collider2D other) =>
            other is BoxCollider2D ? Overlaps(other.center, other.boundsSize)
            : this is BoxCollider2D ? other.Overlaps(center, boundsSize)
            : Vector2.Distance(center, other.center) < (boundsSize.x + other.boundsSize.x) / 2;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal override Vector2 boundsSize => size;

        internal override bool Overlaps(Vector2 boxCenter, Vector2 boxSize) =>
            Math.Abs(center.x - boxCenter.x) < (size.x + boxSize.x) / 2 && Math.Abs(center.y - boxCenter.y) < (size.y + boxSize.y) / 2;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Vector2 boundsSize => new Vector2(radius * 2, radius * 2);

        internal override bool Overlaps(Vector2 boxCenter, Vector2 boxSize)
        {
            var closest = new Vector2(
                Mathf.Clamp(center.x, boxCenter.x - boxSize.x / 2, boxCenter.x + boxSize.x / 2),
                Mathf.Clamp(center.y, boxCenter.y - boxSize.y / 2, boxCenter.y + boxSize.y / 2));
            return Vector2.Distance(center, closest) < radius;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        /// <summary>
        /// angle is ignored in this stub, so the box never rotates as it does in Unity.
        /// </summary>
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask) =>
            Colliders(layerMask).FirstOrDefault(c => c.Overlaps(point, size));

        /// <summary>The first collider that the box meets moving from origin along direction for distance.</summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask)
        {
            var move = direction.normalized * distance;
            var hit = new RaycastHit2D();
            var firstTime = float.MaxValue;
            foreach (var collider in Colliders(layerMask))
            {
                // Circles are swept as their square bounds here, where Unity casts against the
                // true circle.
                var half = (size + collider.boundsSize) / 2;
                var offset = collider.center - origin;
                float enter = 0, exit = 1;
                if (Slab(offset.x, move.x, half.x, ref enter, ref exit) && Slab(offset.y, move.y, half.y, ref enter, ref exit) && enter < firstTime)
                {
                    firstTime = enter;
                    hit.collider = collider;
                }
            }
            return hit;
        }

        private static bool Slab(float offset, float move, float half, ref float enter, ref float exit)
        {
            if (move == 0)
            {
                return Math.Abs(offset) < half;
            }
            float a = (offset - half) / move, b = (offset + half) / move;
            enter = Math.Max(enter, Math.Min(a, b));
            exit = Math.Min(exit, Math.Max(a, b));
            return enter < exit;
        }

        private static Collider2D[] Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0).ToArray();
    }
}
