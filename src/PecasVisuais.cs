/*
 * Builds procedural textures that are pure white, with the shape held only in alpha. It also
 * offers small factories for the scene pieces that use them: sprite materials, unit quads, line
 * renderers, particle systems, point lights and copies of the game's own effects. Preparar fills
 * the texture fields, which stay null until it runs; any later call returns at once. A material
 * tints one of these textures with its colour, so a single texture serves every tint. Lines and
 * particles work in world coordinates, and particles appear only through Emitir because built-in
 * emission is switched off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// O que os modos desenham: texturas feitas à mão, quadros, linhas, faíscas, partículas e
    /// luzes. Ponto, fumaça, pena, raios, feixe, um disco e um desenho por runa.
    /// </summary>
    internal static class PecasVisuais
    {
        /// <summary>
        /// Null until Preparar runs; set before the other textures, so Preparar also uses it as its
        /// "already built" flag.
        /// </summary>
        internal static Texture2D Ponto;
        internal static Texture2D Fumaca;
        internal static Texture2D Pena;
        internal static Texture2D Raios;
        internal static Texture2D Feixe;
        internal static Texture2D Disco;
        /// <summary>
        /// One texture per entry of TracosDasRunas, at the same index.
        /// </summary>
        internal static Texture2D[] Runas;

        /// <summary>
        /// Looked up on the first Material call and reused by every later one.
        /// </summary>
        private static Shader shader;
        /// <summary>
        /// Names of effects already reported missing; HashSet.Add returns false for a repeat, so
        /// each name is logged only once while the process lives.
        /// </summary>
        private static readonly HashSet<string> Avisados = new HashSet<string>();

        internal static void Preparar()
        {
            // A second call finds Ponto already built and rebuilds nothing, so calling Preparar
            // before each use is cheap.
            if (Ponto != null)
            {
                return;
            }

            // Alpha falls off with distance from the centre, in steps given by the two arrays: 1
            // at the centre, 0.85 at 18% of the radius, 0.28 at 45%, 0 at the edge. For example, d
            // = 0.3 lies between 0.18 and 0.45 with t = 0.12 / 0.27 ≈ 0.44, giving 0.85 + (0.28 −
            // 0.85) × 0.44 ≈ 0.60.
            Ponto = Radial(64, new[] { 0f, 0.18f, 0.45f, 1f }, new[] { 1f, 0.85f, 0.28f, 0f });
            // Unlike Ponto, the disc peaks at 0.75 alpha, so even its centre stays partly
            // transparent.
            Disco = Radial(128, new[] { 0f, 0.35f, 1f }, new[] { 0.75f, 0.32f, 0f });
            Fumaca = CriarFumaca(128);
            Pena = CriarPena(128);
            Raios = CriarRaios(256);
            Feixe = CriarFeixe(64);

            // The array length follows the stroke table, so adding an entry there adds a rune here
            // with no other change.
            Runas = new Texture2D[TracosDasRunas.Length];
            for (int i = 0; i < Runas.Length; i++)
            {
                Runas[i] = CriarRuna(64, TracosDasRunas[i]);
            }
        }

        // -- materiais e quadros ---------------------------------------------------------------

        /// <summary>Um material de sprite com a textura e a cor dadas.</summary>
        internal static Material Material(Texture2D textura, Color cor)
        {
            if (shader == null)
            {
                // If "Sprites/Default" is not found, "UI/Default" is tried instead.
                shader = Shader.Find("Sprites/Default") ?? Shader.Find("UI/Default");
            }

            // Each call creates a new Material, so changing one object's colour does not affect
            // another.
            Material material = new Material(shader)
            {
                mainTexture = textura,
                color = cor
            };
            material.name = "evlalin_modo";

            return material;
        }

        /// <summary>Às vezes a cor do modo tem de ficar mais clara (para o fundo não a engolir).</summary>
        internal static Color Acesa(Color cor, float intensidade)
        {
            // Multiplies only RGB and keeps alpha, with no clamping: (0.4, 0.2, 0.1) with
            // intensidade 2 becomes (0.8, 0.4, 0.2). Values below 1 darken the colour instead.
            return new Color(cor.r * intensidade, cor.g * intensidade, cor.b * intensidade, cor.a);
        }

        internal static GameObject Objeto(string nome, Transform pai)
        {
            GameObject objeto = new GameObject("evlalin_" + nome);
            if (pai != null)
            {
                // worldPositionStays is false, so the new object keeps its zero local position and
                // identity rotation, and sits exactly on the parent's origin.
                objeto.transform.SetParent(pai, false);
            }

            return objeto;
        }

        /// <summary>Um quadrado de lado 1, sem sombra.</summary>
        internal static MeshRenderer Quadro(string nome, Transform pai, Material material)
        {
            GameObject objeto = Objeto(nome, pai);
            // Each call builds its own mesh: a 1×1 square centred on the origin in the local XY
            // plane, with UVs covering the whole texture.
            Mesh mesh = new Mesh { name = "evlalin_quadro" };
            mesh.vertices = new[]
            {
                new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
                new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f)
            };
            mesh.uv = new[]
            {
                new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f)
            };
            // White vertex colours leave the material colour as the only tint.
            mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            // Two triangles, (0, 2, 1) and (2, 3, 1), that share the diagonal from vertex 1 to
            // vertex 2.
            mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            mesh.RecalculateBounds();

            objeto.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer render = objeto.AddComponent<MeshRenderer>();
            render.sharedMaterial = material;
            render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            render.receiveShadows = false;

            return render;
        }

        internal static void Virar(Transform quadro, bool soEmPe = false)
        {
            // Without a main camera the quad keeps whatever rotation it has.
            Camera camera = Utils.GetMainCamera();
            if (camera == null)
            {
                return;
            }

            if (!soEmPe)
            {
                // Copies the camera rotation, so the quad lies parallel to the screen and tilts
                // with the camera's pitch.
                quadro.rotation = camera.transform.rotation;
                return;
            }

            // Upright mode turns only around the vertical axis. The camera-to-quad direction is
            // flattened to the horizontal plane, so the quad faces away from the camera and stays
            // standing.
            Vector3 direcao = quadro.position - camera.transform.position;
            direcao.y = 0f;
            // When the camera is almost straight above or below, the flattened direction is close
            // to zero (under 0.01 horizontal units). The last rotation is then kept, because
            // LookRotation has no usable direction to work from.
            if (direcao.sqrMagnitude > 0.0001f)
            {
                quadro.rotation = Quaternion.LookRotation(direcao.normalized, Vector3.up);
            }
        }

        // -- linhas, cordas e raios ------------------------------------------------------------

        internal static LineRenderer Linha(string nome, Transform pai, Material material, float largura, int pontos, bool fechada = true)
        {
            LineRenderer linha = Objeto(nome, pai).AddComponent<LineRenderer>();
            linha.sharedMaterial = material;
            // Positions are world coordinates, as written by Circulo and Raio, so moving the
            // parent does not move the points already set.
            linha.useWorldSpace = true;
            // With loop on, the renderer joins the last point back to the first, so a circle needs
            // no repeated closing point.
            linha.loop = fechada;
            linha.positionCount = pontos;
            linha.widthMultiplier = largura;
            linha.numCornerVertices = 2;
            linha.numCapVertices = 2;
            linha.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            linha.receiveShadows = false;

            return linha;
        }

        internal static void Circulo(LineRenderer linha, Vector3 centro, float raio)
        {
            // Spreads positionCount points evenly around a horizontal circle at centro's height.
            // With 4 points and raio 2, the angles are 0, π/2, π and 3π/2, giving offsets (2,0,0),
            // (0,0,2), (−2,0,0) and (0,0,−2).
            int pontos = linha.positionCount;
            for (int i = 0; i < pontos; i++)
            {
                float a = i * Mathf.PI * 2f / pontos;
                linha.SetPosition(i, centro + new Vector3(Mathf.Cos(a) * raio, 0f, Mathf.Sin(a) * raio));
            }
        }

        /// <summary>Traça uma faísca, com as guinadas e o tremor da sua semente.</summary>
        internal static void Raio(LineRenderer linha, Vector3 a, Vector3 b, int semente, float tremor)
        {
            int pontos = linha.positionCount;
            // A fixed seed gives the same jagged shape on every redraw. The random values are used
            // two per point, in order, so changing the point count changes the whole shape.
            System.Random rnd = new System.Random(semente);
            float comprimento = Vector3.Distance(a, b);
            // lado is the horizontal direction across the bolt. For a nearly vertical bolt the
            // cross product with up is almost zero, so world right is used instead.
            Vector3 lado = Vector3.Cross((b - a).normalized, Vector3.up);
            if (lado.sqrMagnitude < 0.01f)
            {
                lado = Vector3.right;
            }

            lado.Normalize();
            // cima is perpendicular to both the bolt and lado, giving the second axis of jitter.
            Vector3 cima = Vector3.Cross(lado, (b - a).normalized);

            for (int i = 0; i < pontos; i++)
            {
                float t = i / (float)(pontos - 1);
                // The offset grows as sin(tπ): nearly zero at both ends, so the bolt starts at a
                // and finishes at b, and largest at the middle. For comprimento 4 and tremor 0.1,
                // the middle point has fator 0.4. It then moves up to ±0.2 sideways and ±0.12
                // along cima.
                float fator = Mathf.Sin(t * Mathf.PI) * tremor * comprimento;
                Vector3 desvio = lado * ((float)rnd.NextDouble() - 0.5f) * fator + cima * ((float)rnd.NextDouble() - 0.5f) * fator * 0.6f;
                linha.SetPosition(i, Vector3.Lerp(a, b, t) + desvio);
            }
        }

        // -- partículas ------------------------------------------------------------------------

        internal static ParticleSystem Particulas(string nome, Transform pai, Material material, int maximo, float gravidade = 0f, float giro = 0f, bool crescer = true)
        {
            GameObject objeto = Objeto(nome, pai);
            ParticleSystem sistema = objeto.AddComponent<ParticleSystem>();
            // The new system is stopped and emptied before its modules are set up, and started
            // again with Play at the end.
            sistema.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = sistema.main;
            main.loop = true;
            main.playOnAwake = false;
            // World simulation keeps particles where they were emitted when the parent moves.
            // startSpeed and startLifetime are only defaults, because Emitir sets both per
            // particle.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = maximo;
            main.startSpeed = 0f;
            main.startLifetime = 1f;
            main.gravityModifier = gravidade;

            ParticleSystem.EmissionModule emission = sistema.emission;
            // With emission and shape off, the system never spawns particles by itself; every
            // particle comes from an Emitir call.
            emission.enabled = false;

            ParticleSystem.ShapeModule shape = sistema.shape;
            shape.enabled = false;

            ParticleSystem.ColorOverLifetimeModule cor = sistema.colorOverLifetime;
            cor.enabled = true;
            // The colour keys are white, so each particle keeps its start colour, and only alpha
            // is animated. Alpha fades in to full by 15% of life, drops to 0.8 at 60%, and reaches
            // 0 at the end.
            Gradient gradiente = new Gradient();
            gradiente.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(0.8f, 0.6f), new GradientAlphaKey(0f, 1f) });
            cor.color = new ParticleSystem.MinMaxGradient(gradiente);

            if (crescer)
            {
                ParticleSystem.SizeOverLifetimeModule tamanho = sistema.sizeOverLifetime;
                tamanho.enabled = true;
                // Size is scaled from 0.7 to 1.6 over a particle's life. A particle emitted with
                // size 0.5 starts at 0.35 and ends at 0.8.
                tamanho.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(new Keyframe(0f, 0.7f), new Keyframe(1f, 1.6f)));
            }

            // Noise is enabled only for a non-zero giro, and giro becomes its strength. Frequency
            // and scroll speed are fixed.
            if (giro != 0f)
            {
                ParticleSystem.NoiseModule noise = sistema.noise;
                noise.enabled = true;
                noise.strength = giro;
                noise.frequency = 0.6f;
                noise.scrollSpeed = 0.4f;
            }

            // Unity adds this renderer together with the ParticleSystem, so GetComponent finds it
            // without adding one.
            ParticleSystemRenderer render = objeto.GetComponent<ParticleSystemRenderer>();
            render.sharedMaterial = material;
            render.renderMode = ParticleSystemRenderMode.Billboard;
            render.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            render.receiveShadows = false;
            render.minParticleSize = 0f;
            // Unity measures these limits relative to the viewport, so a particle can cover up to
            // twice the screen size but no more.
            render.maxParticleSize = 2f;

            // The system plays with emission off; playing only lets it simulate and draw the
            // particles that Emitir adds.
            sistema.Play();
            return sistema;
        }

        internal static void Emitir(ParticleSystem sistema, Vector3 posicao, Vector3 velocidade, float vida, float tamanho, Color cor, float rotacao = 0f, float giro = 0f)
        {
            // applyShapeToPosition is off, so posicao is used exactly as given. A particle appears
            // at that point with its own velocity, life, size, colour and spin.
            ParticleSystem.EmitParams parametros = new ParticleSystem.EmitParams
            {
                position = posicao,
                velocity = velocidade,
                startLifetime = vida,
                startSize = tamanho,
                startColor = cor,
                rotation = rotacao,
                angularVelocity = giro,
                applyShapeToPosition = false
            };

            // Exactly one particle per call; several particles need several calls.
            sistema.Emit(parametros, 1);
        }

        // -- luzes -----------------------------------------------------------------------------

        internal static Light Luz(string nome, Transform pai, Color cor, float alcance)
        {
            Light luz = Objeto(nome, pai).AddComponent<Light>();
            luz.type = LightType.Point;
            luz.color = cor;
            luz.range = alcance;
            // The light starts at zero intensity, so it gives no light until the caller raises it.
            // It never casts shadows.
            luz.intensity = 0f;
            luz.shadows = LightShadows.None;
            return luz;
        }

        // -- efeito do jogo --------------------------------------------------------------------

        /// <summary>
        /// Solta um efeito que o jogo já tem, sem rede, pintado se vier uma cor e destruído
        /// depois de 8 segundos. Se o efeito não existir, avisa uma vez e segue sem ele.
        /// </summary>
        internal static GameObject EfeitoDoJogo(string nome, Vector3 posicao, Color? cor = null, float escala = 1f)
        {
            // Without the game's scene instance there is nothing to copy, so callers must accept
            // null.
            if (ZNetScene.instance == null)
            {
                return null;
            }

            GameObject prefab = ZNetScene.instance.GetPrefab(nome);
            if (prefab == null)
            {
                // A missing effect is logged only on its first request; later requests return null
                // silently.
                if (Avisados.Add(nome))
                {
                    Plugin.Log.LogWarning("Animação dos modos: efeito '" + nome + "' não existe neste jogo; seguindo sem ele.");
                }

                return null;
            }

            // The flag stays set only while Instantiate runs, so the copy's network view does not
            // initialise. The finally block clears it even if Instantiate throws, so later spawns
            // are not affected.
            ZNetView.m_forceDisableInit = true;
            GameObject efeito;
            try
            {
                efeito = UnityEngine.Object.Instantiate(prefab, posicao, Quaternion.identity);
            }
            finally
            {
                ZNetView.m_forceDisableInit = false;
            }

            // Tinting happens only when a colour is given. The MateriaisPintados component is
            // added after Pintar and handed the same effect.
            if (cor.HasValue)
            {
                VisualEspectral.Pintar(efeito, cor.Value);
                efeito.AddComponent<MateriaisPintados>().Guardar(efeito);
            }

            if (escala != 1f)
            {
                // Multiplies the prefab's own scale: escala 1.5 on a scale of 2 gives 3. A value
                // of exactly 1 skips the change.
                efeito.transform.localScale *= escala;
            }

            // Every copy is destroyed 8 seconds after it spawns, whatever its own duration.
            UnityEngine.Object.Destroy(efeito, 8f);
            return efeito;
        }

        // -- desenho das texturas --------------------------------------------------------------

        private static Texture2D Nova(int largura, int altura)
        {
            // RGBA32 with mipmaps. Clamp wrap stops bilinear filtering from bleeding one edge into
            // the opposite one.
            Texture2D textura = new Texture2D(largura, altura, TextureFormat.RGBA32, true);
            textura.wrapMode = TextureWrapMode.Clamp;
            textura.filterMode = FilterMode.Bilinear;
            textura.name = "evlalin_modo";
            return textura;
        }

        private static Texture2D Gravar(Texture2D textura, float[] alfa)
        {
            // Every pixel is white, and only alpha varies. The array is read row by row (index y ×
            // width + x), from the bottom row up. Values are clamped to 0–1 and truncated to a
            // byte, so 0.5 becomes 127.
            Color32[] pixels = new Color32[alfa.Length];
            for (int i = 0; i < alfa.Length; i++)
            {
                pixels[i] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(alfa[i]) * 255f));
            }

            textura.SetPixels32(pixels);
            // Apply(true) uploads the pixels and rebuilds the mipmaps from them.
            textura.Apply(true);
            return textura;
        }

        private static Texture2D Radial(int tam, float[] posicoes, float[] valores)
        {
            // d is each pixel centre's distance from the texture centre, divided by half the size.
            // It reaches 1 at the middle of each edge and about 1.41 at the corners, which take
            // the last value.
            float[] a = new float[tam * tam];
            float centro = tam / 2f;
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float dx = x + 0.5f - centro;
                    float dy = y + 0.5f - centro;
                    float d = Mathf.Sqrt(dx * dx + dy * dy) / centro;
                    a[y * tam + x] = Interpolar(d, posicoes, valores);
                }
            }

            return Gravar(Nova(tam, tam), a);
        }

        /// <summary>
        /// Piecewise linear lookup; posicoes must rise and match valores in length. Below the first
        /// position it returns the first value, and beyond the last it returns the last value.
        /// </summary>
        private static float Interpolar(float d, float[] posicoes, float[] valores)
        {
            if (d <= posicoes[0])
            {
                return valores[0];
            }

            for (int i = 1; i < posicoes.Length; i++)
            {
                if (d <= posicoes[i])
                {
                    return Mathf.Lerp(valores[i - 1], valores[i], (d - posicoes[i - 1]) / (posicoes[i] - posicoes[i - 1]));
                }
            }

            return valores[valores.Length - 1];
        }

        private static Texture2D CriarFumaca(int tam)
        {
            float[] a = new float[tam * tam];
            // Seed 7 makes the smoke identical on every run. Twenty-six round blobs overlap, and
            // their alphas add up, with Gravar clamping the sum to 1.
            System.Random rnd = new System.Random(7);
            for (int n = 0; n < 26; n++)
            {
                // Centres fall within ±21% of the size from the middle. Radii range from 12% to
                // 32% of the size, which for tam 128 is 15.4 to 41 px.
                float cx = tam / 2f + ((float)rnd.NextDouble() - 0.5f) * tam * 0.42f;
                float cy = tam / 2f + ((float)rnd.NextDouble() - 0.5f) * tam * 0.42f;
                float raio = tam * (0.12f + (float)rnd.NextDouble() * 0.2f);
                for (int y = 0; y < tam; y++)
                {
                    for (int x = 0; x < tam; x++)
                    {
                        float d = Mathf.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)) / raio;
                        if (d < 1f)
                        {
                            // Each blob adds 0.22 at its centre, falling linearly to 0 at its
                            // radius.
                            a[y * tam + x] += 0.22f * (1f - d);
                        }
                    }
                }
            }

            return Gravar(Nova(tam, tam), a);
        }

        private static Texture2D CriarPena(int tam)
        {
            float[] a = new float[tam * tam];
            float centro = tam / 2f;
            // The feather's axis is turned by −0.5 rad (about −29°). rx runs along the feather and
            // ry across it.
            float angulo = -0.5f;
            float cos = Mathf.Cos(angulo);
            float sen = Mathf.Sin(angulo);
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float px = (x + 0.5f - centro) / centro;
                    float py = (y + 0.5f - centro) / centro;
                    float rx = px * cos - py * sen;
                    float ry = px * sen + py * cos;
                    // longo is ±1 at 90% of half the size along the axis. Pixels beyond that stay
                    // transparent.
                    float longo = rx / 0.9f;
                    if (longo < -1f || longo > 1f)
                    {
                        continue;
                    }

                    // The vane's half-width is 0.2 × (1 − longo²)^0.7, narrowed to 80% on the
                    // negative-ry side. Multiplying by 30 before clamping makes the edge fade over
                    // about 1/30 of a unit.
                    float haste = Mathf.Clamp01((0.2f * Mathf.Pow(1f - longo * longo, 0.7f) * (ry > 0f ? 1f : 0.8f) - Mathf.Abs(ry)) * 30f);
                    // A ripple between 0.5 and 1 along rx and |ry| draws the barbs as stripes.
                    float barbas = 0.75f + 0.25f * Mathf.Sin(rx * 26f + Mathf.Abs(ry) * 14f);
                    // The shaft is a thin line about 1/60 wide along ry = 0, fading toward both
                    // tips.
                    float fiapo = Mathf.Clamp01(1f - Mathf.Abs(ry) * 60f) * (1f - Mathf.Abs(longo));
                    // The vane brightness factor runs from 0.95 at longo = −1 to 0.55 at longo =
                    // 1, so one end is brighter. Max keeps the shaft visible over the vane.
                    a[y * tam + x] = Mathf.Max(haste * barbas * (0.55f + 0.4f * (1f - longo) * 0.5f), fiapo);
                }
            }

            return Gravar(Nova(tam, tam), a);
        }

        private static Texture2D CriarRaios(int tam)
        {
            float[] a = new float[tam * tam];
            float centro = tam / 2f;
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float dx = x + 0.5f - centro;
                    float dy = y + 0.5f - centro;
                    float r = Mathf.Sqrt(dx * dx + dy * dy) / centro;
                    float angulo = Mathf.Atan2(dy, dx);
                    // Gaussian core: 0.61 at r = 0.1 and 0.14 at r = 0.2.
                    float valor = Mathf.Exp(-r * r / 0.02f);
                    const int pontas = 18;
                    for (int i = 0; i < pontas; i++)
                    {
                        // Eighteen spikes. The offset (i % 3) × 0.04 rad breaks the even spacing,
                        // and every third spike reaches full length while the rest stop at 0.8.
                        float beta = i * Mathf.PI * 2f / pontas + (i % 3) * 0.04f;
                        float comp = i % 3 == 0 ? 1f : 0.8f;
                        // Odd spikes are narrower (0.05 rad against 0.09), and every spike tapers
                        // to zero width at its tip.
                        float larg = (i % 2 == 1 ? 0.05f : 0.09f) * (1f - r / comp);
                        // DeltaAngle wraps the difference across ±180°, so spikes near the −x axis
                        // are measured correctly.
                        float delta = Mathf.Abs(Mathf.DeltaAngle(angulo * Mathf.Rad2Deg, beta * Mathf.Rad2Deg)) * Mathf.Deg2Rad;
                        if (r < comp && delta < larg)
                        {
                            // A spike's brightness is 0.9 × (1 − r/comp) along its length. Across
                            // it, the value drops from full at the centre line to half at the
                            // edge. Max keeps whichever source is brightest.
                            valor = Mathf.Max(valor, 0.9f * (1f - r / comp) * (1f - delta / larg * 0.5f));
                        }
                    }

                    a[y * tam + x] = valor;
                }
            }

            return Gravar(Nova(tam, tam), a);
        }

        /// <summary>A tira de luz do feixe: larga e fraca por fora, fina e acesa no meio.</summary>
        private static Texture2D CriarFeixe(int largura)
        {
            // All four rows are the same, so the texture changes only across its width.
            float[] a = new float[largura * 4];
            for (int x = 0; x < largura; x++)
            {
                float r = (x + 0.5f) / largura - 0.5f;
                // r runs from −0.5 to 0.5 across the strip. A wide glow (σ 0.17, peak 0.75) is
                // added to a narrow core (σ 0.05, peak 0.5). The centre sum of about 1.25 is
                // clamped to 1, r = 0.17 gives about 0.46, and the edges about 0.01.
                float valor = 0.75f * Mathf.Exp(-(r * r) / (2f * 0.17f * 0.17f)) + 0.5f * Mathf.Exp(-(r * r) / (2f * 0.05f * 0.05f));
                for (int y = 0; y < 4; y++)
                {
                    a[y * largura + x] = valor;
                }
            }

            return Gravar(Nova(largura, 4), a);
        }

        /// <summary>
        /// Uma runa: os traços do símbolo num brilho fraco (preenchido) com a linha mais
        /// acesa em cima.
        /// </summary>
        private static Texture2D CriarRuna(int tam, float[][] tracos)
        {
            float[] a = new float[tam * tam];
            // Leaves an 18% margin on each side. For tam 64 the strokes fill a 40.96 px box
            // starting 11.52 px in, so a coordinate of 0.30 lands at 23.8 px.
            float m = tam * 0.18f;
            float util = tam - 2f * m;
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float px = x + 0.5f;
                    // The y axis is flipped so that stroke coordinates count from the top of the
                    // image.
                    float py = tam - (y + 0.5f);
                    float menor = float.MaxValue;
                    // Every pixel measures its distance to every stroke and keeps the nearest.
                    foreach (float[] t in tracos)
                    {
                        Vector2 inicio = new Vector2(m + t[0] * util, m + t[1] * util);
                        Vector2 fim = new Vector2(m + t[2] * util, m + t[3] * util);
                        menor = Mathf.Min(menor, DistanciaAoSegmento(new Vector2(px, py), inicio, fim));
                    }

                    // Full alpha within 1.6 px of a stroke, fading to 0 at 2.6 px.
                    float linha = Mathf.Clamp01(2.6f - menor);
                    // The soft glow is 0.55 on the stroke and falls to about 0.2 at 3.5 px away.
                    float brilho = Mathf.Exp(-menor / 3.5f) * 0.55f;
                    a[y * tam + x] = Mathf.Max(linha, brilho);
                }
            }

            return Gravar(Nova(tam, tam), a);
        }

        private static float DistanciaAoSegmento(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            // Projects p onto the segment and clamps t to 0–1, so beyond an end the distance is to
            // that endpoint. The 0.0001 floor avoids dividing by zero when a stroke has zero
            // length, and the distance is then to a.
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / Mathf.Max(0.0001f, ab.sqrMagnitude));
            return Vector2.Distance(p, a + ab * t);
        }

        /// <summary>
        /// Os traços das runas (x1, y1, x2, y2, de 0 a 1 na caixa da textura, com y = 0 no
        /// topo; o desenho inverte o y).
        /// </summary>
        private static readonly float[][][] TracosDasRunas = new[]
        {
            new[] { new[] { .30f, .00f, .30f, 1f }, new[] { .30f, .38f, .78f, .05f }, new[] { .30f, .64f, .78f, .30f } },
            new[] { new[] { .30f, .00f, .30f, 1f }, new[] { .30f, .00f, .72f, .32f }, new[] { .72f, .32f, .72f, 1f } },
            new[] { new[] { .30f, .00f, .30f, 1f }, new[] { .30f, .28f, .72f, .50f }, new[] { .72f, .50f, .30f, .72f } },
            new[] { new[] { .30f, .00f, .30f, 1f }, new[] { .30f, .00f, .72f, .26f }, new[] { .30f, .30f, .72f, .56f } },
            new[] { new[] { .30f, .00f, .30f, 1f }, new[] { .30f, .00f, .72f, .25f }, new[] { .72f, .25f, .30f, .50f }, new[] { .30f, .50f, .72f, 1f } },
            new[] { new[] { .72f, .08f, .30f, .50f }, new[] { .30f, .50f, .72f, .92f } },
            new[] { new[] { .20f, .00f, .80f, 1f }, new[] { .80f, .00f, .20f, 1f } },
            new[] { new[] { .25f, .00f, .25f, 1f }, new[] { .75f, .00f, .75f, 1f }, new[] { .25f, .38f, .75f, .62f } },
            new[] { new[] { .50f, .00f, .50f, 1f }, new[] { .50f, .48f, .15f, .06f }, new[] { .50f, .48f, .85f, .06f } },
            new[] { new[] { .72f, .00f, .30f, .42f }, new[] { .30f, .42f, .72f, .58f }, new[] { .72f, .58f, .30f, 1f } },
            new[] { new[] { .50f, .00f, .50f, 1f }, new[] { .50f, .00f, .16f, .34f }, new[] { .50f, .00f, .84f, .34f } },
            new[] { new[] { .32f, .00f, .32f, 1f }, new[] { .32f, .00f, .72f, .25f }, new[] { .72f, .25f, .32f, .50f }, new[] { .32f, .50f, .72f, .75f }, new[] { .72f, .75f, .32f, 1f } },
        };
    }
}
