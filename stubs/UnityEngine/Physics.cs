// Stand-in for Unity: plain physics (boxes sized by scale, no gravity, no forces) and cameras.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 min, max;

        public Bounds(Vector3 center, Vector3 size)
        {
            min = center - size / 2;
            max = center + size / 2;
        }

        // Touching counts
        public bool Intersects(Bounds other) =>
            min.x <= other.max.x && other.min.x <= max.x && min.y <= other.max.y && other.min.y <= max.y && min.z <= other.max.z && other.min.z <= max.z;

        public bool IntersectRay(Ray ray, out float distance)
        {
            float near = 0, far = float.MaxValue;
            for (int i = 0; i < 3; i++)
            {
                float first = (min[i] - ray.origin[i]) / ray.direction[i], second = (max[i] - ray.origin[i]) / ray.direction[i];
                near = Math.Max(near, Math.Min(first, second));
                far = Math.Min(far, Math.Max(first, second));
            }
            distance = near;
            return near <= far;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public class Collider : Component
    {
        public bool isTrigger;

        // The axis-aligned box at the object's position, sized by its world scale
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }
    }

    public class MeshCollider : Collider { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity, angularVelocity;

        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public class Collision
    {
        public Rigidbody rigidbody;
        public Transform transform;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> triggering = new HashSet<(Collider, Collider)>();

        static List<Collider> ActiveColliders() =>
            GameObject.scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<Collider>().ToList();

        static void Send(Collider to, string message, object argument) =>
            to.gameObject.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Send(message, argument));

        // Where a rigidbody takes part: trigger enter and exit, else collision stay each frame
        internal static void Step()
        {
            List<Collider> colliders = ActiveColliders();
            List<Rigidbody> bodies = colliders.Select(c => c.attachedRigidbody).ToList(); // none changes during the step
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody bodyA = bodies[i], bodyB = bodies[j];
                    if (bodyA == null && bodyB == null || !a.bounds.Intersects(b.bounds))
                    {
                        continue;
                    }
                    if (a.isTrigger || b.isTrigger)
                    {
                        now.Add((a, b));
                        if (!triggering.Contains((a, b)))
                        {
                            Send(a, "OnTriggerEnter", b);
                            Send(b, "OnTriggerEnter", a);
                        }
                    }
                    else
                    {
                        // Unlike Unity, OnCollisionEnter and OnCollisionExit are never sent, only
                        // this Stay.
                        Send(a, "OnCollisionStay", new Collision { rigidbody = bodyB, transform = bodyB?.transform ?? b.transform });
                        Send(b, "OnCollisionStay", new Collision { rigidbody = bodyA, transform = bodyA?.transform ?? a.transform });
                    }
                }
            }
            // A collider that is gone or inactive leaves no message
            foreach (var (a, b) in triggering.Where(pair => !now.Contains(pair) && colliders.Contains(pair.Item1) && colliders.Contains(pair.Item2)))
            {
                Send(a, "OnTriggerExit", b);
                Send(b, "OnTriggerExit", a);
            }
            triggering = now;
        }

        // The nearest active collider that the ray meets, triggers aside
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            float nearest = float.MaxValue;
            // Unity's Raycast hits trigger colliders too by default; here they are always skipped.
            foreach (Collider collider in ActiveColliders().Where(c => !c.isTrigger))
            {
                if (collider.bounds.IntersectRay(ray, out float distance) && distance < nearest)
                {
                    nearest = distance;
                    hitInfo = new RaycastHit { point = ray.GetPoint(distance), collider = collider };
                }
            }
            return hitInfo.collider != null;
        }
    }

    // A screen of 1920 x 1080 pixels
    public class Camera : Component
    {
        public bool orthographic;
        public float orthographicSize = 5;
        public float fieldOfView = 60;

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 across = transform.right * ((position.x - 960) / 540) + transform.up * ((position.y - 540) / 540);
            return orthographic
                ? new Ray(transform.position + across * orthographicSize, transform.forward)
                : new Ray(transform.position, transform.forward + across * (float)Math.Tan(fieldOfView / 2 * Mathf.Deg2Rad));
        }
    }
}
