/*
 * Builds and drives a full-screen talent window with two views: the class tree, with up to three
 * talents in each of three rows and, on most tabs, a root holding the class power and spectral
 * weapon, and the weapon tree, whose branches radiate from the weapon over three rings. The frame
 * is built once, and every view or tab change goes through Remontar. Remontar empties the shared
 * Nos, Trechos, Agendados and Selecionaveis lists, rebuilds header, tabs, footer and tree, then
 * calls AtualizarEstado to colour everything for the local player. Hovering or clicking sets the
 * static hover and selecao targets, and MostrarPainel redraws the right-hand detail panel from a
 * Ficha built for the shown target. Purchases go through Comprar with an animation plan, so
 * segments fill in sequence, and Atualizar must run every frame to advance those fills, fire
 * scheduled actions and handle Q / E.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Talentos
{
    // A janela dos talentos: a árvore de cada classe e a árvore da arma espectral,
    // tudo desenhado em código.
    internal static class Janela
    {
        // Paleta.
        internal static readonly Color Claro = Desenho.Cor("#e9d5ac");
        internal static readonly Color TituloCor = Desenho.Cor("#f4ddb0");
        internal static readonly Color Rotulo = Desenho.Cor("#a58f6a");
        internal static readonly Color SubCor = Desenho.Cor("#b9a27a");
        internal static readonly Color NivelCor = Desenho.Cor("#cdb68c");
        internal static readonly Color Dourado = Desenho.Cor("#ffe39a");
        internal static readonly Color Proximo = Desenho.Cor("#ffd59a");
        internal static readonly Color Agora = Desenho.Cor("#c6f4ee");
        internal static readonly Color AvisoCor = Desenho.Cor("#ffb38a");
        internal static readonly Color MensagemCor = Desenho.Cor("#7fe3d6");
        internal static readonly Color Laranja = Desenho.Cor("#ffa13c");
        internal static readonly Color PontoVazio = Desenho.Cor("#3b2d20");
        internal static readonly Color PontoTeal = Desenho.Cor("#3fd0c0");
        internal static readonly Color PontoOuro = Desenho.Cor("#f2c14e");

        // Medidas da janela.
        const float Largura = 1120f;
        const float Altura = 744f;
        const float AlturaTotal = 786f; // quadro + 42px de dicas de teclas embaixo
        const float LarguraArea = 720f;
        const float AlturaArea = 600f;
        const float LarguraPainel = 336f;

        /// <summary>
        /// Root object of the whole window. It stays null until the first Abrir calls Construir,
        /// and its active flag is what Aberta reports.
        /// </summary>
        static GameObject raiz;
        static RectTransform quadro;
        static RectTransform cabecalho;
        static RectTransform abas;
        static RectTransform area;
        static RectTransform painel;
        static RectTransform rodape;
        /// <summary>
        /// Text of the balance counter, recreated by every MontarCabecalho. AtualizarEstado sizes
        /// and places the counter's box from this text's preferred width.
        /// </summary>
        static Text saldo;
        /// <summary>
        /// View and class tab survive closing and reopening. Abrir always resets the view to
        /// Classe, but it only changes the tab when the player has a chosen power.
        /// </summary>
        static Vista vista = Vista.Classe;
        static Arvore aba = Arvore.Guerreiro;
        /// <summary>
        /// Weapon whose tree is shown in the Arma view. When it is null, MontarArma falls back to
        /// the weapon of the current tab's power, or else the first weapon.
        /// </summary>
        static ArmaEspectral arma;
        /// <summary>
        /// hover wins over selecao in MostrarPainel, so leaving a node brings the panel back to the
        /// last clicked target, or to the tree sheet when nothing was clicked.
        /// </summary>
        static Alvo hover;
        static Alvo selecao;
        /// <summary>
        /// Text returned by the last purchase or element pick, drawn under the panel buttons. It is
        /// cleared whenever the target, tab or view changes.
        /// </summary>
        static string mensagem = "";
        /// <summary>
        /// Every node and segment of the current view, ticked each frame by Atualizar. Remontar
        /// empties both lists before building the new view, so old elements are no longer animated.
        /// </summary>
        static readonly List<NoUI> Nos = new List<NoUI>();
        static readonly List<TrechoUI> Trechos = new List<TrechoUI>();
        /// <summary>
        /// Each entry pairs an unscaled-time deadline with an action. Atualizar runs and removes an
        /// entry once its time is reached, and Remontar drops any that are still pending.
        /// </summary>
        static readonly List<KeyValuePair<float, Action>> Agendados = new List<KeyValuePair<float, Action>>();
        /// <summary>
        /// Each target paired with the callback that turns its highlight on or off. MarcarSelecao
        /// passes every callback whether its target is currently hovered or selected.
        /// </summary>
        static readonly List<KeyValuePair<Alvo, Action<bool>>> Selecionaveis = new List<KeyValuePair<Alvo, Action<bool>>>();

        // A árvore da arma: a raiz é a própria arma, no meio dos três anéis.
        static readonly Vector2 RaizDaArma = new Vector2(360f, 530f);
        /// <summary>
        /// Distance from the weapon root to nodes 0, 1 and 2 of a branch. Posicao indexes this
        /// array by node number, which ties every branch to exactly three nodes.
        /// </summary>
        static readonly float[] Raios = { 150f, 255f, 355f };
        /// <summary>
        /// Seconds each weapon segment takes to fill when a purchase animates its branch.
        /// AtualizarArma chains the changed segments one after another at this pace.
        /// </summary>
        const float TempoRamo = 0.4f;
        /// <summary>
        /// Weapon tree segments and nodes, keyed by Chave (branch id followed by node index).
        /// MontarArma fills both dictionaries and AtualizarArma reads them.
        /// </summary>
        static readonly Dictionary<string, TrechoUI> TrechosDaArma = new Dictionary<string, TrechoUI>();
        static readonly Dictionary<string, NoUI> NosDaArma = new Dictionary<string, NoUI>();
        /// <summary>
        /// Strip at the top of the weapon area holding the damage line and one tag per branch.
        /// MontarResumo clears and refills it on every state update.
        /// </summary>
        static RectTransform resumo;
        static Text nivelDaPotencia;

        enum Vista { Classe, Arma }

        /// <summary>
        /// Order matters: the value indexes CorBorda, CorMiolo, CorIcone and CorGalho, so each of
        /// those arrays lists its colours as Bloq, Aberto, Parcial, Max.
        /// </summary>
        enum Estado { Bloq, Aberto, Parcial, Max }

        // Cores por estado do nó (fechado, aberto, parcial, completo) e dos galhos.
        static readonly Color[] CorBorda = { Desenho.Cor("#3b2d20"), Desenho.Cor("#8c6b44"), Desenho.Cor("#3fd0c0"), Desenho.Cor("#f2c14e") };
        static readonly Color[] CorMiolo = { Desenho.Cor("#1c150f"), Desenho.Cor("#2d2115"), Desenho.Cor("#12302d"), Desenho.Cor("#3a2c0e") };
        static readonly Color[] CorIcone = { Desenho.Cor("#6a5b48"), Desenho.Cor("#e2cba0"), Desenho.Cor("#c6f4ee"), Desenho.Cor("#ffe39a") };
        static readonly Color[] CorGalho = { Desenho.Cor("#35281b"), Desenho.Cor("#6e5132"), Desenho.Cor("#2fa79a"), Desenho.Cor("#c9a03c") };
        static readonly Color Aceso = Desenho.Cor("#2fa79a");
        static readonly Color Ouro = Desenho.Cor("#c9a03c");
        static readonly Color Madeira = Desenho.Cor("#6e5132");
        static readonly Color Escuro = Desenho.Cor("#35281b");
        static readonly Color Fechada = Desenho.Cor("#8c6b44");

        // Posições das fileiras: com a raiz das classes, as fileiras ficam mais altas para
        // dar lugar à raiz embaixo; sem ela (Utilidades), se espalham pela área.
        sealed class Disposicao
        {
            internal float[] Centro; // y do nó da fileira, índice 1..3
            internal float[] Divisoria; // y do rótulo da fileira, índice 2..3
        }
        /// <summary>
        /// X of the left, middle and right talent in each row. The middle one sits on the trunk at
        /// 360, the horizontal centre of the 720-wide area.
        /// </summary>
        static readonly float[] Xs = { 110f, 360f, 610f };
        /// <summary>
        /// Y values are measured downward from the top of the area, since elements are placed at
        /// -y. So row 1 at 405 is the lowest row, row 3 at 95 the highest, and the root nodes sit
        /// further down at 530. Index 0 is never read by the row loops.
        /// </summary>
        static readonly Disposicao ComRaiz = new Disposicao
        {
            Centro = new[] { AlturaArea, 405f, 250f, 95f },
            Divisoria = new[] { 0f, 0f, 345f, 190f },
        };
        /// <summary>
        /// Without a root, the rows are spaced 200 apart from 500 up to 100, and each divider lies
        /// midway between two rows.
        /// </summary>
        static readonly Disposicao SemRaiz = new Disposicao
        {
            Centro = new[] { AlturaArea, 500f, 300f, 100f },
            Divisoria = new[] { 0f, 0f, 400f, 200f },
        };
        // Duração da fila de conquistas.
        const float TempoGalho = 0.45f;  // do nó até o tronco
        const float TempoTronco = 0.4f;  // da divisória até o nó
        const float TempoDivisoria = 0.45f; // de um tronco até o outro, pelo portão
        /// <summary>
        /// Class tree segments by name. t1..t3 are trunk pieces, gKI is the side branch from row K
        /// to talent I (0 left, 2 right), and lKe / lKd are the left and right halves of divider K.
        /// Decorative curves without a name are not stored here.
        /// </summary>
        static readonly Dictionary<string, TrechoUI> TrechosDaClasse = new Dictionary<string, TrechoUI>();
        /// <summary>
        /// Class tree nodes keyed by talent id, plus "poder" and "arma" for the two root nodes when
        /// the tab has them.
        /// </summary>
        static readonly Dictionary<string, NoUI> NosDaClasse = new Dictionary<string, NoUI>();
        static readonly Dictionary<int, Text> RotulosDasDivisorias = new Dictionary<int, Text>();
        /// <summary>
        /// Root labels and the element dot. MontarClasse nulls them first so that AtualizarClasse
        /// skips any the current tab did not create.
        /// </summary>
        static Text nivelDoPoder;
        static Text nivelDaArma;
        static Text rotuloDoPoder;
        static Image pontoDoElemento;

        internal static bool Aberta { get { return raiz != null && raiz.activeSelf; } }

        internal static void Alternar()
        {
            // Toggles visibility; reopening rebuilds the contents through Abrir rather than just
            // showing the old frame.
            if (Aberta) Fechar(); else Abrir();
        }

        internal static void Abrir()
        {
            // Nothing opens without a local player or the Jotunn front canvas, since the frame is
            // parented to that canvas and every sheet reads the local player's data.
            Player player = Player.m_localPlayer;
            if (player == null || Jotunn.Managers.GUIManager.CustomGUIFront == null) return;
            // The frame is built lazily on the first open and reused afterwards; later opens only
            // rebuild the contents.
            if (raiz == null) Construir();
            Poder poder = Poderes.Escolhido(player);
            // Opening jumps to the tree of the chosen power. With no power chosen, the last viewed
            // tab stays.
            if (poder != Poder.Nenhum) aba = Poderes.ArvoreDe(poder);
            vista = Vista.Classe;
            hover = null;
            selecao = null;
            mensagem = "";
            raiz.SetActive(true);
            // Moving the window to the last sibling draws it above the other children of the same
            // canvas.
            raiz.transform.SetAsLastSibling();
            Remontar();
        }

        internal static void Fechar()
        {
            // Closing only hides the frame. View, tab and built contents stay, and the next Abrir
            // rebuilds them anyway.
            if (raiz != null) raiz.SetActive(false);
        }

        internal static void AtualizarSeAberta()
        {
            // Lets outside changes to balance or levels recolour the tree and refresh the panel
            // without a rebuild. The null plan means nothing animates.
            if (Aberta) AtualizarEstado(null);
        }

        // Esc fecha a janela inteira, e antes disso volta da árvore da arma para a de classe.
        internal static bool TratarEsc()
        {
            // Returns false when the window is closed, meaning the key was not used. Otherwise the
            // first press leaves the weapon view and a second press closes the window.
            if (!Aberta) return false;
            if (vista == Vista.Arma) VoltarParaClasse(); else Fechar();
            return true;
        }

        internal static void AbrirArvoreDaArma(ArmaEspectral qual)
        {
            // A null weapon leaves the current view untouched.
            if (qual == null) return;
            vista = Vista.Arma;
            arma = qual;
            hover = null;
            selecao = null;
            mensagem = "";
            Remontar();
        }

        static void VoltarParaClasse()
        {
            vista = Vista.Classe;
            // Going back selects the class tab of the weapon's power, so returning from a weapon
            // opened on a root node lands on that same class.
            if (arma != null) aba = Poderes.ArvoreDe(arma.Poder);
            hover = null;
            selecao = null;
            mensagem = "";
            Remontar();
        }

        // ----- construção da moldura, uma única vez -----

        static void Construir()
        {
            // The root stretches over the whole canvas (anchors 0 to 1, zero offsets), so the dark
            // veil painted on it covers the screen behind the centred window.
            raiz = new GameObject("TalentosEvlalin_Janela", typeof(RectTransform));
            RectTransform raizRt = (RectTransform)raiz.transform;
            raizRt.SetParent(Jotunn.Managers.GUIManager.CustomGUIFront.transform, false);
            raizRt.anchorMin = Vector2.zero;
            raizRt.anchorMax = Vector2.one;
            raizRt.offsetMin = Vector2.zero;
            raizRt.offsetMax = Vector2.zero;
            // Véu escuro: foca nos talentos.
            Kit.Pintar(raizRt, null, new Color(0f, 0f, 0f, 0.45f), false, true);

            // The window is a fixed 1120 by 786 block centred on screen. The frame takes the top
            // 744 and the shortcut footer uses the rest.
            RectTransform centro = Kit.Centro("Janela", raizRt, 0f, 0f, Largura, AlturaTotal);
            centro.anchorMin = new Vector2(0.5f, 0.5f);
            centro.anchorMax = new Vector2(0.5f, 0.5f);
            centro.anchoredPosition = Vector2.zero;

            // Sombra.
            Kit.Pintar(Kit.Retangulo("Sombra", centro, -18f, -10f, Largura + 36f, AlturaTotal - 2f), Desenho.Arredondado(28),
                new Color(0f, 0f, 0f, 0.55f), true, false);
            // Quadro do pergaminho.
            quadro = Kit.Retangulo("Quadro", centro, 0f, 0f, Largura, Altura);
            Kit.Caixa(quadro, Desenho.Cor("#261c13"), Desenho.Cor("#5d4329"), 8, 3, true);
            Kit.Pintar(Kit.Retangulo("Degrade", quadro, 3f, 3f, Largura - 6f, Altura - 6f), Desenho.Degrade(
                new Color(0.17f, 0.13f, 0.086f, 0.55f), new Color(0.12f, 0.09f, 0.06f, 0.55f)), Color.white, false, false);
            // Cabeçalho e abas têm 24px de margem e a altura das abas (44).
            cabecalho = Kit.Retangulo("Cabecalho", quadro, 24f, 14f, 1072f, 44f);
            abas = Kit.Retangulo("Abas", quadro, 24f, 66f, 1072f, 44f);
            // Área da árvore e, à direita, o painel de detalhes.
            area = Kit.Retangulo("Arvore", quadro, 24f, 120f, LarguraArea, AlturaArea);
            Kit.Pintar(area, Desenho.FundoDaArvore, Color.white, false, true);
            // RectMask2D clips nodes, branch curves and divider lines that reach past the edge of
            // the tree area.
            area.gameObject.AddComponent<RectMask2D>();
            // The border is a sibling of the area, placed over the same rectangle with a top-left
            // pivot 24 right and 120 down. Because it is not a child of the area, the area's mask
            // does not clip it and clearing the area's children leaves it in place.
            RectTransform bordaArea = Kit.Cheio("Borda", quadro, 0f);
            bordaArea.anchorMin = new Vector2(0f, 1f);
            bordaArea.anchorMax = new Vector2(0f, 1f);
            bordaArea.pivot = new Vector2(0f, 1f);
            bordaArea.anchoredPosition = new Vector2(24f, -120f);
            bordaArea.sizeDelta = new Vector2(LarguraArea, AlturaArea);
            Kit.Pintar(bordaArea, Desenho.Moldura(6, 1), Desenho.Cor("#4a3725"), true, false);

            painel = Kit.Retangulo("Painel", quadro, 760f, 120f, LarguraPainel, AlturaArea);
            Kit.Pintar(painel, Desenho.Degrade(Desenho.Cor("#2a1f14"), Desenho.Cor("#20170f")), Color.white, false, true);
            // This child is named Borda, and Desenhar skips children with that name when clearing
            // the panel, so the panel frame survives every redraw.
            Kit.Pintar(Kit.Cheio("Borda", painel, 0f), Desenho.Moldura(6, 1), Desenho.Cor("#4a3725"), true, false);

            // The footer fills the 28 px left below the frame after a 14 px gap (786 - 744 - 14).
            rodape = Kit.Retangulo("Rodape", centro, 0f, Altura + 14f, Largura, AlturaTotal - Altura - 14f);
            raiz.AddComponent<ComportamentoDaJanela>();
            // Built hidden; Abrir activates it right after the first build.
            raiz.SetActive(false);
        }

        // Desfaz a árvore e o painel e monta tudo de novo para a vista atual.
        static void Remontar()
        {
            // Does nothing before the first build, so calls that arrive before any Abrir are
            // harmless.
            if (raiz == null) return;
            // All four lists are emptied before rebuilding, so Atualizar no longer ticks, fires or
            // highlights anything left from the old view.
            Nos.Clear();
            Trechos.Clear();
            Agendados.Clear();
            Selecionaveis.Clear();
            // Only the tree area is cleared here. Header, tabs and footer clear themselves in
            // their own builders, and the panel is cleared in Desenhar.
            Kit.Limpar(area);
            MontarCabecalho();
            MontarAbas();
            MontarRodape();
            if (vista == Vista.Classe) MontarClasse(); else MontarArma();
            // A null plan paints the final state at once; fill animations only follow a purchase
            // made through Comprar.
            AtualizarEstado(null);
        }

        static void AtualizarEstado(PlanoDeAnimacao plano)
        {
            Player player = Player.m_localPlayer;
            // Returns early before the first build or without a local player, since the balance
            // text and all colours need both.
            if (player == null || raiz == null) return;
            saldo.text = Essencia.Formatar(Essencia.Saldo(player));
            // Sized here, the counter follows a balance that changes with the window open.
            RectTransform contador = (RectTransform)saldo.transform.parent;
            // Sem folga, o preferredWidth do Text passa uns pixels e corta o último dígito atrás da Essência.
            float larguraContador = Mathf.Max(120f, 64f + saldo.preferredWidth);
            contador.sizeDelta = new Vector2(larguraContador, 44f);
            // Right-aligns the counter in the header: with the 1072-wide header and a 144-wide
            // box, it sits at x 928.
            contador.anchoredPosition = new Vector2(cabecalho.sizeDelta.x - larguraContador, 0f);
            if (vista == Vista.Classe) AtualizarClasse(player, plano); else AtualizarArma(player, plano);
            MostrarPainel();
        }

        /// <summary>
        /// Utilidades is the only tab without the root, so it gets the evenly spread layout.
        /// </summary>
        static Disposicao Atual { get { return aba == Arvore.Utilidades ? SemRaiz : ComRaiz; } }

        // ----- cabeçalho, abas e rodapé -----

        static void MontarCabecalho()
        {
            Kit.Limpar(cabecalho);
            // The title starts after the 40 px tree icon (x 52) in the class view, or after the
            // 200 px back button plus a gap (x 214) in the weapon view.
            float xDoTitulo;
            if (vista == Vista.Classe)
            {
                Kit.Imagem(cabecalho, Icone.Arvore, Color.white, 0f, 2f, 40f, 40f, false);
                xDoTitulo = 52f;
            }
            else
            {
                Kit.Botao(cabecalho, "Voltar para a árvore", 0f, 2f, 200f, 40f, VoltarParaClasse, true, 14);
                xDoTitulo = 214f;
            }
            Kit.Sombra(Kit.Texto(cabecalho, vista == Vista.Classe ? "ÁRVORE DA ESSÊNCIA" : "ÁRVORE DA ARMA",
                xDoTitulo, 0f, 560f, 44f, 28, vista == Vista.Classe ? TituloCor : Dourado, true, TextAnchor.MiddleLeft), 0.85f);
            // Created at width 200 and x 0. AtualizarEstado runs right after every rebuild and
            // resizes and moves it to the right end of the header.
            RectTransform contador = Kit.Retangulo("Saldo", cabecalho, 0f, 0f, 200f, 44f);
            Kit.Caixa(contador, Desenho.Cor("#160f09"), Desenho.Cor("#4a3725"), 21, 2, false);
            Kit.Imagem(contador, Icone.Essencia, Color.white, 12f, 7f, 30f, 30f, false);
            saldo = Kit.Texto(contador, "0", 50f, 0f, 140f, 44f, 24, Proximo, true, TextAnchor.MiddleLeft);
            saldo.text = Essencia.Formatar(Essencia.Saldo(Player.m_localPlayer));
        }

        static void MontarAbas()
        {
            Kit.Limpar(abas);
            Player player = Player.m_localPlayer;
            if (vista == Vista.Classe)
            {
                // The loop index is cast to Arvore, so that enum shares one order with the name
                // and icon arrays of Catalogo. Tabs are 205 wide on a 215 step.
                for (int i = 0; i < Catalogo.NomeArvore.Length; i++)
                {
                    // qual is a fresh local on each pass, so each tab's click closure switches to
                    // its own tree rather than the last one in the loop.
                    Arvore qual = (Arvore)i;
                    Aba(i * 215f, 205f, Catalogo.IconeArvore[i], Catalogo.NomeArvore[i],
                        Catalogo.NiveisGastos(player, qual).ToString(), qual == aba, false, () => TrocarAba(qual));
                }
                return;
            }
            // In the weapon view there is one 230-wide tab per spectral weapon, styled gold and
            // without a spent-level count.
            for (int i = 0; i < ArmasEspectrais.Todas.Count; i++)
            {
                ArmaEspectral qual = ArmasEspectrais.Todas[i];
                Aba(i * 240f, 230f, IconeDaArma(qual), NomeDaAba(qual), null,
                    qual == arma, true, () => TrocarArma(qual));
            }
        }

        /// <summary>
        /// Builds one tab card at x in the tab strip. The current tab gets a highlighted fill and
        /// outline, gold for weapon tabs and orange for class tabs. A non-null contagem is
        /// right-aligned at the card's end.
        /// </summary>
        static void Aba(float x, float largura, string icone, string nome, string contagem, bool atual, bool ouro, Action acao)
        {
            RectTransform cartao = Kit.Retangulo("Aba", abas, x, 0f, largura, 44f);
            Color fundo = atual ? (ouro ? Desenho.Cor("#3a2c0e") : Desenho.Cor("#3d2c1b")) : Desenho.Cor("#241a11");
            Color linha = atual ? (ouro ? PontoOuro : Laranja) : Desenho.Cor("#5d4329");
            Color cor = atual ? (ouro ? Dourado : Proximo) : NivelCor;
            Image caixa = Kit.Caixa(cartao, fundo, linha, 4, 2, true);
            Kit.Imagem(cartao, IconesVetor.Pegar(icone, 1.8f), cor, 14f, 11f, 22f, 22f, false);
            Kit.Texto(cartao, nome, 46f, 0f, largura - 90f, 44f, 17, cor, true, TextAnchor.MiddleLeft);
            if (contagem != null) Kit.Texto(cartao, contagem, largura - 54f, 0f, 40f, 44f, 13, SubCor, false, TextAnchor.MiddleRight);
            Interacao interacao = cartao.gameObject.AddComponent<Interacao>();
            interacao.EscalaNoHover = 1f;
            interacao.Clarear = caixa;
            interacao.AoClicar = acao;
        }

        // Rodapé: a linha de atalhos.
        static void MontarRodape()
        {
            Kit.Limpar(rodape);
            // Each pair is a caption and the key shown in a box. Esc reads Fechar in the class
            // view and Voltar in the weapon view, matching what TratarEsc does.
            List<KeyValuePair<string, string>> teclas = new List<KeyValuePair<string, string>>();
            teclas.Add(new KeyValuePair<string, string>("Detalhes", "passar o mouse"));
            teclas.Add(new KeyValuePair<string, string>("Selecionar", "Mouse-1"));
            if (vista == Vista.Classe)
            {
                teclas.Add(new KeyValuePair<string, string>("Trocar de árvore", "Q / E"));
                teclas.Add(new KeyValuePair<string, string>("Fechar", "Esc"));
            }
            else
            {
                teclas.Add(new KeyValuePair<string, string>("Trocar de arma", "Q / E"));
                teclas.Add(new KeyValuePair<string, string>("Voltar", "Esc"));
            }
            // Primeiro mede cada legenda e cada tecla; depois centra a linha inteira.
            List<Text> legendas = new List<Text>();
            List<RectTransform> caixas = new List<RectTransform>();
            float total = 0f;
            foreach (KeyValuePair<string, string> tecla in teclas)
            {
                Text legenda = Kit.Texto(rodape, tecla.Key, 0f, 0f, 300f, 28f, 14, Claro, false, TextAnchor.MiddleLeft);
                RectTransform caixa = Kit.Retangulo("Tecla", rodape, 0f, 3f, 100f, 22f);
                Kit.Caixa(caixa, Desenho.Cor("#160f09"), Desenho.Cor("#5d4329"), 3, 1, false);
                Text botao = Kit.Texto(caixa, tecla.Value, 0f, 0f, 100f, 22f, 13, Claro, true, TextAnchor.MiddleCenter);
                // Widths are rounded up so the rounded sums below stay whole pixels and no glyph
                // falls outside its box.
                float larguraLegenda = Mathf.Ceil(legenda.preferredWidth);
                // Folga igual dos dois lados e sem letra cortada: o preferredWidth passa uns pixels da caixa.
                float larguraTecla = Mathf.Ceil(botao.preferredWidth) + 16f;
                legenda.rectTransform.sizeDelta = new Vector2(larguraLegenda, 28f);
                caixa.sizeDelta = new Vector2(larguraTecla, 22f);
                botao.rectTransform.sizeDelta = new Vector2(larguraTecla, 22f);
                legendas.Add(legenda);
                caixas.Add(caixa);
                // Each entry takes its caption width plus an 8 px gap plus its key box.
                total += larguraLegenda + 8f + larguraTecla;
            }
            // Worked example: four entries add three 26 px gaps, so entries summing to 600 give a
            // total of 678 and the row starts at x = (1120 - 678) / 2 = 221.
            total += 26f * (teclas.Count - 1);
            float x = (Largura - total) / 2f;
            for (int i = 0; i < legendas.Count; i++)
            {
                legendas[i].rectTransform.anchoredPosition = new Vector2(x, 0f);
                x += legendas[i].rectTransform.sizeDelta.x + 8f;
                // The -3 matches the y of 3 used when the box was created, since anchored y is the
                // negated downward offset; it keeps the 22 px box centred on the 28 px caption.
                caixas[i].anchoredPosition = new Vector2(x, -3f);
                x += caixas[i].sizeDelta.x + 26f;
            }
        }

        // ----- troca de aba: remonta só a área da árvore -----

        static void TrocarAba(Arvore nova)
        {
            // Reselecting the tab already shown returns early, keeping hover, selection and
            // message as they are.
            if (vista == Vista.Classe && nova == aba) return;
            aba = nova;
            hover = null;
            selecao = null;
            mensagem = "";
            Remontar();
        }

        static void TrocarArma(ArmaEspectral nova)
        {
            if (vista == Vista.Arma && nova == arma) return;
            arma = nova;
            hover = null;
            selecao = null;
            mensagem = "";
            Remontar();
        }

        static void TrocarComTecla(int passo)
        {
            if (vista == Vista.Classe)
            {
                int n = Catalogo.NomeArvore.Length;
                // Adding n before the modulo keeps the index non-negative. With n = 4 and the
                // first tab shown, passo -1 gives (0 - 1 + 4) % 4 = 3, wrapping to the last tab.
                TrocarAba((Arvore)(((int)aba + passo + n) % n));
                return;
            }
            int m = ArmasEspectrais.Todas.Count;
            // A weapon not found in the list gives IndexOf -1, clamped to 0, so Q / E then steps
            // from the first weapon.
            int i = Math.Max(0, ArmasEspectrais.Todas.IndexOf(arma));
            TrocarArma(ArmasEspectrais.Todas[(i + passo + m) % m]);
        }

        // ----- seleção e painel de detalhes -----

        static void Entrar(Alvo alvo)
        {
            // Entering the target already hovered does nothing, so repeated enters over one
            // element do not redraw the panel.
            if (alvo.Igual(hover)) return;
            hover = alvo;
            MarcarSelecao();
            MostrarPainel();
        }

        static void Sair(Alvo alvo)
        {
            // Only clears hover when leaving the target hovered right now. A late exit from an
            // older target, arriving after another was entered, is ignored.
            if (hover != null && hover.Igual(alvo))
            {
                hover = null;
                MarcarSelecao();
                MostrarPainel();
            }
        }

        static void Selecionar(Alvo alvo)
        {
            selecao = alvo;
            // Selecting clears the last purchase message, because that message belonged to the
            // previous target.
            mensagem = "";
            MarcarSelecao();
            MostrarPainel();
        }

        /// <summary>
        /// Wires hover and click of one interactive element to the shared target handling. Tree
        /// nodes, divider labels and boss discs all go through here.
        /// </summary>
        static void Ligar(Interacao interacao, Alvo alvo)
        {
            interacao.AoEntrar = () => Entrar(alvo);
            interacao.AoSair = () => Sair(alvo);
            interacao.AoClicar = () => Selecionar(alvo);
        }

        /// <summary>
        /// Igual is called on the candidate target with hover or selecao as the argument, either of
        /// which may be null.
        /// </summary>
        static bool Marcado(Alvo alvo) { return alvo.Igual(selecao) || alvo.Igual(hover); }

        static void MarcarSelecao()
        {
            foreach (KeyValuePair<Alvo, Action<bool>> item in Selecionaveis) item.Value(Marcado(item.Key));
        }

        /// <summary>
        /// Wires the node's interaction, registers its highlight callback and adds it to the
        /// per-frame list. This is the step that makes a node respond and animate.
        /// </summary>
        static void Registrar(NoUI no, Alvo alvo)
        {
            Ligar(no.Interacao, alvo);
            Selecionaveis.Add(new KeyValuePair<Alvo, Action<bool>>(alvo, no.Selecionado));
            Nos.Add(no);
        }

        // Faz a compra, guarda a mensagem e redesenha o estado e as abas.
        static void Comprar(Func<string> compra, PlanoDeAnimacao plano)
        {
            // compra returns the message to show. AtualizarEstado then recolours with the plan, so
            // the bought node's path animates, and MontarAbas refreshes the spent-level counts on
            // the class tabs.
            if (Player.m_localPlayer == null) return;
            mensagem = compra();
            AtualizarEstado(plano);
            MontarAbas();
        }

        // A cada quadro: anima trechos e nós, roda o que foi agendado e troca de aba com Q / E.
        internal static void Atualizar()
        {
            // Unscaled time keeps fills and scheduled actions moving at the same pace whatever the
            // game's time scale is.
            float agora = Time.unscaledTime;
            foreach (TrechoUI trecho in Trechos) trecho.Atualizar(agora);
            foreach (NoUI no in Nos) no.Atualizar(agora);
            // Walks backward so removing an entry does not shift the ones still to be checked.
            // Each action is removed before it runs.
            for (int i = Agendados.Count - 1; i >= 0; i--)
            {
                if (agora >= Agendados[i].Key)
                {
                    Action acao = Agendados[i].Value;
                    Agendados.RemoveAt(i);
                    acao();
                }
            }
            // Q steps back and returns, so a frame with both keys pressed switches only once.
            if (Input.GetKeyDown(KeyCode.Q))
            {
                TrocarComTecla(-1);
                return;
            }
            if (Input.GetKeyDown(KeyCode.E)) TrocarComTecla(1);
        }

        static void Agendar(float atraso, Action acao)
        {
            // The deadline is absolute unscaled time; atraso is relative to the moment of the
            // call.
            Agendados.Add(new KeyValuePair<float, Action>(Time.unscaledTime + atraso, acao));
        }

        // ----- montagem da vista da arma -----

        // Posição de um nó: os ramos saem da raiz para fora e para os lados, e os graus são
        // medidos a partir do Norte no sentido do relógio (0° para cima, 90° para a direita).
        static Vector2 Posicao(Ramo ramo, int no)
        {
            // Worked example: angle 90 at node 0 gives (360 + 150, 530 - 0) = (510, 530), to the
            // right. Angle 0 gives (360, 380), straight up, since y grows downward.
            float rad = ramo.Angulo * Mathf.Deg2Rad;
            return new Vector2(RaizDaArma.x + Raios[no] * Mathf.Sin(rad), RaizDaArma.y - Raios[no] * Mathf.Cos(rad));
        }

        /// <summary>
        /// Example: a branch with id "a" and node 2 gives the key "a2".
        /// </summary>
        static string Chave(Ramo ramo, int no) { return ramo.Id + no.ToString(); }

        static void MontarArma()
        {
            TrechosDaArma.Clear();
            NosDaArma.Clear();
            // Falls back to the weapon of the current tab's power, or the first weapon when that
            // lookup gives null.
            if (arma == null) arma = ArmasEspectrais.DoPoder(Poderes.DaArvore(aba)) ?? ArmasEspectrais.Todas[0];
            resumo = Kit.Retangulo("Resumo", area, 16f, 12f, LarguraArea - 32f, 90f);

            // O tronco sobe do pé da área até perto da raiz; cada ramo sai da raiz e passa
            // pelos seus três nós.
            TrechoUI tronco = new TrechoUI(area, new[] { new Vector2(360f, AlturaArea), new Vector2(360f, 560f) }, 14f, Ouro);
            Trechos.Add(tronco);
            foreach (Ramo ramo in Ramos.Todos)
            {
                Vector2 atual = RaizDaArma;
                for (int i = 0; i < 3; i++)
                {
                    Vector2 fim = Posicao(ramo, i);
                    // Segments are chained: each runs from the previous node of the branch (the
                    // root for node 0) out to this node, so segment i always ends at node i.
                    TrechoUI trecho = new TrechoUI(area, new[] { atual, fim }, 7f, Escuro);
                    Trechos.Add(trecho);
                    TrechosDaArma[Chave(ramo, i)] = trecho;
                    atual = fim;
                }
            }
            foreach (TrechoUI trecho in Trechos) trecho.SubirCamada();

            foreach (Ramo ramo in Ramos.Todos)
            {
                for (int i = 0; i < 3; i++)
                {
                    Vector2 pos = Posicao(ramo, i);
                    float tamanho = i == 2 ? 72f : 64f; // o último nó do ramo é o maior
                    NoUI no = new NoUI(area, pos.x, pos.y, tamanho, 3, 28f, ramo.Nos[i].Icone, Ramos.MaxDoNo(arma, i), 9f, false, 6f);
                    Registrar(no, new Alvo { Tipo = TipoAlvo.NoRamo, Ramo = ramo, Numero = i });
                    NosDaArma[Chave(ramo, i)] = no;
                }
            }
            NoUI centro = new NoUI(area, RaizDaArma.x, RaizDaArma.y, 92f, 4, 42f, IconeDaArma(arma), 0, 0f, false, 0f);
            Registrar(centro, new Alvo { Tipo = TipoAlvo.Potencia });
            // The root keeps a fixed gold look with a glow. -1 is the value used throughout for
            // "no arrival time", so it changes at once.
            centro.Definir(new VisualNo
            {
                Borda = PontoOuro,
                Miolo = Desenho.Cor("#3a2c0e"),
                Icone = Dourado,
                Brilho = true,
                CorBrilho = PontoOuro,
            }, -1f);
            // O nível da Potência num emblema junto da raiz.
            RectTransform emblemaDoNivel = Kit.Retangulo("Nivel", area, 384f, 480f, 28f, 28f);
            Kit.Caixa(emblemaDoNivel, Desenho.Cor("#3a2c0e"), PontoOuro, 14, 2, false);
            nivelDaPotencia = Kit.Texto(emblemaDoNivel, "1", 0f, 0f, 28f, 28f, 13, Dourado, true, TextAnchor.MiddleCenter);
        }

        static Color CorDoTrecho(Ramo ramo, int nivel, bool aberto, bool ativo)
        {
            // Bought segments take the branch colour, open ones wood and closed ones dark.
            // Branches that are not active are drawn at 40% alpha.
            Color cor = nivel > 0 ? ramo.Cor : (aberto ? Madeira : Escuro);
            return ativo ? cor : Desenho.ComAlfa(cor, 0.4f);
        }

        static VisualNo VisualDoNoDoRamo(Ramo ramo, int no, int[] niveis, bool aberto, bool ativo)
        {
            int nivel = niveis[no];
            int max = Ramos.MaxDoNo(arma, no);
            float alfa = ativo ? 1f : 0.4f;
            Color[] pontos = new Color[max];
            // One dot per level up to the node's maximum. Example: level 1 of max 3 gives one
            // branch-coloured dot and two empty ones.
            for (int i = 0; i < max; i++) pontos[i] = Desenho.ComAlfa(i < nivel ? ramo.Cor : PontoVazio, alfa);
            Color miolo = nivel >= max ? Desenho.Cor("#2a2016") : nivel > 0 ? Desenho.Cor("#221a12") : aberto ? Desenho.Cor("#2d2115") : Desenho.Cor("#1c150f");
            Color borda = nivel > 0 ? ramo.Cor : (aberto ? Desenho.Cor("#8c6b44") : Desenho.Cor("#3b2d20"));
            Color icone = (nivel > 0 || aberto) ? ramo.Cor : Desenho.Cor("#6a5b48");
            return new VisualNo
            {
                Borda = Desenho.ComAlfa(borda, alfa),
                Miolo = Desenho.ComAlfa(miolo, Mathf.Max(alfa, 0.85f)),
                Icone = Desenho.ComAlfa(icone, alfa),
                Pontos = pontos,
                Brilho = nivel >= max && ativo,
                CorBrilho = ramo.Cor,
            };
        }

        static void AtualizarArma(Player player, PlanoDeAnimacao plano)
        {
            // Time at which colour reaches each node, keyed like the segments. Nodes without an
            // entry change immediately.
            Dictionary<string, float> chegadas = new Dictionary<string, float>();
            foreach (Ramo ramo in Ramos.Todos)
            {
                int[] niveis = Ramos.Niveis(player, arma, ramo);
                bool ativo = Ramos.Ativo(player, arma, ramo);
                // Only the branch named by the plan animates; every other branch takes its final
                // colours at once.
                bool tocarThis = plano != null && plano.Ramo == ramo;
                float relogio = 0f; // acende os trechos do ramo em sequência, da raiz para fora
                for (int i = 0; i < 3; i++)
                {
                    bool aberto = Ramos.Liberado(player, arma, ramo, i);
                    TrechoUI trecho = TrechosDaArma[Chave(ramo, i)];
                    Color depois = CorDoTrecho(ramo, niveis[i], aberto, ativo);
                    // A segment fills only if its colour actually changes, and each starts when
                    // the previous one ended. Example: the first level of node 0 fills segment 0
                    // from 0 to 0.4 s, then segment 1 from 0.4 to 0.8 s as it turns from dark to
                    // open.
                    if (tocarThis && trecho.Cor != depois)
                    {
                        trecho.Encher(depois, relogio, TempoRamo, false);
                        relogio += TempoRamo;
                        chegadas[Chave(ramo, i)] = relogio;
                    }
                    else trecho.Definir(depois);
                    // When the bought node's segment kept its colour, as on a second level, the
                    // node still gets an arrival at the current clock, so it changes in step with
                    // the animation.
                    if (tocarThis && i == plano.No && !chegadas.ContainsKey(Chave(ramo, i))) chegadas[Chave(ramo, i)] = relogio;

                    NoUI no = NosDaArma[Chave(ramo, i)];
                    VisualNo visual = VisualDoNoDoRamo(ramo, i, niveis, aberto, ativo);
                    float chegada;
                    // A node changes 0.08 s before its segment finishes filling, never below zero;
                    // without an arrival it changes at once.
                    no.Definir(visual, chegadas.TryGetValue(Chave(ramo, i), out chegada) ? Mathf.Max(0f, chegada - 0.08f) : -1f);
                }
            }
            nivelDaPotencia.text = ArmasEspectrais.Nivel(player, arma).ToString();
            MontarResumo(player);
        }

        static void MontarResumo(Player player)
        {
            Kit.Limpar(resumo);
            float largura = LarguraArea - 32f;
            Kit.Texto(resumo, "DANO POR GOLPE AGORA", 0f, 0f, largura, 16f, 12, Rotulo, false, TextAnchor.UpperLeft);
            // The word after "por" depends on the weapon: flecha for id "arco", disparo for
            // weapons with elements, golpe otherwise.
            string quando = arma.Id == "arco" ? "flecha" : (arma.Elementos != null ? "disparo" : "golpe");
            Text valor = Kit.Texto(resumo, ArmasEspectrais.DescricaoDoDano(arma, player) + " por " + quando, 0f, 18f, largura, 24f, 18, Dourado, true, TextAnchor.UpperLeft);
            // The branch tags start 6 px below the damage text, whose measured height may cover
            // more than one line.
            float y = 18f + Kit.Altura(valor) + 6f;
            float x = 0f;
            foreach (Ramo ramo in Ramos.Todos)
            {
                int total = Ramos.Total(player, arma, ramo);
                float alfa = Ramos.Ativo(player, arma, ramo) ? 1f : 0.45f;
                RectTransform etiqueta = Kit.Retangulo("Ramo", resumo, x, y, 100f, 24f);
                Text nome = Kit.Texto(etiqueta, ramo.Nome + " " + total + "/" + Ramos.MaxDoRamo(arma), 26f, 0f, 160f, 24f, 13,
                    Desenho.ComAlfa(total > 0 ? TituloCor : Rotulo, alfa), false, TextAnchor.MiddleLeft);
                // Each tag is sized after its text exists: 26 px for the dot, the rounded-up text
                // width, then 10 px of padding. Tags follow left to right, 8 px apart, without
                // wrapping.
                float largEtiqueta = 26f + Mathf.Ceil(nome.preferredWidth) + 10f;
                etiqueta.sizeDelta = new Vector2(largEtiqueta, 24f);
                nome.rectTransform.sizeDelta = new Vector2(largEtiqueta - 26f, 24f);
                Kit.Caixa(etiqueta, Desenho.Cor("#160f09", 0.9f * alfa), Desenho.ComAlfa(total > 0 ? ramo.Cor : Desenho.Cor("#4a3725"), alfa), 12, 1, false);
                // Moves the child just added by Kit.Caixa to the back, so the box is drawn behind
                // the name created before it.
                etiqueta.GetChild(etiqueta.childCount - 1).SetAsFirstSibling();
                Kit.Disco(etiqueta, Desenho.ComAlfa(ramo.Cor, alfa), 14f, 12f, 10f, "Disco");
                nome.transform.SetAsLastSibling(); // o nome fica por cima da caixa e do disco
                x += largEtiqueta + 8f;
            }
        }

        static Ficha FichaArma(Player player, Alvo alvo)
        {
            // Only a branch-node target with a branch gets a node sheet. Everything else,
            // including no target and the weapon root, shows the weapon's power sheet.
            if (alvo != null && alvo.Tipo == TipoAlvo.NoRamo && alvo.Ramo != null) return FichaDoNoDoRamo(player, alvo.Ramo, alvo.Numero);
            return FichaDaPotencia(player);
        }

        static Ficha FichaDaPotencia(Player player)
        {
            bool mago = Ramos.EhMago(arma);
            int potencia = ArmasEspectrais.Nivel(player, arma);
            int limite = ArmasEspectrais.LimiteDaPotencia(player);
            // Cost of the next level, read from the current level plus one.
            long custo = ArmasEspectrais.CustoDoNivel(potencia + 1);
            float dano = ArmasEspectrais.Forca(arma, player);
            // Mage weapons list the base damage twice: once as crushing and once as the element.
            string base_ = mago ? dano.ToString("0") + " esmagador + " + dano.ToString("0") + " do elemento"
                : dano.ToString("0") + " " + arma.NomeDoDano;
            Ficha ficha = new Ficha
            {
                Sub = "Arma espectral · Potência",
                Titulo = NomeDaAba(arma),
                Icone = IconeDaArma(arma),
                IconeCor = Dourado,
                Fundo = Desenho.Cor("#3a2c0e"),
                Borda = PontoOuro,
            };
            // NomeBioma is indexed by the limit, so the limit has to stay within that array.
            ficha.Linha("Potência nível " + potencia + " de " + limite, "Dano base: " + base_ +
                ". A Potência só vai até o número do bioma alcançado (" + ArmasEspectrais.NomeBioma[limite] + " = " + limite +
                "); cada nível dá +" + Plugin.BonusPorNivelArma.Value.ToString("0") + "%.", Claro);
            ficha.Linha("Ramos", mago
                ? "O elemento vai até o nível 6 e os efeitos até o 2, mas só o ramo do elemento escolhido vale. Um elemento é grátis, à sua escolha entre Fogo, Gelo e Relâmpago; os outros abrem com o nível 1 do ramo."
                : "O elemento de cada ramo vai até o nível 3 e os efeitos até o 2. Todos os ramos valem juntos: cada um soma um elemento à arma.", Claro);
            ficha.Linha("Preço", "O elemento começa em " + Essencia.Formatar(Ramos.Custo(0, 1)) +
                ", o 1º efeito em " + Essencia.Formatar(Ramos.Custo(1, 1)) + " e o 2º em " + Essencia.Formatar(Ramos.Custo(2, 1)) +
                "; cada nível custa " + Catalogo.Numero(Plugin.MultiplicadorDoRamo.Value) +
                "× o anterior. Um nó abre quando o de baixo tem pelo menos o nível 1.", Claro);
            if (mago)
            {
                ElementoDaEssencia atual = EssenciaDoMago.Escolhido(player);
                ficha.ChipsTitulo = EssenciaDoMago.Gratis(player) == null ? "Elemento da Essência · escolha um grátis" : "Elemento da Essência";
                ficha.Chips = new List<ChipDaFicha>();
                foreach (ElementoDaEssencia elemento in EssenciaDoMago.Elementos)
                {
                    bool temOElemento = EssenciaDoMago.Possui(player, elemento);
                    // A chip counts as free only when the element is not owned and a free pick is
                    // allowed for it. A free chip that is awaiting confirmation reads "confirmar"
                    // with an orange border.
                    bool grátis = !temOElemento && EssenciaDoMago.PodeSerGratis(player, elemento);
                    bool confirmando = grátis && EssenciaDoMago.Confirmando(elemento);
                    bool escolhido = elemento == atual;
                    // Copied per pass, so each chip's click selects its own element.
                    ElementoDaEssencia qual = elemento;
                    ficha.Chips.Add(new ChipDaFicha
                    {
                        Texto = temOElemento ? elemento.Nome : (confirmando ? elemento.Nome + " · confirmar" : (grátis ? elemento.Nome + " · grátis" : elemento.Nome + " · nível 1")),
                        Ponto = elemento.Cor,
                        Borda = escolhido || confirmando ? Laranja : (temOElemento || grátis ? Desenho.Cor("#8c6b44") : Desenho.Cor("#4a3725")),
                        CorTexto = temOElemento || grátis ? TituloCor : SubCor,
                        Ativo = grátis || (temOElemento && !escolhido),
                        Acao = () => { mensagem = EssenciaDoMago.Selecionar(Player.m_localPlayer, qual); AtualizarEstado(null); },
                    });
                }
            }
            // At the biome limit the button is disabled and shows the limit. Otherwise it is
            // enabled only when the balance covers the next level, and the purchase carries no
            // plan, so nothing animates.
            ficha.B1 = potencia >= limite
                ? new BotaoDaFicha("Limite do bioma (" + limite + " de 8)", false, null)
                : new BotaoDaFicha("Potência " + (potencia + 1) + " · " + Essencia.Formatar(custo),
                    Essencia.Saldo(player) >= custo, () => Comprar(() => ArmasEspectrais.ComprarNivel(Player.m_localPlayer, arma), null));
            return ficha;
        }

        static Ficha FichaDoNoDoRamo(Player player, Ramo ramo, int no)
        {
            bool mago = Ramos.EhMago(arma);
            int[] niveis = Ramos.Niveis(player, arma, ramo);
            int nivel = niveis[no];
            int max = Ramos.MaxDoNo(arma, no);
            bool aberto = Ramos.Liberado(player, arma, ramo, no);
            bool ativo = Ramos.Ativo(player, arma, ramo);
            NoDoRamo noDoRamo = ramo.Nos[no];
            Ficha ficha = new Ficha
            {
                Sub = "Ramo de " + ramo.Nome,
                Titulo = noDoRamo.Nome,
                Icone = noDoRamo.Icone,
                IconeCor = ramo.Cor,
                Fundo = Desenho.Cor("#1c150f"),
                Borda = ramo.Cor,
                Grupos = new List<GrupoDePontos>(),
                NivelTexto = "Este nó: " + nivel + " de " + max + " · ramo de " + ramo.Nome + ": " + Ramos.Total(player, arma, ramo) + " de " + Ramos.MaxDoRamo(arma),
            };
            // One group per node of the branch, each with a dot per possible level; the group of
            // the shown node is highlighted.
            for (int i = 0; i < 3; i++)
            {
                GrupoDePontos grupo = new GrupoDePontos { Destaque = (i == no) };
                for (int p = 0; p < Ramos.MaxDoNo(arma, i); p++) grupo.Pontos.Add(p < niveis[i] ? ramo.Cor : PontoVazio);
                ficha.Grupos.Add(grupo);
            }
            // Example: PorNivel 0.05 on a node with max 3 shows +5% per level and up to +15%.
            string pctNivel = Catalogo.Numero(ramo.PorNivel * 100f);
            string pctTotal = Catalogo.Numero(ramo.PorNivel * 100f * max);
            if (no == 0)
            {
                ficha.Linha("Este nó · até o nível " + max, mago
                    ? "Cada nível dá +" + pctNivel + "% de dano à Essência de " + ramo.Nome + " (até +" + pctTotal + "%)."
                    : "Cada nível soma +" + pctNivel + "% do dano " + ramo.Texto + " (até +" + pctTotal + "%).", Claro);
            }
            else ficha.Linha("Este nó · níveis 1 e 2", "Nível 1: " + noDoRamo.Efeito[0] + ". Nível 2: " + noDoRamo.Efeito[1] + ".", Claro);
            if (nivel > 0) ficha.Linha("Agora · nível " + nivel, Ramos.TextoDoNo(arma, ramo, no, nivel) + ".", ramo.Cor);
            if (nivel < max) ficha.Linha("Próximo · nível " + (nivel + 1), Ramos.TextoDoNo(arma, ramo, no, nivel + 1) + ".", Proximo);
            // A closed node names the node below it as the one to unlock. An open node on an
            // inactive branch instead warns that it only counts with that element chosen.
            if (!aberto) ficha.Aviso = "Libere " + ramo.Nos[no - 1].Nome + " (nível 1) para abrir este nó.";
            else if (!ativo) ficha.Aviso = "Vale só com a Essência de " + ramo.Nome + " escolhida.";

            // A complete node costs nothing; the button below is disabled in that case anyway.
            long custo = nivel < max ? Ramos.Custo(no, nivel + 1) : 0;
            long saldo = Essencia.Saldo(player);
            // The current weapon is captured so a later switch of arma does not change what this
            // button buys.
            ArmaEspectral qual = arma;
            // The checks run in a fixed order: complete, closed, short of Essence (showing the
            // missing amount, such as 180 when the cost is 500 and the balance 320), then buy. A
            // purchase carries a plan so its branch animates.
            if (nivel >= max) ficha.B1 = new BotaoDaFicha("Nó completo", false, null);
            else if (!aberto) ficha.B1 = new BotaoDaFicha("Nó fechado", false, null);
            else if (saldo < custo) ficha.B1 = new BotaoDaFicha("Faltam " + Essencia.Formatar(custo - saldo), false, null);
            else ficha.B1 = new BotaoDaFicha(noDoRamo.Nome + " nível " + (nivel + 1) + " · " + Essencia.Formatar(custo), true,
                () => Comprar(() => Ramos.Comprar(Player.m_localPlayer, qual, ramo, no), new PlanoDeAnimacao { Ramo = ramo, No = no }));
            return ficha;
        }

        internal static string IconeDoPoder(Poder poder)
        {
            // Vigilante and Berserker have their own icons; every other power, Nenhum included,
            // shows "sol".
            switch (poder)
            {
                case Poder.Vigilante: return "arco";
                case Poder.Berserker: return "machado";
                default: return "sol";
            }
        }

        // Monta a árvore de uma classe: tronco, galhos, divisórias, talentos e, fora de Utilidades, a raiz.
        static void MontarClasse()
        {
            TrechosDaClasse.Clear();
            NosDaClasse.Clear();
            RotulosDasDivisorias.Clear();
            // Root labels are nulled first so AtualizarClasse does not write into objects from a
            // previous tab.
            nivelDoPoder = null;
            nivelDaArma = null;
            rotuloDoPoder = null;
            pontoDoElemento = null;

            bool temRaiz = aba != Arvore.Utilidades;
            Disposicao d = Atual;

            // Com a raiz, duas linhas finas saem do pé do tronco para os dois lados.
            UnityEngine.Color corFeixe = Desenho.Cor("#3a2b1d");
            // Two thin curves leave the foot of the trunk and spread along the bottom edge towards
            // both root nodes.
            if (temRaiz)
            {
                NovoTrecho(null, LinhaUI.Curva(new Vector2(360f, 592f), new Vector2(330f, 598f), new Vector2(290f, AlturaArea), new Vector2(245f, AlturaArea), 24), 5f, corFeixe);
                NovoTrecho(null, LinhaUI.Curva(new Vector2(360f, 592f), new Vector2(390f, 598f), new Vector2(430f, AlturaArea), new Vector2(475f, AlturaArea), 24), 5f, corFeixe);
            }

            // Trunk pieces: t1 from the foot of the area to row 1, t2 from row 1 to row 2, t3 from
            // row 2 to row 3. Their starting colours are replaced by AtualizarEstado right after.
            NovoTrecho("t1", new[] { new Vector2(360f, AlturaArea), new Vector2(360f, d.Centro[1]) }, 12f, Madeira);
            NovoTrecho("t2", new[] { new Vector2(360f, d.Centro[1]), new Vector2(360f, d.Centro[2]) }, 12f, Escuro);
            NovoTrecho("t3", new[] { new Vector2(360f, d.Centro[2]), new Vector2(360f, d.Centro[3]) }, 12f, Escuro);
            if (temRaiz)
            {
                // Two gold curves join the trunk to the power node at (245, 530) and the weapon
                // node at (475, 530).
                NovoTrecho(null, LinhaUI.Curva(new Vector2(360f, 566f), new Vector2(330f, 566f), new Vector2(290f, 552f), new Vector2(245f, 530f), 24), 7f, Ouro);
                NovoTrecho(null, LinhaUI.Curva(new Vector2(360f, 566f), new Vector2(390f, 566f), new Vector2(430f, 552f), new Vector2(475f, 530f), 24), 7f, Ouro);
            }
            for (int k = 1; k <= 3; k++)
            {
                float t1 = d.Centro[k];
                // Side branches leave the trunk 28 below the row centre and end 18 below it, where
                // the side talent is drawn. Only indices 0 and 2 exist, because the middle talent
                // sits on the trunk itself.
                NovoTrecho("g" + k + "0", LinhaUI.Curva(new Vector2(360f, t1 + 28f), new Vector2(280f, t1 + 28f), new Vector2(170f, t1 + 18f), new Vector2(110f, t1 + 18f), 24), 6f, Escuro);
                NovoTrecho("g" + k + "2", LinhaUI.Curva(new Vector2(360f, t1 + 28f), new Vector2(440f, t1 + 28f), new Vector2(550f, t1 + 18f), new Vector2(610f, t1 + 18f), 24), 6f, Escuro);
            }
            for (int k = 2; k <= 3; k++)
            {
                float divisoriaY = d.Divisoria[k];
                // Each divider is two 2 px halves running from the trunk out to either edge of the
                // area, 1 px below the divider y, so both halves can fill outward from the trunk.
                NovoTrecho("l" + k + "e", new[] { new Vector2(360f, divisoriaY + 1f), new Vector2(0f, divisoriaY + 1f) }, 2f, Desenho.ComAlfa(Fechada, 0.7f));
                NovoTrecho("l" + k + "d", new[] { new Vector2(360f, divisoriaY + 1f), new Vector2(LarguraArea, divisoriaY + 1f) }, 2f, Desenho.ComAlfa(Fechada, 0.7f));
            }
            foreach (TrechoUI trecho in Trechos) trecho.SubirCamada();

            // Rótulos das divisórias das fileiras 2 e 3; passar o mouse ou clicar mostra o requisito.
            for (int k = 2; k <= 3; k++)
            {
                // Copied so each label's callbacks refer to their own row.
                int salva = k;
                // The label sits 21 px above its divider. It is made a raycast target so it
                // receives hover and click, and it turns bold while marked.
                Text rotulo = Kit.Texto(area, "", 12f, d.Divisoria[k] - 21f, AlturaArea, 18f, 11, Fechada, false, TextAnchor.MiddleLeft);
                rotulo.raycastTarget = true;
                Interacao interacao = rotulo.gameObject.AddComponent<Interacao>();
                interacao.EscalaNoHover = 1f;
                Alvo alvo = new Alvo { Tipo = TipoAlvo.Portao, Numero = salva };
                Ligar(interacao, alvo);
                Selecionaveis.Add(new KeyValuePair<Alvo, Action<bool>>(alvo,
                    sim => rotulo.fontStyle = sim ? FontStyle.Bold : FontStyle.Normal));
                RotulosDasDivisorias[salva] = rotulo;
            }

            for (int k = 1; k <= 3; k++)
            {
                // Only the first three talents of a row get a node; any further catalogue entries
                // in that row are not drawn.
                List<Talento> itens = Catalogo.DaArvore(aba, k);
                for (int i = 0; i < itens.Count && i < 3; i++)
                {
                    Talento talento = itens[i];
                    float x = Xs[i];
                    // The middle talent sits on the trunk at the row centre; side talents are 18
                    // px lower, where their branch curves end.
                    float cy = i == 1 ? d.Centro[k] : d.Centro[k] + 18f;
                    NoUI no = new NoUI(area, x, cy, 64f, 3, 28f, talento.Icone, talento.NiveisMax, 8f, true, 5f);
                    Registrar(no, new Alvo { Tipo = TipoAlvo.Talento, Id = talento.Id });
                    NosDaClasse[talento.Id] = no;
                }
            }

            if (!temRaiz) return; // Utilidades não tem poder nem arma

            // A raiz: o nó do poder de classe e o da arma espectral, dos dois lados do tronco.
            Poder poder = Poderes.DaArvore(aba);
            ArmaEspectral armaDaClasse = ArmasEspectrais.DoPoder(poder);
            // Power node, 84 px, on the left of the trunk. It has no level dots; its level goes in
            // the emblem beside it.
            NoUI noDoPoder = new NoUI(area, 245f, 530f, 84f, 4, 38f, IconeDoPoder(poder), 0, 0f, false, 0f);
            Registrar(noDoPoder, new Alvo { Tipo = TipoAlvo.Poder });
            NosDaClasse["poder"] = noDoPoder;
            // Emblema com o nível do poder.
            nivelDoPoder = Emblema(269f, 485f);

            // Rótulo sob o nó do poder; o texto e a cor vêm do estado.
            rotuloDoPoder = Kit.Texto(area, "", 165f, 578f, 160f, 18f, 12, Ouro, false, TextAnchor.UpperCenter);

            // O nó da direita: a arma espectral da classe.
            if (armaDaClasse != null)
            {
                // Weapon node on the right of the trunk, only when the tab's power has a spectral
                // weapon.
                NoUI noDaArma = new NoUI(area, 475f, 530f, 84f, 4, 38f, IconeDaArma(armaDaClasse), 0, 0f, false, 0f);
                Registrar(noDaArma, new Alvo { Tipo = TipoAlvo.Arma });
                NosDaClasse["arma"] = noDaArma;
                nivelDaArma = Emblema(499f, 485f);
                // Only weapons with elements get the dot, whose colour follows the mage's chosen
                // element in AtualizarClasse.
                if (armaDaClasse.Elementos != null)
                {
                    pontoDoElemento = Kit.Disco(area, Color.white, 513f, 559f, 16f, "Elemento");
                    Kit.Pintar(Kit.Cheio("Aro", pontoDoElemento.rectTransform, 0f), Desenho.Anel(0.13f), Desenho.Cor("#120c07"), false, false);
                }
                Kit.Texto(area, "ARMA ESPECTRAL", 395f, 578f, 160f, 18f, 12, Dourado, false, TextAnchor.UpperCenter);
            }
        }

        // Um trecho da árvore da classe, guardado pelo nome do galho para a fila de
        // conquistas e para o desenho do estado atual.
        static TrechoUI NovoTrecho(string chave, IList<Vector2> pontos, float largura, Color cor)
        {
            // A null key keeps the segment out of TrechosDaClasse. It is still ticked and layered
            // with the others but never recoloured.
            TrechoUI trecho = new TrechoUI(area, pontos, largura, cor);
            Trechos.Add(trecho);
            if (chave != null) TrechosDaClasse[chave] = trecho;
            return trecho;
        }

        // Pequeno emblema com um nível, usado pelo poder e pela arma.
        static Text Emblema(float x, float y)
        {
            // Starts at "1"; AtualizarClasse writes the real level.
            RectTransform caixa = Kit.Retangulo("Nivel", area, x, y, 26f, 26f);
            Kit.Caixa(caixa, Desenho.Cor("#3a2c0e"), PontoOuro, 13, 2, false);
            return Kit.Texto(caixa, "1", 0f, 0f, 26f, 26f, 13, Dourado, true, TextAnchor.MiddleCenter);
        }

        static Estado EstadoDe(int nivel, int max, bool aberta)
        {
            // A closed row wins even over a level above zero. Example: level 2 of max 3 in an open
            // row gives Parcial, and level 3 gives Max.
            if (!aberta) return Estado.Bloq;
            if (nivel == 0) return Estado.Aberto;
            return nivel >= max ? Estado.Max : Estado.Parcial;
        }

        // Cores dos galhos laterais, do tronco e das divisórias conforme os níveis gastos.
        static Dictionary<string, Color> CoresDaClasse(Player player)
        {
            Dictionary<string, Color> cores = new Dictionary<string, Color>();
            int gastos = Catalogo.NiveisGastos(player, aba);
            // Index 0 is unused. A row stays full until one of its talents is below its maximum,
            // so a row with no talents counts as full.
            bool[] cheia = { true, true, true, true };
            bool r1Tocada = false;
            for (int k = 1; k <= 3; k++)
            {
                List<Talento> itens = Catalogo.DaArvore(aba, k);
                for (int i = 0; i < itens.Count; i++)
                {
                    int nivel = Catalogo.Nivel(player, itens[i]);
                    if (k == 1 && nivel > 0) r1Tocada = true;
                    if (nivel < itens[i].NiveisMax) cheia[k] = false;
                    // Side branches take the state colour of their talent. A row counts as open
                    // once the tree's spent levels reach its requirement.
                    if (i != 1) cores["g" + k + i] = CorGalho[(int)EstadoDe(nivel, itens[i].NiveisMax, gastos >= Catalogo.Requisito(k))];
                }
            }
            // Cada pedaço do tronco fica dourado quando as fileiras de baixo estão completas
            // e aceso quando a sua fileira abre.
            cores["t1"] = aba != Arvore.Utilidades ? Ouro : (r1Tocada ? Aceso : Madeira);
            // Example: a full row 1 makes t2 gold. Otherwise reaching Requisito(2) spent levels
            // lights it teal, and it stays dark below that.
            cores["t2"] = cheia[1] ? Ouro : (gastos >= Catalogo.Requisito(2) ? Aceso : Escuro);
            // t3 turns gold only when rows 1 and 2 are both full.
            cores["t3"] = cheia[1] && cheia[2] ? Ouro : (gastos >= Catalogo.Requisito(3) ? Aceso : Escuro);
            for (int k = 2; k <= 3; k++)
            {
                // Both halves of a divider share one colour at 70% alpha: teal once the row opens,
                // closed colour before.
                Color cor = Desenho.ComAlfa(gastos >= Catalogo.Requisito(k) ? Aceso : Fechada, 0.7f);
                cores["l" + k + "e"] = cor;
                cores["l" + k + "d"] = cor;
            }
            return cores;
        }

        static VisualNo VisualDoTalento(Player player, Talento talento, int gastos)
        {
            int nivel = Catalogo.Nivel(player, talento);
            bool aberta = gastos >= Catalogo.Requisito(talento.Fileira);
            Estado estado = EstadoDe(nivel, talento.NiveisMax, aberta);
            Color[] pontos = new Color[talento.NiveisMax];
            // Dots are teal while partial and all gold once maxed. Example: level 2 of 3 gives
            // teal, teal, empty.
            for (int i = 0; i < pontos.Length; i++) pontos[i] = i < nivel ? (nivel >= talento.NiveisMax ? PontoOuro : PontoTeal) : PontoVazio;
            // Pode needs an open row, a talent below its maximum, and a balance covering the row's
            // cost per level.
            bool pode = aberta && nivel < talento.NiveisMax && Essencia.Saldo(player) >= Catalogo.Custo(talento.Fileira);
            return new VisualNo
            {
                Borda = CorBorda[(int)estado],
                Miolo = CorMiolo[(int)estado],
                Icone = CorIcone[(int)estado],
                Pontos = pontos,
                Cadeado = estado == Estado.Bloq,
                Pode = pode,
            };
        }

        // Os nós da raiz aparecem sempre completos.
        static VisualNo VisualDaRaiz()
        {
            // No dots, no lock and no glow: only the full-state colours.
            return new VisualNo { Borda = CorBorda[(int)Estado.Max], Miolo = CorMiolo[(int)Estado.Max], Icone = CorIcone[(int)Estado.Max] };
        }

        static void AtualizarClasse(Player player, PlanoDeAnimacao plano)
        {
            Dictionary<string, Color> depois = CoresDaClasse(player);
            int gastos = Catalogo.NiveisGastos(player, aba);
            Dictionary<string, float> chegadas = new Dictionary<string, float>();

            // Talento aprendido agora: os trechos mudam em fila; senão, tudo pega a cor final de uma vez.
            if (plano != null && plano.Talento != null && plano.Talento.Arvore == aba)
                Animar(plano.Talento, depois, chegadas);
            else
                foreach (KeyValuePair<string, Color> cor in depois)
                {
                    TrechoUI trecho;
                    // Colours for segments without an entry in TrechosDaClasse are skipped.
                    if (TrechosDaClasse.TryGetValue(cor.Key, out trecho)) trecho.Definir(cor.Value);
                }

            // Walks the whole catalogue, keeps this tab's talents and skips any that got no node.
            foreach (Talento talento in Catalogo.Todos)
            {
                if (talento.Arvore != aba) continue;
                NoUI no;
                if (!NosDaClasse.TryGetValue(talento.Id, out no)) continue;
                VisualNo visual = VisualDoTalento(player, talento, gastos);
                float chegada;
                // Same 0.08 s lead as the weapon view; a talent without an arrival changes at
                // once.
                no.Definir(visual, chegadas.TryGetValue(talento.Id, out chegada) ? Mathf.Max(0f, chegada - 0.08f) : -1f);
            }
            NoUI raiz;
            // Both root nodes are always drawn as complete.
            if (NosDaClasse.TryGetValue("poder", out raiz)) raiz.Definir(VisualDaRaiz(), -1f);
            if (NosDaClasse.TryGetValue("arma", out raiz)) raiz.Definir(VisualDaRaiz(), -1f);

            foreach (KeyValuePair<int, Text> rotulo in RotulosDasDivisorias)
            {
                int k = rotulo.Key;
                int necessario = Catalogo.Requisito(k);
                bool aberta = gastos >= necessario;
                string contagem = aberta ? "aberta" : "faltam " + (necessario - gastos);
                // Example: requirement 5 with 3 spent reads "FILEIRA 2 · 5 NÍVEIS GASTOS · FALTAM
                // 2".
                rotulo.Value.text = "FILEIRA " + k + " · " + necessario + " NÍVEIS GASTOS · " + contagem.ToUpperInvariant();
                Color cor = Desenho.ComAlfa(aberta ? Aceso : Fechada, 0.85f);
                float chegada;
                // The key "l" + k exists only when Animar filled this divider. The label colour
                // change is then scheduled for the midpoint of that fill.
                if (chegadas.TryGetValue("l" + k, out chegada))
                {
                    // Muda de cor quando a divisória termina de acender.
                    Text texto = rotulo.Value;
                    Agendar(chegada, () => texto.color = cor);
                }
                else rotulo.Value.color = cor;
            }

            if (aba == Arvore.Utilidades) return;
            Poder poder = Poderes.DaArvore(aba);
            bool escolhido = Poderes.Escolhido(player) == poder;
            if (nivelDoPoder != null) nivelDoPoder.text = Poderes.Nivel(player, poder).ToString();
            if (rotuloDoPoder != null)
            {
                rotuloDoPoder.text = escolhido ? "PODER · ESCOLHIDO" : "PODER DE CLASSE";
                rotuloDoPoder.color = escolhido ? Dourado : Ouro;
            }
            ArmaEspectral armaDaClasse = ArmasEspectrais.DoPoder(poder);
            // Both the emblem and the weapon must exist, since a power without a weapon creates no
            // emblem.
            if (nivelDaArma != null && armaDaClasse != null) nivelDaArma.text = ArmasEspectrais.Nivel(player, armaDaClasse).ToString();
            if (pontoDoElemento != null) pontoDoElemento.color = EssenciaDoMago.Escolhido(player).Cor;
        }

        // Fila de conquista: tronco, galho e divisórias acendem em sequência, e cada talento
        // anota quando a cor chega nele.
        static void Animar(Talento aprendido, Dictionary<string, Color> depois, Dictionary<string, float> chegadas)
        {
            // Layout of the current tab, used to time dividers by where the trunk crosses them.
            Disposicao d = Atual;
            // True only for a named segment whose colour differs from its target. Unnamed or
            // unchanged segments are skipped and add no time to the queue.
            bool Diferente(string chave)
            {
                TrechoUI trecho;
                return TrechosDaClasse.TryGetValue(chave, out trecho) && trecho.Cor != depois[chave];
            }
            void Encher(string chave, float atraso, float tempo, bool linear)
            {
                TrechosDaClasse[chave].Encher(depois[chave], atraso, tempo, linear);
            }

            // Running clock of the queue, in seconds after the purchase.
            float relogio = 0f;
            // Start time of each trunk piece that animated, keyed by row; the dividers use it.
            Dictionary<int, float> inicioDoTrecho = new Dictionary<int, float>();

            // Os pedaços do tronco até a fileira do talento sobem de baixo para cima.
            for (int k = 1; k <= 3; k++)
                if (k <= aprendido.Fileira && Diferente("t" + k))
                {
                    // Trunk pieces up to the talent's row fill linearly, one after another, 0.4 s
                    // each. Unchanged pieces are skipped without leaving a gap.
                    Encher("t" + k, relogio, TempoTronco, true);
                    inicioDoTrecho[k] = relogio;
                    relogio += TempoTronco;
                }

            // O galho do talento; o do meio fica no próprio tronco.
            int indice = Catalogo.DaArvore(aba, aprendido.Fileira).IndexOf(aprendido);
            string galho = "g" + aprendido.Fileira + indice;
            if (indice != 1 && Diferente(galho))
            {
                Encher(galho, relogio, TempoGalho, false);
                relogio += TempoGalho;
            }
            // The talent's arrival is when its trunk and branch finished. With nothing animated it
            // gets no entry, and its node updates at once.
            if (relogio > 0f) chegadas[aprendido.Id] = relogio;

            // Depois, os pedaços do tronco acima da fileira do talento.
            for (int k = 1; k <= 3; k++)
                if (k > aprendido.Fileira && Diferente("t" + k))
                {
                    // Pieces above the talent's row change when their row opens or fills; they
                    // continue the same queue.
                    Encher("t" + k, relogio, TempoTronco, true);
                    inicioDoTrecho[k] = relogio;
                    relogio += TempoTronco;
                }
            // Divisórias: cada uma acende quando o tronco passa pela sua linha, e os galhos
            // laterais da fileira quando ele chega à altura dos galhos.
            for (int k = 2; k <= 3; k++)
                if (Diferente("l" + k + "e"))
                {
                    // Uses the start of this row's trunk piece if it animated, otherwise the
                    // current clock.
                    float inicio = inicioDoTrecho.TryGetValue(k, out float tronco) ? tronco : relogio;
                    // Momento em que o tronco, subindo, passa pela altura y.
                    float lado(float y)
                        => inicio + TempoTronco * Mathf.Clamp01((d.Centro[k - 1] - y) / (d.Centro[k - 1] - d.Centro[k]));
                    // Example, with the root layout: row 2's trunk runs from y 405 to 250, and the
                    // divider at 345 is 60 / 155 ≈ 0.39 of the way up. With the piece starting at
                    // 0.8 s, the divider starts at 0.8 + 0.4 × 0.39 ≈ 0.955 s.
                    float chegadaE = lado(d.Divisoria[k]);
                    Encher("l" + k + "e", chegadaE, TempoDivisoria, false);
                    Encher("l" + k + "d", chegadaE, TempoDivisoria, false);
                    // The label's colour changes halfway through the divider fill.
                    chegadas["l" + k] = chegadaE + TempoDivisoria * 0.5f;
                    // Side branches start when the trunk reaches 28 px below the row centre, where
                    // they leave it. For row 2 with the root that is y 278, about 0.82 of the way
                    // up.
                    float chegadaMeio = lado(d.Centro[k] + 28f);
                    List<Talento> itens = Catalogo.DaArvore(aba, k);
                    for (int i = 0; i < itens.Count; i++)
                    {
                        // The middle talent sits on the trunk, so it arrives when its trunk piece
                        // ends.
                        if (i == 1) { chegadas[itens[i].Id] = inicio + TempoTronco; continue; }
                        if (!Diferente("g" + k + i)) continue;
                        Encher("g" + k + i, chegadaMeio, TempoGalho, false);
                        chegadas[itens[i].Id] = chegadaMeio + TempoGalho;
                    }
                }
            // Os trechos que não entraram na fila pegam a cor final.
            foreach (KeyValuePair<string, Color> cor in depois)
            {
                TrechoUI trecho;
                if (TrechosDaClasse.TryGetValue(cor.Key, out trecho) && trecho.Cor != cor.Value) trecho.Definir(cor.Value);
            }
        }

        static Ficha FichaClasse(Player player, Alvo alvo)
        {
            // Without a target the tree sheet is shown. Target types without a class sheet fall
            // back to the tree sheet as well.
            int gastos = Catalogo.NiveisGastos(player, aba);
            if (alvo == null) return FichaDaArvore(gastos);
            switch (alvo.Tipo)
            {
                // Looks the talent up by the id stored in the target.
                case TipoAlvo.Talento: return FichaDoTalento(player, Catalogo.PorId[alvo.Id], gastos);
                case TipoAlvo.Portao: return FichaDaDivisoria(alvo.Numero, gastos);
                case TipoAlvo.Poder: return FichaDoPoder(player);
                case TipoAlvo.Arma: return FichaDaArmaNaRaiz(player);
                case TipoAlvo.Chefe: return FichaDoChefe(player, alvo.Id);
                default: return FichaDaArvore(gastos);
            }
        }

        static Ficha FichaDaArvore(int gastos)
        {
            Ficha ficha = new Ficha
            {
                Sub = "Árvore",
                Titulo = Catalogo.NomeArvore[(int)aba],
                Icone = Catalogo.IconeArvore[(int)aba],
                IconeCor = CorIcone[1],
                Fundo = CorMiolo[1],
                Borda = CorBorda[1],
            };
            ficha.Linha("Níveis gastos", gastos + " nesta árvore", Claro);
            ficha.Linha("Como usar", aba == Arvore.Utilidades
                ? "Utilidades não tem poder nem arma: os bônus valem o tempo todo. Passe o mouse num nó para ver o efeito, clique para selecionar e use o botão para aprender. As divisórias mostram quantos níveis gastos abrem cada fileira."
                : "A classe nasce na raiz: o poder e a arma espectral já vêm no nível 1. Os talentos sobem pelo tronco; as divisórias mostram quantos níveis gastos abrem cada fileira.", Claro);
            ficha.Linha("De onde vem a Essência", "Abates e a Oferenda, no inventário.", Claro);
            return ficha;
        }

        static Ficha FichaDoTalento(Player player, Talento talento, int gastos)
        {
            int nivel = Catalogo.Nivel(player, talento);
            bool aberta = gastos >= Catalogo.Requisito(talento.Fileira);
            // The cost per level depends only on the talent's row.
            int custo = Catalogo.Custo(talento.Fileira);
            Estado estado = EstadoDe(nivel, talento.NiveisMax, aberta);
            long saldo = Essencia.Saldo(player);
            Ficha ficha = new Ficha
            {
                Sub = "Talento · fileira " + talento.Fileira,
                Titulo = talento.Nome,
                Icone = talento.Icone,
                IconeCor = CorIcone[(int)estado],
                Fundo = CorMiolo[(int)estado],
                Borda = CorBorda[(int)estado],
                Pontos = new List<Color>(),
                NivelTexto = "Nível " + nivel + " de " + talento.NiveisMax,
            };
            // Same dot rule as VisualDoTalento, so the panel and the node agree.
            for (int i = 0; i < talento.NiveisMax; i++) ficha.Pontos.Add(i < nivel ? (nivel >= talento.NiveisMax ? PontoOuro : PontoTeal) : PontoVazio);
            ficha.Linha("Agora", talento.Efeito(nivel), nivel > 0 ? Agora : Rotulo);
            if (nivel < talento.NiveisMax) ficha.Linha("Próximo nível", talento.Efeito(nivel + 1), Proximo);
            else ficha.Linha("Máximo", "Este talento está completo.", Dourado);
            ficha.Linha("Custo por nível", Essencia.Formatar(custo) + " Essência", Claro);
            if (!aberta)
            {
                int necessario = Catalogo.Requisito(talento.Fileira);
                // Example: requirement 5 with 3 spent reads "(3 de 5)".
                ficha.Aviso = "Abre com " + necessario + " níveis gastos nesta árvore (" + gastos + " de " + necessario + ").";
            }

            // The checks run in order: complete, closed row, short of Essence, then learn.
            // Learning carries a plan so the trunk and branch animate.
            if (nivel >= talento.NiveisMax) ficha.B1 = new BotaoDaFicha("Completo", false, null);
            else if (!aberta) ficha.B1 = new BotaoDaFicha("Fileira fechada", false, null);
            else if (saldo < custo) ficha.B1 = new BotaoDaFicha("Faltam " + Essencia.Formatar(custo - saldo), false, null);
            else ficha.B1 = new BotaoDaFicha("Aprender · " + Essencia.Formatar(custo), true,
                () => Comprar(() => Catalogo.Comprar(Player.m_localPlayer, talento), new PlanoDeAnimacao { Talento = talento }));
            return ficha;
        }

        static Ficha FichaDaDivisoria(int fileira, int gastos)
        {
            int necessario = Catalogo.Requisito(fileira);
            bool aberta = gastos >= necessario;
            Ficha ficha = new Ficha
            {
                Sub = "Requisito da fileira",
                Titulo = "Fileira " + fileira,
                Icone = "arvore",
                IconeCor = aberta ? Agora : Rotulo,
                Fundo = aberta ? CorMiolo[2] : CorMiolo[0],
                Borda = aberta ? PontoTeal : Desenho.Cor("#5d4329"),
                Progresso = necessario <= 0 ? 1f : Mathf.Clamp01(gastos / (float)necessario),
                ProgressoTexto = aberta ? "Aberta." : gastos + " de " + necessario + " níveis gastos.",
            };
            ficha.Linha("Abre com", necessario + " níveis gastos nesta árvore", Claro);
            ficha.Linha("O que abre", "Três talentos, a " + Essencia.Formatar(Catalogo.Custo(fileira)) + " Essência por nível", Claro);
            return ficha;
        }

        static Ficha FichaDoPoder(Player player)
        {
            Poder poder = Poderes.DaArvore(aba);
            int nivel = Poderes.Nivel(player, poder);
            long custo = Poderes.CustoDoNivel(nivel + 1);
            bool escolhido = Poderes.Escolhido(player) == poder;
            string tecla = Plugin.TeclaPoder.Value.ToString();
            Ficha ficha = new Ficha
            {
                Sub = escolhido ? "Poder de classe · escolhido · tecla " + tecla : "Poder de classe · tecla " + tecla,
                Titulo = Poderes.Nome[(int)poder],
                Icone = IconeDoPoder(poder),
                IconeCor = CorIcone[3],
                Fundo = CorMiolo[3],
                Borda = CorBorda[3],
            };
            ficha.Linha("Nível " + nivel + " · " + Poderes.Formatar(Poderes.Duracao(nivel)) + " de duração", Poderes.TextoAtivo(poder), Claro);
            // Strips the "Passivo: " prefix, since the line label already says it.
            ficha.Linha("Passivo, enquanto escolhido", Poderes.TextoPassivo(poder).Replace("Passivo: ", ""), Agora);
            ficha.Linha("Recarga", "Começa ao ativar: " + Poderes.Formatar(Plugin.RecargaPoder.Value) + ". O nível 1 vem de graça; só um poder fica escolhido por vez.", Claro);
            if (escolhido)
            {
                double restante = Poderes.RecargaRestante(player);
                // Only the chosen power shows live status: active, time left on recharge, or
                // ready.
                ficha.Linha("Agora", Poderes.Ativo(poder) ? "Ativo." : (restante > 0 ? "Em recarga: " + Poderes.Formatar((float)restante) + "." : "Pronto para usar."), Dourado);
            }

            // Enabled whenever the balance covers the next level's cost.
            ficha.B1 = new BotaoDaFicha("Nível " + (nivel + 1) + " · " + Essencia.Formatar(custo),
                Essencia.Saldo(player) >= custo, () => Comprar(() => Poderes.ComprarNivel(Player.m_localPlayer, poder), null));
            // Choosing also runs through Comprar, so its message shows in the panel and the tabs
            // refresh.
            ficha.B2 = escolhido
                ? new BotaoDaFicha("Escolhido", false, null)
                : new BotaoDaFicha("Escolher", true, () => Comprar(() => Poderes.Escolher(Player.m_localPlayer, poder), null));
            return ficha;
        }

        static Ficha FichaDaArmaNaRaiz(Player player)
        {
            ArmaEspectral armaDaClasse = ArmasEspectrais.DoPoder(Poderes.DaArvore(aba));
            int potencia = ArmasEspectrais.Nivel(player, armaDaClasse);
            int limite = ArmasEspectrais.LimiteDaPotencia(player);
            long custo = ArmasEspectrais.CustoDoNivel(potencia + 1);
            // Name of the biome reached, used in the line explaining the base damage.
            string bioma = ArmasEspectrais.NomeBioma[ArmasEspectrais.BiomaAlcancado(player)];
            Ficha ficha = new Ficha
            {
                Sub = "Arma espectral · tecla " + Plugin.TeclaArma.Value,
                Titulo = ArmasEspectrais.NomePara(armaDaClasse, player),
                Icone = IconeDaArma(armaDaClasse),
                IconeCor = CorIcone[3],
                Fundo = CorMiolo[3],
                Borda = CorBorda[3],
                LinkDaArma = true,
            };
            ficha.Linha("Potência nível " + potencia + " de " + limite + " · dano por golpe", ArmasEspectrais.DescricaoDoDano(armaDaClasse, player), Dourado);
            ficha.Linha("Começa fraca de propósito", (Plugin.FracaoDoBioma.Value * 100f).ToString("0") + "% da arma típica de " + bioma +
                ", mais " + Plugin.BonusPorNivelArma.Value.ToString("0") + "% por nível de Potência, que só vai até o número do bioma alcançado. O dano grande vem dos ramos de elemento.", Claro);
            // Only weapons with elements get the Essence line about the free element and the skill
            // floor.
            if (armaDaClasse.Elementos != null)
            {
                // Piso da Magia Elemental para o disparo e o elemento grátis.
                ElementoDaEssencia grátis = EssenciaDoMago.Gratis(player);
                float piso = Plugin.PisoDaEssencia.Value;
                ficha.Linha("Essência", "30 de eitr por disparo, atirada da mão. Cada disparo causa o dano base em esmagador, na hora, e de novo no elemento, como os cajados do jogo." +
                    (piso > 0f ? " Com a Magia Elemental abaixo de " + piso.ToString("0") + ", o disparo conta como " + piso.ToString("0") + "." : "") +
                    (grátis == null ? " Escolha o seu elemento grátis (Fogo, Gelo ou Relâmpago)" : " O seu elemento grátis é " + grátis.Nome) +
                    "; os outros abrem com o nível 1 do ramo, na árvore da arma.", Claro);
            }

            // Same limit and cost rules as the power sheet in the weapon view, applied to the
            // weapon of the current tab.
            ficha.B1 = potencia >= limite
                ? new BotaoDaFicha("Limite do bioma (" + limite + " de 8)", false, null)
                : new BotaoDaFicha("Potência " + (potencia + 1) + " · " + Essencia.Formatar(custo),
                    Essencia.Saldo(player) >= custo, () => Comprar(() => ArmasEspectrais.ComprarNivel(Player.m_localPlayer, armaDaClasse), null));
            return ficha;
        }

        internal static string IconeDaArma(ArmaEspectral qual)
        {
            // Every weapon other than espada and arco, the mage's included, uses "chama".
            if (qual.Id == "espada") return "espada";
            if (qual.Id == "arco") return "arco";
            return "chama";
        }

        static string NomeDaAba(ArmaEspectral qual)
        {
            // Weapons with elements share one tab name.
            return qual.Elementos != null ? "Essência do Mago" : qual.Nome;
        }

        static Ficha FichaDoChefe(Player player, string id)
        {
            // Looks the boss up by the id stored in the target.
            Chefe chefe = Chefes.Todos.Find(c => c.Id == id);
            bool derrotado = Chefes.Derrotado(player, chefe);
            Ficha ficha = new Ficha
            {
                Sub = "Chefe",
                Titulo = chefe.Nome,
                Icone = "caveira",
                IconeCor = derrotado ? Dourado : Rotulo,
                Fundo = derrotado ? Desenho.Cor("#3a2c0e") : Desenho.Cor("#1c150f"),
                Borda = derrotado ? PontoOuro : Desenho.Cor("#3b2d20"),
            };
            ficha.Linha("Atributo permanente", chefe.Atributo, Claro);
            ficha.Linha("Situação", derrotado ? "Conquistado" : "Ainda não derrotado", derrotado ? Dourado : Rotulo);
            ficha.Linha("Bioma", "Cada chefe derrotado abre o bioma seguinte, que limita a Potência das armas espectrais.", Claro);
            return ficha;
        }

        static void MostrarPainel()
        {
            if (painel == null) return;
            Player player = Player.m_localPlayer;
            if (player == null) return;
            // hover wins, so the panel previews whatever is under the pointer and returns to the
            // clicked target afterwards.
            Alvo mostrado = hover ?? selecao;
            Ficha ficha = vista == Vista.Classe ? FichaClasse(player, mostrado) : FichaArma(player, mostrado);
            Desenhar(ficha, vista == Vista.Classe); // os chefes só aparecem na árvore de talentos
        }

        // ----- desenho do painel de detalhes -----

        static void Desenhar(Ficha ficha, bool comChefes)
        {
            // Clears the panel from the back, keeping child 0 and every child named Borda.
            // SetActive(false) hides each old child at once, because Destroy only takes effect at
            // the end of the frame.
            for (int i = painel.childCount - 1; i >= 1; i--)
            {
                GameObject filho = painel.GetChild(i).gameObject;
                if (filho.name == "Borda") continue; // a moldura fica
                filho.SetActive(false);
                UnityEngine.Object.Destroy(filho);
            }
            // The bottom blocks stack upward from fundo, starting 20 px above the panel's bottom
            // edge. The body content grows downward from the top with y.
            float margem = 20f;
            float largura = LarguraPainel - 2f * margem;
            float fundo = AlturaArea - 20f;
            // Bosses are drawn only in the class view, taking the lowest strip of the panel.
            if (comChefes) fundo = DesenharChefes(margem, largura, fundo);
            if (ficha.B1 != null || ficha.B2 != null)
            {
                fundo -= 44f;
                // With a second button, the first gets the width minus 128. Example: 296 - 128 =
                // 168, while the second is 120 wide at the right edge.
                float largura2 = ficha.B2 != null ? 120f : 0f;
                if (ficha.B1 != null)
                {
                    BotaoDaFicha b1 = ficha.B1;
                    Kit.Botao(painel, b1.Texto, margem, fundo, largura - (largura2 > 0f ? largura2 + 8f : 0f), 44f, b1.Acao, b1.Ativo, 16);
                }
                if (ficha.B2 != null)
                {
                    BotaoDaFicha b2 = ficha.B2;
                    Kit.Botao(painel, b2.Texto, margem + largura - largura2, fundo, largura2, 44f, b2.Acao, b2.Ativo, 16);
                }
                fundo -= 8f;
            }
            if (ficha.LinkDaArma)
            {
                fundo -= 44f;
                Text botao = Kit.Botao(painel, "Abrir a árvore da arma", margem, fundo, largura, 44f,
                    () => AbrirArvoreDaArma(ArmasEspectrais.DoPoder(Poderes.DaArvore(aba))), true, 16).GetComponentInChildren<Text>();
                if (botao != null) botao.color = Dourado;
                fundo -= 8f;
            }
            // The message goes right above the buttons and the warning above the message.
            if (!string.IsNullOrEmpty(mensagem)) fundo = TextoDeBaixo(mensagem, MensagemCor, margem, largura, fundo);
            if (!string.IsNullOrEmpty(ficha.Aviso)) fundo = TextoDeBaixo(ficha.Aviso, AvisoCor, margem, largura, fundo);

            // The body runs from the top down to 6 px above the lowest bottom block, at least 80
            // tall.
            RectTransform corpo = Kit.Retangulo("Corpo", painel, 0f, 0f, LarguraPainel, Mathf.Max(80f, fundo - 6f));
            corpo.gameObject.AddComponent<RectMask2D>(); // o que não couber corta na borda
            float y = margem;

            // Ícone num disco escuro, cor de acento à esquerda.
            Kit.Disco(corpo, ficha.Borda, 50f, y + 30f, 60f, "Disco");
            Kit.Disco(corpo, ficha.Fundo, 50f, y + 30f, 54f, "Disco");
            Sprite icone = IconesVetor.Pegar(ficha.Icone, 1.8f);
            if (icone != null) Kit.Pintar(Kit.Centro("Icone", corpo, 50f, y + 30f, 30f, 30f), icone, ficha.IconeCor, false, false).preserveAspect = true;
            // Text starts at 94: the 20 px margin, the 60 px disc and a 14 px gap.
            float tx = 20f + 60f + 14f;
            float twb = LarguraPainel - tx - margem;
            Text sub = Kit.Texto(corpo, ficha.Sub.ToUpperInvariant(), tx, 0f, twb, 20f, 12, SubCor, false, TextAnchor.UpperLeft);
            Text titulo = Kit.Texto(corpo, ficha.Titulo, tx, 0f, twb, 30f, 22, TituloCor, true, TextAnchor.UpperLeft);
            titulo.lineSpacing = 0.9f;
            float hSub = Kit.Altura(sub);
            float hTitulo = Kit.Altura(titulo);
            float hBloco = Mathf.Max(60f, hSub + 4f + hTitulo);
            // Centres the subtitle and title in at least 60 px, the disc's height. Example:
            // subtitle 16 and title 28 make 48, so the block starts 6 px lower.
            float bloco = y + (hBloco - (hSub + 4f + hTitulo)) / 2f;
            sub.rectTransform.anchoredPosition = new Vector2(tx, -bloco);
            sub.rectTransform.sizeDelta = new Vector2(twb, hSub);
            titulo.rectTransform.anchoredPosition = new Vector2(tx, -(bloco + hSub + 4f));
            titulo.rectTransform.sizeDelta = new Vector2(twb, hTitulo);
            y += hBloco + 14f;

            // Pontos de nível do talento ou, na árvore da arma, os grupos de pontos de cada nó do ramo.
            if (ficha.Pontos != null)
            {
                float px = margem;
                foreach (Color cor in ficha.Pontos)
                {
                    RectTransform ponto = Kit.Retangulo("Ponto", corpo, px, y + 2f, 12f, 12f);
                    Kit.Pintar(ponto, Desenho.Circulo, cor, false, false);
                    px += 18f;
                }
                // The level text follows the last dot, 6 px after it.
                Kit.Texto(corpo, ficha.NivelTexto ?? "", px + 6f, y - 1f, largura - px, 20f, 14, NivelCor, false, TextAnchor.UpperLeft);
                y += 30f;
            }
            else if (ficha.Grupos != null)
            {
                // Os três nós do ramo: os pontos de cada nó juntos em grupo, com o selecionado em laranja.
                float gx = margem;
                foreach (GrupoDePontos grupo in ficha.Grupos)
                {
                    // Example: three dots give 3 × 16 - 4 + 16 = 60, which is 8 px of padding on
                    // each side.
                    float largGrupo = grupo.Pontos.Count * 16f - 4f + 16f;
                    RectTransform caixa = Kit.Retangulo("Grupo", corpo, gx, y, largGrupo, 22f);
                    Kit.Caixa(caixa, Color.clear, grupo.Destaque ? Laranja : Color.clear, 10, 2, false);
                    for (int i = 0; i < grupo.Pontos.Count; i++)
                    {
                        RectTransform ponto = Kit.Retangulo("Ponto", caixa, 8f + i * 16f, 5f, 12f, 12f);
                        Kit.Pintar(ponto, Desenho.Circulo, grupo.Pontos[i], false, false);
                    }
                    gx += largGrupo + 6f;
                }
                y += 28f;
                Text nivelGrupos = Kit.Texto(corpo, ficha.NivelTexto ?? "", 20f, y, largura, 20f, 14, NivelCor, false, TextAnchor.UpperLeft);
                y += Kit.Altura(nivelGrupos) + 14f;
            }

            foreach (LinhaDaFicha linha in ficha.Linhas)
            {
                Text rotulo = Kit.Texto(corpo, linha.Rotulo.ToUpperInvariant(), 20f, y, largura, 16f, 12, Rotulo, false, TextAnchor.UpperLeft);
                y += Kit.Altura(rotulo) + 3f;
                Text valor = Kit.Texto(corpo, linha.Valor, 20f, y, largura, 20f, 15, linha.Cor, false, TextAnchor.UpperLeft);
                valor.lineSpacing = 1.05f;
                float h2 = Kit.Altura(valor);
                // Resized to the measured height so long values wrap instead of overflowing the
                // next line.
                valor.rectTransform.sizeDelta = new Vector2(largura, h2);
                y += h2 + 10f;
            }

            // Chips dos elementos: só os ativos respondem ao clique.
            if (ficha.Chips != null && ficha.Chips.Count > 0)
            {
                y += 4f;
                Text rotuloChips = Kit.Texto(corpo, (ficha.ChipsTitulo ?? "").ToUpperInvariant(), 20f, y, largura, 16f, 12, Rotulo, false, TextAnchor.UpperLeft);
                y += Kit.Altura(rotuloChips) + 6f;
                float cx = 20f;
                foreach (ChipDaFicha chip in ficha.Chips)
                {
                    RectTransform caixa = Kit.Retangulo("Chip", corpo, cx, y, 100f, 36f);
                    Text nome = Kit.Texto(caixa, chip.Texto, 30f, 0f, 200f, 36f, 13, chip.CorTexto, false, TextAnchor.MiddleLeft);
                    float largCaixa = 30f + Mathf.Ceil(nome.preferredWidth) + 12f;
                    // A chip wraps only when it is not the first on its line, so a chip wider than
                    // the panel is still drawn on its own line.
                    if (cx > 20f && cx + largCaixa > 20f + largura) // não cabe: desce para o começo da linha de baixo
                    {
                        cx = 20f;
                        y += 42f;
                        caixa.anchoredPosition = new Vector2(cx, -y);
                    }
                    caixa.sizeDelta = new Vector2(largCaixa, 36f);
                    nome.rectTransform.sizeDelta = new Vector2(largCaixa - 30f, 36f);
                    Image caixaChip = Kit.Caixa(caixa, Desenho.Cor("#241a11"), chip.Borda, 17, 2, true);
                    Kit.Disco(caixa, chip.Ponto, 17f, 18f, 12f, "Disco");
                    // Only active chips get an Interacao, so inactive ones ignore clicks.
                    if (chip.Ativo && chip.Acao != null)
                    {
                        Interacao ativo = caixa.gameObject.AddComponent<Interacao>();
                        ativo.EscalaNoHover = 1.04f;
                        ativo.Clarear = caixaChip;
                        Action acao = chip.Acao;
                        ativo.AoClicar = () => acao();
                    }
                    cx += largCaixa + 6f;
                }
                y += 42f;
            }

            // Barra de progresso da fileira.
            if (ficha.Progresso >= 0f)
            {
                RectTransform fundoDaBarra = Kit.Retangulo("Barra", corpo, 20f, y, largura, 10f);
                Kit.Caixa(fundoDaBarra, Desenho.Cor("#160f09"), Desenho.Cor("#4a3725"), 5, 1, false);
                if (ficha.Progresso > 0f)
                    Kit.Pintar(Kit.Retangulo("Cheio", fundoDaBarra, 0f, 0f, Mathf.Max(10f, largura * Mathf.Clamp01(ficha.Progresso)), 10f),
                        Desenho.Arredondado(5), Desenho.Cor("#35b8aa"), true, false);
                y += 16f;
                Kit.Texto(corpo, ficha.ProgressoTexto ?? "", 20f, y, largura, 20f, 13, NivelCor, false, TextAnchor.UpperLeft);
            }
        }

        // Linha de aviso ou status embaixo dos botões; devolve o novo fundo.
        static float TextoDeBaixo(string conteudo, Color cor, float margem, float largura, float fundo)
        {
            // Measures the text, then puts its top at fundo minus its height, so these lines stack
            // upward with 8 px between them.
            Text texto = Kit.Texto(painel, conteudo, margem, 0f, largura, 20f, 14, cor, false, TextAnchor.UpperLeft);
            float altura = Kit.Altura(texto);
            fundo -= altura;
            texto.rectTransform.anchoredPosition = new Vector2(margem, -fundo);
            texto.rectTransform.sizeDelta = new Vector2(largura, altura);
            return fundo - 8f;
        }

        // Fileira de chefes no pé do painel, com o bioma alcançado acima; devolve o novo fundo.
        // Cada chefe derrotado abre o bioma seguinte, que limita a Potência de todas as armas.
        static float DesenharChefes(float margem, float largura, float fundo)
        {
            Player player = Player.m_localPlayer;
            // Reserves 32 px for the row of 32 px boss discs, placed 38 px apart.
            fundo -= 32f; // espaço dos discos dos chefes
            float x = margem;
            foreach (Chefe chefe in Chefes.Todos)
            {
                bool derrotado = Chefes.Derrotado(player, chefe);
                Alvo alvo = new Alvo { Tipo = TipoAlvo.Chefe, Id = chefe.Id };
                // The highlight is worked out at draw time with Marcado. The discs are not in
                // Selecionaveis, so their border updates only when the panel is redrawn, which
                // Entrar, Sair and Selecionar all do.
                RectTransform disco = Kit.Centro("Chefe", painel, x + 16f, fundo + 16f, 32f, 32f);
                // Borda da cor do estado: laranja se está selecionado, ouro se conquistado,
                // apagada se ainda não foi.
                Kit.Pintar(disco, Desenho.Circulo, Marcado(alvo) ? Laranja : (derrotado ? PontoOuro : Desenho.Cor("#3b2d20")),
                    false, true);
                Kit.Pintar(Kit.Cheio("Miolo", disco, 2f), Desenho.Circulo, derrotado ? Desenho.Cor("#3a2c0e") : Desenho.Cor("#1c150f"), false, false);
                Text sigla = Kit.Texto(disco, Sigla(chefe), 0f, 0f, 32f, 32f, 11, derrotado ? Dourado : Desenho.Cor("#8a785f"), true, TextAnchor.MiddleCenter);
                sigla.rectTransform.anchoredPosition = Vector2.zero;
                Interacao interacao = disco.gameObject.AddComponent<Interacao>();
                interacao.EscalaNoHover = 1.1f;
                Ligar(interacao, alvo);
                x += 38f;
            }
            fundo -= 22f;
            // The biome reached is shown above the discs because it follows from the bosses
            // defeated.
            Kit.Texto(painel, "CHEFES · BIOMA ALCANÇADO: " + ArmasEspectrais.NomeBioma[ArmasEspectrais.BiomaAlcancado(player)].ToUpperInvariant(),
                margem, fundo, largura, 16f, 12, Rotulo, false, TextAnchor.UpperLeft);
            fundo -= 12f;
            Kit.Pintar(Kit.Retangulo("Divisao", painel, margem, fundo, largura, 1f), null, Desenho.Cor("#4a3725"), false, false);
            // Returns the new bottom, 12 px above the separator line, for the buttons to stack on.
            return fundo - 12f;
        }

        static string Sigla(Chefe chefe)
        {
            // Known ids map to fixed two-letter tags. Any other boss uses the first two letters of
            // its name, or the whole name when it is shorter.
            switch (chefe.Id)
            {
                case "eikthyr": return "Ei";
                case "anciao": return "An";
                case "massa_ossea": return "MÓ";
                case "moder": return "Mo";
                case "yagluth": return "Ya";
                case "rainha": return "Ra";
                case "fader": return "Fa";
                case "kall": return "Ka";
                default: return chefe.Nome.Substring(0, Math.Min(2, chefe.Nome.Length));
            }
        }
    }
}
