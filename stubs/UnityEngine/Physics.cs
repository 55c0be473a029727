// Stand-in for Unity's Camera (orthographic only), Physics.Raycast against BoxColliders, Ray, RaycastHit, Collider, BoxCollider.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public bool orthographic = true;

        public static Camera main
        {
            get
            {
                Camera fallback = null;
                foreach (Object o in EngineHost.FindAll(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled)
                    {
                        if (c.go.tag == "MainCamera")
                        {
                            return c;
                        }
                        // Falls back to any enabled camera without the tag, whereas Unity's
                        // Camera.main gives null when no enabled camera is tagged MainCamera.
                        fallback = fallback ?? c;
                    }
                }
                return fallback;
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float w = Screen.width, h = Screen.height;
            return new Vector3(
                c.x + (p.x / w - 0.5f) * 2f * orthographicSize * w / h,
                c.y + (p.y / h - 0.5f) * 2f * orthographicSize,
                c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float w = Screen.width, h = Screen.height;
            return new Vector3(
                ((p.x - c.x) / (2f * orthographicSize * w / h) + 0.5f) * w,
                ((p.y - c.y) / (2f * orthographicSize) + 0.5f) * h,
                p.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            Vector3 world = ScreenToWorldPoint(p);
            return new Ray(new Vector3(world.x, world.y, transform.position.z), Vector3.forward);
        }
    }

    public struct Ray
    {
        /// <summary>
        /// direction is dropped, so every ray here runs along +z, whereas Unity's Ray keeps it
        /// normalized.
        /// </summary>
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
        }

        public Vector3 origin { get; set; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>
        /// Only BoxColliders count, tested as unrotated boxes hit along +z at their near face,
        /// whereas Unity casts along the ray's direction against every collider type.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            Vector3 o = ray.origin;
            foreach (Object obj in EngineHost.FindAll(typeof(BoxCollider)))
            {
                BoxCollider box = (BoxCollider)obj;
                if (!box.enabled)
                {
                    continue;
                }
                Vector3 c = box.transform.position + box.center;
                Vector3 half = Vector3.Scale(box.size, box.transform.lossyScale) * 0.5f;
                half = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z));
                if (o.x < c.x - half.x || o.x > c.x + half.x || o.y < c.y - half.y || o.y > c.y + half.y)
                {
                    continue;
                }
                float d = Mathf.Max(0f, c.z - half.z - o.z);
                if (d > maxDistance || (found && d >= hitInfo.distance))
                {
                    continue;
                }
                found = true;
                hitInfo = new RaycastHit { collider = box, distance = d };
            }
            return found;
        }
    }
}
