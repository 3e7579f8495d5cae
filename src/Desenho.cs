/*
 * Builds UI sprites procedurally by filling a Color32 array pixel by pixel and passing it to
 * Fechar, which uploads it and wraps it in a sprite. Most shapes store white pixels and put the
 * shape in alpha. Degrade and FundoDaArvore store real colours. Alpha comes from a signed distance
 * to the shape's edge through Clamp01(distance + 0.5), which gives a one-pixel soft edge.
 * Parameterless shapes are kept in single static fields. Parameterised ones go into per-kind
 * dictionaries keyed by their arguments, so equal arguments return the same sprite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    // Sprites da interface gerados por código. Cada um é criado uma só vez e guardado em
    // cache, então quem usa recebe sempre o mesmo. As texturas têm mipmaps por padrão.
    internal static class Desenho
    {
        /// <summary>
        /// Each of these is checked with Unity's != null, which is also true for a destroyed
        /// sprite, so a destroyed one is simply rebuilt on the next access.
        /// </summary>
        private static Sprite circulo;
        private static Sprite brilho;
        private static Sprite radial;
        private static Sprite triangulo;

        internal static Color Cor(string hex)
        {
            // A string that fails to parse yields magenta rather than throwing, so a bad hex shows
            // up visibly on screen.
            return !ColorUtility.TryParseHtmlString(hex, out Color c) ? Color.magenta : c;
        }

        internal static Color Cor(string hex, float alfa)
        {
            Color c = Cor(hex);
            // The given alpha replaces any alpha parsed from the hex, including an eight-digit
            // form.
            c.a = alfa;
            return c;
        }

        internal static Color ComAlfa(Color cor, float alfa)
        {
            cor.a = alfa;
            return cor;
        }

        /// <summary>
        /// A hard-edged disc with radius 63 inside a 128 px texture.
        /// </summary>
        internal static Sprite Circulo => circulo != null ? circulo : circulo = CriarDisco(128, false);

        /// <summary>
        /// Same disc size, but alpha falls off smoothly from the centre instead of ending in a
        /// sharp edge.
        /// </summary>
        internal static Sprite Brilho => brilho != null ? brilho : brilho = CriarDisco(128, true);

        // Anel com espessura proporcional à fração; o cache guarda com resolução de 1/1000.
        internal static Sprite Anel(float fracao)
        {
            // For example, fractions 0.1231 and 0.1234 both round to key 123 and share whichever
            // sprite was built first, while 0.1236 rounds to 124 and gets its own.
            int chave = Mathf.RoundToInt(fracao * 1000f);
            if (Aneis.TryGetValue(chave, out Sprite pronto))
            {
                return pronto;
            }
            // Thickness is measured on the 128 px texture with a 1.5 px floor: fraction 0.1 gives
            // 12.8 px. At fraction 0.5 the thickness is 64, the inner radius goes negative, and
            // the ring fills into a full disc.
            float espessura = Mathf.Max(1.5f, fracao * 128f);
            Texture2D textura = NovaTextura(128, 128);
            Color32[] pixels = new Color32[128 * 128];
            float centro = 64f;
            // The 1 px gap between the outer radius and the texture edge leaves room for the soft
            // edge so it is not cut off by the border.
            float externo = 64f - 1f;
            float interno = externo - espessura;
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float d = Distancia(x + 0.5f, y + 0.5f, centro, centro);
                    // The first factor fades out beyond the outer radius and the second fades in
                    // beyond the inner radius. At d = 63 the first factor is exactly 0.5.
                    float a = Mathf.Clamp01(externo - d + 0.5f) * Mathf.Clamp01(d - interno + 0.5f);
                    pixels[y * 128 + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            }
            return Aneis[chave] = Fechar(textura, pixels, Vector4.zero);
        }

        internal static Sprite Arredondado(int raio)
        {
            // Zero or negative radii are raised to 1 before the cache lookup, so they all share
            // the radius-1 sprite.
            raio = Mathf.Max(1, raio);
            if (Arredondados.TryGetValue(raio, out Sprite pronto))
            {
                return pronto;
            }
            // Radius 8 gives 20 px: a 1 px margin on each side, two corner arcs of 8 px, and 2 px
            // left between them.
            int tam = 2 * raio + 4;
            Texture2D textura = NovaTextura(tam, tam);
            Color32[] pixels = new Color32[tam * tam];
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float dist = DistanciaDentro(x + 0.5f, y + 0.5f, tam, tam, raio);
                    // DistanciaDentro is positive inside the shape, so pixels deeper than half a
                    // pixel are fully opaque.
                    float alfa = Mathf.Clamp01(dist + 0.5f);
                    pixels[y * tam + x] = new Color32(255, 255, 255, (byte)(alfa * 255f));
                }
            }
            // Borda de raio + 1: as quinas ficam retas e o miolo de 1 px estica.
            float borda = raio + 1;
            return Arredondados[raio] = Fechar(textura, pixels, new Vector4(borda, borda, borda, borda));
        }

        internal static Sprite Moldura(int raio, int espessura)
        {
            // The radius is raised to at least the thickness; Moldura(2, 4) is built as radius 4.
            raio = Mathf.Max(espessura, raio);
            // For example, radius 5 and thickness 3 give key 5003. Keys stay distinct only while
            // the thickness is between 0 and 999.
            long chave = raio * 1000L + espessura;
            if (Molduras.TryGetValue(chave, out Sprite pronto))
            {
                return pronto;
            }
            int tam = 2 * raio + 4;
            Texture2D textura = NovaTextura(tam, tam);
            Color32[] pixels = new Color32[tam * tam];
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float dist = DistanciaDentro(x + 0.5f, y + 0.5f, tam, tam, raio);
                    // The second factor cuts the frame off once a pixel is deeper than espessura
                    // inside the edge. With thickness 2, a pixel at dist 1 gets alpha 1 and a
                    // pixel at dist 2.5 gets alpha 0.
                    float alfa = Mathf.Clamp01(dist + 0.5f) * Mathf.Clamp01(espessura - dist + 0.5f);
                    pixels[y * tam + x] = new Color32(255, 255, 255, (byte)(alfa * 255f));
                }
            }
            float borda = raio + 1;
            return Molduras[chave] = Fechar(textura, pixels, new Vector4(borda, borda, borda, borda));
        }

        internal static Sprite Degrade(Color topo, Color baixo)
        {
            // Each colour is reduced to 8 bits per channel, top colour in the high 32 bits.
            // Colours that differ by less than one step of 1/255 therefore share a sprite.
            long chave = ((long)Empacotar(topo) << 32) | Empacotar(baixo);
            if (Degrades.TryGetValue(chave, out Sprite pronto))
            {
                return pronto;
            }
            const int altura = 64;
            // Two pixels wide is enough because the gradient only varies vertically. Mipmaps are
            // off here, matching the false passed to Fechar.
            Texture2D textura = NovaTextura(2, altura, false);
            textura.wrapMode = TextureWrapMode.Clamp;
            Color32[] pixels = new Color32[2 * altura];
            for (int y = 0; y < altura; y++)
            {
                // Row 0 is the bottom row of a Unity texture, so it gets baixo and row 63 gets
                // topo.
                Color32 cor = Color.Lerp(baixo, topo, y / (float)(altura - 1));
                pixels[y * 2] = cor;
                pixels[y * 2 + 1] = cor;
            }
            return Degrades[chave] = Fechar(textura, pixels, Vector4.zero, false);
        }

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
                Color topo = Cor("#34271b");
                Color meio = Cor("#231a11");
                Color borda = Cor("#1a130c");
                Color32[] pixels = new Color32[tam * tam];
                for (int y = 0; y < tam; y++)
                {
                    for (int x = 0; x < tam; x++)
                    {
                        // nx spans -0.5 to 0.5 across the texture.
                        float nx = (x + 0.5f) / tam - 0.5f;
                        // Foco um pouco acima do centro.
                        float ny = (y + 0.5f) / tam - 0.7f;
                        // The larger x weight makes colour change faster horizontally. A pixel at
                        // the side edge on the focus row has d = sqrt(0.25 × 4) = 1, which is the
                        // border colour.
                        float d = Mathf.Sqrt(nx * nx * 4f + ny * ny * 2.2f);
                        // Below 0.65 the colour goes from topo to meio. Beyond that it goes from
                        // meio to borda over a further 0.35 and stays at borda past d = 1 because
                        // of the clamp.
                        Color cor = d < 0.65f
                            ? Color.Lerp(topo, meio, d / 0.65f)
                            : Color.Lerp(meio, borda, Mathf.Clamp01((d - 0.65f) / 0.35f));
                        pixels[y * tam + x] = cor;
                    }
                }
                return radial = Fechar(textura, pixels, Vector4.zero);
            }
        }

        // Fatia de anel entre os raios interno e externo, com abertura em graus e um vão
        // entre fatias vizinhas. Com contorno, só a faixa junto da borda fica visível.
        internal static Sprite Fatia(int tam, float interno, float externo, float graus, float vao, float contorno)
        {
            // Every parameter is part of the key, so changing any one of them, even slightly,
            // builds and keeps a new sprite.
            string chave = $"{tam}/{interno}/{externo}/{graus}/{vao}/{contorno}";
            if (Fatias.TryGetValue(chave, out Sprite pronto))
            {
                return pronto;
            }
            // Half of the opening, in radians, measured on each side of the slice's centre line.
            float meio = graus * 0.5f * Mathf.Deg2Rad;
            Texture2D textura = NovaTextura(tam, tam);
            Color32[] pixels = new Color32[tam * tam];
            float centro = tam / 2f;
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float dx = x + 0.5f - centro;
                    float dy = y + 0.5f - centro;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // Distância com sinal até a borda mais próxima: os dois raios e as laterais.
                    float ang = Mathf.Abs(Mathf.Atan2(dx, dy));
                    // d × sin(meio − ang) is the perpendicular distance to the nearer side line
                    // through the centre; subtracting vao/2 pulls each side in by half the gap.
                    // For 90 degrees at d = 40 straight up, this is about 28.3 − vao/2.
                    float reta = Mathf.Min(Mathf.Min(d - interno, externo - d), d * Mathf.Sin(meio - ang) - vao / 2f);
                    float alfa = Mathf.Clamp01(reta + 0.5f);
                    if (contorno > 0f)
                    {
                        // Pixels deeper than contorno inside the nearest edge fade out, leaving a
                        // band of that width.
                        alfa *= Mathf.Clamp01(contorno - reta + 0.5f);
                    }
                    pixels[y * tam + x] = new Color32(255, 255, 255, (byte)(alfa * 255f));
                }
            }
            return Fatias[chave] = Fechar(textura, pixels, Vector4.zero);
        }

        // Triângulo apontando para cima, com as bordas suavizadas pela distância até cada lado.
        internal static Sprite Triangulo
        {
            get
            {
                if (triangulo != null)
                {
                    return triangulo;
                }
                // Vertices are the apex at the top and then the two base corners, with y
                // increasing upward in texture space. This order makes the edge distance below
                // positive inside the triangle.
                Vector2[] v = [new(16f, 30f), new(30f, 3f), new(2f, 3f)];
                Texture2D textura = NovaTextura(32, 32);
                Color32[] pixels = new Color32[1024];
                for (int y = 0; y < 32; y++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        Vector2 p = new(x + 0.5f, y + 0.5f);
                        float alfa = float.MaxValue;
                        for (int i = 0; i < 3; i++)
                        {
                            Vector2 a = v[i];
                            Vector2 n = (v[(i + 1) % 3] - a).normalized;
                            // The cross product with the unit edge direction gives the signed
                            // perpendicular distance to that edge's line. The minimum over the
                            // three edges is the distance to the nearest side.
                            alfa = Mathf.Min(alfa, n.y * (p.x - a.x) - n.x * (p.y - a.y));
                        }
                        pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)(Mathf.Clamp01(alfa + 0.5f) * 255f));
                    }
                }
                return triangulo = Fechar(textura, pixels, Vector4.zero);
            }
        }

        private static Sprite CriarDisco(int tam, bool suave)
        {
            Texture2D textura = NovaTextura(tam, tam);
            Color32[] pixels = new Color32[tam * tam];
            float centro = tam / 2f;
            // For tam 128, the radius is 63, which leaves a 1 px margin.
            float raio = tam / 2f - 1f;
            for (int y = 0; y < tam; y++)
            {
                for (int x = 0; x < tam; x++)
                {
                    float d = Distancia(x + 0.5f, y + 0.5f, centro, centro);
                    // In soft mode, a pixel at half the radius gets alpha 0.5^1.5 ≈ 0.35. In hard
                    // mode alpha only ramps within half a pixel of the edge.
                    float alfa = suave ? Mathf.Pow(Mathf.Clamp01(1f - d / raio), 1.5f) : Mathf.Clamp01(raio - d + 0.5f);
                    pixels[y * tam + x] = new Color32(255, 255, 255, (byte)(alfa * 255f));
                }
            }
            return Fechar(textura, pixels, Vector4.zero);
        }

        // Distância até a borda de um retângulo arredondado, com sinal: negativo por fora.
        private static float DistanciaDentro(float x, float y, float largura, float altura, float raio)
        {
            const float margem = 1f;
            float esquerda = margem;
            float direita = largura - margem;
            float baixo = margem;
            float cima = altura - margem;
            float pontoX = Mathf.Clamp(x, esquerda + raio, direita - raio);
            float pontoY = Mathf.Clamp(y, baixo + raio, cima - raio);
            // The circular distance is used only inside the four corner squares. For tam 20 and
            // raio 8, that is where x < 9 or x > 11 and also y < 9 or y > 11. Elsewhere the
            // nearest straight side decides.
            if ((x < esquerda + raio || x > direita - raio) && (y < baixo + raio || y > cima - raio))
            {
                // pontoX and pontoY are then the centre of that corner's arc, so the radius minus
                // the distance to it is the signed distance to the arc.
                return raio - Distancia(x, y, pontoX, pontoY);
            }
            return Mathf.Min(Mathf.Min(x - esquerda, direita - x), Mathf.Min(y - baixo, cima - y));
        }

        // Empacota uma cor em 32 bits (RGBA8).
        private static uint Empacotar(Color cor)
        {
            Color32 c = cor;
            // Red goes in the highest byte and alpha in the lowest.
            return ((uint)c.r << 24) | ((uint)c.g << 16) | ((uint)c.b << 8) | c.a;
        }

        private static float Distancia(float x1, float y1, float x2, float y2)
        {
            return Mathf.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
        }

        /// <summary>
        /// Nothing in this class removes entries, so each distinct key keeps its sprite and texture
        /// alive from then on.
        /// </summary>
        private static readonly Dictionary<int, Sprite> Aneis = [];
        private static readonly Dictionary<int, Sprite> Arredondados = [];
        private static readonly Dictionary<long, Sprite> Molduras = [];
        private static readonly Dictionary<long, Sprite> Degrades = [];
        private static readonly Dictionary<string, Sprite> Fatias = [];

        // Textura e sprite de todo o gerador passam por estes dois. Filtro trilinear, para os
        // mipmaps suavizarem a imagem quando ela aparece reduzida.
        private static Texture2D NovaTextura(int largura, int altura, bool mipmaps = true)
        {
            return new(largura, altura, TextureFormat.RGBA32, mipmaps)
            {
                filterMode = FilterMode.Trilinear,
                wrapMode = TextureWrapMode.Clamp,
                name = "evlalin_interface"
            };
        }

        private static Sprite Fechar(Texture2D textura, Color32[] pixels, Vector4 borda, bool mipmaps = true)
        {
            textura.SetPixels32(pixels);
            // The second argument makes the texture non-readable after the upload. The pixel data
            // is set once here and is not read back afterward.
            textura.Apply(mipmaps, true);
            // The pivot is at the centre at 100 pixels per unit. A FullRect mesh keeps a plain
            // quad, which the nine-slice border passed in as borda relies on.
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
