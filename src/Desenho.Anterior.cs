/*
 * Builds small procedural sprites at runtime and caches them: hard and soft discs, rings, rounded
 * panels, rounded frames, vertical gradients and one radial background. Each generator first
 * checks its cache, then gets a texture from NovaTextura and fills a Color32 array pixel by pixel.
 * It shapes anti-aliased edges with Distancia or DistanciaDentro, then passes texture and pixels
 * to Fechar, which uploads them and wraps them in a sprite. Shapes are drawn white with only alpha
 * varying; Cor and ComAlfa build colours from hex strings and alpha values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    // Fábrica de texturas pequenas, geradas sob demanda e mantidas em cache.
    internal static class Desenho
    {
        /// <summary>
        /// Entries are never removed, so every distinct key keeps its sprite from first request
        /// onwards.
        /// </summary>
        private static readonly Dictionary<int, Sprite> Aneis = new();
        private static readonly Dictionary<int, Sprite> Arredondados = new();
        private static readonly Dictionary<long, Sprite> Molduras = new();
        private static readonly Dictionary<long, Sprite> Degrades = new();

        /// <summary>
        /// Filled lazily on first access by Circulo, Brilho and FundoDaArvore.
        /// </summary>
        private static Sprite circulo;
        private static Sprite brilho;
        private static Sprite radial;

        internal static Color Cor(string hex)
        {
            // A string that fails to parse yields magenta instead of throwing.
            return ColorUtility.TryParseHtmlString(hex, out Color cor) ? cor : Color.magenta;
        }

        internal static Color Cor(string hex, float alfa)
        {
            Color cor = Cor(hex);
            // The given alpha replaces any alpha in the hex string, so "#ff000080" with 1f gives
            // opaque red.
            cor.a = alfa;
            return cor;
        }

        internal static Color ComAlfa(Color cor, float alfa)
        {
            // Color is a struct, so only the returned copy changes.
            cor.a = alfa;
            return cor;
        }

        /// <summary>
        /// Unity's overloaded null check also treats a destroyed sprite as missing, so it is
        /// rebuilt on next access.
        /// </summary>
        internal static Sprite Circulo =>
            circulo != null ? circulo : circulo = CriarDisco(128, false);

        internal static Sprite Brilho =>
            brilho != null ? brilho : brilho = CriarDisco(128, true);

        // Anel cheio de raio externo 63 px cuja espessura cresce com a fração (mínimo de 1,5 px).
        internal static Sprite Anel(float fracao)
        {
            // Fractions are quantised to thousandths, so 0.1234 and 0.1236 both map to 123 and
            // share the sprite built for whichever came first.
            int chave = Mathf.RoundToInt(fracao * 1000);
            if (Aneis.TryGetValue(chave, out Sprite pronto))
            {
                return pronto;
            }

            const int tam = 128;
            // Here raio is the ring's thickness, not its radius.
            float raio = Mathf.Max(1.5f, fracao * 128f);
            Texture2D textura = NovaTextura(tam, tam);
            Color32[] pixels = new Color32[tam * tam];
            float fimTotal = 64f;
            // Example: fracao 0.1 gives thickness 12.8 and inner edge 50.2, so a pixel centre at
            // distance 55 is opaque and one at 40 is transparent; from about fracao 0.5 the inner
            // edge reaches 0 and the ring becomes a full disc.
            float interno = 63f - raio;
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float distancia = Distancia(x + 0.5f, y + 0.5f, fimTotal, fimTotal);
                    // Each factor is a one-pixel linear ramp at its edge (outer at 63, inner at
                    // interno); their product keeps only the band between them.
                    float cortes = Mathf.Clamp01(63f - distancia + 0.5f) * Mathf.Clamp01(distancia - interno + 0.5f);
                    pixels[y * tam + x] = new Color32(255, 255, 255, (byte)(cortes * 255f));
                }
            }

            // Zero border, so the sprite scales as a whole instead of nine-slicing.
            return Aneis[chave] = Fechar(textura, pixels, new Vector4(0, 0, 0, 0));
        }

        // Retângulo branco de cantos arredondados e miolo cheio, com bordas de nove fatias para
        // esticar sem deformar os cantos.
        internal static Sprite Arredondado(int raio)
        {
            // Radii below 1 are raised to 1 before keying, so 0 and 1 share a sprite.
            raio = Mathf.Max(1, raio);
            if (Arredondados.TryGetValue(raio, out Sprite pronto))
            {
                return pronto;
            }

            // Two corner radii plus a 1 px transparent margin on each side (see DistanciaDentro);
            // raio 8 gives a 20 px texture.
            int tam = 2 * raio + 4;
            Texture2D textura = NovaTextura(tam, tam, true);
            Color32[] pixels = new Color32[tam * tam];
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    // With raio 8, pixel centre (1.5, 10.5) is 0.5 inside the left edge and gets
                    // alpha 1; (0.5, 10.5) is 0.5 outside and gets 0; (0.5, 0.5) falls in the
                    // corner zone about 4 px outside the arc and gets 0.
                    float dentro = Mathf.Clamp01(DistanciaDentro(x + 0.5f, y + 0.5f, tam, tam, raio) + 0.5f);
                    pixels[y * tam + x] = new Color32(255, 255, 255, (byte)(dentro * 255f));
                }
            }

            // Each slice border spans margin plus radius, so the whole corner arc sits in the
            // unstretched corners.
            float miolo = raio + 1;
            return Arredondados[raio] = Fechar(textura, pixels, new Vector4(miolo, miolo, miolo, miolo), true);
        }

        // Moldura de cantos arredondados: só uma faixa de `espessura` px ao longo da borda, com o
        // miolo vazio.
        internal static Sprite Moldura(int raio, int espessura)
        {
            // The radius is raised to at least the thickness before keying; the key stays unique
            // while espessura is between 0 and 999.
            raio = Mathf.Max(espessura, raio);
            long chave = raio * 1000L + espessura;
            if (Molduras.TryGetValue(chave, out Sprite pronto))
            {
                return pronto;
            }

            int tam = 2 * raio + 4;
            Texture2D textura = NovaTextura(tam, tam, true);
            Color32[] pixels = new Color32[tam * tam];
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float distancia = DistanciaDentro(x + 0.5f, y + 0.5f, tam, tam, raio);
                    // Opaque only where the inside distance lies between 0 and espessura, with
                    // half-pixel ramps at both edges, leaving the centre transparent.
                    float cortes = Mathf.Clamp01(distancia + 0.5f) * Mathf.Clamp01(espessura - distancia + 0.5f);
                    pixels[y * tam + x] = new Color32(255, 255, 255, (byte)(cortes * 255f));
                }
            }

            float miolo = raio + 1;
            return Molduras[chave] = Fechar(textura, pixels, new Vector4(miolo, miolo, miolo, miolo));
        }

        // Degradê vertical em uma textura de 2 x 64 px.
        internal static Sprite Degrade(Color topo, Color baixo)
        {
            // Both colours are packed as 8-bit RGBA, so colours that round to the same bytes share
            // one sprite.
            long chave = ((long)Empacotar(topo) << 32) | Empacotar(baixo);
            if (Degrades.TryGetValue(chave, out Sprite pronto))
            {
                return pronto;
            }

            Texture2D textura = NovaTextura(2, 64, false);
            textura.wrapMode = TextureWrapMode.Clamp;
            Color32[] pixels = new Color32[128];
            for (int y = 0; y < 64; y++)
            {
                // Row 0 is the bottom of a Unity texture, so it gets baixo and row 63 gets topo;
                // both columns hold the same colour.
                Color32 cor = Color.Lerp(baixo, topo, y / 63f);
                pixels[y * 2] = cor;
                pixels[y * 2 + 1] = cor;
            }

            // No mipmaps for this thin strip, and no slice border.
            return Degrades[chave] = Fechar(textura, pixels, Vector4.zero, false);
        }

        // Fundo da árvore de talentos: um radial mais claro perto do centro e mais escuro nas
        // bordas. É feito uma vez.
        internal static Sprite FundoDaArvore
        {
            get
            {
                if (radial != null)
                {
                    return radial;
                }

                const int tam = 128;
                Texture2D textura = NovaTextura(tam, tam);
                textura.wrapMode = TextureWrapMode.Clamp;
                Color centro = Cor("#34271b");
                Color meio = Cor("#231a11");
                Color borda = Cor("#1a130c");
                Color32[] pixels = new Color32[tam * tam];
                for (int y = 0; y < tam; y++)
                {
                    for (int x = 0; x < tam; x++)
                    {
                        float dx = (x + 0.5f) / tam - 0.5f;
                        // Row 0 is the bottom, and the centre of the glow sits above the middle (about
                        // 0.7 from the bottom). The x term is weighted 4 and the y term 2.2, so
                        // the glow is an ellipse that is wider than it is tall.
                        float dy = (y + 0.5f) / tam - 0.7f;
                        float distancia = Mathf.Sqrt(dx * dx * 4f + dy * dy * 2.2f);
                        // Below distance 0.65 the colour runs from centro to meio; from 0.65 to
                        // 1.0 it runs from meio to borda, and beyond 1.0 it stays borda. Corner
                        // pixel (0,0) gives about 1.43, so it is pure borda.
                        Color cor = distancia < 0.65f
                            ? Color.Lerp(centro, meio, distancia / 0.65f)
                            : Color.Lerp(meio, borda, Mathf.Clamp01((distancia - 0.65f) / 0.35f));
                        pixels[y * tam + x] = cor;
                    }
                }

                return radial = Fechar(textura, pixels, Vector4.zero);
            }
        }

        private static Sprite CriarDisco(int tam, bool suave)
        {
            Texture2D textura = NovaTextura(tam, tam);
            Color32[] pixels = new Color32[tam * tam];
            // Centre 64 and radius 63 for a 128 px texture, leaving a 1 px transparent rim.
            float centro = tam / 2f;
            float raio = tam / 2f - 1f;
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float distancia = Distancia(x + 0.5f, y + 0.5f, centro, centro);
                    // Soft mode uses (1 - d/r)^1.5, so a pixel halfway out gets alpha about 0.35
                    // (byte 90); hard mode puts a half-pixel anti-aliased edge at raio.
                    float alfa = suave
                        ? Mathf.Pow(Mathf.Clamp01(1f - distancia / raio), 1.5f)
                        : Mathf.Clamp01(raio - distancia + 0.5f);
                    pixels[y * tam + x] = new Color32(255, 255, 255, (byte)(alfa * 255f));
                }
            }

            return Fechar(textura, pixels, Vector4.zero);
        }

        // Distância do ponto para a borda de dentro de um retângulo de cantos arredondados de raio
        // fixo (negativa do lado de fora, positiva do lado de dentro).
        private static float DistanciaDentro(float x, float y, float largura, float altura, float raio)
        {
            // Every shape keeps a 1 px transparent ring on each side of the texture.
            const float margem = 1f;
            float minX = margem;
            float maxX = largura - margem;
            float minY = margem;
            float maxY = altura - margem;
            float cx = Mathf.Clamp(x, minX + raio, maxX - raio);
            float cy = Mathf.Clamp(y, minY + raio, maxY - raio);
            // Corner zone: outside the straight edges on both axes. The distance is taken to the
            // arc centred at the clamped point.
            if ((x < minX + raio || x > maxX - raio) && (y < minY + raio || y > maxY - raio))
            {
                return raio - Distancia(x, y, cx, cy);
            }

            // Elsewhere the nearest of the four inset edges decides, which meets the arc value
            // where the zones touch.
            return Mathf.Min(Mathf.Min(x - minX, maxX - x), Mathf.Min(y - minY, maxY - y));
        }

        private static uint Empacotar(Color cor)
        {
            // The implicit Color32 conversion clamps each channel to 0..1 and scales it to a byte.
            Color32 pixel = cor;
            return ((uint)pixel.r << 24) | ((uint)pixel.g << 16) | ((uint)pixel.b << 8) | pixel.a;
        }

        private static float Distancia(float x1, float y1, float x2, float y2)
        {
            return Mathf.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }

        private static Texture2D NovaTextura(int largura, int altura, bool mipmaps = true)
        {
            // Trilinear filtering blends between mip levels when they exist; Clamp keeps edge
            // pixels from wrapping onto the opposite side.
            Texture2D textura = new(largura, altura, TextureFormat.RGBA32, mipmaps)
            {
                filterMode = FilterMode.Trilinear,
                wrapMode = TextureWrapMode.Clamp,
                name = "evlalin_interface"
            };
            return textura;
        }

        private static Sprite Fechar(Texture2D textura, Color32[] pixels, Vector4 borda, bool mipmaps = true)
        {
            textura.SetPixels32(pixels);
            // The second argument frees the CPU copy, so the texture can no longer be read or
            // rewritten; each generator fills its whole pixel array before calling this.
            textura.Apply(mipmaps, true);
            // Pivot at the centre, 100 pixels per unit, no extrusion, full-rect mesh, and borda as
            // the nine-slice border in pixels (left, bottom, right, top).
            return Sprite.Create(
                textura,
                new Rect(0, 0, textura.width, textura.height),
                new Vector2(0.5f, 0.5f),
                100f,
                0,
                SpriteMeshType.FullRect,
                borda);
        }
    }
}
