using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>
    /// Um trecho da arvore: a linha de base e, por cima, o mesmo trecho aceso crescendo com a cor nova.
    /// </summary>
    internal sealed class TrechoUI
    {
        private readonly LinhaUI baseLinha;
        private readonly LinhaUI sobre;
        private Color corNova;
        private float inicio;
        private float duracao;
        private bool linear;
        private bool enchendo;

        internal TrechoUI(Transform pai, IList<Vector2> pontos, float largura, Color cor)
        {
            // Base is created first, so the filling copy draws over it.
            baseLinha = Criar(pai, "Linha", pontos, largura);
            sobre = Criar(pai, "Enchendo", pontos, largura);
            baseLinha.color = cor;
            sobre.Preenchido = 0f;
            corNova = cor;
        }

        private static LinhaUI Criar(Transform pai, string nome, IList<Vector2> pontos, float largura)
        {
            var rect = Kit.Cheio(nome, pai);
            // A top-left pivot puts the local origin at the top-left corner. Design points are
            // flipped to negative y to match.
            rect.pivot = new Vector2(0f, 1f);
            var linha = rect.gameObject.AddComponent<LinhaUI>();
            linha.raycastTarget = false;
            var locais = new List<Vector2>(pontos.Count);
            foreach (var ponto in pontos)
            {
                locais.Add(new Vector2(ponto.x, -ponto.y));
            }
            linha.Definir(locais, largura);
            return linha;
        }

        /// <summary>
        /// Deixa a linha que enche acima das outras.
        /// </summary>
        internal void SubirCamada()
        {
            // The last sibling draws on top, above other segments sharing the parent.
            sobre.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Cor que a linha deve ter. Se ela esta enchendo, e a que chega no fim, nao a que esta na tela.
        /// </summary>
        internal Color Cor => enchendo ? corNova : baseLinha.color;

        internal void Definir(Color cor)
        {
            enchendo = false;
            corNova = cor;
            baseLinha.color = cor;
            sobre.Preenchido = 0f;
        }

        internal void Encher(Color cor, float atraso, float tempo, bool ritmoLinear = false)
        {
            // se ja estava enchendo, a cor antiga fica firme e a nova vale so para o pedaco que chega agora
            if (enchendo)
            {
                // A refill that starts mid-fill locks in the previous target color on the base.
                // Only the newly arriving part uses the new color.
                baseLinha.color = corNova;
            }
            corNova = cor;
            sobre.color = cor;
            sobre.Preenchido = 0f;
            inicio = Time.unscaledTime + atraso;
            // Minimum of 0.05 s, so zero or negative times never divide by zero.
            duracao = Mathf.Max(0.05f, tempo);
            linear = ritmoLinear;
            enchendo = true;
        }

        internal void Atualizar(float agora)
        {
            // Before inicio nothing changes, and the base keeps its old color.
            if (!enchendo || agora < inicio)
            {
                return;
            }
            float t = Mathf.Clamp01((agora - inicio) / duracao);
            sobre.Preenchido = linear ? t : Kit.Suave(t);
            if (t >= 1f)
            {
                // When finished, the base takes the new color and the overlay empties. The screen
                // looks the same before and after this switch.
                baseLinha.color = corNova;
                sobre.Preenchido = 0f;
                enchendo = false;
            }
        }
    }

    /// <summary>
    /// Desenha uma polilinha com bordas suavizadas, revelada a partir do inicio por um parametro entre 0 e 1.
    /// </summary>
    internal sealed class LinhaUI : MaskableGraphic
    {
        /// <summary>
        /// Each side gets a 1-unit soft edge that fades to alpha 0.
        /// </summary>
        private const float Pena = 1f;

        private readonly List<Vector2> pontos = new List<Vector2>();
        private readonly List<Vector2> visiveis = new List<Vector2>();
        private float largura = 6f;
        private float preenchido = 1f;

        internal void Definir(IList<Vector2> novos, float novaLargura)
        {
            pontos.Clear();
            pontos.AddRange(novos);
            largura = novaLargura;
            SetVerticesDirty();
        }

        internal float Preenchido
        {
            get { return preenchido; }
            set
            {
                // Clamped to 0..1. The mesh is rebuilt only when the value actually changes.
                value = Mathf.Clamp01(value);
                if (!Mathf.Approximately(preenchido, value))
                {
                    preenchido = value;
                    SetVerticesDirty();
                }
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            // With fewer than two points, or nothing filled, no mesh is drawn.
            if (pontos.Count < 2 || preenchido <= 0f)
            {
                return;
            }

            float total = 0f;
            for (int i = 0; i + 1 < pontos.Count; i++)
            {
                total += Vector2.Distance(pontos[i], pontos[i + 1]);
            }
            // Segments of 30 and 50 give a total of 80. At 0.5 the target is 40: the whole first
            // segment, then 10/50 = 0.2 into the second.
            float alvo = total * preenchido;

            // ponto inicial + cada ponto ate o ponto final interpolado dentro do segmento em curso
            visiveis.Clear();
            visiveis.Add(pontos[0]);
            float andado = 0f;
            for (int i = 0; i + 1 < pontos.Count; i++)
            {
                float comprimento = Vector2.Distance(pontos[i], pontos[i + 1]);
                if (andado + comprimento >= alvo)
                {
                    // A zero-length segment counts as fully reached.
                    float quanto = comprimento > 0f ? (alvo - andado) / comprimento : 1f;
                    visiveis.Add(Vector2.Lerp(pontos[i], pontos[i + 1], quanto));
                    break;
                }
                visiveis.Add(pontos[i + 1]);
                andado += comprimento;
            }
            if (visiveis.Count < 2)
            {
                return;
            }

            Color32 centro = color;
            Color32 fora = centro;
            // Graphic.color goes into the vertices. The outer edge shares the same color with
            // alpha 0.
            fora.a = 0;
            float meia = largura / 2f;

            for (int i = 0; i < visiveis.Count; i++)
            {
                Vector2 normal = Normal(i, out float escala);
                Vector2 p = visiveis[i];
                Vector2 empurrao = normal * escala;

                // quadrilatero da secao: uma pena para fora de cada lado, colada, sem buraco nem costela
                vh.AddVert(p - empurrao * (meia + Pena), fora, Vector2.zero);
                vh.AddVert(p - empurrao * meia, centro, Vector2.zero);
                vh.AddVert(p + empurrao * meia, centro, Vector2.zero);
                vh.AddVert(p + empurrao * (meia + Pena), fora, Vector2.zero);

                if (i == 0)
                {
                    continue;
                }
                int antes = (i - 1) * 4;
                int depois = i * 4;
                // Between two sections there are three strips: left edge, core and right edge.
                // Each strip takes two triangles.
                for (int lado = 0; lado < 3; lado++)
                {
                    vh.AddTriangle(antes + lado, depois + lado, depois + lado + 1);
                    vh.AddTriangle(antes + lado, depois + lado + 1, antes + lado + 1);
                }
            }
        }

        /// <summary>
        /// Normal do ponto i. Numa quina a normal fica na bissetriz e a secao cresce no mesmo fator,
        /// limitado a duas vezes a largura.
        /// </summary>
        private Vector2 Normal(int i, out float escala)
        {
            escala = 1f;
            Vector2 antes = i > 0 ? (visiveis[i] - visiveis[i - 1]).normalized : Vector2.zero;
            Vector2 depois = i + 1 < visiveis.Count ? (visiveis[i + 1] - visiveis[i]).normalized : Vector2.zero;
            // At the endpoints only one direction exists, so it is used for both sides.
            if (antes == Vector2.zero)
            {
                antes = depois;
            }
            if (depois == Vector2.zero)
            {
                depois = antes;
            }
            Vector2 normalAntes = new Vector2(-antes.y, antes.x);
            Vector2 normalDepois = new Vector2(-depois.y, depois.x);
            Vector2 bissetriz = (normalAntes + normalDepois).normalized;
            // A full reversal cancels the two normals, so the incoming normal is used instead.
            if (bissetriz == Vector2.zero)
            {
                return normalAntes;
            }
            // alarga na quina para a faixa nao afinar, mas nunca passa duas vezes a largura
            float ajuste = Vector2.Dot(bissetriz, normalAntes);
            // A 90° corner gives dot ≈ 0.707 and scale ≈ 1.41. Turns of 120° or more (dot ≤ 0.5)
            // cap at 2.
            escala = ajuste > 0.5f ? 1f / ajuste : 2f;
            return bissetriz;
        }

        /// <summary>
        /// Curva de Bezier em pontos de canto superior-esquerdo.
        /// </summary>
        internal static List<Vector2> Curva(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int passos = 24)
        {
            var lista = new List<Vector2>(passos + 1);
            for (int i = 0; i <= passos; i++)
            {
                // Returns passos + 1 points, from p0 at t = 0 to p3 at t = 1.
                float t = (float)i / passos;
                float u = 1f - t;
                lista.Add(u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3);
            }
            return lista;
        }
    }
}
