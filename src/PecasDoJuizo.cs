using UnityEngine;

namespace Talentos;

/// <summary>
/// Materiais e uma malha-quadro para os efeitos do Juízo. Aqui está só o que falta além do PecasVisuais: quadro (que precisa ser
/// nítido de todos os lados), cor com alfa e rastro.
/// </summary>
internal static class PecasDoJuizo
{
    // O quadro fica sempre de frente para a câmera (Virar a cada quadro).
    private static Mesh malha;
    /// <summary>
    /// One block is reused for every quad and its colour is set before each use.
    /// </summary>
    private static MaterialPropertyBlock bloco;

    // Brilho atrás das runas.
    internal static Material Ponto
    {
        get
        {
            if (ponto == null)
            {
                // The shared texture must exist before PecasVisuais.Ponto is read. Linha below has
                // no texture and skips this.
                PecasVisuais.Preparar();
                ponto = Novo(PecasVisuais.Ponto, Color.white);
            }
            return ponto;
        }
    }
    private static Material ponto;

    internal static Material Linha
    {
        get
        {
            if (linha == null)
            {
                linha = Novo(null, PecasVisuais.Acesa(Color.white, 2f));
            }
            return linha;
        }
    }
    private static Material linha;

    internal static Material Particula
    {
        get
        {
            if (particula == null)
            {
                PecasVisuais.Preparar();
                particula = Novo(PecasVisuais.Ponto, PecasVisuais.Acesa(Color.white, 1.6f));
            }
            return particula;
        }
    }
    private static Material particula;

    private static Material[] runas;
    internal static Material Runa(int i)
    {
        PecasVisuais.Preparar();
        runas ??= new Material[PecasVisuais.Runas.Length];
        // The index wraps around, so with 4 runes i = 5 uses rune 1. Each rune material is created
        // once.
        int p = i % runas.Length;
        if (runas[p] == null)
        {
            runas[p] = Novo(PecasVisuais.Runas[p], Color.white);
        }
        return runas[p];
    }

    private static Material Novo(Texture2D textura, Color cor)
    {
        Material material = PecasVisuais.Material(textura, cor);
        material.name = "evlalin_juizo";
        return material;
    }

    internal static MeshRenderer Quadro(string nome, Transform pai, Material material)
    {
        if (malha == null)
        {
            // A single mesh is shared by all quads. It is a unit square centred on the origin, so
            // the transform scale equals the size in metres.
            malha = new Mesh { name = "evlalin_quadro_juizo" };
            malha.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
            malha.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
            malha.colors = new[] { Color.white, Color.white, Color.white, Color.white };
            malha.triangles = new[] { 0, 2, 1, 2, 3, 1 };
            malha.RecalculateBounds();
        }

        GameObject objeto = PecasVisuais.Objeto(nome, pai);
        objeto.AddComponent<MeshFilter>().sharedMesh = malha;
        MeshRenderer renderer = objeto.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        // The quad starts hidden until Brilho gives it a position and a visible alpha.
        renderer.enabled = false;
        return renderer;
    }

    // Coloca o quadro num ponto do mundo, virado pelo PecasVisuais.Virar, com a cor/alfa desejados.
    // `alfa` 0 apaga o quadro (desliga o renderer), o que economiza desenho fora de fase.
    internal static void Brilho(MeshRenderer quadro, Vector3 posicao, float tamanho, Color cor, float alfa)
    {
        alfa = Mathf.Clamp01(alfa);
        bool visivel = alfa > 0.005f && tamanho > 0.0001f;
        quadro.enabled = visivel;
        if (!visivel)
        {
            return;
        }

        Transform transform = quadro.transform;
        transform.position = posicao;
        // Compensa a escala do pai: o tamanho do quadro é em metros no mundo, não multiplicado a toa.
        float escalaDoPai = transform.parent != null ? Mathf.Max(0.0001f, transform.parent.lossyScale.x) : 1f;
        transform.localScale = Vector3.one * (tamanho / escalaDoPai);
        PecasVisuais.Virar(transform, false);
        bloco ??= new MaterialPropertyBlock();
        bloco.SetColor("_Color", new Color(cor.r, cor.g, cor.b, alfa));
        quadro.SetPropertyBlock(bloco);
    }

