using UnityEngine;

namespace Talentos;

// Uma coluna de luz: um plano vertical virado para a câmera, com brilho que pulsa e esmaece no alto.
// Compartilhada pelo Iluminado e pelo Vigilante.

internal sealed class Feixe
{
    /// <summary>
    /// 68 rows over 34 units give one vertex pair every 0.5 units, 138 vertices in all.
    /// </summary>
    private const int Linhas = 68;
    private const float Altura = 34f;

    private readonly GameObject objeto;
    private readonly Mesh malha;
    private readonly MeshRenderer renderer;
    /// <summary>
    /// Reused every frame, so Atualizar allocates nothing.
    /// </summary>
    private readonly Vector3[] vertices = new Vector3[(Linhas + 1) * 2];
    private readonly Color[] cores = new Color[(Linhas + 1) * 2];

    internal Feixe(Transform pai, Material material)
    {
        objeto = PecasVisuais.Objeto("feixe", pai);
        malha = new Mesh { name = "evlalin_feixe" };
        var uv = new Vector2[vertices.Length];
        // A textura corre de lado a lado do plano; um par de vértices por linha.
        var faixa = new int[Linhas * 6];
        for (int e = 0; e <= Linhas; e++)
        {
            // V is fixed at 0.5, so the texture only varies across the width.
            uv[e * 2] = new Vector2(0f, 0.5f);
            uv[e * 2 + 1] = new Vector2(1f, 0.5f);
            if (e < Linhas)
            {
                int p = e * 2;
                // Two triangles per row join pair p,p+1 with the next pair p+2,p+3.
                faixa[e * 6] = p; faixa[e * 6 + 1] = p + 2; faixa[e * 6 + 2] = p + 1;
                faixa[e * 6 + 3] = p + 2; faixa[e * 6 + 4] = p + 3; faixa[e * 6 + 5] = p + 1;
            }
        }
        malha.vertices = vertices;
        malha.uv = uv;
        malha.colors = cores;
        malha.triangles = faixa;
        // Caixa fixa que cobre a coluna inteira.
        malha.bounds = new Bounds(new Vector3(0f, 17f, 0f), new Vector3(4f, Altura, 4f));
        objeto.AddComponent<MeshFilter>().sharedMesh = malha;
        renderer = objeto.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        renderer.receiveShadows = false;
        // Stays hidden until the first Atualizar with visible intensity.
        renderer.enabled = false;
    }

    // Refaz a malha do feixe. "base0" é a altura onde o brilho começa a aparecer.
    internal void Atualizar(Vector3 chao, float largura, float base0, float intensidade, Color cor)
    {
        // Hides the beam without touching the mesh, which keeps its last shape.
        if (intensidade < 0.005f || largura < 0.01f)
        {
            renderer.enabled = false;
            return;
        }
        renderer.enabled = true;
        objeto.transform.position = chao;
        PecasVisuais.Virar(objeto.transform, true); // o plano fica voltado para quem olha

        float t = Time.time;
        for (int e = 0; e <= Linhas; e++)
        {
            float altura = e * Altura / Linhas;
            // 0 below base0 − 0.5 and 1 above base0 + 0.5, so moving base0 slides the lit edge
            // along the column.
            float apareceu = Anim.Suave(base0 - 0.5f, base0 + 0.5f, altura);
            // Fades out from 11.9 up to the top at 34.
            float esmaece = 1f - Anim.Suave(11.9f, Altura, altura);
            // Pulsa como potência contida, mas nunca apaga.
            float pulso = 0.72f + 0.28f * Mathf.Sin(altura * 2.6f + t * 10f);
            // Perto do chão o brilho é mais forte.
            float reforco = 1f + 0.5f * Mathf.Exp(-altura * 1.1f);

            Color c = new Color(cor.r, cor.g, cor.b, Mathf.Clamp01(intensidade * apareceu * esmaece * pulso * reforco * 0.75f));

            vertices[e * 2] = new Vector3(-largura / 2f, altura, 0f);
            vertices[e * 2 + 1] = new Vector3(largura / 2f, altura, 0f);
            cores[e * 2] = c;
            cores[e * 2 + 1] = c;
        }

        // Mesh keeps copies of the arrays, so they must be assigned again for the changes to show.
        malha.vertices = vertices; malha.colors = cores;
    }

    internal void Destruir()
    {
        // A mesh created at runtime is not freed with its GameObject, so it is destroyed
        // separately.
        Object.Destroy(malha);
        Object.Destroy(objeto);
    }
}
