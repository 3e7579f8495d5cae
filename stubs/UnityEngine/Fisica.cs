// Stand-in for UnityEngine (the Unity engine): physics queries by distance. Colliders of active
// GameObjects are tested by plain geometry (sphere, capsule, box, or the bounds around the
// transform); Rigidbody is a data holder with a little integration of nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Physics queries test the colliders of active, layer-matched GameObjects with plain geometry:
    /// a capsule as a swept segment, and any other collider as the box of its bounds.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public partial class Collider : Component
    {
        private bool m_enabled = true;
        public bool enabled { get => m_enabled; set => m_enabled = value; }
        public bool isTrigger { get; set; }

        /// <summary>
        /// With no override, the bounds are a zero-size box at the transform position, unlike
        /// Unity, where they cover the collider's world volume.
        /// </summary>
        public virtual Bounds bounds => new(transform.position, Vector3.zero);

        /// <summary>The closest point of the collider's volume to <paramref name="position"/>.</summary>
        public virtual Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        // Distance along the ray to the volume inflated by 'raio', or -1 when missed.
        internal virtual float Cruzar(Vector3 origem, Vector3 dir, float raio)
        {
            Bounds b = bounds;
            // The box grows by the radius on each side, so a sphere cast treats box corners as
            // square, unlike Unity's exact sweep.
            b.Expand(raio * 2f);
            return Fisica.RaioCaixa(origem, dir, b.min, b.max, out _);
        }

        internal virtual Vector3 Normal(Vector3 ponto) => (ponto - bounds.center).normalized;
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
            // Nine sample spheres stand for the capsule, unlike Unity's exact sweep, so a thin
            // cast can slip between them.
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

    public partial class Rigidbody : Component
    {
    }

    public partial struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;

        // ---- Overlap ----
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Fisica.Colisores(layerMask, queryTriggerInteraction).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        // ---- SphereCast ----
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

        internal static RaycastHit Acerto(Collider c, Vector3 origem, Vector3 dir, float d, float raio)
        {
            Vector3 centro = origem + dir * d;
            Vector3 normal = c.Normal(centro);
            if (normal.sqrMagnitude < 1E-10f) normal = -dir;
            // When the sphere already overlaps the collider at the start, the point here is the
            // collider's closest point and the normal comes from the collider, while Unity gives
            // the zero vector and the reverse sweep direction.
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
