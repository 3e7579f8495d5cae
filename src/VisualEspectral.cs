/*
 * Turns weapon prefabs into a translucent golden look and recolors effects. Aplicar swaps the
 * materials of every renderer except particle renderers for golden copies built on the first
 * transparent shader found, with one copy cached per original material, and adds a point light
 * under an "attach" child. Pintar tints particles, lights, trails, lines and fresh copies of mesh
 * materials with one color. SoVisual strips scripts, physics, audio and animation, leaving
 * ZNetView for a second pass. Tingir builds a new sprite by mapping each pixel's luminance between
 * two colors. The shader is looked up lazily and kept in a static field.
 */
using Jotunn.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    // O visual espectral das armas: shader transparente em dourado translúcido, sem som nem
    // física do original, e um brilho suave no encaixe do item.

    internal static class VisualEspectral
    {
        internal static readonly Color Dourado = new Color(1f, 0.76f, 0.28f, 1f);
        /// <summary>
        /// Reading this runs the shader search, which can log and fill the static field; it yields
        /// null when neither candidate shader exists.
        /// </summary>
        internal static Shader ShaderTransparente => EscolherShader() ? shader : null;
        /// <summary>
        /// The 0.55 alpha, against 1 in Dourado, gives the translucency; it is set only when the
        /// shader has a _Color property.
        /// </summary>
        private static readonly Color CorDoMaterial = new Color(1f, 0.76f, 0.28f, 0.55f);
        /// <summary>
        /// Keyed by the original material, so renderers that share a material also share one
        /// spectral copy. Null originals are never cached and get a new material on each call.
        /// </summary>
        private static readonly Dictionary<Material, Material> Convertidos = new Dictionary<Material, Material>();
        private static Shader shader;

        // Troca os materiais de cada renderizador (menos os de partículas) pelos espectrais
        // e tira as sombras.
        internal static void Aplicar(GameObject prefab)
        {
            // With no shader found, the prefab keeps its model look untouched.
            if (!EscolherShader())
            {
                return;
            }
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                if (renderer is ParticleSystemRenderer)
                {
                    continue;
                }
                // The converted materials go into a new array that is assigned back as a whole, so
                // the renderer picks them up.
                Material[] materiais = renderer.sharedMaterials;
                Material[] trocados = new Material[materiais.Length];
                for (int i = 0; i < materiais.Length; i++)
                {
                    trocados[i] = Espectral(materiais[i]);
                }
                renderer.sharedMaterials = trocados;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                renderer.receiveShadows = false;
            }
            // Um brilho dourado no ponto de encaixe do item.
            Transform attach = prefab.transform.Find("attach");
            // Transform.Find with a plain name searches only direct children. Each call adds a new
            // light, so running Aplicar twice on one prefab leaves two lights.
            if (attach != null)
            {
                AdicionarLuz(attach, 2f, 1.2f);
            }
        }

        internal static void AdicionarLuz(Transform pai, float alcance, float intensidade)
            => AdicionarLuz(pai, alcance, intensidade, Dourado);

        internal static void AdicionarLuz(Transform pai, float alcance, float intensidade, Color cor)
        {
            GameObject anel = new GameObject("evlalin_brilho");
            // Passing false keeps the local position at zero, so the light sits at the parent's
            // origin.
            anel.transform.SetParent(pai, false);
            Light brilho = anel.AddComponent<Light>();
            brilho.type = LightType.Point;
            brilho.color = cor;
            brilho.range = alcance;
            brilho.intensity = intensidade;
            brilho.shadows = LightShadows.None;
        }

        private static bool EscolherShader()
        {
            if (shader != null)
            {
                return true;
            }
            // Sprites/Default is tried before UI/Default, and the first one found is kept. If
            // neither exists the field stays null, so the search and its warning repeat on every
            // later call.
            string[] preferidos = { "Sprites/Default", "UI/Default" };
            foreach (string nome in preferidos)
            {
                shader = Shader.Find(nome);
                if (shader != null)
                {
                    Plugin.Log.LogInfo("Visual espectral: shader " + nome + ".");
                    return true;
                }
            }
            Plugin.Log.LogWarning("Visual espectral: nenhum shader transparente disponível; as armas ficam com o visual do modelo.");
            return false;
        }

        // Cada material original vira um material espectral dourado, feito uma vez só.
        private static Material Espectral(Material original)
        {
            if (original != null && Convertidos.TryGetValue(original, out Material pronto))
            {
                return pronto;
            }
            Material espectral = new Material(shader)
            {
                name = "evlalin_espectral_" + (original != null ? original.name : "")
            };
            if (espectral.HasProperty("_Color"))
            {
                espectral.SetColor("_Color", CorDoMaterial);
            }
            if (original != null)
            {
                Convertidos[original] = espectral;
            }
            return espectral;
        }

        // Pinta com a cor do elemento as partículas, as luzes, os rastros e as linhas do
        // prefab, e os materiais das malhas (copiados do original).
        internal static void Pintar(GameObject raiz, Color cor)
        {
            foreach (ParticleSystem particulas in raiz.GetComponentsInChildren<ParticleSystem>(true))
            {
                // As partículas nascem com a cor; a curva de vida fica branca, com o alfa
                // que tinha.
                var main = particulas.main;
                // A single constant color replaces any random or gradient start color the system
                // had.
                main.startColor = new ParticleSystem.MinMaxGradient(cor);

                var colorOverLifetime = particulas.colorOverLifetime;
                if (!colorOverLifetime.enabled)
                {
                    continue;
                }
                GradientAlphaKey[] alfas;
                if (colorOverLifetime.color.mode != ParticleSystemGradientMode.Gradient
                    || colorOverLifetime.color.gradient == null)
                {
                    // When the curve is not a single gradient, the alpha falls back to a fade from
                    // opaque to clear over the particle's life.
                    alfas = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) };
                }
                else
                {
                    alfas = colorOverLifetime.color.gradient.alphaKeys;
                }
                Gradient gradiente = new Gradient();
                // Both color keys are white, so the lifetime curve changes only transparency and
                // the visible hue stays the start color.
                gradiente.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) }, alfas);
                colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradiente);
            }
            foreach (Light luz in raiz.GetComponentsInChildren<Light>(true))
            {
                luz.color = cor;
            }
            foreach (TrailRenderer rastro in raiz.GetComponentsInChildren<TrailRenderer>(true))
            {
                rastro.startColor = cor;
                // The trail keeps the element's hue but fades to full transparency at its end.
                rastro.endColor = new Color(cor.r, cor.g, cor.b, 0f);
            }
            foreach (LineRenderer linha in raiz.GetComponentsInChildren<LineRenderer>(true))
            {
                linha.startColor = cor;
                linha.endColor = cor;
            }
            foreach (MeshRenderer meshRenderer in raiz.GetComponentsInChildren<MeshRenderer>(true))
            {
                Material[] materiais = meshRenderer.sharedMaterials;
                for (int m = 0; m < materiais.Length; m++)
                {
                    if (materiais[m] == null)
                    {
                        continue;
                    }
                    // Each material is copied, so shared originals stay unchanged. There is no
                    // cache here, so every call allocates new materials.
                    materiais[m] = new Material(materiais[m]);
                    if (materiais[m].HasProperty("_Color"))
                    {
                        materiais[m].SetColor("_Color", cor);
                    }
                    if (materiais[m].HasProperty("_TintColor"))
                    {
                        materiais[m].SetColor("_TintColor", cor);
                    }
                    if (materiais[m].HasProperty("_EmissionColor"))
                    {
                        // Color times a float scales all four channels. For example, (0.5, 0.2, 1,
                        // 1) becomes (1, 0.4, 2, 2), which makes the emission brighter than the
                        // base color.
                        materiais[m].SetColor("_EmissionColor", cor * 2f);
                    }
                }
                meshRenderer.sharedMaterials = materiais;
            }
        }

        // Deixa só o visual (Transform, renderizadores, malhas, partículas e luzes): tira
        // scripts, colisores, corpos rígidos, som e Animator; a ZNetView sai por último.
        internal static void SoVisual(GameObject raiz)
        {
            // Pass 0 skips every ZNetView, and pass 1 skips everything else, so only ZNetView
            // components can be removed in the second pass.
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (Component componente in raiz.GetComponentsInChildren<Component>(true))
                {
                    // Transforms, renderers, mesh filters, particle systems and lights are never
                    // removed, whatever else they are.
                    if (componente == null || componente is Transform || componente is Renderer
                        || componente is MeshFilter || componente is ParticleSystem
                        || componente is Light || (componente is ZNetView) == (pass == 0))
                    {
                        continue;
                    }
                    System.Type tipo = componente.GetType();
                    string nome = tipo.Name;
                    // AudioSource and Animator are matched by type name, not by type.
                    if (componente is MonoBehaviour || componente is Collider || componente is Rigidbody
                        || nome == "AudioSource" || nome == "Animator")
                    {
                        // Removal happens at once, so the second pass's component search no longer
                        // returns what the first pass destroyed.
                        Object.DestroyImmediate(componente);
                    }
                }
            }
        }

        // Ícone dourado a partir do original.
        internal static Sprite Dourar(Sprite original)
            => Tingir(original, new Color(0.45f, 0.28f, 0.04f), new Color(1f, 0.93f, 0.62f));

        // Mapeia a luminância do ícone entre o tom escuro e o claro, mantendo o alfa.
        internal static Sprite Tingir(Sprite original, Color escuro, Color claro)
        {
            // The active render texture is saved here and restored in finally, even when an
            // exception occurs.
            RenderTexture anterior = RenderTexture.active;
            RenderTexture destino = null;
            try
            {
                Texture2D fonte = original.texture;
                Rect retangulo = original.textureRect;
                // The whole texture is blitted to a temporary render texture so its pixels can be
                // read back through ReadPixels.
                destino = RenderTexture.GetTemporary(fonte.width, fonte.height, 0, RenderTextureFormat.ARGB32);
                Graphics.Blit(fonte, destino);
                RenderTexture.active = destino;
                int largura = Mathf.RoundToInt(retangulo.width);
                int altura = Mathf.RoundToInt(retangulo.height);
                Texture2D copia = new Texture2D(largura, altura, TextureFormat.RGBA32, false);
                // Only the sprite's own rectangle is read, which matters when the sprite sits
                // inside a larger atlas.
                copia.ReadPixels(new Rect(retangulo.x, retangulo.y, largura, altura), 0, 0);
                Color[] pixels = copia.GetPixels();
                for (int i = 0; i < pixels.Length; i++)
                {
                    Color p = pixels[i];
                    // The luminance uses 0.3/0.59/0.11 weights. Mid gray gives 0.5, and 0.5^0.8 ≈
                    // 0.574, so the pixel lands about 57% of the way from escuro to claro. White
                    // maps fully to claro.
                    float luz = Mathf.Clamp01(0.3f * p.r + 0.59f * p.g + 0.11f * p.b);
                    Color novo = Color.Lerp(escuro, claro, Mathf.Pow(luz, 0.8f));
                    novo.a = p.a;
                    pixels[i] = novo;
                }

                copia.SetPixels(pixels);
                copia.Apply();
                // The new sprite has its own texture, a centered pivot and the original
                // pixels-per-unit.
                return Sprite.Create(copia, new Rect(0, 0, largura, altura), new Vector2(0.5f, 0.5f), original.pixelsPerUnit);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Não deu para tingir o ícone " + original.name + ": " + ex.Message);
                // Any failure yields null, so callers must handle a missing icon.
                return null;
            }
            finally
            {
                RenderTexture.active = anterior;
                if (destino != null)
                {
                    RenderTexture.ReleaseTemporary(destino);
                }
            }
        }
    }
}
