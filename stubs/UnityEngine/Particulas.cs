// Stand-in for UnityEngine (the Unity engine): ParticleSystem and ParticleSystemRenderer as data
// holders. The modules store what is set on the system and return it when read; Emit and Play
// only count (nothing is simulated or drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 8, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
    public enum ParticleSystemCustomData { Custom1 = 0, Custom2 = 1 }
    public enum ParticleSystemCustomDataMode { Disabled = 0, Vector = 1, Color = 2 }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public partial class ParticleSystem : Component
    {
        [Serializable]
        public partial struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curveMax { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }

            public static implicit operator MinMaxCurve(float constant) => new(constant);
        }

        [Serializable]
        public partial struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }

            public static implicit operator MinMaxGradient(Color color) => new(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new(gradient);
        }

        [Serializable]
        public partial struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public short minCount { get => (short)count.constantMin; set => count = new MinMaxCurve(value, maxCount); }
            public short maxCount { get => (short)count.constantMax; set => count = new MinMaxCurve(minCount, value); }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }

            public Burst(float _time, short _count) : this() { time = _time; count = new MinMaxCurve(_count); cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
        }

        public partial struct EmitParams
        {
            private bool m_temPosicao;
            private Vector3 m_posicao;
            public Vector3 position { get => m_posicao; set { m_posicao = value; m_temPosicao = true; } }
            public bool applyShapeToPosition { get; set; }
            public Vector3 velocity { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
            public float angularVelocity { get; set; }
            public Color32 startColor { get; set; }
            internal bool TemPosicao => m_temPosicao;
        }

        public partial struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
            public float angularVelocity { get; set; }
        }

        private Dictionary<string, object> m_valores = new();
        private bool m_tocando = true;
        private bool m_emitindo = true;
        private bool m_pausado;
        private readonly List<Particle> m_particulas = new();

        internal T Ler<T>(string chave, T padrao) => m_valores.TryGetValue(chave, out object v) && v is T t ? t : padrao;
        internal void Gravar(string chave, object valor) => m_valores[chave] = valor;

        public partial struct MainModule
        {
            internal ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            /// <summary>
            /// The value is stored even while the system is playing, whereas Unity does not allow
            /// the duration to be changed while the system plays.
            /// </summary>
            public float duration { get => m_ps.Ler("main.duration", 5f); set => m_ps.Gravar("main.duration", value); }
            public bool loop { get => m_ps.Ler("main.loop", true); set => m_ps.Gravar("main.loop", value); }
            public bool prewarm { get => m_ps.Ler("main.prewarm", false); set => m_ps.Gravar("main.prewarm", value); }
            public MinMaxCurve startDelay { get => m_ps.Ler("main.startDelay", new MinMaxCurve(0f)); set => m_ps.Gravar("main.startDelay", value); }
            public MinMaxCurve startLifetime { get => m_ps.Ler("main.startLifetime", new MinMaxCurve(5f)); set => m_ps.Gravar("main.startLifetime", value); }
            public MinMaxCurve startSpeed { get => m_ps.Ler("main.startSpeed", new MinMaxCurve(5f)); set => m_ps.Gravar("main.startSpeed", value); }
            public MinMaxCurve startSize { get => m_ps.Ler("main.startSize", new MinMaxCurve(1f)); set => m_ps.Gravar("main.startSize", value); }
            public MinMaxCurve startRotation { get => m_ps.Ler("main.startRotation", new MinMaxCurve(0f)); set => m_ps.Gravar("main.startRotation", value); }
            public MinMaxGradient startColor { get => m_ps.Ler("main.startColor", new MinMaxGradient(Color.white)); set => m_ps.Gravar("main.startColor", value); }
            public MinMaxCurve gravityModifier { get => m_ps.Ler("main.gravityModifier", new MinMaxCurve(0f)); set => m_ps.Gravar("main.gravityModifier", value); }
            public ParticleSystemSimulationSpace simulationSpace { get => m_ps.Ler("main.simulationSpace", ParticleSystemSimulationSpace.Local); set => m_ps.Gravar("main.simulationSpace", value); }
            public Transform customSimulationSpace { get => m_ps.Ler<Transform>("main.customSimulationSpace", null); set => m_ps.Gravar("main.customSimulationSpace", value); }
            public ParticleSystemScalingMode scalingMode { get => m_ps.Ler("main.scalingMode", ParticleSystemScalingMode.Local); set => m_ps.Gravar("main.scalingMode", value); }
            public bool playOnAwake { get => m_ps.Ler("main.playOnAwake", true); set => m_ps.Gravar("main.playOnAwake", value); }
            public int maxParticles { get => m_ps.Ler("main.maxParticles", 1000); set => m_ps.Gravar("main.maxParticles", value); }
        }

        public MainModule main => new(this);

        public partial struct EmissionModule
        {
            internal ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("emission.enabled", true); set => m_ps.Gravar("emission.enabled", value); }
            public MinMaxCurve rateOverTime { get => m_ps.Ler("emission.rateOverTime", new MinMaxCurve(10f)); set => m_ps.Gravar("emission.rateOverTime", value); }
            public int burstCount { get => m_ps.Ler("emission.bursts", System.Array.Empty<Burst>()).Length; set { Burst[] b = m_ps.Ler("emission.bursts", System.Array.Empty<Burst>()); System.Array.Resize(ref b, value); m_ps.Gravar("emission.bursts", b); } }
            public void SetBursts(Burst[] bursts) => SetBursts(bursts, bursts?.Length ?? 0);
            public void SetBursts(Burst[] bursts, int size) { Burst[] b = new Burst[size]; if (bursts != null) System.Array.Copy(bursts, b, System.Math.Min(size, bursts.Length)); m_ps.Gravar("emission.bursts", b); }
            public int GetBursts(Burst[] bursts) { Burst[] b = m_ps.Ler("emission.bursts", System.Array.Empty<Burst>()); int n = System.Math.Min(b.Length, bursts.Length); System.Array.Copy(b, bursts, n); return n; }
        }

        public EmissionModule emission => new(this);

        public partial struct ShapeModule
        {
            internal ParticleSystem m_ps;
            internal ShapeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("shape.enabled", true); set => m_ps.Gravar("shape.enabled", value); }
            public ParticleSystemShapeType shapeType { get => m_ps.Ler("shape.shapeType", ParticleSystemShapeType.Cone); set => m_ps.Gravar("shape.shapeType", value); }
            public float radius { get => m_ps.Ler("shape.radius", 1f); set => m_ps.Gravar("shape.radius", value); }
            public float radiusThickness { get => m_ps.Ler("shape.radiusThickness", 1f); set => m_ps.Gravar("shape.radiusThickness", value); }
        }

        public ShapeModule shape => new(this);

        public partial struct ColorOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("colorOverLifetime.enabled", false); set => m_ps.Gravar("colorOverLifetime.enabled", value); }
            public MinMaxGradient color { get => m_ps.Ler("colorOverLifetime.color", new MinMaxGradient(Color.white)); set => m_ps.Gravar("colorOverLifetime.color", value); }
        }

        public ColorOverLifetimeModule colorOverLifetime => new(this);

        public partial struct SizeOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            internal SizeOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("sizeOverLifetime.enabled", false); set => m_ps.Gravar("sizeOverLifetime.enabled", value); }
            public MinMaxCurve size { get => m_ps.Ler("sizeOverLifetime.size", new MinMaxCurve(1f)); set => m_ps.Gravar("sizeOverLifetime.size", value); }
        }

        public SizeOverLifetimeModule sizeOverLifetime => new(this);

        public partial struct RotationOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            internal RotationOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("rotationOverLifetime.enabled", false); set => m_ps.Gravar("rotationOverLifetime.enabled", value); }
            public MinMaxCurve z { get => m_ps.Ler("rotationOverLifetime.z", new MinMaxCurve(0f)); set => m_ps.Gravar("rotationOverLifetime.z", value); }
        }

        public RotationOverLifetimeModule rotationOverLifetime => new(this);

        public partial struct NoiseModule
        {
            internal ParticleSystem m_ps;
            internal NoiseModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("noise.enabled", false); set => m_ps.Gravar("noise.enabled", value); }
            public MinMaxCurve strength { get => m_ps.Ler("noise.strength", new MinMaxCurve(1f)); set => m_ps.Gravar("noise.strength", value); }
            public float frequency { get => m_ps.Ler("noise.frequency", 0.5f); set => m_ps.Gravar("noise.frequency", value); }
            public MinMaxCurve scrollSpeed { get => m_ps.Ler("noise.scrollSpeed", new MinMaxCurve(0f)); set => m_ps.Gravar("noise.scrollSpeed", value); }
        }

        public NoiseModule noise => new(this);

        public partial struct CustomDataModule
        {
            internal ParticleSystem m_ps;
            internal CustomDataModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("customData.enabled", false); set => m_ps.Gravar("customData.enabled", value); }
            /// <summary>
            /// Nothing in this stub writes the mode key, so this returns Disabled for every stream
            /// even after SetColor, whereas Unity switches a stream to Color mode when SetColor is
            /// called on it.
            /// </summary>
            public ParticleSystemCustomDataMode GetMode(ParticleSystemCustomData stream) => m_ps.Ler("customData.mode." + stream, ParticleSystemCustomDataMode.Disabled);
            public void SetColor(ParticleSystemCustomData stream, MinMaxGradient gradient) => m_ps.Gravar("customData.color." + stream, gradient);
            public MinMaxGradient GetColor(ParticleSystemCustomData stream) => m_ps.Ler("customData.color." + stream, new MinMaxGradient(Color.white));
        }

        public CustomDataModule customData => new(this);

        /// <summary>
        /// Particles never age or die in this stub, so the count only grows through Emit and drops
        /// only through Clear or Stop with StopEmittingAndClear, whereas Unity removes particles
        /// when their lifetime runs out.
        /// </summary>
        public int particleCount => m_particulas.Count;
        public float time { get; set; }

        private IEnumerable<ParticleSystem> Sistemas(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Sistemas(withChildren)) { p.m_tocando = true; p.m_emitindo = true; p.m_pausado = false; }
        }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Sistemas(withChildren))
            {
                p.m_emitindo = false;
                p.m_tocando = false;
                p.time = 0f;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.m_particulas.Clear();
            }
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Sistemas(withChildren)) p.m_particulas.Clear(); }

        /// <summary>
        /// Every field left unset in emitParams is taken as zero here, and maxParticles,
        /// applyShapeToPosition and the emitting state are all ignored. Unity instead takes unset
        /// values from the system's own settings and caps the count at maxParticles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++)
                m_particulas.Add(new Particle
                {
                    position = emitParams.TemPosicao ? emitParams.position : transform.position,
                    velocity = emitParams.velocity,
                    startLifetime = emitParams.startLifetime,
                    remainingLifetime = emitParams.startLifetime,
                    startSize = emitParams.startSize,
                    startColor = emitParams.startColor,
                    rotation = emitParams.rotation,
                    angularVelocity = emitParams.angularVelocity,
                });
        }
    }

    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
    }
}
