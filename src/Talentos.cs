/*
 * Builds and animates a Unity UI skill tree: its nodes, the connecting paths and the data shown in
 * a side card. Interacao gives each node its hover scale, tint and left-click callback. NoUI
 * layers the glow, pulse, selection ring, border, core, icon, pips and lock disc around a node.
 * Node looks are blended over time by Definir and Atualizar. TrechoUI stacks two LinhaUI strokes
 * so a new colour can sweep along a path before the base line takes it. LinhaUI builds a feathered
 * polyline mesh cut to a filled fraction, and the remaining classes are plain data holders for the
 * target and the card.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Talentos
{
    /// <summary>
    /// Pointer handler on a node root that forwards enter, exit and left-click to optional
    /// callbacks. Update eases the scale toward the current target, so hover enlarges the node
    /// smoothly instead of snapping.
    /// </summary>
    internal sealed class Interacao : MonoBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler, IPointerClickHandler
    {
        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData dados)
        {
            dentro = true;
            // The scale goal is applied in Update, not here; at 1.2 units per second, going from 1
            // to the default 1.07 takes about 0.06 s.
            alvo = EscalaNoHover;
            // Saves the graphic's colour before tinting it 18% toward white, so Sair can restore
            // exactly that colour.
            if (Clarear != null) { corOriginal = Clarear.color; Clarear.color = Color.Lerp(corOriginal, Color.white, 0.18f); }
            AoEntrar?.Invoke();
        }
        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData dados)
        {
            Sair();
            AoSair?.Invoke();
        }
        internal System.Action AoEntrar, AoSair, AoClicar;
        internal UnityEngine.UI.Graphic Clarear;
        internal float EscalaNoHover = 1.07f;
        private bool dentro;
        private float alvo = 1f;
        private Color corOriginal;
        public void OnPointerClick(UnityEngine.EventSystems.PointerEventData dados)
        {
            // Right and middle clicks are ignored.
            if (dados.button != UnityEngine.EventSystems.PointerEventData.InputButton.Left) return;
            AoClicar?.Invoke();
        }

        /// <summary>
        /// Clears the hover state and resets the scale at once, so a node disabled while hovered
        /// does not come back enlarged or tinted. AoSair is not raised here.
        /// </summary>
        private void OnDisable() { Sair(); transform.localScale = Vector3.one; }
        private void Sair()
        {
            // The guard keeps corOriginal from being written back when no enter captured it.
            if (!dentro) return;
            dentro = false; alvo = 1f;
            if (Clarear != null) Clarear.color = corOriginal;
        }

        // Escala animada no tempo real (a árvore pode estar em pausa)
        private void Update()
        {
            // Only the x scale is read, because Update always writes x and y with the same value.
            float atual = transform.localScale.x;
            if (Mathf.Approximately(atual, alvo)) return;
            // Unscaled time keeps the animation running while the game is paused.
            float novo = Mathf.MoveTowards(atual, alvo, Time.unscaledDeltaTime * 1.2f);
            transform.localScale = new Vector3(novo, novo, 1f);
        }
    }

    /// <summary>O nó da árvore: brilho, pulso, borda, seleção, pontos e cadeado.</summary>
    internal sealed class NoUI
    {
        /// <summary>
        /// Node root holding the border, core, icon and selection ring; the glow, pulse, pips and
        /// lock are siblings under the parent instead.
        /// </summary>
        internal RectTransform Raiz;
        internal Interacao Interacao;
        private Image brilho, pulso, selecao, borda, miolo, icone;
        private RectTransform pips;
        private Image cadeado, cadeadoAro, cadeadoIcone;
        private readonly List<Image> pontos = new List<Image>();
        private readonly float tamanho, tamanhoPonto;

        /// <summary>
        /// de and para are the start and end looks of a transition that begins at mudarEm and lasts
        /// Transicao seconds.
        /// </summary>
        private VisualNo de, para;
        private float mudarEm;
        private bool mudando, temVisual;
        private const float Transicao = 0.3f;

        /// <summary>
        /// Creation order sets draw order: glow and pulse are siblings made before Raiz, so they
        /// draw behind the node. The lock is made last, so it draws over the node's corner.
        /// </summary>
        internal NoUI(Transform pai, float cx, float cy, float tamanhoNo, int espessura, float tamanhoIcone, string nomeIcone, int quantidadePontos, float tamanhoDoPonto, bool fundoNosPontos, float distanciaDosPontos)
        {
            tamanho = tamanhoNo; tamanhoPonto = tamanhoDoPonto;

            brilho = Kit.Disco(pai, Color.clear, cx, cy, tamanhoNo * 1.9f, "Brilho");
            brilho.sprite = Desenho.Brilho;

            pulso = Kit.Disco(pai, Color.clear, cx, cy, tamanhoNo, "Pulso");
            pulso.sprite = Desenho.Anel(0.09f);

            Raiz = Kit.Centro("No", pai, cx, cy, tamanhoNo, tamanhoNo);

            // Seleção (escondida até o jogador escolher)
            selecao = Kit.Pintar(Kit.Centro("Selecao", Raiz, tamanhoNo / 2f, tamanhoNo / 2f, tamanhoNo + 12f, tamanhoNo + 12f),
                Desenho.Anel(3f / (tamanhoNo + 12f)), Desenho.Cor("#ffa13c"), false, false);
            selecao.enabled = false;

            borda = Kit.Pintar(Kit.Cheio("Borda", Raiz, 0f), Desenho.Circulo, Color.white, false, true);
            miolo = Kit.Pintar(Kit.Cheio("Miolo", Raiz, espessura), Desenho.Circulo, Color.white, false, false);
            icone = Kit.Pintar(Kit.Centro("Icone", Raiz, tamanhoNo / 2f, tamanhoNo / 2f, tamanhoIcone, tamanhoIcone),
                IconesVetor.Pegar(nomeIcone, 1.8f), Color.white, false, false);
            this.Interacao = Raiz.gameObject.AddComponent<Interacao>();

            // Pontos embaixo
            if (quantidadePontos > 0)
            {
                // Pips are spaced 4 units apart; 3 pips of size 8 span 3·8 + 2·4 = 32, and with a
                // backing plate the box becomes 42 wide and 14 tall.
                float comprimento = quantidadePontos * tamanhoDoPonto + (quantidadePontos - 1) * 4f;
                float margem = fundoNosPontos ? 5f : 0f;
                pips = Kit.Retangulo("Pontos", pai, cx - comprimento / 2f - margem, cy + tamanhoNo / 2f + distanciaDosPontos, comprimento + margem * 2f, tamanhoDoPonto + (fundoNosPontos ? 6f : 0f));
                if (fundoNosPontos)
                    Kit.Pintar(pips, Desenho.Arredondado(7), new Color(20f / 255f, 14f / 255f, 9f / 255f, 0.9f), true);
                for (int i = 0; i < quantidadePontos; i++)
                {
                    // Each pip is offset by the margin and its index, and is raised 3 units when
                    // the plate adds 6 to the height, which centres it vertically.
                    Image ponto = Kit.Pintar(Kit.Retangulo("Ponto", pips, margem + i * (tamanhoDoPonto + 4f), fundoNosPontos ? 3f : 0f, tamanhoDoPonto, tamanhoDoPonto), Desenho.Circulo, Color.white);
                    pontos.Add(ponto);
                }
            }

            // Cadeado: disco escuro com aro e o ícone, escondido até o nó ficar travado
            RectTransform cad = Kit.Centro("Cadeado", pai, cx + tamanhoNo * 0.39f, cy + tamanhoNo * 0.36f, 22f, 22f);
            cadeado = Kit.Pintar(cad, Desenho.Circulo, Desenho.Cor("#120c07"));
            cadeadoAro = Kit.Pintar(Kit.Cheio("Aro", cad, 0f), Desenho.Anel(0.05f), Desenho.Cor("#4a3725"));
            cadeadoIcone = Kit.Pintar(Kit.Centro("Icone", cad, 11f, 11f, 12f, 12f), IconesVetor.Pegar("cadeado", 2.2f), Desenho.Cor("#9f8a66"));
            // The lock stays hidden until Aplicar receives a look with Cadeado set.
            cadeado.gameObject.SetActive(false);
        }

        internal void Selecionado(bool sim)
        {
            selecao.enabled = sim;
        }

        internal void TrocarIcone(string nome)
        {
            icone.sprite = IconesVetor.Pegar(nome, 1.8f);
        }

        /// <summary>Troca o visual, com transição suave no aviso e na compra.</summary>
        internal void Definir(VisualNo novo, float atraso = -1f)
        {
            // The first look, or any call with a negative delay, is applied instantly. Otherwise
            // the blend starts after atraso seconds.
            if (!temVisual || atraso < 0f) { de = novo; para = novo; mudando = false; temVisual = true; Aplicar(novo, novo, 1f); return; }
            // The new blend starts from the look shown right now, so a change arriving
            // mid-transition continues from the blended colours without jumping.
            de = Atual();
            para = novo;
            mudarEm = Time.unscaledTime + atraso;
            mudando = true;
        }

        private VisualNo Atual()
        {
            // Rebuilds what is on screen at this moment: para's fields with border, core and icon
            // colours blended by elapsed time, or de before the delay ends.
            if (!mudando) return para;
            float t = Mathf.Clamp01((Time.unscaledTime - mudarEm) / Transicao);
            if (t <= 0f) return de;
            VisualNo v = para;
            v.Borda = Color.Lerp(de.Borda, para.Borda, t);
            v.Miolo = Color.Lerp(de.Miolo, para.Miolo, t);
            v.Icone = Color.Lerp(de.Icone, para.Icone, t);
            return v;
        }

        /// <summary>Pulso animado quando o jogador pode comprar.</summary>
        internal void Atualizar(float agora)
        {
            // Must be called every frame with unscaled time; nothing is drawn before the first
            // Definir.
            if (!temVisual) return;
            float t = 1f;
            if (mudando)
            {
                t = Mathf.Clamp01((agora - mudarEm) / Transicao);
                Aplicar(de, para, t);
                // The transition flag is cleared only after a final Aplicar at t = 1, so the end
                // look is fully applied.
                if (t >= 1f) mudando = false;
            }
            if (para.Pode && !mudando)
            {
                // Each 1.8 s cycle, the ring grows during the first 70% (1.26 s) and then holds at
                // full size with zero alpha. At agora = 0.63, fase = 0.35 / 0.7 = 0.5.
                float fase = Mathf.Clamp01((agora % 1.8f) / 1.8f / 0.7f);
                // The ring grows by 24 units at most whatever the node size: for a size of 48 and
                // fase 0.5, g = 1 + 0.5·24/48 = 1.25, and alpha is 0.65·0.5 = 0.325.
                float g = 1f + fase * (24f / tamanho);
                pulso.rectTransform.localScale = new Vector3(g, g, 1f);
                pulso.color = new Color(63f / 255f, 208f / 255f, 192f / 255f, 0.65f * (1f - fase));
            }
            else if (pulso.color.a > 0f)
                pulso.color = Color.clear;
        }

        /// <summary>
        /// Only the three main colours are blended. Pips, glow and lock state switch to b only when
        /// t reaches 1.
        /// </summary>
        private void Aplicar(VisualNo a, VisualNo b, float t)
        {
            borda.color = Color.Lerp(a.Borda, b.Borda, t);
            miolo.color = Color.Lerp(a.Miolo, b.Miolo, t);
            icone.color = Color.Lerp(a.Icone, b.Icone, t);
            VisualNo atual = t >= 1f ? b : a;
            for (int i = 0; i < pontos.Count; i++)
            {
                // Missing or short pip colour arrays leave the extra pips transparent.
                Color c = atual.Pontos != null && i < atual.Pontos.Length ? atual.Pontos[i] : Color.clear;
                pontos[i].color = c;
            }
            // Cadeado: durante a transição some aos poucos se o visual novo não o tiver
            bool vai = a.Cadeado && (t < 1f || b.Cadeado);
            cadeado.gameObject.SetActive(vai || b.Cadeado);
            if (cadeado.gameObject.activeSelf)
            {
                float k = b.Cadeado ? 1f : 1f - t;
                cadeado.color = Desenho.ComAlfa(Desenho.Cor("#120c07"), k);
                cadeadoIcone.color = Desenho.ComAlfa(Desenho.Cor("#9f8a66"), k);
                cadeadoAro.color = Desenho.ComAlfa(Desenho.Cor("#4a3725"), k);
            }
            bool comBrilho = t >= 1f ? b.Brilho : a.Brilho;
            Color cor = t >= 1f ? b.CorBrilho : a.CorBrilho;
            brilho.color = comBrilho ? Desenho.ComAlfa(cor, 0.45f) : Color.clear;
        }

        internal float Tamanho => tamanho;
        internal float TamanhoPonto => tamanhoPonto;
    }

    /// <summary>Um caminho entre dois nós, desenhado em duas camadas no mesmo traço.</summary>
    internal sealed class TrechoUI
    {
        /// <summary>
        /// baseLinha shows the settled colour; sobre shares the same points and is drawn on top as
        /// the advancing fill.
        /// </summary>
        private readonly LinhaUI baseLinha, sobre;
        private Color corNova;
        private float inicio, duracao;
        private bool linear, enchendo;

        internal TrechoUI(Transform pai, IList<Vector2> pontos, float largura, Color cor)
        {
            baseLinha = Criar(pai, "Linha", pontos, largura);
            sobre = Criar(pai, "Enchendo", pontos, largura);
            baseLinha.color = cor;
            sobre.Preenchido = 0f;
            corNova = cor;
        }

        private static LinhaUI Criar(Transform pai, string nome, IList<Vector2> pontos, float largura)
        {
            RectTransform raiz = Kit.Cheio(nome, pai, 0f);
            // Points come with y growing downward; with a top-left pivot they are mirrored to the
            // UI's upward y.
            raiz.pivot = new Vector2(0f, 1f);
            LinhaUI linha = raiz.gameObject.AddComponent<LinhaUI>();
            linha.raycastTarget = false;
            List<Vector2> convertidos = new List<Vector2>(pontos.Count);
            foreach (Vector2 p in pontos) convertidos.Add(new Vector2(p.x, -p.y));
            linha.Definir(convertidos, largura);
            return linha;
        }
        internal void SubirCamada()
        {
            // Moves only the fill stroke to the top of its siblings, so a sweep is drawn above
            // other paths.
            sobre.transform.SetAsLastSibling();
        }
        /// <summary>
        /// While a fill is running this reports the colour being filled in, not the one still on
        /// the base line.
        /// </summary>
        internal Color Cor => enchendo ? corNova : baseLinha.color;
        internal void Definir(Color cor)
        {
            enchendo = false;
            corNova = cor;
            baseLinha.color = cor;
            sobre.Preenchido = 0f;
        }

        internal void Encher(Color cor, float atraso, float tempo, bool ritmoLinear)
        {
            // Starting a fill over an unfinished one commits the earlier target colour to the base
            // first, so that colour is not lost.
            if (enchendo) baseLinha.color = corNova;
            corNova = cor;
            sobre.color = cor;
            sobre.Preenchido = 0f;
            inicio = Time.unscaledTime + atraso;
            // Durations below 0.05 s are raised to 0.05 s.
            duracao = Mathf.Max(0.05f, tempo);
            linear = ritmoLinear;
            enchendo = true;
        }

        internal void Atualizar(float agora)
        {
            // Nothing happens before the delay ends, so sobre stays at zero fill during the wait.
            if (!enchendo || agora < inicio) return;
            float t = Mathf.Clamp01((agora - inicio) / duracao);
            sobre.Preenchido = linear ? t : Kit.Suave(t);
            // At the end the base takes the new colour and the overlay is emptied in the same
            // frame, so the line shows no gap.
            if (t >= 1f) { baseLinha.color = corNova; sobre.Preenchido = 0f; enchendo = false; }
        }
    }

    /// <summary>
    /// Um traço de bordas suaves, cortado pela fração preenchida.
    /// </summary>
    internal sealed class LinhaUI : MaskableGraphic
    {
        /// <summary>
        /// Width in units of the fade band added outside each edge of the stroke.
        /// </summary>
        private const float Pena = 1f;            // a borda do traço some virando transparente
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
            get => preenchido;
            set
            {
                // Values are clamped to 0..1, and the mesh is rebuilt only when the value really
                // changes.
                value = Mathf.Clamp01(value);
                if (Mathf.Approximately(preenchido, value)) return;
                preenchido = value;
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (pontos.Count < 2 || preenchido <= 0f) return;

            float total = 0f;
            for (int i = 0; i + 1 < pontos.Count; i++) total += Vector2.Distance(pontos[i], pontos[i + 1]);
            // The visible part is measured along the path's length, not by point count.
            float passou = total * preenchido;

            // Só o que já acendeu é desenhado
            visiveis.Clear();
            visiveis.Add(pontos[0]);
            float acum = 0f;
            for (int i = 0; i + 1 < pontos.Count; i++)
            {
                float tam = Vector2.Distance(pontos[i], pontos[i + 1]);
                // Keeps every point up to the fill length and cuts the last segment by
                // interpolation. Example: (0,0),(10,0),(10,10) at 0.75 gives a length of 15, so
                // the cut point is (10,5).
                if (acum + tam >= passou)
                {
                    // A zero-length segment counts as fully reached.
                    float q = tam > 0f ? (passou - acum) / tam : 1f;
                    visiveis.Add(Vector2.Lerp(pontos[i], pontos[i + 1], q));
                    break;
                }
                visiveis.Add(pontos[i + 1]);
                acum += tam;
            }
            if (visiveis.Count < 2) return;

            Color32 cor = color;
            Color32 transparente = cor;
            transparente.a = 0;
            float raio = largura / 2f;

            // Four vertices per point, from left to right: transparent outer edge, two solid core
            // edges, transparent outer edge. Joining two points makes three quad strips, the core
            // and two feathers.
            for (int i = 0; i < visiveis.Count; i++)
            {
                Vector2 normal = Normal(i, out float escala);
                Vector2 p = visiveis[i];
                Vector2 d = normal * escala;
                vh.AddVert(p - d * (raio + Pena), transparente, Vector4.zero);
                vh.AddVert(p - d * raio, cor, Vector4.zero);
                vh.AddVert(p + d * raio, cor, Vector4.zero);
                vh.AddVert(p + d * (raio + Pena), transparente, Vector4.zero);
                if (i == 0) continue;
                int a = (i - 1) * 4, b = i * 4;
                for (int k = 0; k < 3; k++)
                {
                    vh.AddTriangle(a + k, b + k, b + k + 1);
                    vh.AddTriangle(a + k, b + k + 1, a + k + 1);
                }
            }
        }

        /// <summary>Normal alisada pela média das duas retas, com teto no canto.</summary>
        private Vector2 Normal(int i, out float escala)
        {
            escala = 1f;
            // Ends have only one neighbour segment, so both normals match at the tips and the end
            // is cut square.
            Vector2 antes = i > 0 ? (visiveis[i] - visiveis[i - 1]).normalized : Vector2.zero;
            Vector2 depois = i + 1 < visiveis.Count ? (visiveis[i + 1] - visiveis[i]).normalized : Vector2.zero;
            if (antes == Vector2.zero) antes = depois;
            if (depois == Vector2.zero) depois = antes;
            Vector2 n1 = new Vector2(-antes.y, antes.x);
            Vector2 n2 = new Vector2(-depois.y, depois.x);
            // The averaged normal is stretched by 1/cos of half the turn so the stroke keeps its
            // width at corners; turns over 120° (cosine at or below 0.5) are capped at 2× to avoid
            // long spikes.
            Vector2 media = (n1 + n2).normalized;
            // A full reversal cancels the two normals, so the first one is used unscaled.
            if (media == Vector2.zero) return n1;
            float quanto = Vector2.Dot(media, n1);
            escala = quanto > 0.5f ? 1f / quanto : 2f;
            return media;
        }

        /// <summary>Pontos de uma curva de Bézier cúbica.</summary>
        internal static List<Vector2> Curva(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, int passos = 24)
        {
            // Returns passos + 1 points, both ends included; the default 24 steps gives 25 samples
            // from p0 to p3 in the standard cubic Bernstein form.
            List<Vector2> saida = new List<Vector2>(passos + 1);
            for (int i = 0; i <= passos; i++)
            {
                float q = (float)i / passos;
                float r = 1f - q;
                saida.Add(r * r * r * p0 + 3f * r * r * q * p1 + 3f * r * q * q * p2 + q * q * q * p3);
            }
            return saida;
        }
    }

    // =====================================================================
    //  Modelo de dados
    // =====================================================================

    /// <summary>O que o jogador está olhando agora.</summary>
    internal sealed class Alvo
    {
        internal TipoAlvo Tipo;
        internal string Id;
        internal int Numero;
        internal Ramo Ramo;

        internal bool Igual(Alvo outro)
        {
            // Ramo is compared by reference, so two targets on equal but separate branch objects
            // are not the same.
            return outro != null && outro.Tipo == Tipo && outro.Id == Id && outro.Numero == Numero && ReferenceEquals(outro.Ramo, Ramo);
        }
    }

    internal sealed class LinhaDaFicha
    {
        internal string Rotulo, Valor;
        internal Color Cor;
    }

    internal sealed class ChipDaFicha
    {
        internal string Texto;
        internal Color Ponto, Borda, CorTexto;
        internal bool Ativo;
        internal Action Acao;
    }
    internal sealed class GrupoDePontos { internal readonly List<Color> Pontos = new List<Color>(); internal bool Destaque; }

    internal sealed class BotaoDaFicha
    {
        internal readonly string Texto;
        internal readonly bool Ativo;
        internal readonly Action Acao;
        /// <summary>
        /// A button with no action is always built inactive, whatever ativo says.
        /// </summary>
        internal BotaoDaFicha(string texto, bool ativo, Action acao = null) { Texto = texto; Ativo = ativo && acao != null; Acao = acao; }
    }

    internal sealed class PlanoDeAnimacao
    {
        internal Talento Talento;
        internal Ramo Ramo;
        internal int No = -1;
    }

    /// <summary>O que um estado da ficha mostra.</summary>
    internal sealed class Ficha
    {
        internal string Icone;
        internal Color IconeCor, Fundo, Borda;
        internal List<Color> Pontos;
        internal List<GrupoDePontos> Grupos;
        internal string NivelTexto;
        internal string ChipsTitulo;
        internal List<ChipDaFicha> Chips;
        internal string ProgressoTexto;
        internal string Aviso;
        internal bool LinkDaArma;
        internal BotaoDaFicha B1, B2;
        internal string Sub = "", Titulo = "";
        internal readonly List<LinhaDaFicha> Linhas = new List<LinhaDaFicha>();
        internal float Progresso = -1f;

        /// <summary>
        /// Lines keep the order in which they are added.
        /// </summary>
        internal void Linha(string rotulo, string valor, Color cor)
        {
            Linhas.Add(new LinhaDaFicha { Rotulo = rotulo, Valor = valor, Cor = cor });
        }
    }
}
