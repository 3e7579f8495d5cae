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
    public enum ParticleSystemRenderSpace { View = 0, World = 1, Local = 2, Facing = 3, Velocity = 4 }
    public enum ParticleSystemSortMode { None = 0, Distance = 1, OldestInFront = 2, YoungestInFront = 3 }
    public enum ParticleSystemCustomData { Custom1 = 0, Custom2 = 1 }
    public enum ParticleSystemCustomDataMode { Disabled = 0, Vector = 1, Color = 2 }
    public enum ParticleSystemEmitterVelocityMode { Transform = 0, Rigidbody = 1, Custom = 2 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
    public enum ParticleSystemCullingMode { Automatic = 0, PauseAndCatchup = 1, Pause = 2, AlwaysSimulate = 3 }
    public enum ParticleSystemRingBufferMode { Disabled = 0, PauseUntilReplaced = 1, LoopUntilReplaced = 2 }
    public enum ParticleSystemNoiseQuality { Low = 0, Medium = 1, High = 2 }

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
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this() { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }

            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor) => mode switch
            {
                ParticleSystemCurveMode.Constant => constantMax,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(constantMin, constantMax, lerpFactor),
                ParticleSystemCurveMode.Curve => (curveMax?.Evaluate(time) ?? 0f) * curveMultiplier,
                _ => Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerpFactor) * curveMultiplier,
            };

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

            public Color Evaluate(float time) => Evaluate(time, 1f);
            public Color Evaluate(float time, float lerpFactor) => mode switch
            {
                ParticleSystemGradientMode.Color => colorMax,
                ParticleSystemGradientMode.TwoColors => Color.Lerp(colorMin, colorMax, lerpFactor),
                ParticleSystemGradientMode.Gradient or ParticleSystemGradientMode.RandomColor => gradientMax?.Evaluate(mode == ParticleSystemGradientMode.RandomColor ? lerpFactor : time) ?? Color.white,
                _ => Color.Lerp(gradientMin?.Evaluate(time) ?? Color.white, gradientMax?.Evaluate(time) ?? Color.white, lerpFactor),
            };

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
            public Burst(float _time, short _minCount, short _maxCount) : this() { time = _time; count = new MinMaxCurve(_minCount, _maxCount); cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
            public Burst(float _time, short _minCount, short _maxCount, int _cycleCount, float _repeatInterval) : this() { time = _time; count = new MinMaxCurve(_minCount, _maxCount); cycleCount = _cycleCount; repeatInterval = _repeatInterval; probability = 1f; }
            public Burst(float _time, MinMaxCurve _count) : this() { time = _time; count = _count; cycleCount = 1; repeatInterval = 0.01f; probability = 1f; }
            public Burst(float _time, MinMaxCurve _count, int _cycleCount, float _repeatInterval) : this() { time = _time; count = _count; cycleCount = _cycleCount; repeatInterval = _repeatInterval; probability = 1f; }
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
            public Vector3 startSize3D { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public float rotation { get; set; }
            public Vector3 rotation3D { get; set; }
            public float angularVelocity { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public Color32 startColor { get; set; }
            public uint randomSeed { get; set; }
            public void ResetPosition() => m_temPosicao = false;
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
            public float duration { get => m_ps.Ler("main.duration", 5f); set => m_ps.Gravar("main.duration", value); }
            public bool loop { get => m_ps.Ler("main.loop", true); set => m_ps.Gravar("main.loop", value); }
            public bool prewarm { get => m_ps.Ler("main.prewarm", false); set => m_ps.Gravar("main.prewarm", value); }
            public MinMaxCurve startDelay { get => m_ps.Ler("main.startDelay", new MinMaxCurve(0f)); set => m_ps.Gravar("main.startDelay", value); }
            public float startDelayMultiplier { get => m_ps.Ler("main.startDelayMultiplier", 1f); set => m_ps.Gravar("main.startDelayMultiplier", value); }
            public MinMaxCurve startLifetime { get => m_ps.Ler("main.startLifetime", new MinMaxCurve(5f)); set => m_ps.Gravar("main.startLifetime", value); }
            public float startLifetimeMultiplier { get => m_ps.Ler("main.startLifetimeMultiplier", 1f); set => m_ps.Gravar("main.startLifetimeMultiplier", value); }
            public MinMaxCurve startSpeed { get => m_ps.Ler("main.startSpeed", new MinMaxCurve(5f)); set => m_ps.Gravar("main.startSpeed", value); }
            public float startSpeedMultiplier { get => m_ps.Ler("main.startSpeedMultiplier", 1f); set => m_ps.Gravar("main.startSpeedMultiplier", value); }
            public bool startSize3D { get => m_ps.Ler("main.startSize3D", false); set => m_ps.Gravar("main.startSize3D", value); }
            public MinMaxCurve startSize { get => m_ps.Ler("main.startSize", new MinMaxCurve(1f)); set => m_ps.Gravar("main.startSize", value); }
            public float startSizeMultiplier { get => m_ps.Ler("main.startSizeMultiplier", 1f); set => m_ps.Gravar("main.startSizeMultiplier", value); }
            public MinMaxCurve startSizeX { get => m_ps.Ler("main.startSizeX", new MinMaxCurve(1f)); set => m_ps.Gravar("main.startSizeX", value); }
            public MinMaxCurve startSizeY { get => m_ps.Ler("main.startSizeY", new MinMaxCurve(1f)); set => m_ps.Gravar("main.startSizeY", value); }
            public MinMaxCurve startSizeZ { get => m_ps.Ler("main.startSizeZ", new MinMaxCurve(1f)); set => m_ps.Gravar("main.startSizeZ", value); }
            public bool startRotation3D { get => m_ps.Ler("main.startRotation3D", false); set => m_ps.Gravar("main.startRotation3D", value); }
            public MinMaxCurve startRotation { get => m_ps.Ler("main.startRotation", new MinMaxCurve(0f)); set => m_ps.Gravar("main.startRotation", value); }
            public float startRotationMultiplier { get => m_ps.Ler("main.startRotationMultiplier", 1f); set => m_ps.Gravar("main.startRotationMultiplier", value); }
            public MinMaxCurve startRotationX { get => m_ps.Ler("main.startRotationX", new MinMaxCurve(0f)); set => m_ps.Gravar("main.startRotationX", value); }
            public MinMaxCurve startRotationY { get => m_ps.Ler("main.startRotationY", new MinMaxCurve(0f)); set => m_ps.Gravar("main.startRotationY", value); }
            public MinMaxCurve startRotationZ { get => m_ps.Ler("main.startRotationZ", new MinMaxCurve(0f)); set => m_ps.Gravar("main.startRotationZ", value); }
            public float flipRotation { get => m_ps.Ler("main.flipRotation", 0f); set => m_ps.Gravar("main.flipRotation", value); }
            public MinMaxGradient startColor { get => m_ps.Ler("main.startColor", new MinMaxGradient(Color.white)); set => m_ps.Gravar("main.startColor", value); }
            public MinMaxCurve gravityModifier { get => m_ps.Ler("main.gravityModifier", new MinMaxCurve(0f)); set => m_ps.Gravar("main.gravityModifier", value); }
            public float gravityModifierMultiplier { get => m_ps.Ler("main.gravityModifierMultiplier", 1f); set => m_ps.Gravar("main.gravityModifierMultiplier", value); }
            public ParticleSystemSimulationSpace simulationSpace { get => m_ps.Ler("main.simulationSpace", ParticleSystemSimulationSpace.Local); set => m_ps.Gravar("main.simulationSpace", value); }
            public Transform customSimulationSpace { get => m_ps.Ler<Transform>("main.customSimulationSpace", null); set => m_ps.Gravar("main.customSimulationSpace", value); }
            public float simulationSpeed { get => m_ps.Ler("main.simulationSpeed", 1f); set => m_ps.Gravar("main.simulationSpeed", value); }
            public bool useUnscaledTime { get => m_ps.Ler("main.useUnscaledTime", false); set => m_ps.Gravar("main.useUnscaledTime", value); }
            public ParticleSystemScalingMode scalingMode { get => m_ps.Ler("main.scalingMode", ParticleSystemScalingMode.Local); set => m_ps.Gravar("main.scalingMode", value); }
            public bool playOnAwake { get => m_ps.Ler("main.playOnAwake", true); set => m_ps.Gravar("main.playOnAwake", value); }
            public int maxParticles { get => m_ps.Ler("main.maxParticles", 1000); set => m_ps.Gravar("main.maxParticles", value); }
            public ParticleSystemEmitterVelocityMode emitterVelocityMode { get => m_ps.Ler("main.emitterVelocityMode", ParticleSystemEmitterVelocityMode.Rigidbody); set => m_ps.Gravar("main.emitterVelocityMode", value); }
            public ParticleSystemStopAction stopAction { get => m_ps.Ler("main.stopAction", ParticleSystemStopAction.None); set => m_ps.Gravar("main.stopAction", value); }
            public ParticleSystemCullingMode cullingMode { get => m_ps.Ler("main.cullingMode", ParticleSystemCullingMode.Automatic); set => m_ps.Gravar("main.cullingMode", value); }
            public ParticleSystemRingBufferMode ringBufferMode { get => m_ps.Ler("main.ringBufferMode", ParticleSystemRingBufferMode.Disabled); set => m_ps.Gravar("main.ringBufferMode", value); }
        }

        public MainModule main => new(this);

        public partial struct EmissionModule
        {
            internal ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("emission.enabled", true); set => m_ps.Gravar("emission.enabled", value); }
            public MinMaxCurve rateOverTime { get => m_ps.Ler("emission.rateOverTime", new MinMaxCurve(10f)); set => m_ps.Gravar("emission.rateOverTime", value); }
            public float rateOverTimeMultiplier { get => m_ps.Ler("emission.rateOverTimeMultiplier", 1f); set => m_ps.Gravar("emission.rateOverTimeMultiplier", value); }
            public MinMaxCurve rateOverDistance { get => m_ps.Ler("emission.rateOverDistance", new MinMaxCurve(0f)); set => m_ps.Gravar("emission.rateOverDistance", value); }
            public float rateOverDistanceMultiplier { get => m_ps.Ler("emission.rateOverDistanceMultiplier", 1f); set => m_ps.Gravar("emission.rateOverDistanceMultiplier", value); }
            public int burstCount { get => m_ps.Ler("emission.bursts", System.Array.Empty<Burst>()).Length; set { Burst[] b = m_ps.Ler("emission.bursts", System.Array.Empty<Burst>()); System.Array.Resize(ref b, value); m_ps.Gravar("emission.bursts", b); } }
            public void SetBursts(Burst[] bursts) => SetBursts(bursts, bursts?.Length ?? 0);
            public void SetBursts(Burst[] bursts, int size) { Burst[] b = new Burst[size]; if (bursts != null) System.Array.Copy(bursts, b, System.Math.Min(size, bursts.Length)); m_ps.Gravar("emission.bursts", b); }
            public int GetBursts(Burst[] bursts) { Burst[] b = m_ps.Ler("emission.bursts", System.Array.Empty<Burst>()); int n = System.Math.Min(b.Length, bursts.Length); System.Array.Copy(b, bursts, n); return n; }
            public void SetBurst(int index, Burst burst) { Burst[] b = (Burst[])m_ps.Ler("emission.bursts", System.Array.Empty<Burst>()).Clone(); b[index] = burst; m_ps.Gravar("emission.bursts", b); }
            public Burst GetBurst(int index) => m_ps.Ler("emission.bursts", System.Array.Empty<Burst>())[index];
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
            public float angle { get => m_ps.Ler("shape.angle", 25f); set => m_ps.Gravar("shape.angle", value); }
            public float arc { get => m_ps.Ler("shape.arc", 360f); set => m_ps.Gravar("shape.arc", value); }
            public float length { get => m_ps.Ler("shape.length", 5f); set => m_ps.Gravar("shape.length", value); }
            public Vector3 position { get => m_ps.Ler("shape.position", Vector3.zero); set => m_ps.Gravar("shape.position", value); }
            public Vector3 rotation { get => m_ps.Ler("shape.rotation", Vector3.zero); set => m_ps.Gravar("shape.rotation", value); }
            public Vector3 scale { get => m_ps.Ler("shape.scale", Vector3.one); set => m_ps.Gravar("shape.scale", value); }
            public Vector3 boxThickness { get => m_ps.Ler("shape.boxThickness", Vector3.zero); set => m_ps.Gravar("shape.boxThickness", value); }
            public float donutRadius { get => m_ps.Ler("shape.donutRadius", 0.2f); set => m_ps.Gravar("shape.donutRadius", value); }
            public float randomDirectionAmount { get => m_ps.Ler("shape.randomDirectionAmount", 0f); set => m_ps.Gravar("shape.randomDirectionAmount", value); }
            public float sphericalDirectionAmount { get => m_ps.Ler("shape.sphericalDirectionAmount", 0f); set => m_ps.Gravar("shape.sphericalDirectionAmount", value); }
            public float randomPositionAmount { get => m_ps.Ler("shape.randomPositionAmount", 0f); set => m_ps.Gravar("shape.randomPositionAmount", value); }
            public bool alignToDirection { get => m_ps.Ler("shape.alignToDirection", false); set => m_ps.Gravar("shape.alignToDirection", value); }
            public Mesh mesh { get => m_ps.Ler<Mesh>("shape.mesh", null); set => m_ps.Gravar("shape.mesh", value); }
            public MeshRenderer meshRenderer { get => m_ps.Ler<MeshRenderer>("shape.meshRenderer", null); set => m_ps.Gravar("shape.meshRenderer", value); }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => m_ps.Ler<SkinnedMeshRenderer>("shape.skinnedMeshRenderer", null); set => m_ps.Gravar("shape.skinnedMeshRenderer", value); }
            public Sprite sprite { get => m_ps.Ler<Sprite>("shape.sprite", null); set => m_ps.Gravar("shape.sprite", value); }
            public Texture2D texture { get => m_ps.Ler<Texture2D>("shape.texture", null); set => m_ps.Gravar("shape.texture", value); }
            public float normalOffset { get => m_ps.Ler("shape.normalOffset", 0f); set => m_ps.Gravar("shape.normalOffset", value); }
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
            public float sizeMultiplier { get => m_ps.Ler("sizeOverLifetime.sizeMultiplier", 1f); set => m_ps.Gravar("sizeOverLifetime.sizeMultiplier", value); }
            public bool separateAxes { get => m_ps.Ler("sizeOverLifetime.separateAxes", false); set => m_ps.Gravar("sizeOverLifetime.separateAxes", value); }
            public MinMaxCurve x { get => m_ps.Ler("sizeOverLifetime.x", new MinMaxCurve(1f)); set => m_ps.Gravar("sizeOverLifetime.x", value); }
            public MinMaxCurve y { get => m_ps.Ler("sizeOverLifetime.y", new MinMaxCurve(1f)); set => m_ps.Gravar("sizeOverLifetime.y", value); }
            public MinMaxCurve z { get => m_ps.Ler("sizeOverLifetime.z", new MinMaxCurve(1f)); set => m_ps.Gravar("sizeOverLifetime.z", value); }
        }

        public SizeOverLifetimeModule sizeOverLifetime => new(this);

        public partial struct RotationOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            internal RotationOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("rotationOverLifetime.enabled", false); set => m_ps.Gravar("rotationOverLifetime.enabled", value); }
            public MinMaxCurve z { get => m_ps.Ler("rotationOverLifetime.z", new MinMaxCurve(0f)); set => m_ps.Gravar("rotationOverLifetime.z", value); }
            public float zMultiplier { get => m_ps.Ler("rotationOverLifetime.zMultiplier", 1f); set => m_ps.Gravar("rotationOverLifetime.zMultiplier", value); }
            public MinMaxCurve x { get => m_ps.Ler("rotationOverLifetime.x", new MinMaxCurve(0f)); set => m_ps.Gravar("rotationOverLifetime.x", value); }
            public MinMaxCurve y { get => m_ps.Ler("rotationOverLifetime.y", new MinMaxCurve(0f)); set => m_ps.Gravar("rotationOverLifetime.y", value); }
            public bool separateAxes { get => m_ps.Ler("rotationOverLifetime.separateAxes", false); set => m_ps.Gravar("rotationOverLifetime.separateAxes", value); }
        }

        public RotationOverLifetimeModule rotationOverLifetime => new(this);

        public partial struct VelocityOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("velocityOverLifetime.enabled", false); set => m_ps.Gravar("velocityOverLifetime.enabled", value); }
            public MinMaxCurve x { get => m_ps.Ler("velocityOverLifetime.x", new MinMaxCurve(0f)); set => m_ps.Gravar("velocityOverLifetime.x", value); }
            public MinMaxCurve y { get => m_ps.Ler("velocityOverLifetime.y", new MinMaxCurve(0f)); set => m_ps.Gravar("velocityOverLifetime.y", value); }
            public MinMaxCurve z { get => m_ps.Ler("velocityOverLifetime.z", new MinMaxCurve(0f)); set => m_ps.Gravar("velocityOverLifetime.z", value); }
            public ParticleSystemSimulationSpace space { get => m_ps.Ler("velocityOverLifetime.space", ParticleSystemSimulationSpace.Local); set => m_ps.Gravar("velocityOverLifetime.space", value); }
            public MinMaxCurve orbitalX { get => m_ps.Ler("velocityOverLifetime.orbitalX", new MinMaxCurve(0f)); set => m_ps.Gravar("velocityOverLifetime.orbitalX", value); }
            public MinMaxCurve orbitalY { get => m_ps.Ler("velocityOverLifetime.orbitalY", new MinMaxCurve(0f)); set => m_ps.Gravar("velocityOverLifetime.orbitalY", value); }
            public MinMaxCurve orbitalZ { get => m_ps.Ler("velocityOverLifetime.orbitalZ", new MinMaxCurve(0f)); set => m_ps.Gravar("velocityOverLifetime.orbitalZ", value); }
            public MinMaxCurve radial { get => m_ps.Ler("velocityOverLifetime.radial", new MinMaxCurve(0f)); set => m_ps.Gravar("velocityOverLifetime.radial", value); }
            public MinMaxCurve speedModifier { get => m_ps.Ler("velocityOverLifetime.speedModifier", new MinMaxCurve(1f)); set => m_ps.Gravar("velocityOverLifetime.speedModifier", value); }
        }

        public VelocityOverLifetimeModule velocityOverLifetime => new(this);

        public partial struct NoiseModule
        {
            internal ParticleSystem m_ps;
            internal NoiseModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("noise.enabled", false); set => m_ps.Gravar("noise.enabled", value); }
            public MinMaxCurve strength { get => m_ps.Ler("noise.strength", new MinMaxCurve(1f)); set => m_ps.Gravar("noise.strength", value); }
            public float strengthMultiplier { get => m_ps.Ler("noise.strengthMultiplier", 1f); set => m_ps.Gravar("noise.strengthMultiplier", value); }
            public float frequency { get => m_ps.Ler("noise.frequency", 0.5f); set => m_ps.Gravar("noise.frequency", value); }
            public MinMaxCurve scrollSpeed { get => m_ps.Ler("noise.scrollSpeed", new MinMaxCurve(0f)); set => m_ps.Gravar("noise.scrollSpeed", value); }
            public float scrollSpeedMultiplier { get => m_ps.Ler("noise.scrollSpeedMultiplier", 1f); set => m_ps.Gravar("noise.scrollSpeedMultiplier", value); }
            public bool damping { get => m_ps.Ler("noise.damping", true); set => m_ps.Gravar("noise.damping", value); }
            public int octaveCount { get => m_ps.Ler("noise.octaveCount", 1); set => m_ps.Gravar("noise.octaveCount", value); }
            public ParticleSystemNoiseQuality quality { get => m_ps.Ler("noise.quality", ParticleSystemNoiseQuality.High); set => m_ps.Gravar("noise.quality", value); }
            public MinMaxCurve positionAmount { get => m_ps.Ler("noise.positionAmount", new MinMaxCurve(1f)); set => m_ps.Gravar("noise.positionAmount", value); }
            public MinMaxCurve rotationAmount { get => m_ps.Ler("noise.rotationAmount", new MinMaxCurve(0f)); set => m_ps.Gravar("noise.rotationAmount", value); }
            public MinMaxCurve sizeAmount { get => m_ps.Ler("noise.sizeAmount", new MinMaxCurve(0f)); set => m_ps.Gravar("noise.sizeAmount", value); }
            public bool separateAxes { get => m_ps.Ler("noise.separateAxes", false); set => m_ps.Gravar("noise.separateAxes", value); }
        }

        public NoiseModule noise => new(this);

        public partial struct TrailModule
        {
            internal ParticleSystem m_ps;
            internal TrailModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("trails.enabled", false); set => m_ps.Gravar("trails.enabled", value); }
            public float ratio { get => m_ps.Ler("trails.ratio", 1f); set => m_ps.Gravar("trails.ratio", value); }
            public MinMaxCurve lifetime { get => m_ps.Ler("trails.lifetime", new MinMaxCurve(1f)); set => m_ps.Gravar("trails.lifetime", value); }
            public float minVertexDistance { get => m_ps.Ler("trails.minVertexDistance", 0.2f); set => m_ps.Gravar("trails.minVertexDistance", value); }
            public bool worldSpace { get => m_ps.Ler("trails.worldSpace", false); set => m_ps.Gravar("trails.worldSpace", value); }
            public bool dieWithParticles { get => m_ps.Ler("trails.dieWithParticles", true); set => m_ps.Gravar("trails.dieWithParticles", value); }
            public bool inheritParticleColor { get => m_ps.Ler("trails.inheritParticleColor", true); set => m_ps.Gravar("trails.inheritParticleColor", value); }
            public MinMaxGradient colorOverLifetime { get => m_ps.Ler("trails.colorOverLifetime", new MinMaxGradient(Color.white)); set => m_ps.Gravar("trails.colorOverLifetime", value); }
            public MinMaxCurve widthOverTrail { get => m_ps.Ler("trails.widthOverTrail", new MinMaxCurve(1f)); set => m_ps.Gravar("trails.widthOverTrail", value); }
            public MinMaxGradient colorOverTrail { get => m_ps.Ler("trails.colorOverTrail", new MinMaxGradient(Color.white)); set => m_ps.Gravar("trails.colorOverTrail", value); }
        }

        public TrailModule trails => new(this);

        public partial struct LimitVelocityOverLifetimeModule
        {
            internal ParticleSystem m_ps;
            internal LimitVelocityOverLifetimeModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("limitVelocityOverLifetime.enabled", false); set => m_ps.Gravar("limitVelocityOverLifetime.enabled", value); }
            public MinMaxCurve limit { get => m_ps.Ler("limitVelocityOverLifetime.limit", new MinMaxCurve(1f)); set => m_ps.Gravar("limitVelocityOverLifetime.limit", value); }
            public float dampen { get => m_ps.Ler("limitVelocityOverLifetime.dampen", 0f); set => m_ps.Gravar("limitVelocityOverLifetime.dampen", value); }
            public MinMaxCurve drag { get => m_ps.Ler("limitVelocityOverLifetime.drag", new MinMaxCurve(0f)); set => m_ps.Gravar("limitVelocityOverLifetime.drag", value); }
        }

        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new(this);

        public partial struct CustomDataModule
        {
            internal ParticleSystem m_ps;
            internal CustomDataModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.Ler("customData.enabled", false); set => m_ps.Gravar("customData.enabled", value); }
            public void SetMode(ParticleSystemCustomData stream, ParticleSystemCustomDataMode mode) => m_ps.Gravar("customData.mode." + stream, mode);
            public ParticleSystemCustomDataMode GetMode(ParticleSystemCustomData stream) => m_ps.Ler("customData.mode." + stream, ParticleSystemCustomDataMode.Disabled);
            public void SetColor(ParticleSystemCustomData stream, MinMaxGradient gradient) => m_ps.Gravar("customData.color." + stream, gradient);
            public MinMaxGradient GetColor(ParticleSystemCustomData stream) => m_ps.Ler("customData.color." + stream, new MinMaxGradient(Color.white));
            public void SetVectorComponentCount(ParticleSystemCustomData stream, int count) => m_ps.Gravar("customData.count." + stream, count);
            public int GetVectorComponentCount(ParticleSystemCustomData stream) => m_ps.Ler("customData.count." + stream, 0);
            public void SetVector(ParticleSystemCustomData stream, int component, MinMaxCurve curve) => m_ps.Gravar("customData.vector." + stream + "." + component, curve);
            public MinMaxCurve GetVector(ParticleSystemCustomData stream, int component) => m_ps.Ler("customData.vector." + stream + "." + component, new MinMaxCurve(0f));
        }

        public CustomDataModule customData => new(this);

        public bool isPlaying => m_tocando && !m_pausado;
        public bool isEmitting => m_tocando && m_emitindo && !m_pausado;
        public bool isStopped => !m_tocando;
        public bool isPaused => m_pausado;
        public int particleCount => m_particulas.Count;
        public float time { get; set; }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;
        public bool proceduralSimulationSupported => true;
        public float totalTime => time;

        private IEnumerable<ParticleSystem> Sistemas(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Sistemas(withChildren)) { p.m_tocando = true; p.m_emitindo = true; p.m_pausado = false; }
        }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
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
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (ParticleSystem p in Sistemas(withChildren)) p.m_pausado = true; }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (ParticleSystem p in Sistemas(withChildren)) p.m_particulas.Clear(); }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren)
        {
            foreach (ParticleSystem p in Sistemas(withChildren))
                if (p.m_tocando || p.m_particulas.Count > 0) return true;
            return false;
        }
        public void Simulate(float t) => Simulate(t, true, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (ParticleSystem p in Sistemas(withChildren)) { p.time = restart ? t : p.time + t; p.m_pausado = true; }
        }

        public void Emit(int count)
        {
            MainModule m = main;
            for (int i = 0; i < count; i++)
                m_particulas.Add(new Particle
                {
                    position = m.simulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero,
                    startLifetime = m.startLifetime.Evaluate(0f, Random.value),
                    remainingLifetime = m.startLifetime.Evaluate(0f, Random.value),
                    startSize = m.startSize.Evaluate(0f, Random.value),
                    startColor = m.startColor.Evaluate(0f, Random.value),
                });
        }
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
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, m_particulas.Count);
            m_particulas.CopyTo(0, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size)
        {
            m_particulas.Clear();
            for (int i = 0; i < Math.Min(size, particles.Length); i++) m_particulas.Add(particles[i]);
        }
        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);
    }

    public partial class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
        public ParticleSystemSortMode sortMode { get; set; }
        public float sortingFudge { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float velocityScale { get; set; }
        public float cameraVelocityScale { get; set; }
        public float normalDirection { get; set; } = 1f;
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public Vector3 pivot { get; set; }
        public Vector3 flip { get; set; }
        public Mesh mesh { get; set; }
        public Material trailMaterial { get; set; }
        public bool enableGPUInstancing { get; set; } = true;
        public bool allowRoll { get; set; } = true;
    }
}
