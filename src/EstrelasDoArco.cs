/*
 * Builds twinkling star effects on a weapon model's "attach" transform, and identifies their
 * renderers by name. Adicionar generates a star texture, makes two materials from it, and then
 * creates three particle systems for each entry in Pontos: a slow glow, star flashes and small
 * sparks. Each system runs with no velocity in local space, so it stays at its point on the model.
 * Flashes and sparks fire single-particle bursts at fixed times in a 3 s loop. If Unity keeps
 * fewer bursts than requested, those systems fall back to a steady rate, and a one-time warning is
 * logged.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Talentos
{
    internal static class EstrelasDoArco
    {
        /// <summary>
        /// Every object and material made here gets a name that starts with this prefix, and
        /// EhEstrela matches renderers on it.
        /// </summary>
        internal const string Prefixo = "evlalin_estrela";

        /// <summary>
        /// Length in seconds of the flash and spark loop. Burst times in Pontos fall inside it, and
        /// it is the divisor for the fallback emission rate.
        /// </summary>
        private const float Ciclo = 3f;

        /// <summary>
        /// The points on the model that get stars. Posicao is local to "attach". Estrela scales
        /// flash and spark sizes, and Brilho is the glow size. Lampejos and Faiscas are burst times
        /// within the Ciclo loop.
        /// </summary>
        private static readonly Ponto[] Pontos =
        {
            new() { Nome = "topo", Posicao = new Vector3(-0.382f, -0.17f, 0.798f), Estrela = 0.27f, Brilho = 0.17f,
                Lampejos = new[] { 0.05f, 0.56f, 1.12f, 1.54f, 1.77f, 2.46f, 2.79f },
                Faiscas = new[] { 0.23f, 0.38f, 0.87f, 1.22f, 1.42f, 1.84f, 2.00f, 2.51f, 2.86f } },
            new() { Nome = "base", Posicao = new Vector3(-0.05f, 0.12f, -0.937f), Estrela = 0.27f, Brilho = 0.17f,
                Lampejos = new[] { 0.02f, 0.53f, 1.04f, 1.50f, 2.05f, 2.43f, 2.65f },
                Faiscas = new[] { 0.14f, 0.52f, 0.87f, 1.19f, 1.57f, 1.68f, 2.12f, 2.34f, 2.77f } },
            new() { Nome = "punho", Posicao = new Vector3(0.044f, -0.024f, -0.024f), Estrela = 0.34f, Brilho = 0.22f,
                Lampejos = new[] { 0.04f, 0.51f, 0.93f, 1.29f, 2.02f, 2.34f, 2.87f },
                Faiscas = new[] { 0.22f, 0.42f, 0.71f, 1.13f, 1.46f, 1.69f, 2.07f, 2.40f, 2.71f } },
        };

        /// <summary>
        /// Alpha keys as (time, alpha) pairs: fully clear at birth, full at 0.12 of the lifetime,
        /// down to 0.85 at 0.55, then clear again at death.
        /// </summary>
        private static readonly float[] AcendeEApaga = { 0f, 0f, 0.12f, 1f, 0.55f, 0.85f, 1f, 0f };

        /// <summary>
        /// Shared by every system, so the burst fallback warning is logged at most once per
        /// session.
        /// </summary>
        private static bool avisouSurtos;

        /// <summary>
        /// Sistema names its GameObjects "evlalin_estrela_…", so their particle renderers pass this
        /// check.
        /// </summary>
        internal static bool EhEstrela(Renderer renderer)
        {
            return renderer.name.StartsWith(Prefixo, StringComparison.Ordinal);
        }

        /// <summary>
        /// Needs a child named "attach". Without one it logs a warning and adds nothing. Each call
        /// creates a new texture and new materials.
        /// </summary>
        internal static void Adicionar(GameObject prefab)
        {
            Transform attach = prefab.transform.Find("attach");
            if (attach == null)
            {
                Plugin.Log.LogWarning("Estrelas do arco: o modelo não tem attach; o arco fica sem estrelas.");
                return;
            }

            // Called before the PecasVisuais material helpers below are used.
            PecasVisuais.Preparar();
            Material estrelaMat = PecasVisuais.Material(CriarEstrela(128),
                PecasVisuais.Acesa(Color.white, 1.8f));
            Material brilhoMat = PecasVisuais.Material(PecasVisuais.Ponto, Color.white);
            estrelaMat.name = Prefixo;
            brilhoMat.name = Prefixo + "_brilho";
            // The glow takes the lower transparent queue so it draws first and the star draws over
            // it.
            brilhoMat.renderQueue = 3001;
            estrelaMat.renderQueue = 3002;

            foreach (Ponto ponto in Pontos)
            {
                Brilho(attach, ponto, brilhoMat);
                Lampejos(attach, ponto, estrelaMat);
                Faiscas(attach, ponto, estrelaMat);
            }
        }

        /// <summary>
        /// One large soft glow per point. A single burst at time 0 restarts each 1.5 s loop, and
        /// lifetime is 1.6 s, so one glow fades in while the last fades out. maxParticles 2 leaves
        /// room for both.
        /// </summary>
        private static void Brilho(Transform attach, Ponto ponto, Material material)
        {
            ParticleSystem sistema = Sistema("brilho_" + ponto.Nome, attach, ponto.Posicao, material, 2, 1.5f);
            var main = sistema.main;
            main.startLifetime = 1.6f;
            main.startSize = ponto.Brilho;
            main.startColor = new Color(1f, 0.70f, 0.22f, 0.6f);
            var emission = sistema.emission;
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, 1) });
            // The size eases from 0.92 up to 1.04 at mid-life and back, so the glow pulses gently.
            // Alpha peaks at mid-life and tapers at both ends.
            Tamanho(sistema, 0f, 0.92f, 0.50f, 1.04f, 1f, 0.92f);
            Esmaecer(sistema,
                0f, 0f, 0.03125f, 0.465f, 0.0625f, 0.8f, 0.5f, 1f, 0.9375f, 0.8f, 0.96875f, 0.465f, 1f, 0f);
        }

        /// <summary>
        /// Large star flashes. Each one is turned up to ±6° at birth and spins up to ±12°/s while
        /// it lives. Its size grows fast to full by 0.28 of its life, then shrinks to 0.3.
        /// </summary>
        private static void Lampejos(Transform attach, Ponto ponto, Material material)
        {
            ParticleSystem sistema = Sistema("lampejo_" + ponto.Nome, attach, ponto.Posicao, material, 6, 3f);
            var main = sistema.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.1f);
            main.startSize = new ParticleSystem.MinMaxCurve(ponto.Estrela * 0.82f, ponto.Estrela * 1.12f);
            main.startRotation = new ParticleSystem.MinMaxCurve(-6.0f * Mathf.Deg2Rad, 6.0f * Mathf.Deg2Rad);
            Agendar(sistema, ponto.Lampejos);
            var rotation = sistema.rotationOverLifetime;
            rotation.enabled = true;
            rotation.z = new ParticleSystem.MinMaxCurve(-12f * Mathf.Deg2Rad, 12f * Mathf.Deg2Rad);
            Tamanho(sistema, 0f, 0.15f, 0.28f, 1f, 1f, 0.3f);
            Esmaecer(sistema, AcendeEApaga);
        }

        /// <summary>
        /// Small sparks spread around the point rather than on it.
        /// </summary>
        private static void Faiscas(Transform attach, Ponto ponto, Material material)
        {
            ParticleSystem sistema = Sistema("faisca_" + ponto.Nome, attach, ponto.Posicao, material, 6, 3f);
            var main = sistema.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.30f, 0.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(ponto.Estrela * 0.22f, ponto.Estrela * 0.34f);
            main.startRotation = new ParticleSystem.MinMaxCurve(-0.15f, 0.15f);
            Agendar(sistema, ponto.Faiscas);
            var shape = sistema.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 0.13f;
            // A radiusThickness of 0.54 emits only from the outer 54% of the sphere. With radius
            // 0.13 that means between about 0.06 and 0.13 from the centre.
            shape.radiusThickness = 0.54f;
            Tamanho(sistema, 0f, 0.20f, 0.35f, 1f, 1f, 0f);
            Esmaecer(sistema, AcendeEApaga);
        }

        /// <summary>
        /// Creates the child object and a particle system with shared defaults. The system is
        /// stopped and cleared first because Unity refuses to change duration while a system plays.
        /// Prewarm and looping make it look mid-cycle as soon as it appears.
        /// </summary>
        private static ParticleSystem Sistema(string nome, Transform attach, Vector3 posicao, Material material,
            int maximo, float duracao)
        {
            var go = new GameObject("evlalin_estrela_" + nome);
            go.transform.SetParent(attach, false);
            go.transform.localPosition = posicao;
            var sistema = go.AddComponent<ParticleSystem>();
            sistema.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = sistema.main;
            main.duration = duracao;
            main.loop = true;
            main.prewarm = true;
            main.playOnAwake = true;
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            // Hierarchy scaling lets the particles follow the scale of the model they are attached
            // to.
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            main.startSpeed = 0f;
            main.startColor = Color.white;
            main.maxParticles = maximo;

            var shape = sistema.shape;
            shape.enabled = false;

            var renderer = go.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = material;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.minParticleSize = 0f;
            renderer.maxParticleSize = 2f;
            return sistema;
        }

        /// <summary>
        /// Turns each time into a one-particle burst. When Unity keeps every burst, rateOverTime is
        /// zeroed so that only the bursts emit. Otherwise the bursts are cleared and the same
        /// average count is spread evenly: 7 times / 3 s ≈ 2.33 particles per second.
        /// </summary>
        private static void Agendar(ParticleSystem sistema, float[] tempos)
        {
            var bursts = new ParticleSystem.Burst[tempos.Length];
            for (int i = 0; i < tempos.Length; i++)
            {
                bursts[i] = new ParticleSystem.Burst(tempos[i], 1);
            }
            var emission = sistema.emission;
            emission.SetBursts(bursts);
            if (emission.burstCount == bursts.Length)
            {
                emission.rateOverTime = 0f;
                return;
            }

            if (!avisouSurtos)
            {
                avisouSurtos = true;
                Plugin.Log.LogWarning($"Estrelas do arco: o Unity guardou {emission.burstCount} de {bursts.Length} "
                    + "surtos; as estrelas piscam em ritmo fixo.");
            }
            emission.SetBursts(new ParticleSystem.Burst[0]);
            emission.rateOverTime = tempos.Length / Ciclo;
        }

        /// <summary>
        /// Takes (time, value) pairs with flat tangents. With an odd-length argument the last value
        /// is ignored.
        /// </summary>
        private static void Tamanho(ParticleSystem sistema, params float[] tempoEValor)
        {
            var curva = new Keyframe[tempoEValor.Length / 2];
            for (int i = 0; i < curva.Length; i++)
            {
                curva[i] = new Keyframe(tempoEValor[2 * i], tempoEValor[2 * i + 1], 0f, 0f);
            }
            var tamanho = sistema.sizeOverLifetime;
            tamanho.enabled = true;
            tamanho.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(curva));
        }

        private static void Esmaecer(ParticleSystem sistema, params float[] tempoEAlfa)
        {
            var alfas = new GradientAlphaKey[tempoEAlfa.Length / 2];
            for (int i = 0; i < alfas.Length; i++)
            {
                // GradientAlphaKey takes alpha before time, so the pair order here is swapped on
                // purpose.
                alfas[i] = new GradientAlphaKey(tempoEAlfa[2 * i + 1], tempoEAlfa[2 * i]);
            }
            var cor = new Gradient();
            // The colour stays white, so only alpha changes over a particle's lifetime.
            cor.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }, alfas);
            var transparencia = sistema.colorOverLifetime;
            transparencia.enabled = true;
            transparencia.color = new ParticleSystem.MinMaxGradient(cor);
        }

        /// <summary>
        /// Draws a tam×tam star procedurally. Coordinates are measured from pixel centres and run
        /// from -1 to 1; with tam 128, meio is 64 and pixel x = 0 gives dx ≈ -0.992.
        /// </summary>
        private static Texture2D CriarEstrela(int tam)
        {
            Color miolo = new Color(1f, 0.98f, 0.90f);
            Color feixeQuente = new Color(1f, 0.82f, 0.4f);
            Color feixeFrio = new Color(1f, 0.58f, 0.12f);
            var pixels = new Color32[tam * tam];
            float meio = tam / 2f;
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float dx = (x + 0.5f - meio) / meio;
                    float dy = (y + 0.5f - meio) / meio;
                    float raio = Mathf.Sqrt(dx * dx + dy * dy);
                    // These rotate the axes by 45°, so the diagonal beams can reuse Feixe.
                    float d1 = (dx + dy) * 0.70710677f;
                    float d2 = (dx - dy) * 0.70710677f;
                    // The vertical beam reaches 0.98 and the horizontal one 0.64. The two diagonal
                    // beams reach 0.34 at 32% strength. Taking the maximum keeps crossings from
                    // getting brighter.
                    float feixes = Mathf.Max(Mathf.Max(Feixe(dy, dx, 0.98f, 0.085f), Feixe(dx, dy, 0.64f, 0.0765f)),
                        0.32f * Mathf.Max(Feixe(d1, d2, 0.34f, 0.0595f), Feixe(d2, d1, 0.34f, 0.0595f)));
                    float nucleo = Mathf.Exp(-(raio / 0.085f) * (raio / 0.085f));
                    float halo = 0.34f * Mathf.Exp(-(raio / 0.30f) * (raio / 0.300f));
                    Color matiz = Color.Lerp(miolo, feixeQuente, Mathf.Clamp01(raio / 0.45f));
                    // A weighted colour mix: white core, beam tint shifting to warmer further out,
                    // and an orange halo. The 1e-6 keeps corner pixels, where all weights are
                    // zero, from dividing by zero.
                    Color cor = (miolo * nucleo + matiz * feixes + feixeFrio * halo) / (nucleo + feixes + halo + 1e-6f);
                    // The alpha combines the three layers so that any one at full strength makes
                    // the pixel opaque without going past 1.
                    cor.a = 1f - (1f - nucleo) * (1f - feixes) * (1f - halo);
                    pixels[y * tam + x] = cor;
                }
            }

            var textura = new Texture2D(tam, tam, TextureFormat.RGBA32, true);
            textura.wrapMode = TextureWrapMode.Clamp;
            textura.filterMode = FilterMode.Bilinear;
            textura.name = Prefixo;
            textura.SetPixels32(pixels);
            // Creates mipmaps and uploads them, so the star stays smooth when drawn small.
            textura.Apply(true);
            return textura;
        }

        // Perfil de um feixe: afina de um total no centro até quase nada na ponta.
        private static float Feixe(float aoLongo, float deLado, float comprimento, float largura)
        {
            // r is the distance along the beam as a share of its length. At r = 0.5 the width is
            // 0.6×largura and the brightness is 0.5^1.3 ≈ 0.41 before the cross falloff.
            float r = Mathf.Abs(aoLongo) / comprimento;
            if (r >= 1f)
            {
                return 0f;
            }
            float espessura = largura * (1f - 0.8f * r);
            return Mathf.Pow(1f - r, 1.3f) * Mathf.Exp(-(deLado / espessura) * (deLado / espessura));
        }

        private sealed class Ponto
        {
            internal string Nome;
            internal Vector3 Posicao;
            internal float Estrela;
            internal float Brilho;
            internal float[] Lampejos;
            internal float[] Faiscas;
        }
    }
}
