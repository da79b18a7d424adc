// Stand-in for Unity's physics (Rigidbody, CapsuleCollider, BoxCollider, Physics): a body moves by its
// velocity and gravity each step, and its capsule, standing along y, is pushed out of the static boxes
// it overlaps; sphere casts and capsule overlaps are answered against those boxes. No friction,
// bounce, spin from contacts, other collider shapes or contacts between bodies.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's four modes are here; Force and VelocityChange are missing.
    /// </summary>
    public enum ForceMode
    {
        Acceleration,
        Impulse
    }

    public struct RaycastHit
    {
        /// <summary>
        /// Only the normal is filled in, while Unity's hit also gives the point, distance and
        /// collider.
        /// </summary>
        public Vector3 normal;
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool useGravity = true;
        public Vector3 linearVelocity;

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // This stub changes the velocity at once, so the new value can be read back before the
            // step, while Unity gathers forces and applies them in the next physics step.
            // Acceleration is scaled here by Time.deltaTime, and in Unity by the fixed timestep.
            linearVelocity += mode == ForceMode.Acceleration ? force * Time.deltaTime : force / mass;
        }

        /// <summary>
        /// This stub turns the transform at once, while Unity's MoveRotation takes effect in the
        /// next physics step.
        /// </summary>
        public void MoveRotation(Quaternion rot) => rotation = rot;

        internal void Step()
        {
            if (useGravity)
            {
                linearVelocity += Physics.gravity * Time.deltaTime;
            }
            position += linearVelocity * Time.deltaTime;
            CapsuleCollider capsule = GetComponent<CapsuleCollider>();
            if (capsule == null)
            {
                return;
            }
            foreach (BoxCollider box in Physics.Boxes(~0))
            {
                capsule.Axis(out Vector3 bottom, out Vector3 top);
                float distance = box.Distance(bottom, top, out Vector3 nearest);
                if (distance < capsule.radius)
                {
                    // Out along the contact's normal; a capsule axis inside the box goes up.
                    Vector3 normal = (nearest - box.ClosestPoint(nearest)).normalized;
                    normal = normal.sqrMagnitude == 0f ? Vector3.up : normal;
                    position += normal * (capsule.radius - distance);
                    linearVelocity -= normal * MathF.Min(0f, Vector3.Dot(linearVelocity, normal));
                }
            }
        }
    }

    public class Collider : Component
    {
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float height = 2f;
        public float radius = 0.5f;

        // The centres of the two end spheres.
        internal void Axis(out Vector3 bottom, out Vector3 top)
        {
            Vector3 middle = transform.position + transform.rotation * center;
            Vector3 half = transform.rotation * Vector3.up * (height / 2f - radius);
            bottom = middle - half;
            top = middle + half;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        internal Vector3 ClosestPoint(Vector3 point)
        {
            Quaternion rotation = transform.rotation;
            Vector3 middle = transform.position + rotation * center;
            Vector3 local = Quaternion.Inverse(rotation) * (point - middle);
            Vector3 half = size / 2f;
            local = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y), Mathf.Clamp(local.z, -half.z, half.z));
            return middle + rotation * local;
        }

        internal float Distance(Vector3 point) => (point - ClosestPoint(point)).magnitude;

        // The distance to a box is convex along a segment, so its smallest value is searched for.
        internal float Distance(Vector3 a, Vector3 b, out Vector3 nearest)
        {
            nearest = Vector3.Lerp(a, b, Physics.Minimum(t => Distance(Vector3.Lerp(a, b, t)), 0f, 1f));
            return Distance(nearest);
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // The first box on the mask's layers that the swept sphere meets; one it overlaps at the
        // start is passed over.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float first = float.PositiveInfinity;
            Vector3 step = direction.normalized;
            foreach (BoxCollider box in Boxes(layerMask))
            {
                Func<float, float> gap = t => box.Distance(origin + step * t) - radius;
                float closest = Minimum(gap, 0f, maxDistance);
                if (gap(0f) < 0f || gap(closest) > 0f)
                {
                    continue;
                }
                float before = 0f;
                float touch = closest;
                for (int i = 0; i < 40; i++)
                {
                    float middle = (before + touch) / 2f;
                    if (gap(middle) > 0f)
                    {
                        before = middle;
                    }
                    else
                    {
                        touch = middle;
                    }
                }
                if (touch < first)
                {
                    first = touch;
                    Vector3 sphere = origin + step * touch;
                    hitInfo.normal = (sphere - box.ClosestPoint(sphere)).normalized;
                }
            }
            return first <= maxDistance;
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask) =>
            Boxes(layerMask).Where(box => box.Distance(point0, point1, out _) < radius).ToArray<Collider>();

        internal static IEnumerable<BoxCollider> Boxes(int layerMask) =>
            GameObject.Active<BoxCollider>().Where(box => (layerMask & (1 << box.gameObject.layer)) != 0);

        // Ternary search for where a convex function is smallest.
        internal static float Minimum(Func<float, float> f, float low, float high)
        {
            for (int i = 0; i < 50; i++)
            {
                float a = low + (high - low) / 3f;
                float b = high - (high - low) / 3f;
                if (f(a) <= f(b))
                {
                    high = b;
                }
                else
                {
                    low = a;
                }
            }
            return (low + high) / 2f;
        }

        internal static void Simulate()
        {
            foreach (Rigidbody body in GameObject.Active<Rigidbody>())
            {
                body.Step();
            }
        }
    }
}
