using System.Collections.Generic;
using UnityEngine;

namespace Talentos;

// Espinhos de malha acrescentados ao modelo da espada, com o mesmo material
// da lâmina.
internal static class EspinhosDaEspada
{
    // Centro da lâmina no modelo.
    private const float CX = .0036f;

    /// <summary>
    /// Offsets are in the model's local units, with z along the blade.
    /// </summary>
    private const float CY = .0020f;
    // Meia-largura aproximada da lâmina na altura z.
    private static float MeiaLargura(float z) => .041f - .0047f * (z - .15f);

    // Quatro espinhos alternados ao longo do fio, um par lateral e um na
    // extremidade de trás, numa malha só, filha de attach.
    internal static void Adicionar(GameObject prefab)
    {
        var attach = prefab.transform.Find("attach");
        var bojo = attach?.Find("default");
        var malha = bojo?.GetComponent<MeshRenderer>();
        if (malha == null)
        {
            Plugin.Log.LogWarning("Espinhos da espada: o modelo não tem attach/default; a espada fica sem espinhos."); return;
        }

        var vertices = new List<Vector3>();
        var triangulos = new List<int>();

        float[] alturas = [.31f, .43f, .55f, .67f];
        for (int j = 0; j < alturas.Length; j++)
        {
            // Even spikes go on the +x side and odd spikes on -x.
            float lado = j % 2 == 0 ? 1f : -1f, z = alturas[j];
            // The scale falls linearly from 1 for the first spike to 0.7 for the last.
            float tamanho = 1f - .30f * j / (alturas.Length - 1f);
            Espinho(vertices, triangulos,
                new Vector3(CX + lado * (MeiaLargura(z) - .004f), CY + .0000f, z),
                new Vector3(lado, 0f, .30f),
                new Vector3(lado * .62f, 0f, 1f),
                .080f * tamanho, .024f * tamanho, .42f, Vector3.forward, 1.5f);
        }
        foreach (float lado in new[] { 1f, -1f })
        {
            // The two x values differ because the sides of the model are not symmetric. Each spike
            // is moved .010 inward.
            float x = lado > 0 ? .1323f : -.1251f;
            Espinho(vertices, triangulos,
                new Vector3(x - lado * .010f, CY + .0000f, .128f),
                new Vector3(lado, 0f, .30f),
                new Vector3(lado * .30f, 0f, 1f),
                .092f, .018f, .55f, Vector3.forward, 1.25f);
        }

        // This spike points backward, so its wide axis is right, because forward would be parallel
        // to the tube.
        Espinho(vertices, triangulos,
            new Vector3(CX + 0f, CY + .0000f, -.160f),
            Vector3.back,
            Vector3.back,
            .040f, .012f, 1f,
            Vector3.right, 1.25f);

        var cor = new Color[vertices.Count];
        // White keeps the blade material's color unchanged.
        for (int i = 0; i < cor.Length; i++) cor[i] = Color.white; // o shader da malha multiplica a cor do vértice

        var malhaEsp = new Mesh { name = "evlalin_espinhos" };
        malhaEsp.SetVertices(vertices);
        malhaEsp.colors = cor;
        malhaEsp.SetTriangles(triangulos, 0);
        malhaEsp.RecalculateBounds();

        var visual = new GameObject("evlalin_espinhos") { layer = malha.gameObject.layer };
        // worldPositionStays false keeps the vertices in attach's local space, the same space as
        // the blade.
        visual.transform.SetParent(attach, false);
        visual.AddComponent<MeshFilter>().sharedMesh = malhaEsp;
        visual.AddComponent<MeshRenderer>().sharedMaterial = malha.sharedMaterial;
    }

    private static void Espinho(List<Vector3> vertices, List<int> triangulos,
        Vector3 p0, Vector3 direcaoNaBase, Vector3 direcaoNaPonta, float comprimento, float raio,
        float achatamento, Vector3 eixoLargo, float perfil)
    {
        // p1 is the Bézier control point and p2 is the tip. Each leg is half the length.
        var p1 = p0 + direcaoNaBase.normalized * (comprimento * .5f);
        var p2 = p1 + direcaoNaPonta.normalized * (comprimento * .5f);
        int inicio = vertices.Count;
        const int lados = 6;

        // Um espinho é um tubo de seis lados ao longo de uma curva de Bézier
        // quadrática: quatro anéis que afinam até a ponta, achatados no eixo
        // perpendicular a eixoLargo.
        for (int d = 0; d < 4; d++)
        {
            // t runs 0, .25, .5, .75. The tip is a separate vertex, so every spike adds 4 × 6 + 1
            // = 25 vertices.
            float t = d / 4f, u = 1f - t;
            var centro = u * u * p0 + 2f * u * t * p1 + t * t * p2;
            var tan = (2f * u * (p1 - p0) + 2f * t * (p2 - p1)).normalized;
            // eixoLargo must not be parallel to the tangent, or this vector becomes zero and the
            // ring collapses.
            var n = Vector3.ProjectOnPlane(eixoLargo, tan).normalized;
            var b = Vector3.Cross(tan, n);
            // With perfil 1.5, the ring at t = .5 has .5^1.5 ≈ .35 of the base radius.
            float r = raio * Mathf.Pow(u, perfil);
            for (int i = 0; i < lados; i++)
            {
                float a = Mathf.PI * 2f * i / lados;
                vertices.Add(centro + (Mathf.Cos(a) * r) * n + (Mathf.Sin(a) * r * achatamento) * b);
            }
        }
        vertices.Add(p2); // a ponta
        int ponta = vertices.Count - 1;

        // Three bands join the four rings, with two triangles per side. The base ring stays open.
        for (int anel = 0; anel < 3; anel++)
        {
            for (int j = 0; j < lados; j++)
            {
                int a0 = inicio + anel * lados + j, a1 = inicio + anel * lados + (j + 1) % lados;
                int b1 = inicio + (anel + 1) * lados + (j + 1) % lados, b0 = inicio + (anel + 1) * lados + j;
                triangulos.AddRange([a0, a1, b1, a0, b1, b0]);
            }
        }
        // The last ring closes onto the tip as a triangle fan.
        int base_ = inicio + 3 * lados;
        for (int j = 0; j < lados; j++)
            triangulos.AddRange([base_ + j, base_ + (j + 1) % lados, ponta]);
    }
}
