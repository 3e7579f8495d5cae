/*
 * Gives objects a translucent gold look and recolours effects and icons. Prefab conversion swaps
 * renderer materials for cached copies built on a shader that is looked up once and kept in a
 * static field. Shadows are then turned off and a point light is added under an "attach" child.
 * Other helpers recolour a whole effect hierarchy, strip non-visual components from a copy, or
 * build new tinted sprites.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos;

// O visual espectral das armas: material transparente, sem sombra, com a cor
// dourada, e luz no ponto "attach".
internal static class VisualEspectral
{
    /// <summary>
    /// Opaque gold for callers and the default light colour.
    /// </summary>
    internal static readonly Color Dourado = new Color(1f, 0.76f, 0.28f);
    private static Shader shader;
    /// <summary>
    /// The same gold at alpha 0.55, set on converted materials.
    /// </summary>
    private static readonly Color CorDoMaterial = new Color(1f, 0.76f, 0.28f, 0.55f);
    /// <summary>
    /// Maps each source material to its spectral copy, so a material shared by many renderers is
    /// converted only once; null sources are never stored.
    /// </summary>
    private static readonly Dictionary<Material, Material> Convertidos =
        new Dictionary<Material, Material>();

    /// <summary>
    /// Changes the prefab's shared materials, so instances spawned afterwards carry the look.
    /// Without a shader the prefab is left as it was and gets no light.
    /// </summary>
    internal static void Aplicar(GameObject prefab)
    {
        if (!EscolherShader())
            return;
        Renderer[] rendereres = prefab.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in rendereres)
        {
            // Particle renderers keep their own materials.
            if (r is ParticleSystemRenderer)
                continue;
            // The sharedMaterials getter returns a copy of the array, so a new array is filled and
            // assigned back as a whole.
            Material[] materiais = r.sharedMaterials;
            Material[] novos = new Material[materiais.Length];
            for (int i = 0; i < materiais.Length; i++)
                novos[i] = Espectral(materiais[i]);
            r.sharedMaterials = novos;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
        }
        // Find with a plain name searches only direct children, so a deeper "attach" gets no
        // light.
        Transform pai = prefab.transform.Find("attach");
        if (pai != null)
            AdicionarLuz(pai, 2f, 1.2f);
    }

    internal static void AdicionarLuz(Transform pai, float alcance, float intensidade)
    {
        AdicionarLuz(pai, alcance, intensidade, Dourado);
    }

    /// <summary>
    /// Each call creates a new child light, so repeated calls on one parent stack lights.
    /// worldPositionStays false places it at the parent's origin.
    /// </summary>
    internal static void AdicionarLuz(Transform pai, float alcance, float intensidade, Color cor)
    {
        GameObject luz = new GameObject("evlalin_brilho");
        luz.transform.SetParent(pai, false);
        Light l = luz.AddComponent<Light>();
        l.type = LightType.Point;
        l.color = cor;
        l.range = alcance;
        l.intensity = intensidade;
        l.shadows = LightShadows.None;
    }

    /// <summary>
    /// A found shader stays in the static field for every later call; a failed search leaves it
    /// null, so the next call searches again.
    /// </summary>
    private static bool EscolherShader()
    {
        if (shader != null)
            return true;
        // "Sprites/Default" é o shader transparente; "UI/Default" é a reserva.
        foreach (string nome in new[] { "Sprites/Default", "UI/Default" })
        {
            shader = Shader.Find(nome);
            if (shader != null)
            {
                Plugin.Log.LogInfo($"Visual espectral: shader {nome}.");
                return true;
            }
        }
        Plugin.Log.LogWarning("Visual espectral: nenhum shader transparente disponível; " +
            "as armas ficam com o visual do modelo.");
        return false;
    }

    private static Material Espectral(Material original)
    {
        // A null material cannot be a dictionary key, so it gets a fresh copy each time.
        if (original != null && Convertidos.TryGetValue(original, out Material pronto))
            return pronto;

        // The copy takes only the name from the original: textures and other properties are
        // dropped, and only the colour is set.
        Material novo = new Material(shader)
        {
            name = "evlalin_espectral_" + (original != null ? original.name : "")
        };
        Material m = novo;
        // Shaders without _Color keep their default colour.
        if (m.HasProperty("_Color"))
            m.SetColor("_Color", CorDoMaterial);

        if (original != null)
            Convertidos[original] = m;
        return m;
    }

    // Pinta o efeito inteiro com uma cor: partículas (o gradiente da vida fica branco e
    // guarda só o alfa), luzes, rastros, linhas e os materiais dos MeshRenderers.
    internal static void Pintar(GameObject raiz, Color cor)
    {
        // The start colour becomes the flat colour. When colour-over-lifetime is on, its colour
        // keys turn white so they leave that start colour as it is, while its alpha fade is kept.
        foreach (ParticleSystem ps in raiz.GetComponentsInChildren<ParticleSystem>(true))
        {
            ParticleSystem.MainModule main = ps.main;
            main.startColor = new ParticleSystem.MinMaxGradient(cor);
            ParticleSystem.ColorOverLifetimeModule col = ps.colorOverLifetime;
            if (col.enabled)
            {
                // Existing alpha keys are kept only in single-gradient mode. Otherwise a linear
                // fade from 1 at birth to 0 at death is used.
                GradientAlphaKey[] alfas =
                    col.color.mode != ParticleSystemGradientMode.Gradient || col.color.gradient == null
                        ? new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) }
                        : col.color.gradient.alphaKeys;
                Gradient gradiente = new Gradient();
                gradiente.SetKeys(new[]
                {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(Color.white, 1f)
                }, alfas);
                // Modules are handles onto the particle system, so assigning to the local struct
                // writes through.
                col.color = new ParticleSystem.MinMaxGradient(gradiente);
            }
        }
        foreach (Light luz in raiz.GetComponentsInChildren<Light>(true))
            luz.color = cor;
        foreach (TrailRenderer rastro in raiz.GetComponentsInChildren<TrailRenderer>(true))
        {
            rastro.startColor = cor;
            // The trail keeps the hue and fades to transparent at its tail.
            rastro.endColor = new Color(cor.r, cor.g, cor.b, 0f);
        }
        foreach (LineRenderer linha in raiz.GetComponentsInChildren<LineRenderer>(true))
        {
            linha.startColor = cor;
            linha.endColor = cor;
        }
        // Each non-null material is replaced by a new copy, so assets shared with other objects
        // stay unchanged. Every call makes fresh copies.
        foreach (MeshRenderer malha in raiz.GetComponentsInChildren<MeshRenderer>(true))
        {
            Material[] materiais = malha.sharedMaterials;
            for (int i = 0; i < materiais.Length; i++)
            {
                if (materiais[i] == null)
                    continue;
                materiais[i] = new Material(materiais[i]);
                if (materiais[i].HasProperty("_Color"))
                    materiais[i].SetColor("_Color", cor);
                if (materiais[i].HasProperty("_TintColor"))
                    materiais[i].SetColor("_TintColor", cor);
                if (materiais[i].HasProperty("_EmissionColor"))
                    materiais[i].SetColor("_EmissionColor", cor * 2f);
            }
            malha.sharedMaterials = materiais;
        }
    }

    /// <summary>
    /// Leaves transforms, renderers, mesh filters, particle systems and lights. Scripts, colliders,
    /// rigidbodies, audio sources and animators are destroyed immediately; other component types
    /// stay.
    /// </summary>
    internal static void SoVisual(GameObject raiz)
    {
        // Primeiro sai tudo o que não é visual, menos o ZNetView; depois o ZNetView.
        for (int fase = 0; fase < 2; fase++)
            foreach (Component c in raiz.GetComponentsInChildren<Component>(true))
            {
                // The ZNetView test makes pass 0 skip ZNetView and pass 1 skip everything else,
                // and the component list is fetched again for each pass.
                if (c == null || c is Transform || c is Renderer || c is MeshFilter ||
                    c is ParticleSystem || c is Light || (c is ZNetView) != (fase == 1))
                    continue;
                string nome = c.GetType().Name;
                // Audio and animator components are matched by type name.
                if (c is MonoBehaviour || c is Collider || c is Rigidbody ||
                    nome == "AudioSource" || nome == "Animator")
                    UnityEngine.Object.DestroyImmediate(c);
            }
    }

    // Sprites tingidos: o alfa sobrevive, a cor vira ouro. O textureRect recorta o
    // ícone dentro da textura, e os pixels são lidos para uma textura própria.
    internal static Sprite Dourar(Sprite original)
    {
        // Dark pixels map to deep brown-gold and bright ones to pale gold.
        return Tingir(original, new Color(0.45f, 0.28f, 0.04f), new Color(1f, 0.93f, 0.62f));
    }

    /// <summary>
    /// Returns a new sprite on a new texture, or null if any step throws; the original sprite is
    /// not changed. Copying through a temporary RenderTexture lets the pixels be read even when the
    /// source texture is not CPU-readable.
    /// </summary>
    internal static Sprite Tingir(Sprite original, Color escuro, Color claro)
    {
        // The current render target is saved so that finally restores it on success or failure.
        RenderTexture anterior = RenderTexture.active;
        RenderTexture fonte = null;
        try
        {
            Texture2D texto = original.texture;
            Rect pedaco = original.textureRect;
            // The whole texture is copied at full size, so textureRect's atlas coordinates line up
            // directly.
            fonte = RenderTexture.GetTemporary(texto.width, texto.height, 0,
                RenderTextureFormat.ARGB32);
            Graphics.Blit(texto, fonte);
            RenderTexture.active = fonte;
            int larg = Mathf.RoundToInt(pedaco.width);
            int alt = Mathf.RoundToInt(pedaco.height);
            Texture2D privada = new Texture2D(larg, alt, TextureFormat.RGBA32, false);
            // ReadPixels reads from the active RenderTexture, which is why fonte was made active
            // first. The rect size is rounded to whole pixels.
            privada.ReadPixels(new Rect(pedaco.x, pedaco.y, larg, alt), 0, 0);
            Color[] pontos = privada.GetPixels();
            for (int i = 0; i < pontos.Length; i++)
            {
                Color o = pontos[i];
                // E.g. pure red gives luminance 0.30, and the 0.8 power raises it to about 0.38.
                // The pixel then lands 38% of the way from escuro to claro.
                float luminancia = Mathf.Clamp01(0.30f * o.r + 0.59f * o.g + 0.11f * o.b);
                Color novo = Color.Lerp(escuro, claro, Mathf.Pow(luminancia, 0.8f));
                // Keeping alpha preserves the icon's outline.
                novo.a = o.a;
                pontos[i] = novo;
            }
            privada.SetPixels(pontos);
            // Apply uploads the edited pixels; before it, the GPU copy holds neither the read-back
            // nor the tint.
            privada.Apply();
            // The pivot is centred, and the original pixels-per-unit keeps the same world size.
            return Sprite.Create(privada, new Rect(0, 0, larg, alt), new Vector2(0.5f, 0.5f),
                original.pixelsPerUnit);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Não deu para tingir o ícone {original.name}: {e.Message}");
            return null;
        }
        finally
        {
            // The previous render target is restored and the temporary texture goes back to the
            // pool on every path.
            RenderTexture.active = anterior;
            if (fonte != null)
                RenderTexture.ReleaseTemporary(fonte);
        }
    }
}
