// Stand-in for UnityEngine (the Unity engine): physics queries by distance. Colliders of active
// GameObjects are tested by plain geometry (sphere, capsule, box, or the bounds around the
// transform); Rigidbody is a data holder with a little integration of nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public partial class PhysicMaterial : Object
    {
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
    }

    public partial class Collider : Component
    {
        private bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material { get => sharedMaterial; set => sharedMaterial = value; }
        public float contactOffset { get; set; } = 0.01f;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public virtual Bounds bounds => new(transform.position, Vector3.zero);

        /// <summary>The closest point of the collider's volume to <paramref name="position"/>.</summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);

        // Distance along the ray to the volume inflated by 'raio', or -1 when missed.
        internal virtual float Cruzar(Vector3 origem, Vector3 dir, float raio)
        {
            Bounds b = bounds;
            b.Expand(raio * 2f);
            return Fisica.RaioCaixa(origem, dir, b.min, b.max, out _);
        }

        internal virtual Vector3 Normal(Vector3 ponto) => (ponto - bounds.center).normalized;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            float d = Cruzar(ray.origin, ray.direction, 0f);
            if (d < 0f || d > maxDistance) return false;
            hitInfo = Fisica.Acerto(this, ray.origin, ray.direction, d, 0f);
            return true;
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private Vector3 Centro => transform.TransformPoint(center);
        private float Raio { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

        public override Bounds bounds => new(Centro, Vector3.one * Raio * 2f);
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 d = position - Centro;
            return d.magnitude <= Raio ? position : Centro + d.normalized * Raio;
        }
        internal override float Cruzar(Vector3 origem, Vector3 dir, float raio) => Fisica.RaioEsfera(origem, dir, Centro, Raio + raio);
        internal override Vector3 Normal(Vector3 ponto) => (ponto - Centro).normalized;
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        private void Segmento(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            Vector3 eixo = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float escalaEixo = Mathf.Abs(s[direction]);
            float escalaRaio = direction == 0 ? Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)) : direction == 2 ? Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)) : Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            r = radius * escalaRaio;
            float meio = Mathf.Max(0f, height * escalaEixo / 2f - r);
            Vector3 c = transform.TransformPoint(center);
            Vector3 e = transform.rotation * eixo;
            a = c - e * meio;
            b = c + e * meio;
        }

        public override Bounds bounds
        {
            get
            {
                Segmento(out Vector3 a, out Vector3 b, out float r);
                Bounds x = new(a, Vector3.one * r * 2f);
                x.Encapsulate(new Bounds(b, Vector3.one * r * 2f));
                return x;
            }
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Segmento(out Vector3 a, out Vector3 b, out float r);
            Vector3 p = Fisica.NoSegmento(a, b, position);
            Vector3 d = position - p;
            return d.magnitude <= r ? position : p + d.normalized * r;
        }
        internal override float Cruzar(Vector3 origem, Vector3 dir, float raio)
        {
            Segmento(out Vector3 a, out Vector3 b, out float r);
            float melhor = -1f;
            for (int i = 0; i <= 8; i++)
            {
                float d = Fisica.RaioEsfera(origem, dir, Vector3.Lerp(a, b, i / 8f), r + raio);
                if (d >= 0f && (melhor < 0f || d < melhor)) melhor = d;
            }
            return melhor;
        }
        internal override Vector3 Normal(Vector3 ponto)
        {
            Segmento(out Vector3 a, out Vector3 b, out _);
            return (ponto - Fisica.NoSegmento(a, b, ponto)).normalized;
        }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 e = size / 2f;
                Bounds b = new(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 l = transform.InverseTransformPoint(position) - center;
            Vector3 e = size / 2f;
            l = new Vector3(Mathf.Clamp(l.x, -e.x, e.x), Mathf.Clamp(l.y, -e.y, e.y), Mathf.Clamp(l.z, -e.z, e.z));
            return transform.TransformPoint(l + center);
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null) return base.bounds;
                Bounds l = sharedMesh.bounds;
                return new Bounds(transform.TransformPoint(l.center), Vector3.Scale(l.size, transform.lossyScale));
            }
        }
    }

    public partial class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public bool IsSleeping() => false;
        public void WakeUp() { }
        public void Sleep() { }
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;
        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            velocity += mode switch
            {
                ForceMode.Force => force * dt / Mathf.Max(mass, 1E-6f),
                ForceMode.Acceleration => force * dt,
                ForceMode.Impulse => force / Mathf.Max(mass, 1E-6f),
                _ => force,
            };
        }
        public void AddTorque(Vector3 torque) { }
        public void AddTorque(Vector3 torque, ForceMode mode) { }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
    }

    public partial struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord => Vector2.zero;
        public int triangleIndex => -1;
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public partial struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
        public Collider otherCollider { get; set; }
    }

    public partial class Collision
    {
        public Collider collider { get; set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 relativeVelocity { get; set; }
        public ContactPoint[] contacts { get; set; } = Array.Empty<ContactPoint>();
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public const int IgnoreRaycastLayer = 4;
        public static Vector3 gravity { get; set; } = new(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }

        private static readonly HashSet<(Collider, Collider)> s_ignorados = new();
        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ignore) s_ignorados.Add((collider1, collider2)); else s_ignorados.Remove((collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => s_ignorados.Contains((collider1, collider2)) || s_ignorados.Contains((collider2, collider1));
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) { }
        public static void SyncTransforms() { }

        // ---- Overlap ----
        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Fisica.Colisores(layerMask, queryTriggerInteraction).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results) => OverlapSphereNonAlloc(position, radius, results, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask) => OverlapSphereNonAlloc(position, radius, results, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Fisica.Encher(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        public static bool CheckSphere(Vector3 position, float radius) => OverlapSphere(position, radius).Length > 0;
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask).Length > 0;
        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) => OverlapBox(center, halfExtents, orientation, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask) => OverlapBox(center, halfExtents, orientation, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Bounds b = new(center, halfExtents * 2f);
            return Fisica.Colisores(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(b)).ToArray();
        }
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius) => OverlapCapsule(point0, point1, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask) => OverlapCapsule(point0, point1, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Fisica.Colisores(layerMask, queryTriggerInteraction).Where(c =>
            {
                for (int i = 0; i <= 8; i++)
                {
                    Vector3 p = Vector3.Lerp(point0, point1, i / 8f);
                    if ((c.ClosestPoint(p) - p).sqrMagnitude <= radius * radius) return true;
                }
                return false;
            }).ToArray();

        // ---- Raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(origin, direction, out _, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray) => Raycast(ray.origin, ray.direction);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, maxDistance);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) => SphereCastAll(origin, 0f, direction, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => SphereCastAll(origin, 0f, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => SphereCastAll(origin, 0f, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) => SphereCastAll(origin, 0f, direction, maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray.origin, ray.direction);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray.origin, ray.direction, maxDistance);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) => Fisica.Encher(RaycastAll(origin, direction, maxDistance, layerMask), results);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) => Fisica.Encher(RaycastAll(origin, direction, maxDistance, layerMask, q), results);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => Fisica.Encher(RaycastAll(ray, maxDistance, layerMask), results);
        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, out _, DefaultRaycastLayers);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, out _, layerMask);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Linecast(start, end, out hitInfo, DefaultRaycastLayers);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) => Linecast(start, end, out hitInfo, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q) => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);

        // ---- SphereCast ----
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo) => SphereCast(origin, radius, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            RaycastHit[] todos = SphereCastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = todos.Length > 0 ? todos.OrderBy(h => h.distance).First() : default;
            return todos.Length > 0;
        }
        public static bool SphereCast(Ray ray, float radius) => SphereCast(ray.origin, radius, ray.direction, out _);
        public static bool SphereCast(Ray ray, float radius, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance);
        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) => SphereCast(ray.origin, radius, ray.direction, out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction) => SphereCastAll(origin, radius, direction, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance) => SphereCastAll(origin, radius, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask) => SphereCastAll(origin, radius, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude < 1E-10f) return Array.Empty<RaycastHit>();
            List<RaycastHit> r = new();
            foreach (Collider c in Fisica.Colisores(layerMask, queryTriggerInteraction))
            {
                float d = c.Cruzar(origin, dir, radius);
                if (d >= 0f && d <= maxDistance) r.Add(Fisica.Acerto(c, origin, dir, d, radius));
            }
            return r.ToArray();
        }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius) => SphereCastAll(ray.origin, radius, ray.direction);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask) => Fisica.Encher(SphereCastAll(origin, radius, direction, maxDistance, layerMask), results);
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q) => Fisica.Encher(SphereCastAll(origin, radius, direction, maxDistance, layerMask, q), results);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => SphereCast((point1 + point2) / 2f, radius + (point1 - point2).magnitude / 2f, direction, out hitInfo, maxDistance, layerMask);
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layerMask)
            => SphereCastAll((point1 + point2) / 2f, radius + (point1 - point2).magnitude / 2f, direction, maxDistance, layerMask);
    }

    internal static class Fisica
    {
        internal static IEnumerable<Collider> Colisores(int mascara, QueryTriggerInteraction q)
        {
            bool gatilhos = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
            foreach (GameObject g in GameObject.s_todos.ToArray())
            {
                if (g.m_destruido || !g.activeInHierarchy || (mascara & (1 << g.layer)) == 0) continue;
                foreach (Component c in g.m_componentes.ToArray())
                    if (c is Collider col && !col.m_destruido && col.enabled && (gatilhos || !col.isTrigger)) yield return col;
            }
        }

        internal static int Encher<T>(T[] de, T[] para)
        {
            int n = Math.Min(de.Length, para.Length);
            Array.Copy(de, para, n);
            return n;
        }

        internal static RaycastHit Acerto(Collider c, Vector3 origem, Vector3 dir, float d, float raio)
        {
            Vector3 centro = origem + dir * d;
            Vector3 normal = c.Normal(centro);
            if (normal.sqrMagnitude < 1E-10f) normal = -dir;
            Vector3 ponto = d == 0f && raio > 0f ? c.ClosestPoint(origem) : centro - normal * raio;
            return new RaycastHit { m_Collider = c, point = ponto, normal = normal, distance = d };
        }

        internal static Vector3 NoSegmento(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            if (l < 1E-10f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        internal static float RaioEsfera(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc <= 0f) return 0f;
            if (b > 0f) return -1f;
            float disc = b * b - cc;
            if (disc < 0f) return -1f;
            return Mathf.Max(0f, -b - Mathf.Sqrt(disc));
        }

        internal static float RaioCaixa(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out int eixo)
        {
            float tmin = 0f, tmax = float.MaxValue;
            eixo = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1E-8f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return -1f;
                    continue;
                }
                float inv = 1f / d[i];
                float t1 = (min[i] - o[i]) * inv, t2 = (max[i] - o[i]) * inv;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; eixo = i; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return -1f;
            }
            return tmin;
        }
    }
}