    // Dá a cor e o alfa às duas pontas do LineRenderer.
    internal static void CorDaLinha(LineRenderer linha, Color cor, float alfa)
    {
        Color c = new Color(cor.r, cor.g, cor.b, Mathf.Clamp01(alfa));
        linha.startColor = c;
        linha.endColor = c;
        // Com alfa 0 o LineRenderer nem precisa desenhar: some sem mexer no tamanho nem na posição.
        linha.enabled = alfa > 0.005f;
    }

    // Um TrailRenderer já colorido (gradiente cor→transparente) e compartilhando o material do Juízo.
    internal static TrailRenderer Rastro(Transform pai, Color cor, float tempo, float alfa)
    {
        TrailRenderer t = PecasVisuais.Objeto("juizo_rastro", pai).AddComponent<TrailRenderer>();
        t.sharedMaterial = MaterialDoRastro;
        t.time = tempo;
        t.minVertexDistance = 0.01f;
        t.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        Gradient g = new Gradient();
        g.SetKeys(
            new[] { new GradientColorKey(cor, 0f), new GradientColorKey(cor, 1f) },
            new[] { new GradientAlphaKey(alfa, 0f), new GradientAlphaKey(0f, 1f) });
        t.colorGradient = g;
        t.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        t.receiveShadows = false;
        // The trail starts off, and the caller turns on emitting when the trail should draw.
        t.emitting = false;
        return t;
    }
    internal static Material MaterialDoRastro
    {
        get
        {
            if (rastro == null)
            {
                rastro = Novo(null, PecasVisuais.Acesa(Color.white, 1.4f));
            }
            return rastro;
        }
    }
    private static Material rastro;

    // Percorre as cores em ciclo. Interpola entre as duas cores vizinhas pela fase corrente.
    internal static Color Ciclo(float t, System.Collections.Generic.IList<Color> cores)
    {
        int n = cores.Count;
        if (n == 0)
        {
            return Color.white;
        }

        if (n == 1)
        {
            return cores[0];
        }

        // For example, with 3 colours and t = 4.5, the phase is 1.5, so the colour blends from
        // cores[1] towards cores[2] at the halfway point. The cycle wraps from the last colour
        // back to the first.
        float fase = Mathf.Repeat(t, n);
        int atual = Mathf.FloorToInt(fase);
        return Color.Lerp(cores[atual % n], cores[(atual + 1) % n], Anim.Suave(0f, 1f, fase - atual));
    }

    // Saída com uma volta a mais: passa um pouco de 1 e volta para 1 no fim.
    internal static float SaidaComVolta(float t)
    {
        t = Mathf.Clamp01(t);
        // At t = 0 this gives 1 - 2.70158 + 1.70158 = 0, and at t = 1 it gives 1. Between those
        // points it rises a little above 1 before settling.
        return 1f + 2.70158f * Mathf.Pow(t - 1f, 3f) + 1.70158f * Mathf.Pow(t - 1f, 2f);
    }

    // Quantas instâncias precisam ser criadas neste quadro pela taxa por segundo. Acumula as frações para a média bater
    // e limita a criação de uma só vez a 12.
    internal static int Quantas(ref float acumulado, float porSegundo, float dt)
    {
        // For example, at 30 per second and dt = 0.02, frame 1 creates 0 and keeps 0.6. Frame 2
        // creates 1 and keeps 0.2.
        acumulado += porSegundo * dt;
        int criar = Mathf.FloorToInt(acumulado);
        acumulado -= criar;
        // Anything above 12 is dropped, not carried over, because the whole count was already
        // subtracted.
        return Mathf.Min(criar, 12);
    }

    internal static Color ComAlfa(Color cor, float alfa)
    {
        return new Color(cor.r, cor.g, cor.b, alfa);
    }
}
