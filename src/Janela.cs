/*
 * Builds and drives the single talents window on Jotunn's front GUI canvas: a frame built once,
 * whose header, tabs, footer, tree area and right-hand detail panel are rebuilt by Remontar
 * whenever the view, tree tab or weapon changes. All state lives in static fields shared by every
 * method: the current view, tab and weapon, the hovered and selected target, and lists of live
 * nodes, segments, scheduled actions and selectable targets. Purchases go through Comprar, which
 * stores the returned message and calls AtualizarEstado with an optional animation plan, so the
 * class tree or the weapon fan can recolor with timed fills. ComportamentoDaJanela calls Atualizar
 * every frame to advance those fills, run scheduled actions, refresh the class-choice label and
 * handle Q/E.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>A janela de talentos: uma só, com duas visões.
    ///
    /// CLASSE mostra as árvores do personagem. ARMA mostra o leque de
    /// uma arma espectral escolhida. A aba Utilidades não tem raiz.
    ///
    /// Seleção e animação:
    ///   • Passar o mouse numa bola mostra o detalhe; sair dela volta ao
    ///     que estava selecionado.
    ///   • No rodapé da ficha há um BOTÃO para comprar ou escolher.
    ///   • Comprar anima: o gomo cresce (TrechoUI) e a bola "enche" (NoUI).
    ///   • Trocar de árvore ou fechar o quadro para a animação na hora.</summary>
    internal static class Janela
    {
        // ---- cores ---------------------------------------------------------
        // Tudo em tom quente de madeira e couro antigo. O ouro velho fica para
        // o que importa: raiz, nível, "aberto", "comprar".
        internal static readonly Color Claro       = Desenho.Cor("#e9d5ac"); // corpo de texto
        internal static readonly Color TituloCor    = Desenho.Cor("#f4ddb0"); // título em pretas
        internal static readonly Color Rotulo       = Desenho.Cor("#a58f6a"); // sub-títulos
        internal static readonly Color SubCor       = Desenho.Cor("#b9a27a"); // contadores, dicas
        internal static readonly Color NivelCor     = Desenho.Cor("#cdb68c");
        internal static readonly Color Dourado      = Desenho.Cor("#ffe39a"); // raiz, "aberto", "comprar"
        internal static readonly Color Proximo      = Desenho.Cor("#ffd59a"); // "Próximo: ..."
        internal static readonly Color Agora        = Desenho.Cor("#c6f4ee"); // "Agora: ..." (teal = valor vigente)
        internal static readonly Color AvisoCor     = Desenho.Cor("#ffb38a");
        internal static readonly Color MensagemCor  = Desenho.Cor("#7fe3d6");
        internal static readonly Color Laranja      = Desenho.Cor("#ffa13c");
        /// <summary>
        /// The three dot colors mark level pips: PontoVazio for an unbought level, PontoTeal for
        /// bought levels of an unfinished talent, and PontoOuro for every pip once the talent is at
        /// its maximum, as VisualDoTalento and FichaDoTalento apply them.
        /// </summary>
        internal static readonly Color PontoVazio   = Desenho.Cor("#3b2d20");
        internal static readonly Color PontoTeal    = Desenho.Cor("#3fd0c0");
        internal static readonly Color PontoOuro    = Desenho.Cor("#f2c14e");

        // ---- geometria -----------------------------------------------------
        private const float Largura = 1120f;
        /// <summary>
        /// Frame height. The footer hint bar sits below the frame inside AlturaTotal, so the
        /// centred window measures 1120 by 786.
        /// </summary>
        private const float Altura = 744f;
        private const float AlturaTotal = Altura + 42f;   // quadro + rodapé
        /// <summary>
        /// The tree area is 720 by 600. Node and segment positions in MontarClasse and MontarArma
        /// are given in this space, with y counted down from the top edge, so the trunk and the fan
        /// stem start at y 600 on the bottom edge.
        /// </summary>
        private const float LarguraArea = 720f;
        private const float AlturaArea = 600f;
        private const float LarguraPainel = 336f;

        /// <summary>
        /// The full-screen root object. It stays null until the first Abrir calls Construir, which
        /// is why Aberta checks both that it exists and that it is active.
        /// </summary>
        private static GameObject raiz;
        /// <summary>
        /// Containers created once by Construir. Remontar and the Montar methods clear and refill
        /// their children rather than recreating the containers themselves.
        /// </summary>
        private static RectTransform quadro, cabecalho, abas, area, painel, rodape;
        private static Text saldo;

        // ---- estado --------------------------------------------------------
        private static Vista vista = Vista.Classe;
        /// <summary>
        /// The tree tab survives closing the window; Abrir replaces it only when the player already
        /// has a chosen class.
        /// </summary>
        private static Arvore aba = Arvore.Guerreiro;
        /// <summary>
        /// May be null while in the class view. MontarArma fills it from the current tab's power,
        /// falling back to the first weapon in ArmasEspectrais.Todas.
        /// </summary>
        private static ArmaEspectral arma;            // o leque que está na tela
        /// <summary>
        /// MostrarPainel shows hover first and selecao only when nothing is hovered, so moving the
        /// mouse off a ball brings back the selected one's card.
        /// </summary>
        private static Alvo hover;                    // bola sob o mouse: dona da ficha
        private static Alvo selecao;                  // bola escolhida na ficha
        /// <summary>
        /// Text returned by the last purchase or class choice, drawn above the panel buttons. Every
        /// navigation method resets it to empty so an old result does not follow the player to
        /// another tab.
        /// </summary>
        private static string mensagem = "";

        /// <summary>
        /// Both lists are cleared by Remontar and refilled by the builders; Atualizar ticks every
        /// entry each frame, so anything not re-added after a rebuild stops animating.
        /// </summary>
        private static readonly List<NoUI> Nos = new List<NoUI>();
        private static readonly List<TrechoUI> Trechos = new List<TrechoUI>();
        // Trocas agendadas no relógio da janela (ex.: a cor de um rótulo
        // depois que a linha dele termina de crescer).
        private static readonly List<KeyValuePair<float, Action>> Agendados = new List<KeyValuePair<float, Action>>();
        // Tudo que acende o seletor: bolas, portões e chefes.
        private static readonly List<KeyValuePair<Alvo, Action<bool>>> Selecionaveis = new List<KeyValuePair<Alvo, Action<bool>>>();

        // O rótulo do botão de escolher a classe.
        private static Text rotuloDaClasse;
        // O bloqueio da troca muda com o tempo: o rótulo é conferido a cada 0,25 s.
        private static float proximoRotuloDaClasse;

        // =================================================================
        // Arma espectral
        // =================================================================

        // Três anéis concêntricos em volta da raiz: um nó de cada ramo em cada anel.
        private static readonly Vector2 RaizDaArma = new Vector2(LarguraArea / 2f, 530f);
        /// <summary>
        /// Ring radii by node index. Straight up from the root at y 530, ring 0 sits at y 380, ring
        /// 1 at 275 and ring 2 at 175.
        /// </summary>
        private static readonly float[] Raios = { 150f, 255f, 355f };

        /// <summary>
        /// Seconds for one changed branch segment to fill. In the animated branch, each changed
        /// segment starts when the previous one finishes, so three changed segments take 1.2 s in
        /// total.
        /// </summary>
        private const float TempoRamo = 0.4f;

        // Indexados por Chave(ramo, nó): o trecho que chega ao nó e a bolinha dele.
        private static readonly Dictionary<string, TrechoUI> TrechosDaArma = new Dictionary<string, TrechoUI>();
        /// <summary>
        /// Both dictionaries are keyed by Chave (branch Id followed by node index), refilled by
        /// MontarArma and read by AtualizarArma to recolor the segment that leads into each node
        /// and the node itself.
        /// </summary>
        private static readonly Dictionary<string, NoUI> NosDaArma = new Dictionary<string, NoUI>();
        /// <summary>
        /// Created by MontarArma in the tree area; AtualizarArma rewrites the level text and
        /// MontarResumo refills the summary on every state refresh.
        /// </summary>
        private static RectTransform resumo;
        private static Text nivelDaPotencia;

        // ---- cores dos caminhos e nós --------------------------------------
        // Um estado visual de cada vez: fechado | aberto | parcial | max.
        // Indexado por Estado.
        private static readonly Color[] CorBorda =
        {
            Desenho.Cor("#3b2d20"), Desenho.Cor("#8c6b44"), Desenho.Cor("#3fd0c0"), Desenho.Cor("#f2c14e")
        };
        /// <summary>
        /// CorBorda, CorMiolo, CorIcone and CorGalho are all indexed by (int)Estado, so their
        /// entries must stay in enum order: Bloq, Aberto, Parcial, Max.
        /// </summary>
        private static readonly Color[] CorMiolo =
        {
            Desenho.Cor("#1c150f"), Desenho.Cor("#2d2115"), Desenho.Cor("#12302d"), Desenho.Cor("#3a2c0e")
        };
        private static readonly Color[] CorIcone =
        {
            Desenho.Cor("#6a5b48"), Desenho.Cor("#e2cba0"), Desenho.Cor("#c6f4ee"), Desenho.Cor("#ffe39a")
        };
        private static readonly Color[] CorGalho =
        {
            Desenho.Cor("#35281b"), Desenho.Cor("#6e5132"), Desenho.Cor("#2fa79a"), Desenho.Cor("#c9a03c")
        };
        /// <summary>
        /// Class-tree segment colors read by CoresDaClasse and MontarClasse: Aceso marks a reached
        /// requirement, Ouro a completed row or the root, Madeira and Escuro open and closed trunk,
        /// Fechada a closed divider.
        /// </summary>
        private static readonly Color Aceso   = Desenho.Cor("#2fa79a");   // trecho iluminado
        private static readonly Color Ouro    = Desenho.Cor("#c9a03c");   // raiz da árvore
        private static readonly Color Madeira = Desenho.Cor("#6e5132");   // caminho aberto
        private static readonly Color Escuro  = Desenho.Cor("#35281b");   // caminho cerrado
        private static readonly Color Fechada = Desenho.Cor("#8c6b44");   // divisória cerrada

        // Duração de cada grupo na animação da árvore.
        private const float TempoGalho = 0.45f;
        /// <summary>
        /// Trunk segments fill linearly over this time, which lets Animar compute when the rising
        /// front reaches a given height inside a segment.
        /// </summary>
        private const float TempoTronco = 0.4f;
        private const float TempoDivisoria = 0.45f;
        // Colunas fixas dos três talentos de cada fileira; o tronco fica em 360.
        private static readonly float[] Xs = { 110f, 360f, 610f };

        // Altura do centro de cada fileira e da divisória acima dela,
        // com e sem a raiz dos poderes de classe.
        private sealed class Disposicao { internal float[] Centro; internal float[] Divisoria; }
        /// <summary>
        /// Index 0 is the area's bottom edge where the trunk starts; indices 1 to 3 are the rows
        /// from bottom to top. Divisoria is read only at rows 2 and 3, the dividers just below
        /// those rows; its first two entries are unused.
        /// </summary>
        private static readonly Disposicao ComRaiz = new Disposicao
        {
            Centro = new float[] { AlturaArea, 405f, 250f, 95f },
            Divisoria = new float[] { 0f, 0f, 345f, 190f },
        };
        /// <summary>
        /// Without the root buttons the rows sit lower and further apart: centres at 500, 300 and
        /// 100 with dividers at 400 and 200.
        /// </summary>
        private static readonly Disposicao SemRaiz = new Disposicao
        {
            Centro = new float[] { AlturaArea, 500f, 300f, 100f },
            Divisoria = new float[] { 0f, 0f, 400f, 200f },
        };

        /// <summary>
        /// Every tab except Utilidades uses the layout with the root.
        /// </summary>
        private static Disposicao Atual => aba != Arvore.Utilidades ? ComRaiz : SemRaiz;

        /// <summary>
        /// Keys: "t1" to "t3" are trunk pieces, "gF0" and "gF2" the branches from the trunk to the
        /// side columns of row F, and "lFe"/"lFd" the left and right halves of the divider below
        /// row F. Decorative curves are created without a key and never recolor.
        /// </summary>
        private static readonly Dictionary<string, TrechoUI> TrechosDaClasse = new Dictionary<string, TrechoUI>();
        /// <summary>
        /// Keyed by talent Id, plus "poder" and "arma" for the two root buttons when the tab has a
        /// root.
        /// </summary>
        private static readonly Dictionary<string, NoUI> NosDaClasse = new Dictionary<string, NoUI>();
        // O rótulo de cada divisória, para trocar a cor DEPOIS que a linha
        // dela cresceu.
        private static readonly Dictionary<int, Text> RotulosDasDivisorias = new Dictionary<int, Text>();

        // ---- o poder de classe na raiz -------------------------------------
        // Dois botões na raiz: o poder da árvore e a arma espectral dela.
        private static Text nivelDoPoder, nivelDaArma, rotuloDoPoder;
        /// <summary>
        /// MontarClasse resets these to null on every build; AtualizarClasse checks each for null,
        /// so tabs without a root or without a weapon simply skip them.
        /// </summary>
        private static Image pontoDoElemento;

        // =================================================================
        // API
        // =================================================================

        internal static bool Aberta => raiz != null && raiz.activeSelf;

        /// <summary>
        /// Toggles between Abrir and Fechar.
        /// </summary>
        internal static void Alternar()
        {
            if (Aberta) Fechar();
            else Abrir();
        }

        /// <summary>
        /// Returns without doing anything when there is no local player or Jotunn's CustomGUIFront
        /// canvas does not exist yet.
        /// </summary>
        internal static void Abrir()
        {
            Player player = Player.m_localPlayer;
            if (player == null || GUIManager.CustomGUIFront == null) return;
            // The window hierarchy is built only once; later opens reuse it and only Remontar
            // rebuilds the contents.
            if (raiz == null) Construir();

            // Abre na árvore da classe que o personagem já escolheu.
            Poder escolhido = Poderes.Escolhido(player);
            // With no class chosen, the tab stays on whatever tree was open last.
            if (escolhido != Poder.Nenhum) aba = Poderes.ArvoreDe(escolhido);

            vista = Vista.Classe;
            hover = null;
            selecao = null;
            mensagem = "";
            raiz.SetActive(true);
            // Moves the root to the end of its parent's children so it draws above the other
            // objects on that canvas.
            raiz.transform.SetAsLastSibling();
            Remontar();
        }

        /// <summary>
        /// Closing only deactivates the root; the built objects and static state remain for the
        /// next Abrir.
        /// </summary>
        internal static void Fechar()
        {
            if (raiz != null) raiz.SetActive(false);
        }

        /// <summary>
        /// Refreshes colors, balance and card without rebuilding and without animation, for callers
        /// outside the window after a state change.
        /// </summary>
        internal static void AtualizarSeAberta()
        {
            if (Aberta) AtualizarEstado(null);
        }

        /// <summary>Redesenha a janela inteira, se estiver aberta.</summary>
        internal static void RemontarSeAberta()
        {
            if (Aberta) Remontar();
        }

        // Esc, com a janela aberta, nunca fecha o jogo junto: ou volta das
        // armas para a classe, ou só fecha a janela.
        internal static bool TratarEsc()
        {
            // Returns true whenever the window is open so the caller can treat Esc as consumed;
            // from the weapon view it goes back to the class tree instead of closing.
            if (!Aberta) return false;
            if (vista == Vista.Arma) VoltarParaClasse();
            else Fechar();
            return true;
        }

        /// <summary>
        /// Switches to the weapon view for the given weapon and clears hover, selection and message
        /// before rebuilding; a null weapon is ignored.
        /// </summary>
        internal static void AbrirArvoreDaArma(ArmaEspectral qual)
        {
            if (qual == null) return;
            vista = Vista.Arma;
            arma = qual;
            hover = null;
            selecao = null;
            mensagem = "";
            Remontar();
        }

        private static void VoltarParaClasse()
        {
            vista = Vista.Classe;
            // The tab follows the weapon's power, so leaving a weapon lands on the tree that owns
            // it rather than on the tab that was open before.
            if (arma != null) aba = Poderes.ArvoreDe(arma.Poder);
            hover = null;
            selecao = null;
            mensagem = "";
            Remontar();
        }

        // =================================================================
        // Construção
        // =================================================================

        private static void Construir()
        {
            // The root RectTransform is stretched with zero offsets to cover the whole canvas.
            raiz = new GameObject("TalentosEvlalin_Janela", typeof(RectTransform));
            RectTransform raizR = (RectTransform)raiz.transform;
            raizR.SetParent(GUIManager.CustomGUIFront.transform, false);
            raizR.anchorMin = Vector2.zero;
            raizR.anchorMax = Vector2.one;
            raizR.offsetMin = Vector2.zero;
            raizR.offsetMax = Vector2.zero;

            // A black tint at 45% alpha over the whole screen behind the window.
            Kit.Pintar(raizR, null, new Color(0f, 0f, 0f, 0.45f), false, true);

            // The window is anchored to the canvas centre and sized to frame plus footer, 1120 by
            // 786.
            RectTransform janela = Kit.Centro("Janela", raizR, 0f, 0f, Largura, AlturaTotal);
            janela.anchorMin = new Vector2(0.5f, 0.5f);
            janela.anchorMax = new Vector2(0.5f, 0.5f);
            janela.anchoredPosition = Vector2.zero;

            // The shadow reaches 18 px past each side of the window and sits slightly higher,
            // before the frame is created so the frame draws on top.
            Kit.Pintar(Kit.Retangulo("Sombra", janela, -18f, -10f, Largura + 36f, AlturaTotal - 2f),
                Desenho.Arredondado(28), new Color(0f, 0f, 0f, 0.55f));

            quadro = Kit.Retangulo("Quadro", janela, 0f, 0f, Largura, Altura);
            Kit.Caixa(quadro, Desenho.Cor("#261c13"), Desenho.Cor("#5d4329"), 8, 3);
            Kit.Pintar(Kit.Retangulo("Degrade", quadro, 3f, 3f, Largura - 6f, Altura - 6f),
                Desenho.Degrade(new Color(0.17f, 0.13f, 0.086f, 0.55f), new Color(0.12f, 0.09f, 0.06f, 0.55f)),
                Color.white, false, false);

            // Header and tab bar both span LarguraDaEscolha, 1072 px, leaving 24 px margins inside
            // the 1120 px frame.
            cabecalho = Kit.Retangulo("Cabecalho", quadro, 24f, 14f, LarguraDaEscolha, 44f);
            abas = Kit.Retangulo("Abas", quadro, 24f, 66f, LarguraDaEscolha, 44f);

            // The tree area is masked with RectMask2D so curves, nodes and glows outside 720 by
            // 600 are clipped.
            area = Kit.Retangulo("Arvore", quadro, 24f, 120f, LarguraArea, AlturaArea);
            Kit.Pintar(area, Desenho.FundoDaArvore, Color.white, false, true);
            area.gameObject.AddComponent<RectMask2D>();

            // Moldura da área, por cima de tudo o que a árvore desenha.
            RectTransform borda = Kit.Cheio("Borda", quadro, 0f);
            // The border is a separate sibling created after the tree area, so it draws over
            // whatever the tree places near its edges; its anchoring reproduces the area's
            // top-left offset of (24, 120).
            borda.anchorMin = new Vector2(0f, 1f);
            borda.anchorMax = new Vector2(0f, 1f);
            borda.pivot = new Vector2(0f, 1f);
            borda.anchoredPosition = new Vector2(24f, -120f);
            borda.sizeDelta = new Vector2(LarguraArea, AlturaArea);
            Kit.Pintar(borda, Desenho.Moldura(6, 1), Desenho.Cor("#4a3725"));

            // The panel starts at x 760, which is the area's 24 px margin plus its 720 px width
            // plus a 16 px gap.
            painel = Kit.Retangulo("Painel", quadro, 760f, 120f, LarguraPainel, AlturaArea);
            Kit.Pintar(painel, Desenho.Degrade(Desenho.Cor("#2a1f14"), Desenho.Cor("#20170f")), Color.white, false, true);
            Kit.Pintar(Kit.Cheio("Borda", painel, 0f), Desenho.Moldura(6, 1), Desenho.Cor("#4a3725"));

            // The footer lies at y 758, below the 744 px frame, inside the 786 px total height.
            rodape = Kit.Retangulo("Rodape", janela, 0f, AlturaTotal - 28f, Largura, 28f);

            // The behaviour component is attached before the root is hidden; Abrir activates it
            // later.
            raiz.AddComponent<ComportamentoDaJanela>();
            raiz.SetActive(false);
        }

        /// <summary>Monta o que depende do personagem, da vista e da aba.</summary>
        private static void Remontar()
        {
            // Nothing to rebuild before the first Construir.
            if (raiz == null) return;

            // Lists are emptied before the builders run, so Atualizar and MarcarSelecao never
            // reach objects from the previous build once the tree area is cleared.
            Nos.Clear();
            Trechos.Clear();
            Agendados.Clear();
            Selecionaveis.Clear();
            Kit.Limpar(area);
            // Any open element-choice overlay is removed; it is recreated at the end only if it is
            // still needed.
            if (escolha != null) FecharEscolha();

            MontarCabecalho();
            MontarAbas();
            MontarRodape();

            // The view decides which builder fills the tree area; both register their nodes
            // through Registrar.
            if (vista == Vista.Classe) MontarClasse();
            else MontarArma();

            // The first refresh of a fresh build runs with no plan, so colors are set directly
            // with no fill animation. It must follow the builders because it writes into the
            // balance text and the newly created nodes.
            AtualizarEstado(null);

            // A pergunta de início do mago: só aparece quando a arma dele
            // é aberta e o personagem ainda não pode disparar.
            marcado = null;
            mensagemDaEscolha = "";
            // The overlay goes last so that MontarEscolha's SetAsLastSibling places it above the
            // freshly built content.
            if (PrecisaEscolher(Player.m_localPlayer)) MontarEscolha();
        }

        private static void AtualizarEstado(PlanoDeAnimacao plano)
        {
            Player player = Player.m_localPlayer;
            if (player == null || raiz == null) return;

            // The balance is read and formatted again on each refresh so purchases made with the
            // window open show at once.
            saldo.text = Essencia.Formatar(Essencia.Saldo(player));
            // The pill grows with the balance text (64 plus its width, at least 120) and stays
            // right-aligned; sized here, it follows a balance that changes with the window open.
            RectTransform pil = (RectTransform)saldo.transform.parent;
            // With a 40 px balance text the pill stays at the 120 minimum; with 80 px it widens to
            // 144 and is placed at x 1072 − 144 = 928.
            float largura = Mathf.Max(120f, 64f + saldo.preferredWidth);
            pil.sizeDelta = new Vector2(largura, 44f);
            pil.anchoredPosition = new Vector2(cabecalho.sizeDelta.x - largura, 0f);
            // The view picks which state refresh runs; both accept the same animation plan.
            if (vista == Vista.Classe) AtualizarClasse(player, plano);
            else AtualizarArma(player, plano);
            // The card is redrawn last so it reflects the state just written.
            MostrarPainel();
        }

        private static void MontarCabecalho()
        {
            Kit.Limpar(cabecalho);

            // Title starts at 52 after the 40 px tree icon in the class view, or at 214 after the
            // 200 px back button in the weapon view.
            float esquerda = 0f;
            if (vista == Vista.Classe) {
                Kit.Imagem(cabecalho, Icone.Arvore, Color.white, 0f, 2f, 40f, 40f);
                esquerda = 52f;
            } else {
                Kit.Botao(cabecalho, Idioma.T("janela.voltar_arvore"), 0f, 2f, 200f, 40f, VoltarParaClasse, true, 14);
                esquerda = 214f;
            }

            Kit.Sombra(Kit.Texto(cabecalho,
                Idioma.T(vista == Vista.Classe ? "janela.titulo_classe" : "janela.titulo_arma").ToUpperInvariant(),
                esquerda, 0f, 560f, 44f, 28, vista == Vista.Classe ? TituloCor : Dourado,
                true, TextAnchor.MiddleLeft), 0.85f);

            // Saldo no canto, como moeda.
            RectTransform pil = Kit.Retangulo("Saldo", cabecalho, 0f, 0f, 200f, 44f);
            // The pill is created 200 px wide here and resized by AtualizarEstado once the balance
            // text width is known.
            Kit.Caixa(pil, Desenho.Cor("#160f09"), Desenho.Cor("#4a3725"), 21, 2, false);
            Kit.Imagem(pil, Icone.Essencia, Color.white, 12f, 7f, 30f, 30f);
            saldo = Kit.Texto(pil, "0", 50f, 0f, 140f, 44f, 24, Proximo, true, TextAnchor.MiddleLeft);
            saldo.text = Essencia.Formatar(Essencia.Saldo(Player.m_localPlayer));
        }

        private static void MontarAbas()
        {
            // Clearing the tabs also destroys the class-choice label.
            Kit.Limpar(abas);
            // O rótulo morre com as abas; guardá-lo apontaria para um objeto destruído.
            rotuloDaClasse = null;

            Player player = Player.m_localPlayer;
            if (vista == Vista.Classe) {
                Poder classe = Poderes.Escolhido(player);
                // Tree tabs are 205 px wide on a 215 px step, leaving 10 px between them; the
                // counter shows the levels spent in that tree.
                for (int i = 0; i < Catalogo.NomeArvore.Length; i++) {
                    Arvore qual = (Arvore)i;
                    // A tab is marked chosen when the player's chosen power belongs to that tree,
                    // regardless of which tab is open.
                    bool escolhido = classe != Poder.Nenhum && Poderes.ArvoreDe(classe) == qual;
                    Aba(i * 215f, 205f, Catalogo.IconeArvore[i], Catalogo.NomeArvore[i],
                        Catalogo.NiveisGastos(player, qual).ToString(), qual == aba, false,
                        () => TrocarAba(qual), escolhido);
                }
                // The class chooser fills the remaining width after the last tree tab.
                MontarEscolhaDaClasse(player, Catalogo.NomeArvore.Length * 215f);
            } else {
                // Weapon tabs are 230 px on a 240 px step, without a counter and with the gold
                // style when open.
                for (int i = 0; i < ArmasEspectrais.Todas.Count; i++) {
                    ArmaEspectral qual = ArmasEspectrais.Todas[i];
                    Aba(i * 240f, 230f, IconeDaArma(qual), NomeDaAba(qual), null, qual == arma, true,
                        () => TrocarArma(qual));
                }
            }
        }

        /// <summary>Uma aba. Sem contador quando não serve; com a borda dourada
        /// quando é a classe escolhida ou a arma aberta.</summary>
        private static void Aba(float x, float largura, string icone, string nome, string contagem, bool atual,
            bool ouro, Action acao, bool escolhida = false)
        {
            // The tab's local name hides the aba field inside this method.
            RectTransform aba = Kit.Retangulo("Aba", abas, x, 0f, largura, 44f);
            Color preenchimento = atual ? (ouro ? Desenho.Cor("#3a2c0e") : Desenho.Cor("#3d2c1b"))
                : Desenho.Cor("#241a11");
            // Gold border for the chosen class or an open weapon tab, orange for the current class
            // tab, plain brown otherwise.
            Color borda = (escolhida || (atual && ouro)) ? PontoOuro : (atual ? Laranja : Desenho.Cor("#5d4329"));
            Color letra = atual ? (ouro ? Dourado : Proximo) : NivelCor;

            // O Image que o hover clareia é o miolo, não a aba inteira.
            Image miolo = Kit.Caixa(aba, preenchimento, borda, 4, 2);
            // Icon and label share the letter color, so the current tab tints both.
            Kit.Imagem(aba, IconesVetor.Pegar(icone, 1.8f), letra, 14f, 11f, 22f, 22f);
            // Marca da classe escolhida: um ponto dourado sobre o ícone.
            if (escolhida) {
                Kit.Disco(aba, Desenho.Cor("#1c150f"), 36f, 12f, 13f, "Escolhida");
                Kit.Disco(aba, PontoOuro, 36f, 12f, 8f, "Escolhida");
            }

            // Encolhe o nome antes de cortar, até 12px.
            Kit.Encolher(Kit.Texto(aba, nome, 46f, 0f, largura - 90f, 44f, 17, letra, true,
                TextAnchor.MiddleLeft), 12);
            if (contagem != null) Kit.Texto(aba, contagem, largura - 54f, 0f, 40f, 44f, 13, SubCor, false, TextAnchor.MiddleRight);

            // Clicking runs the action passed in; hover brightens the inner fill image returned by
            // Kit.Caixa.
            Interacao interacao = aba.gameObject.AddComponent<Interacao>();
            // Sem escala: esticar a aba encostava a letra na aba vizinha.
            interacao.EscalaNoHover = 1f;
            interacao.Clarear = miolo;
            interacao.AoClicar = acao;
        }

        /// <summary>À direita das abas de árvore: o botão de escolher a classe
        /// desta aba, ou o aviso de que ela já é a escolhida.</summary>
        private static void MontarEscolhaDaClasse(Player player, float x)
        {
            // Utilidades has no class to choose, and without a player there is nothing to compare.
            if (aba == Arvore.Utilidades || player == null) return;
            Poder poder = Poderes.DaArvore(aba);

            // The chooser takes what is left of the 1072 px bar; with four tree tabs it starts at
            // 860 and is 212 px wide.
            float largura = abas.sizeDelta.x - x;
            // When this tab is already the chosen class, a static gold chip replaces the button
            // and no refresh label is stored.
            if (Poderes.Escolhido(player) == poder) {
                RectTransform chip = Kit.Retangulo("ClasseEscolhida", abas, x, 0f, largura, 44f);
                Kit.Caixa(chip, Desenho.Cor("#3a2c0e"), PontoOuro, 4, 2, false);
                Kit.Texto(chip, Idioma.T("janela.classe_escolhida").ToUpperInvariant(), 0f, 0f, largura, 44f, 15, Dourado,
                    true, TextAnchor.MiddleCenter);
                return;
            }

            // The button's label Text is kept so Atualizar can refresh it every 0.25 s without
            // rebuilding the tabs.
            rotuloDaClasse = Kit.Botao(abas, "", x, 0f, largura, 44f,
                () => EscolherClasse(poder), true, 15).GetComponentInChildren<Text>();
            AtualizarEscolhaDaClasse(player);
        }

        private static void AtualizarEscolhaDaClasse(Player player)
        {
            if (rotuloDaClasse == null || player == null) return;
            // A non-null block reason replaces the button text and turns it to the warning color;
            // with null the label offers to choose this tree.
            string bloqueio = Poderes.BloqueioDaTroca(player, true);
            rotuloDaClasse.text = bloqueio ?? Idioma.T("janela.escolher_classe", ("arvore", Catalogo.NomeArvore[(int)aba]));
            rotuloDaClasse.color = bloqueio != null ? AvisoCor : Dourado;
        }

        private static void EscolherClasse(Poder poder)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;
            // The result text becomes the panel message; state and tabs are refreshed so the
            // chosen marker and chooser update in place.
            mensagem = Poderes.Escolher(player, poder, out bool trocou);
            AtualizarEstado(null);
            MontarAbas();
        }

        private static void MontarRodape()
        {
            Kit.Limpar(rodape);

            // Each hint is a label and key pair; the last two differ between class and weapon
            // views.
            var pedacos = new List<KeyValuePair<string, string>>();
            pedacos.Add(new KeyValuePair<string, string>(Idioma.T("janela.dica.detalhes"), Idioma.T("janela.dica.passar_mouse")));
            pedacos.Add(new KeyValuePair<string, string>(Idioma.T("janela.dica.selecionar"), "Mouse-1"));
            if (vista == Vista.Classe) {
                pedacos.Add(new KeyValuePair<string, string>(Idioma.T("janela.dica.trocar_arvore"), "Q / E"));
                pedacos.Add(new KeyValuePair<string, string>(Idioma.T("janela.dica.fechar"), "Esc"));
            } else {
                pedacos.Add(new KeyValuePair<string, string>(Idioma.T("janela.dica.trocar_arma"), "Q / E"));
                pedacos.Add(new KeyValuePair<string, string>(Idioma.T("janela.dica.voltar"), "Esc"));
            }

            // Every label and key box is created first with a provisional width, then sized to its
            // measured text.
            var rotulos = new List<Text>();
            var teclas = new List<RectTransform>();
            float largura = 0f;
            foreach (var p in pedacos) {
                Text r = Kit.Texto(rodape, p.Key, 0f, 0f, 300f, 28f, 14, Claro, false, TextAnchor.MiddleLeft);
                RectTransform cx = Kit.Retangulo("Tecla", rodape, 0f, 3f, 100f, 22f);
                Kit.Caixa(cx, Desenho.Cor("#160f09"), Desenho.Cor("#5d4329"), 3, 1, false);
                Text nome = Kit.Texto(cx, p.Value, 0f, 0f, 100f, 22f, 13, Claro, true, TextAnchor.MiddleCenter);
                // Widths are rounded up with Ceil so the text fits without wrapping; each key box
                // gets 16 px of padding.
                float larguraDoRotulo = Mathf.Ceil(r.preferredWidth);
                float larguraDaTecla = Mathf.Ceil(nome.preferredWidth) + 16f;
                r.rectTransform.sizeDelta = new Vector2(larguraDoRotulo, 28f);
                cx.sizeDelta = new Vector2(larguraDaTecla, 22f);
                nome.rectTransform.sizeDelta = new Vector2(larguraDaTecla, 22f);
                rotulos.Add(r); teclas.Add(cx);
                // Each piece adds label, an 8 px gap and its key box.
                largura += larguraDoRotulo + 8f + larguraDaTecla;
            }
            // 26 px separates consecutive pieces. Four pieces of 100 + 8 + 40 give 592 + 78 = 670
            // px.
            largura += 26f * (pedacos.Count - 1);

            // The row is centred in the 1120 px window; the 670 px example starts at x 225.
            float x = (Largura - largura) / 2f;
            // The second pass places the items left to right using the widths set above.
            for (int i = 0; i < rotulos.Count; i++) {
                rotulos[i].rectTransform.anchoredPosition = new Vector2(x, 0f);
                x += rotulos[i].rectTransform.sizeDelta.x + 8f;
                teclas[i].anchoredPosition = new Vector2(x, -3f);
                x += teclas[i].sizeDelta.x + 26f;
            }
        }

        // =================================================================
        // Troca de aba
        // =================================================================

        private static void TrocarAba(Arvore nova)
        {
            // Re-choosing the open tab does nothing in the class view; in the weapon view the same
            // call still switches to the class tree.
            if (vista == Vista.Classe && nova == aba) return;
            aba = nova;
            hover = null;
            selecao = null;
            mensagem = "";
            Remontar();
        }

        private static void TrocarArma(ArmaEspectral nova)
        {
            // Re-choosing the open weapon does nothing only while the weapon view is showing.
            if (vista == Vista.Arma && nova == arma) return;
            arma = nova;
            hover = null;
            selecao = null;
            mensagem = "";
            Remontar();
        }

        /// <summary>Q/E: anda pelas árvores ou pelas armas, conforme a visão.</summary>
        private static void TrocarComTecla(int passo)
        {
            // Q and E move one step backward or forward through tree tabs or weapons, wrapping at
            // both ends.
            if (vista == Vista.Classe) {
                int total = Catalogo.NomeArvore.Length;
                // Adding total before the modulo keeps the index non-negative, since C# % keeps
                // the sign: with four trees, tab 0 and step −1 give (0 − 1 + 4) % 4 = 3.
                TrocarAba((Arvore)(((int)aba + passo + total) % total));
            } else {
                int total = ArmasEspectrais.Todas.Count;
                // IndexOf gives −1 when the current weapon is not in the list; clamping to 0 makes
                // the step start from the first weapon.
                int atual = Math.Max(0, ArmasEspectrais.Todas.IndexOf(arma));
                TrocarArma(ArmasEspectrais.Todas[(atual + passo + total) % total]);
            }
        }

        // =================================================================
        // Seleção e ficha
        // =================================================================

        private static void Entrar(Alvo alvo)
        {
            // Re-entering the same target is ignored, which avoids redrawing the card on repeated
            // enter events.
            if (alvo.Igual(hover)) return;
            hover = alvo;
            MarcarSelecao();
            MostrarPainel();
        }

        private static void Sair(Alvo alvo)
        {
            // Leaving clears hover only when it still belongs to that target, so an exit arriving
            // after another target was entered does not wipe the new hover.
            if (hover != null && hover.Igual(alvo)) {
                hover = null;
                MarcarSelecao();
                MostrarPainel();
            }
        }

        private static void Selecionar(Alvo alvo)
        {
            // A click sets the selection and clears the message, then repaints highlights and
            // card.
            selecao = alvo;
            mensagem = "";
            MarcarSelecao();
            MostrarPainel();
        }

        private static void Ligar(Interacao interacao, Alvo alvo)
        {
            // Every clickable target, from balls to dividers to boss dots, uses these three
            // handlers.
            interacao.AoEntrar = () => Entrar(alvo);
            interacao.AoSair = () => Sair(alvo);
            interacao.AoClicar = () => Selecionar(alvo);
        }

        /// <summary>
        /// A target is highlighted while it is either selected or hovered.
        /// </summary>
        private static bool Marcado(Alvo alvo) { return alvo.Igual(selecao) || alvo.Igual(hover); }

        private static void MarcarSelecao()
        {
            // Each registered callback receives its own highlight flag on every change of hover or
            // selection.
            foreach (var par in Selecionaveis)
                par.Value(Marcado(par.Key));
        }

        // Uma bolinha: clicável, com seletor e redesenho de estado.
        private static void Registrar(NoUI no, Alvo alvo)
        {
            // Wires the ball's input, registers its highlight callback and adds it to the
            // per-frame update list.
            Ligar(no.Interacao, alvo);
            Selecionaveis.Add(new KeyValuePair<Alvo, Action<bool>>(alvo, no.Selecionado));
            Nos.Add(no);
        }

        /// <summary>Uma compra na árvore de classe ou na de armas.</summary>
        private static void Comprar(Func<string> compra, PlanoDeAnimacao plano)
        {
            // Purchases need a local player; the caller's function returns the message to display.
            if (Player.m_localPlayer == null) return;
            mensagem = compra();
            // The plan, when given, makes the refresh animate the segments and nodes that changed.
            AtualizarEstado(plano);
            // Tabs are rebuilt after a purchase so the spent-level counters and class chooser
            // update.
            MontarAbas();
        }

        // Chamado toda frame pelo comportamento da janela.
        internal static void Atualizar()
        {
            // Unscaled time keeps animations and scheduled actions running when the game's time
            // scale changes.
            float agora = Time.unscaledTime;
            foreach (TrechoUI trecho in Trechos) trecho.Atualizar(agora);
            foreach (NoUI no in Nos) no.Atualizar(agora);
            // The list is walked backwards so RemoveAt does not shift entries not yet visited;
            // actions scheduled from inside an action are appended at the end and wait for the
            // next frame.
            for (int i = Agendados.Count - 1; i >= 0; i--) {
                if (agora >= Agendados[i].Key) {
                    Action acao = Agendados[i].Value;
                    Agendados.RemoveAt(i);
                    acao();
                }
            }

            // The class-choice label is re-read every 0.25 s because its block reason can change
            // with time while the window stays open.
            if (agora >= proximoRotuloDaClasse) {
                proximoRotuloDaClasse = agora + 0.25f;
                AtualizarEscolhaDaClasse(Player.m_localPlayer);
            }

            // Q/E trocam de aba; Esc é tratado em TratarEsc.
            if (Input.GetKeyDown(KeyCode.Q)) TrocarComTecla(-1);
            else if (Input.GetKeyDown(KeyCode.E)) TrocarComTecla(1);
        }

        /// <summary>
        /// Scheduled times are absolute unscaled times, so a delay is counted from the moment of
        /// the call.
        /// </summary>
        private static void Agendar(float atraso, Action acao)
        {
            Agendados.Add(new KeyValuePair<float, Action>(Time.unscaledTime + atraso, acao));
        }

        private static void MostrarPainel()
        {
            // Nothing is drawn before the panel exists or without a local player.
            if (painel == null) return;
            Player player = Player.m_localPlayer;
            if (player == null) return;

            // A hovered target wins over the selected one; with neither, each view falls back to
            // its default card.
            Alvo alvo = hover ?? selecao;
            Desenhar(vista == Vista.Classe ? FichaClasse(player, alvo) : FichaArma(player, alvo),
                vista == Vista.Classe);
        }

        /// <summary>Monta a ficha da direita: chefes e botões de baixo para
        /// cima, e o corpo no espaço que sobra.</summary>
        private static void Desenhar(Ficha ficha, bool comChefes)
        {
            // Margins of 20 px leave a 296 px wide content column in the 336 px panel.
            const float margem = 20f;

            // Children are removed from the end down to index 1, so index 0 and the border frame
            // survive each redraw.
            for (int i = painel.childCount - 1; i >= 1; i--) {
                GameObject filho = painel.GetChild(i).gameObject;
                if (filho.name == "Borda") continue; // moldura é da janela
                filho.SetActive(false);
                UnityEngine.Object.Destroy(filho);
            }

            // The boss row appears only in the class view.
            const float corpoLargura = LarguraPainel - margem * 2f;

            // The bottom edge starts at 580 and moves up as boss dots, buttons, message and
            // warning are stacked above it.
            float fundo = 580f;
            if (comChefes)
                fundo = DesenharChefes(margem, corpoLargura, fundo);

            // Each button takes 44 px plus an 8 px gap, stacked upward from the current bottom.
            if (ficha.B1 != null) {
                fundo -= 44f;
                Kit.Botao(painel, ficha.B1.Texto, margem, fundo, corpoLargura, 44f, ficha.B1.Acao, ficha.B1.Ativo, 16);
                fundo -= 8f;
            }
            if (ficha.Extra != null) {
                fundo -= 44f;
                Text r = Kit.Botao(painel, ficha.Extra.Texto, margem, fundo, corpoLargura, 44f, ficha.Extra.Acao,
                    ficha.Extra.Ativo, 16).GetComponentInChildren<Text>();
                if (r != null && ficha.Extra.Ativo) r.color = Dourado;
                fundo -= 8f;
            }
            // Message and warning go above the buttons, each as tall as its wrapped text plus 8
            // px.
            if (!string.IsNullOrEmpty(mensagem)) fundo = TextoDeBaixo(mensagem, MensagemCor, margem, corpoLargura, fundo);
            if (!string.IsNullOrEmpty(ficha.Aviso)) fundo = TextoDeBaixo(ficha.Aviso, AvisoCor, margem, corpoLargura, fundo);

            // The body keeps at least 80 px even when the bottom stack eats most of the panel.
            float corpo = Mathf.Max(80f, fundo - 6f);
            // Tamanhos do corpo, maior primeiro; o último fica mesmo que não caiba.
            int[] tentativas = { 15, 14, 13, 12, 11 };
            // Each size is tried in a fresh masked container; the first whose content ends within
            // the body height is kept, otherwise the container is destroyed and the next smaller
            // size is tried, and size 11 is kept whatever its height.
            for (int i = 0; i < tentativas.Length; i++) {
                RectTransform teste = Kit.Retangulo("Corpo", painel, 0f, 0f, LarguraPainel, corpo);
                teste.gameObject.AddComponent<RectMask2D>();
                if (DesenharCorpo(ficha, teste, margem, corpoLargura, tentativas[i]) <= corpo
                    || i == tentativas.Length - 1)
                    break;
                teste.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(teste.gameObject);
            }
        }

        /// <summary>O corpo da ficha no tamanho pedido. Devolve a linha onde o
        /// conteúdo termina, para quem chama saber se coube.</summary>
        private static float DesenharCorpo(Ficha ficha, RectTransform corpo, float margem,
            float larguraTexto, int tamanho)
        {
            // The icon disc is 60 px with a 54 px inner fill, centred 30 px in from the margin.
            float a = margem;
            Kit.Disco(corpo, ficha.Borda, margem + 30f, a + 30f, 60f);
            Kit.Disco(corpo, ficha.Fundo, margem + 30f, a + 30f, 54f);
            Sprite icone = IconesVetor.Pegar(ficha.Icone, 1.8f);
            if (icone != null)
                Kit.Pintar(Kit.Centro("Icone", corpo, margem + 30f, a + 30f, 30f, 30f), icone, ficha.IconeCor, false, false).preserveAspect = true;

            // Text starts 74 px from the margin, beside the disc.
            float tx = margem + 74f, tw = larguraTexto - 74f;
            Text sub = Kit.Texto(corpo, ficha.Sub.ToUpperInvariant(), tx, 0f, tw, 20f, 12, SubCor);
            Text titulo = Kit.Texto(corpo, ficha.Titulo, tx, 0f, tw, 30f, 22, TituloCor, true);
            titulo.lineSpacing = 0.9f;
            // Dimensiona antes de posicionar, para subtítulo e título ficarem centralizados no disco.
            float altSub = Kit.Altura(sub);
            float altTitulo = Kit.Altura(titulo);
            // The text block is at least as tall as the 60 px disc.
            float altTexto = Mathf.Max(60f, altSub + 4f + altTitulo);
            // With a 16 px subtitle and 30 px title the text is 50 px, so it starts 5 px lower to
            // be centred on the 60 px block.
            float topoTexto = a + (altTexto - (altSub + 4f + altTitulo)) / 2f;
            sub.rectTransform.anchoredPosition = new Vector2(tx, -topoTexto);
            sub.rectTransform.sizeDelta = new Vector2(tw, altSub);
            titulo.rectTransform.anchoredPosition = new Vector2(tx, -(topoTexto + altSub + 4f));
            titulo.rectTransform.sizeDelta = new Vector2(tw, altTitulo);
            a += altTexto + 14f;

            // Either a single row of level dots with the level text beside it, or grouped dots
            // with the text on its own line below.
            if (ficha.Pontos != null) {
                float px = margem;
                foreach (Color cor in ficha.Pontos) {
                    Kit.Pintar(Kit.Retangulo("Ponto", corpo, px, a + 2f, 12f, 12f), Desenho.Circulo, cor, false, false);
                    px += 18f;
                }
                Kit.Texto(corpo, ficha.NivelTexto ?? "", px + 6f, a - 1f, larguraTexto - px, 20f, 14, NivelCor);
                a += 30f;
            } else if (ficha.Grupos != null) {
                // Grouped dots draw one boxed group per node; the highlighted group gets an orange
                // border.
                float px = margem;
                foreach (GrupoDePontos grupo in ficha.Grupos) {
                    // A group of three dots is 3 × 16 − 4 + 16 = 60 px, with dots at 8, 24 and 40.
                    float larguraDoGrupo = grupo.Pontos.Count * 16f - 4f + 16f;
                    RectTransform cx = Kit.Retangulo("Grupo", corpo, px, a, larguraDoGrupo, 22f);
                    Kit.Caixa(cx, Color.clear, grupo.Destaque ? Laranja : Color.clear, 10, 2, false);
                    for (int j = 0; j < grupo.Pontos.Count; j++)
                        Kit.Pintar(Kit.Retangulo("Ponto", cx, 8f + j * 16f, 5f, 12f, 12f),
                            Desenho.Circulo, grupo.Pontos[j], false, false);
                    px += larguraDoGrupo + 6f;
                }
                a += 28f;
                Text textoDoNivel = Kit.Texto(corpo, ficha.NivelTexto ?? "", margem, a, larguraTexto,
                    20f, 14, NivelCor);
                a += Kit.Altura(textoDoNivel) + 14f;
            }

            // Sizes 14 and up use 12 px labels and 10 px gaps; smaller body sizes use 11 px labels
            // and 7 px gaps.
            int tamanhoDosRotulos = tamanho >= 14 ? 12 : 11;
            float vaoEntreLinhas = tamanho >= 14 ? 10f : 7f;
            float fimDoConteudo = a;
            // Each line is an uppercase label followed by its value; both heights are measured so
            // the next line starts below wrapped text.
            foreach (LinhaDaFicha linha in ficha.Linhas) {
                Text rotulo = Kit.Texto(corpo, linha.Rotulo.ToUpperInvariant(),
                    margem, a, larguraTexto, 16f, tamanhoDosRotulos, Rotulo);
                a += Kit.Altura(rotulo) + 3f;
                Text texto = Kit.Texto(corpo, linha.Valor, margem, a, larguraTexto, 20f, tamanho, linha.Cor);
                texto.lineSpacing = 1.05f;
                // A altura do rect acompanha a do texto com quebra.
                float altDaLinha = Kit.Altura(texto);
                texto.rectTransform.sizeDelta = new Vector2(larguraTexto, altDaLinha);
                // The content end ignores the trailing gap of the last line.
                fimDoConteudo = a + altDaLinha;
                a += altDaLinha + vaoEntreLinhas;
            }

            // Barra de progresso, com o texto dela por baixo.
            if (ficha.Progresso >= 0f) {
                // A negative Progresso hides the bar. Any positive value fills at least 10 px; 0.6
                // on the 296 px width fills 177.6 px.
                RectTransform barra = Kit.Retangulo("Barra", corpo, margem, a, larguraTexto, 10f);
                Kit.Caixa(barra, Desenho.Cor("#160f09"), Desenho.Cor("#4a3725"), 5, 1, false);
                if (ficha.Progresso > 0f)
                    Kit.Pintar(Kit.Retangulo("Cheio", barra, 0f, 0f,
                        Mathf.Max(10f, larguraTexto * Mathf.Clamp01(ficha.Progresso)), 10f),
                        Desenho.Arredondado(5), Desenho.Cor("#35b8aa"));
                a += 16f;

                Text progressoTexto = Kit.Texto(corpo, ficha.ProgressoTexto ?? "", margem, a, larguraTexto,
                    20f, 13, NivelCor);
                fimDoConteudo = a + Kit.Altura(progressoTexto);
            }

            // The caller compares this end position with the body height to decide whether the
            // font size fits.
            return fimDoConteudo;
        }

        /// <summary>Mensagens e avisos, empilhados de baixo para cima acima
        /// dos botões. Devolve o novo fundo livre.</summary>
        private static float TextoDeBaixo(string conteudo, Color cor, float margem, float largura, float fundo)
        {
            // The text is measured first, then placed so its bottom sits on the current bottom
            // edge.
            Text texto = Kit.Texto(painel, conteudo, margem, 0f, largura, 20f, 14, cor);
            float altura = Kit.Altura(texto);
            // The returned bottom leaves an 8 px gap above the text.
            fundo -= altura;
            texto.rectTransform.anchoredPosition = new Vector2(margem, -fundo);
            texto.rectTransform.sizeDelta = new Vector2(largura, altura);
            return fundo - 8f;
        }

        /// <summary>Os chefes, um ponto de 32px cada, com o título do bioma
        /// alcançado e uma linha que os separa do resto da ficha.</summary>
        private static float DesenharChefes(float margem, float largura, float fundo)
        {
            // The boss row reserves 32 px, then 22 px of label and 12 px around a divider line
            // below the card body.
            Player player = Player.m_localPlayer;
            fundo -= 32f;

            float px = margem;
            for (int i = 0; i < Chefes.Todos.Count; i++) {
                Chefe chefe = Chefes.Todos[i];
                bool derrotado = Chefes.Derrotado(player, chefe);
                var alvo = new Alvo { Tipo = TipoAlvo.Chefe, Id = chefe.Id };

                // Highlighted bosses get an orange ring, defeated ones gold, the rest dark brown.
                RectTransform ponto = Kit.Centro("Chefe", painel, px + 16f, fundo + 16f, 32f, 32f);
                Kit.Pintar(ponto, Desenho.Circulo, Marcado(alvo) ? Laranja : (derrotado ? PontoOuro : Desenho.Cor("#3b2d20")), false, true);
                Kit.Pintar(Kit.Cheio("Miolo", ponto, 2f), Desenho.Circulo,
                    derrotado ? Desenho.Cor("#3a2c0e") : Desenho.Cor("#1c150f"), false, false);
                Text sigla = Kit.Texto(ponto, Sigla(chefe), 0f, 0f, 32f, 32f, 11,
                    derrotado ? Dourado : Desenho.Cor("#8a785f"), true, TextAnchor.MiddleCenter);
                sigla.rectTransform.anchoredPosition = Vector2.zero;
                Interacao interacao = ponto.gameObject.AddComponent<Interacao>();
                interacao.EscalaNoHover = 1.10f;
                Ligar(interacao, alvo);
                // Each dot is wired like a ball, so hovering or clicking a boss shows its card.
                px += 38f;
            }
            fundo -= 22f;

            Kit.Encolher(Kit.Texto(painel, Idioma.T("janela.chefes_bioma",
                ("bioma", ArmasEspectrais.NomeBioma[ArmasEspectrais.BiomaAlcancado(player)])).ToUpperInvariant(),
                margem, fundo, largura, 16f, 12, Rotulo), 9);

            // With fundo starting at 580 the dots sit at 548, the label at 526, the line at 514
            // and the returned bottom is 502.
            fundo -= 12f;
            Kit.Pintar(Kit.Retangulo("Divisao", painel, margem, fundo, largura, 1f), null, Desenho.Cor("#4a3725"), false, false);
            return fundo - 12f;
        }

        /// <summary>Sigla do chefe pela tabela de idioma; sem entrada, as duas
        /// primeiras letras do nome.</summary>
        private static string Sigla(Chefe chefe)
        {
            // The lookup result is treated as missing when it equals the key itself, and the
            // name's first one or two letters are used instead.
            string s = Idioma.T("janela.sigla." + chefe.Id);
            return s != "janela.sigla." + chefe.Id
                ? s
                : chefe.Nome.Substring(0, Math.Min(2, chefe.Nome.Length));
        }

        /// <summary>A ficha do chefe.</summary>
        private static Ficha FichaDoChefe(Player player, string id)
        {
            // The boss is found by the Id carried in the target.
            Chefe chefe = Chefes.Todos.Find(c => c.Id == id);
            bool derrotado = Chefes.Derrotado(player, chefe);
            var ficha = new Ficha {
                Sub = Idioma.T("janela.chefe.sub"),
                Titulo = chefe.Nome,
                Icone = "caveira",
                IconeCor = derrotado ? Dourado : Rotulo,
                Fundo = derrotado ? Desenho.Cor("#3a2c0e") : Desenho.Cor("#1c150f"),
                Borda = derrotado ? PontoOuro : Desenho.Cor("#3b2d20"),
            };
            ficha.Linha(Idioma.T("janela.chefe.atributo"), chefe.Atributo, Claro);
            ficha.Linha(Idioma.T("janela.chefe.essencia"),
                Idioma.T("janela.chefe.essencia_texto", ("abate", Essencia.Formatar(Chefes.Abate(chefe))), ("trofeu", Essencia.Formatar(Mathf.RoundToInt(Chefes.Trofeu(chefe))))), Claro);
            ficha.Linha(Idioma.T("janela.chefe.situacao"),
                derrotado ? Idioma.T("janela.chefe.conquistado") : Idioma.T("janela.chefe.nao_derrotado"),
                derrotado ? Dourado : Rotulo);
            ficha.Linha(Idioma.T("janela.chefe.bioma"), Idioma.T("janela.chefe.bioma_texto"), Claro);
            return ficha;
        }

        // O ícone de uma arma espectral, usado nas abas e na raiz.
        internal static string IconeDaArma(ArmaEspectral qual)
        {
            // Two weapon Ids have their own icon; every other weapon gets the flame.
            if (qual.Id == "espada") return "espada";
            if (qual.Id == "arco") return "arco";
            return "chama";
        }

        // A arma do mago leva o nome da essência na aba.
        private static string NomeDaAba(ArmaEspectral qual)
        {
            // A weapon with elements shows the mage essence label on its tab instead of its name.
            return qual.Elementos != null ? Idioma.T("janela.aba_essencia_mago") : qual.Nome;
        }

        // =================================================================
        // Arma espectral
        // =================================================================

        private static Vector2 Posicao(Ramo ramo, int no)
        {
            // Angle 0 points straight up from the root and 90 to the right: ring 0 at 90 degrees
            // lies at (510, 530).
            float a = ramo.Angulo * Mathf.Deg2Rad;
            return new Vector2(
                RaizDaArma.x + Raios[no] * Mathf.Sin(a),
                RaizDaArma.y - Raios[no] * Mathf.Cos(a));
        }

        /// <summary>
        /// Concatenates the branch Id and node index, so node 2 of a branch with Id "x" has key
        /// "x2".
        /// </summary>
        private static string Chave(Ramo ramo, int no) { return ramo.Id + no; }

        /// <summary>O leque da arma: raiz -> uma bolinha de cada ramo por anel.</summary>
        private static void MontarArma()
        {
            // The dictionaries are emptied because Remontar already destroyed the old objects in
            // the area.
            TrechosDaArma.Clear();
            NosDaArma.Clear();

            // A missing weapon defaults to the current tab's power weapon, or to the first weapon
            // when that power has none.
            if (arma == null) arma = ArmasEspectrais.DoPoder(Poderes.DaArvore(aba)) ?? ArmasEspectrais.Todas[0];

            // The summary strip across the top of the area, filled by MontarResumo.
            resumo = Kit.Retangulo("Resumo", area, 16f, 12f, LarguraArea - 32f, 90f);

            // The gold stem runs from the bottom edge at y 600 up to y 560 under the root at 530.
            TrechoUI raizDoLeque = new TrechoUI(area, new[] {
                new Vector2(LarguraArea / 2f, AlturaArea), new Vector2(LarguraArea / 2f, 560f) },
                14f, Ouro);
            Trechos.Add(raizDoLeque);

            // Cada trecho liga um nó ao seguinte do mesmo ramo.
            foreach (Ramo ramo in Ramos.Todos) {
                // Each branch chains three segments, root to ring 0, ring 0 to ring 1, ring 1 to
                // ring 2, each stored under the key of the node it reaches.
                Vector2 de = RaizDaArma;
                for (int no = 0; no < 3; no++) {
                    Vector2 para = Posicao(ramo, no);
                    TrechoUI trecho = new TrechoUI(area, new[] { de, para }, 7f, Escuro);
                    Trechos.Add(trecho);
                    TrechosDaArma[Chave(ramo, no)] = trecho;
                    de = para;
                }
            }
            // Every segment, stem included, gets SubirCamada once all of them exist.
            foreach (TrechoUI trecho in Trechos) trecho.SubirCamada();

            foreach (Ramo ramo in Ramos.Todos) {
                for (int no = 0; no < 3; no++) {
                    Vector2 pos = Posicao(ramo, no);
                    // O de cima é o maior.
                    float diametro = no == 2 ? 72f : 64f;
                    // The outer ring's node is 72 px, inner rings 64 px; the pip count is the
                    // node's maximum level for this weapon.
                    NoUI noUI = new NoUI(area, pos.x, pos.y, diametro, 3, 28f, ramo.Nos[no].Icone,
                        Ramos.MaxDoNo(arma, no), 9f, false, 6f);
                    Registrar(noUI, new Alvo { Tipo = TipoAlvo.NoRamo, Ramo = ramo, Numero = no });
                    NosDaArma[Chave(ramo, no)] = noUI;
                }
            }

            // A raiz é a potência da arma.
            NoUI raiz = new NoUI(area, RaizDaArma.x, RaizDaArma.y, 92f, 4, 42f,
                IconeDaArma(arma), 0, 0f, false, 0f);
            // The root node is registered as the Potencia target and given a fixed gold look with
            // glow.
            Registrar(raiz, new Alvo { Tipo = TipoAlvo.Potencia });
            raiz.Definir(new VisualNo { Borda = PontoOuro, Miolo = Desenho.Cor("#3a2c0e"),
                Icone = Dourado, Brilho = true, CorBrilho = PontoOuro }, -1f);

            // The level chip sits 24 px right of the centre line and 50 px above the root.
            RectTransform chip = Kit.Retangulo("Nivel", area, LarguraArea / 2f + 24f,
                RaizDaArma.y - 50f, 28f, 28f);
            Kit.Caixa(chip, Desenho.Cor("#3a2c0e"), PontoOuro, 14, 2, false);
            nivelDaPotencia = Kit.Texto(chip, "1", 0f, 0f, 28f, 28f, 13, Dourado, true, TextAnchor.MiddleCenter);
        }

        /// <summary>A cor do trecho de um ramo: a do ramo quando tem nível,
        /// madeira quando aberto, escuro quando fechado; apagada se o ramo
        /// não está ativo.</summary>
        private static Color CorDoTrecho(Ramo ramo, int nivel, bool aberto, bool ativo)
        {
            // A bought node shows the branch color, an unlocked one wood, a locked one dark;
            // inactive branches keep that color at 40% alpha.
            Color cor = nivel > 0 ? ramo.Cor : (aberto ? Madeira : Escuro);
            return ativo ? cor : Desenho.ComAlfa(cor, 0.4f);
        }

        private static VisualNo VisualDoNoDoRamo(Ramo ramo, int no, int[] niveis, bool aberto, bool ativo)
        {
            // Pips come from the level bought in this node.
            int gastos = niveis[no];
            int max = Ramos.MaxDoNo(arma, no);
            // Inactive branches are drawn at 40% strength, but the fill keeps at least 85% alpha
            // so the ball stays solid.
            float forca = ativo ? 1f : 0.4f;
            var pontos = new Color[max];
            for (int i = 0; i < max; i++) pontos[i] = Desenho.ComAlfa(i < gastos ? ramo.Cor : PontoVazio, forca);

            // Full, partial, open and locked nodes each get a different fill, checked in that
            // order.
            Color miolo = gastos >= max ? Desenho.Cor("#2a2016")
                : gastos > 0 ? Desenho.Cor("#221a12")
                : aberto ? Desenho.Cor("#2d2115") : Desenho.Cor("#1c150f");
            Color borda = gastos > 0 ? ramo.Cor : (aberto ? Desenho.Cor("#8c6b44") : Desenho.Cor("#3b2d20"));
            Color icone = gastos > 0 || aberto ? ramo.Cor : Desenho.Cor("#6a5b48");
            return new VisualNo {
                Borda = Desenho.ComAlfa(borda, forca), Miolo = Desenho.ComAlfa(miolo, Mathf.Max(forca, 0.85f)),
                Icone = Desenho.ComAlfa(icone, forca), Pontos = pontos,
                Brilho = gastos >= max && ativo, CorBrilho = ramo.Cor,
            };
        }

        private static void AtualizarArma(Player player, PlanoDeAnimacao plano)
        {
            // Holds the time on the animation clock at which each animated segment finishes, for
            // delaying its node.
            var depois = new Dictionary<string, float>(); // chegada de cada trecho, no mesmo relógio
            // Every branch is refreshed; only the branch named in the plan animates.
            foreach (Ramo ramo in Ramos.Todos) {
                int[] niveis = Ramos.Niveis(player, arma, ramo);
                bool ativo = Ramos.Ativo(player, arma, ramo);
                // With no plan, or for other branches, colors are set directly.
                bool animando = plano != null && plano.Ramo == ramo;
                // The clock restarts for each branch, so its first changed segment fills at once.
                float relogio = 0f;
                for (int no = 0; no < 3; no++) {
                    bool aberto = Ramos.Liberado(player, arma, ramo, no);
                    TrechoUI trecho = TrechosDaArma[Chave(ramo, no)];
                    Color depoisDoTrecho = CorDoTrecho(ramo, niveis[no], aberto, ativo);
                    // Only segments whose color actually changes are chained; unchanged ones are
                    // set directly and add no delay.
                    if (animando && trecho.Cor != depoisDoTrecho) {
                        trecho.Encher(depoisDoTrecho, relogio, TempoRamo);
                        relogio += TempoRamo;
                        depois[Chave(ramo, no)] = relogio;
                    } else {
                        trecho.Definir(depoisDoTrecho);
                    }
                    // The bought node gets a delay even when its segment did not change, using the
                    // clock reached so far.
                    if (animando && no == plano.No && !depois.ContainsKey(Chave(ramo, no)))
                        depois[Chave(ramo, no)] = relogio;
                    NoUI noUI = NosDaArma[Chave(ramo, no)];
                    VisualNo visual = VisualDoNoDoRamo(ramo, no, niveis, aberto, ativo);
                    float atrasoDoNo;
                    // A node with an arrival time starts 0.08 s before its segment finishes, never
                    // below 0; others receive −1.
                    noUI.Definir(visual, depois.TryGetValue(Chave(ramo, no), out atrasoDoNo) ? Mathf.Max(0f, atrasoDoNo - 0.08f) : -1f);
                }
            }

            // The root's chip shows the current potency level after each refresh.
            nivelDaPotencia.text = ArmasEspectrais.Nivel(player, arma).ToString();
            MontarResumo(player);
        }

        /// <summary>A leitura rápida do dano atual da arma e do quanto cada
        /// ramo já entrou nela.</summary>
        private static void MontarResumo(Player player)
        {
            // The summary is rebuilt from scratch on every refresh.
            Kit.Limpar(resumo);
            float largura = LarguraArea - 32f;
            Kit.Texto(resumo, Idioma.T("janela_arma.dano_agora"), 0f, 0f, largura, 16f, 12, Rotulo);
            // The damage text key depends on the weapon: arrows for the bow, shots for a weapon
            // with elements, blows otherwise.
            string parte = arma.Id == "arco" ? "flecha" : arma.Elementos != null ? "disparo" : "golpe";
            Text dano = Kit.Texto(resumo, Idioma.T("janela_arma.dano_por_" + parte,
                ("dano", ArmasEspectrais.DescricaoDoDano(arma, player))),
                0f, 18f, largura, 24f, 18, Dourado, true);
            float alturaDoDano = Kit.Altura(dano);

            // Branch chips are laid out left to right below the damage line.
            float px = 0f, py = 18f + alturaDoDano + 6f;
            foreach (Ramo ramo in Ramos.Todos) {
                int total = Ramos.Total(player, arma, ramo);
                float forca = Ramos.Ativo(player, arma, ramo) ? 1f : 0.45f;
                RectTransform quadro = Kit.Retangulo("Ramo", resumo, px, py, 100f, 24f);
                // Largura livre por nome + placar.
                Text rotulo = Kit.Texto(quadro, string.Format("{0} {1}/{2}", ramo.Nome, total, Ramos.MaxDoRamo(arma)), 26f, 0f,
                    160f, 24f, 13, Desenho.ComAlfa(total > 0 ? TituloCor : Rotulo, forca),
                    false, TextAnchor.MiddleLeft);
                // Chip width is 26 px for the dot, the measured text, and 10 px of padding; a 60
                // px text makes a 96 px chip.
                float largura_final = 26f + Mathf.Ceil(rotulo.preferredWidth) + 10f;
                quadro.sizeDelta = new Vector2(largura_final, 24f);
                rotulo.rectTransform.sizeDelta = new Vector2(largura_final - 26f, 24f);
                Kit.Caixa(quadro, Desenho.Cor("#160f09", 0.9f * forca),
                    Desenho.ComAlfa(total > 0 ? ramo.Cor : Desenho.Cor("#4a3725"), forca), 12, 1, false);
                // A caixa nasce por cima de tudo; vai para trás do nome.
                quadro.GetChild(quadro.childCount - 1).SetAsFirstSibling();
                // The branch-colored dot is added after the box and the label is moved last, so
                // the dot and text both draw above the box.
                Kit.Disco(quadro, Desenho.ComAlfa(ramo.Cor, forca), 14f, 12f, 10f);
                rotulo.transform.SetAsLastSibling();
                px += largura_final + 8f;
            }
        }

        /// <summary>A ficha da arma: a da raiz é a potência; a dos nós é o ramo.</summary>
        private static Ficha FichaArma(Player player, Alvo alvo)
        {
            // Only branch nodes have their own card; the root and anything else show the potency
            // card.
            if (alvo != null && alvo.Tipo == TipoAlvo.NoRamo && alvo.Ramo != null)
                return FichaDoNoDoRamo(player, alvo.Ramo, alvo.Numero);
            return FichaDaPotencia(player);
        }

        private static Ficha FichaDaPotencia(Player player)
        {
            // Mages show a base-damage text from Forca; other weapons use Ramos.ParteDoDano.
            bool mago = Ramos.EhMago(arma);
            int nivel = ArmasEspectrais.Nivel(player, arma);
            int limite = ArmasEspectrais.LimiteDaPotencia(player);
            long custo = ArmasEspectrais.CustoDoNivel(nivel + 1);
            float forca = ArmasEspectrais.Forca(arma, player);
            string dano = mago ? Idioma.T("janela_arma.dano_base_mago", ("forca", Idioma.Num(forca, "0")))
                : Ramos.ParteDoDano(forca, arma.TipoNoResumo);

            var ficha = new Ficha {
                Sub = Idioma.T("janela_arma.sub_potencia"),
                Titulo = NomeDaAba(arma),
                Icone = IconeDaArma(arma),
                IconeCor = Dourado,
                Fundo = Desenho.Cor("#3a2c0e"),
                Borda = PontoOuro,
            };
            ficha.Linha(Idioma.T("janela_arma.potencia_nivel", ("nivel", nivel), ("limite", limite)),
                Idioma.T("janela_arma.potencia_texto", ("dano", dano), ("bioma", ArmasEspectrais.NomeBioma[limite]), ("limite", limite), ("bonus", Idioma.Num(Plugin.BonusPorNivelArma.Value, "0"))), Claro);
            ficha.Linha(Idioma.T("janela_arma.defesa"), ArmasEspectrais.TextoDaDefesa(arma, player),
                Claro);
            if (mago) {
                ElementoDaEssencia gratis = EssenciaDoMago.Gratis(player);
                ElementoDaEssencia escolhido = EssenciaDoMago.Escolhido(player);
                ficha.Linha(Idioma.T("janela_arma.elemento_em_uso"),
                    gratis == null
                        ? Idioma.T("janela_arma.elemento_nenhum")
                        : Idioma.T("janela_arma.elemento_atual", ("atual", escolhido.Nome), ("gratis", gratis.Nome), ("tecla", Teclas.Nome(Plugin.TeclaRoda))),
                    gratis == null ? AvisoCor : Ramos.PorId(escolhido.Id).Cor);
            }
            ficha.Linha(Idioma.T("janela_arma.ramos"),
                Idioma.T(mago ? "janela_arma.ramos_mago" : "janela_arma.ramos_armas"), Claro);
            ficha.Linha(Idioma.T("janela_arma.preco"), Idioma.T("janela_arma.preco_texto", ("elemento", Essencia.Formatar(Ramos.Custo(0, 1))), ("efeito1", Essencia.Formatar(Ramos.Custo(1, 1))), ("efeito2", Essencia.Formatar(Ramos.Custo(2, 1))), ("multiplicador", Catalogo.Numero(Plugin.MultiplicadorDoRamo.Value))), Claro);

            // At the level limit the entry is built disabled with no action; otherwise it is
            // enabled only when the balance covers level nivel + 1, and the purchase runs without
            // an animation plan.
            ficha.B1 = nivel >= limite ? new BotaoDaFicha(Idioma.T("janela_arma.botao_limite", ("limite", limite), ("maximo", ArmasEspectrais.BiomaMaximo)), false, null)
                : new BotaoDaFicha(Idioma.T("janela_arma.botao_potencia", ("nivel", nivel + 1), ("custo", Essencia.Formatar(custo))),
                    Essencia.Saldo(player) >= custo, () => Comprar(() => ArmasEspectrais.ComprarNivel(Player.m_localPlayer, arma), null));
            return ficha;
        }

        private static Ficha FichaDoNoDoRamo(Player player, Ramo ramo, int no)
        {
            // All values are read once for the card; the card is rebuilt on every refresh.
            bool mago = Ramos.EhMago(arma);
            int[] niveis = Ramos.Niveis(player, arma, ramo);
            int nivel = niveis[no];
            int max = Ramos.MaxDoNo(arma, no);
            bool aberto = Ramos.Liberado(player, arma, ramo, no);
            bool ativo = Ramos.Ativo(player, arma, ramo);
            NoDoRamo item = ramo.Nos[no];

            var ficha = new Ficha {
                Sub = Idioma.T("janela_arma.sub_ramo", ("ramo", ramo.Nome)),
                Titulo = item.Nome,
                Icone = item.Icone,
                IconeCor = ramo.Cor,
                Fundo = Desenho.Cor("#1c150f"),
                Borda = ramo.Cor,
                Grupos = new List<GrupoDePontos>(),
                NivelTexto = Idioma.T("janela_arma.no_progresso", ("nivel", nivel), ("max", max), ("ramo", ramo.Nome), ("total", Ramos.Total(player, arma, ramo)), ("max_ramo", Ramos.MaxDoRamo(arma))),
            };
            // One dot group per node of the branch, highlighting the group of the node shown.
            for (int i = 0; i < 3; i++) {
                var grupo = new GrupoDePontos { Destaque = i == no };
                for (int p = 0; p < Ramos.MaxDoNo(arma, i); p++)
                    grupo.Pontos.Add(p < niveis[i] ? ramo.Cor : PontoVazio);
                ficha.Grupos.Add(grupo);
            }

            // Percent texts per level and at maximum: PorNivel 0.05 with a maximum of 3 gives 5
            // and 15.
            string porNivel = Catalogo.Numero(ramo.PorNivel * 100f), ate = Catalogo.Numero(ramo.PorNivel * 100f * max);
            ElementoDaEssencia basico = mago ? EssenciaDoMago.PorId(ramo.Id) : null;
            // Node 0 describes the element's damage and, for mages, what the element does beyond
            // damage; later nodes list their two levels.
            if (no == 0) {
                ficha.Linha(Idioma.T("janela_arma.no_ate", ("max", max)),
                    mago ? Idioma.T("janela_arma.no_mago", ("por_nivel", porNivel), ("essencia", basico.NomeDaEssencia), ("ate", ate))
                         : Idioma.T("ramo." + ramo.Id + ".cada_nivel", ("por_nivel", porNivel), ("ate", ate)), Claro);
                // O que o elemento faz além do dano.
                string extra = basico != null ? ComoAge(basico, player) : "";
                if (extra.Length > 0) ficha.Linha(basico.NomeDaEssencia, extra, Claro);
            } else {
                ficha.Linha(Idioma.T("janela_arma.no_niveis"),
                    Idioma.T("janela_arma.no_efeitos", ("nivel1", Ramos.TextoDoNo(arma, ramo, no, 1)), ("nivel2", Ramos.TextoDoNo(arma, ramo, no, 2))),
                    Claro);
            }
            // Current effect only once bought, next effect only below the maximum, so a finished
            // node shows just the current one.
            if (nivel > 0)
                ficha.Linha(Idioma.T("janela_arma.agora", ("nivel", nivel)),
                    Idioma.T("janela_arma.frase", ("texto", Ramos.TextoDoNo(arma, ramo, no, nivel))), ramo.Cor);
            if (nivel < max)
                ficha.Linha(Idioma.T("janela_arma.proximo", ("nivel", nivel + 1)),
                    Idioma.T("janela_arma.frase", ("texto", Ramos.TextoDoNo(arma, ramo, no, nivel + 1))), Proximo);
            if (!aberto)
                ficha.Aviso = Idioma.T("janela_arma.libere", ("anterior", ramo.Nos[no - 1].Nome));
            // Element branches of the mage weapon get an extra entry depending on whether the
            // element is owned and active.
            if (basico != null) {
                string essencia = basico.NomeDaEssencia;
                if (!EssenciaDoMago.Possui(player, basico)) ficha.Extra = new BotaoDaFicha(Idioma.T("janela_arma.botao_para_usar", ("no", ramo.Nos[0].Nome)), false, null);
                else if (ativo) ficha.Extra = new BotaoDaFicha(Idioma.T("janela_arma.botao_em_uso", ("essencia", essencia)), false, null);
                else ficha.Extra = new BotaoDaFicha(Idioma.T("janela_arma.botao_usar", ("essencia", essencia)),
                    true, () => Comprar(() => EssenciaDoMago.Usar(Player.m_localPlayer, basico), null));
            }

            // The next step's cost is 0 once the node is full; it is read only while below the
            // maximum.
            long custoDoPasso = nivel < max ? Ramos.Custo(no, nivel + 1) : 0L;
            long saldoAtual = Essencia.Saldo(player);
            if (nivel >= max) ficha.B1 = new BotaoDaFicha(Idioma.T("janela_arma.botao_completo"), false, null);
            else if (!aberto) ficha.B1 = new BotaoDaFicha(Idioma.T("janela_arma.botao_fechado"), false, null);
            else if (saldoAtual < custoDoPasso) ficha.B1 = new BotaoDaFicha(
                Idioma.T("janela_arma.botao_faltam", ("custo", Essencia.Formatar(custoDoPasso - saldoAtual))), false, null);
            else {
                // The weapon is copied into a local so the lambda buys for the weapon shown when
                // the card was built, not whatever arma holds when clicked.
                ArmaEspectral qual = arma;
                ficha.B1 = new BotaoDaFicha(Idioma.T("janela_arma.botao_comprar", ("no", item.Nome), ("nivel", nivel + 1), ("custo", Essencia.Formatar(custoDoPasso))),
                    true, () => Comprar(() => Ramos.Comprar(Player.m_localPlayer, qual, ramo, no), new PlanoDeAnimacao { Ramo = ramo, No = no }));
            }
            return ficha;
        }

        // =================================================================
        // Escolha do elemento da essência mágica
        // =================================================================

        private const float LarguraDaEscolha = Largura - 48f;
        /// <summary>
        /// Three 300 px cards with 36 px gaps fit in the 1072 px overlay width.
        /// </summary>
        private const float LarguraDoCartao = 300f;
        private const float AlturaDoCartao = 318f;

        /// <summary>
        /// The overlay over the tree and panel area, or null when closed.
        /// </summary>
        private static RectTransform escolha;
        /// <summary>
        /// The element clicked but not yet confirmed; Remontar resets it to null.
        /// </summary>
        private static ElementoDaEssencia marcado;
        private static string mensagemDaEscolha = "";

        /// <summary>A pergunta aparece na arma do mago enquanto o personagem
        /// ainda não pode disparar.</summary>
        private static bool PrecisaEscolher(Player player)
        {
            // Shown only in the weapon view, for the mage weapon, while the player cannot fire
            // yet.
            return vista == Vista.Arma && Ramos.EhMago(arma) && player != null
                && !EssenciaDoMago.PodeDisparar(player);
        }

        private static void FecharEscolha()
        {
            // The object is deactivated before Destroy, so it stops drawing at once, and the field
            // is cleared so later checks see it closed.
            if (escolha != null) {
                escolha.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(escolha.gameObject);
                escolha = null;
            }
        }

        private static void MontarEscolha()
        {
            // Each rebuild replaces the whole overlay, so clicks simply call this again.
            FecharEscolha();
            // The overlay covers the same rectangle as the tree area and panel, starting at (24,
            // 120).
            escolha = Kit.Retangulo("Escolha", quadro, 24f, 120f, LarguraDaEscolha, AlturaArea);
            Kit.Caixa(escolha, Desenho.Cor("#1d150d", 0.97f), Desenho.Cor("#5d4329"), 8, 2);
            Kit.Sombra(Kit.Texto(escolha, Idioma.T("escolha.titulo").ToUpperInvariant(), 0f, 24f, LarguraDaEscolha, 36f,
                26, Dourado, true, TextAnchor.MiddleCenter), 0.85f);

            Player player = Player.m_localPlayer;
            Kit.Encolher(Kit.Texto(escolha,
                Idioma.T(player != null && EssenciaDoMago.TemOsTresBasicos(player)
                    ? "escolha.intro_tres"
                    : "escolha.intro"),
                110f, 66f, LarguraDaEscolha - 220f, 44f, 15, Claro, false, TextAnchor.UpperCenter), 11);

            // Only elements marked Basico get a card.
            var basicos = EssenciaDoMago.Elementos.FindAll(e => e.Basico);
            // Cards are centred: three cards make 3 × 300 + 2 × 36 = 972 px, so the first starts
            // at (1072 − 972) / 2 = 50.
            float x = (LarguraDaEscolha - (basicos.Count * LarguraDoCartao + (basicos.Count - 1) * 36f)) / 2f;
            foreach (ElementoDaEssencia elemento in basicos) {
                Cartao(elemento, x, 128f);
                x += LarguraPainel;
            }

            // A local copy of marcado is captured, so the confirm button uses the element marked
            // when it was built.
            ElementoDaEssencia escolhido = marcado;
            Text botao = (escolhido != null
                ? Kit.Botao(escolha, Idioma.T("escolha.confirmar", ("elemento", escolhido.Nome)), 316f, 466f, 440f, 48f,
                    () => ConfirmarEscolha(escolhido), true, 17)
                : Kit.Botao(escolha, Idioma.T("escolha.clique"), 316f, 466f, 440f, 48f, null, false, 17))
                .GetComponentInChildren<Text>();
            if (botao != null && escolhido != null) botao.color = Dourado;

            // A linha de baixo mostra a dica, ou a resposta da última tentativa.
            bool comAviso = !string.IsNullOrEmpty(mensagemDaEscolha);
            // The bottom line shows the last reply in the warning color, or the hint naming the
            // wheel key.
            Kit.Texto(escolha,
                comAviso ? mensagemDaEscolha : Idioma.T("escolha.depois", ("tecla", Teclas.Nome(Plugin.TeclaRoda))),
                60f, 528f, LarguraDaEscolha - 120f, 40f, comAviso ? 15 : 13,
                comAviso ? AvisoCor : Rotulo, false, TextAnchor.UpperCenter);

            // Placed last among the frame's children so it draws over the tree area and panel.
            escolha.SetAsLastSibling();
        }

        private static void Cartao(ElementoDaEssencia elemento, float x, float y)
        {
            // The branch with the element's Id supplies color and icon; without one, the element's
            // own color and the flame icon are used.
            Player player = Player.m_localPlayer;
            Ramo ramo = Ramos.PorId(elemento.Id);
            Color cor = ramo != null ? ramo.Cor : elemento.Cor;
            bool pode = EssenciaDoMago.PodeSerGratis(player, elemento);
            bool tem = EssenciaDoMago.Possui(player, elemento);
            // A card counts as marked only when it can be the free element and matches marcado.
            bool marcadoAgora = pode && elemento == marcado;
            float forca = pode ? 1f : 0.45f;

            // Cards are centred on the given corner plus half the card size.
            RectTransform cx = Kit.Centro("Cartao", escolha, x + LarguraDoCartao / 2f, y + AlturaDoCartao / 2f,
                LarguraDoCartao, AlturaDoCartao);
            if (marcadoAgora)
                Kit.Disco(cx, Desenho.ComAlfa(cor, 0.22f), 150f, 66f, 150f, "Brilho").sprite = Desenho.Brilho;
            Image borda = Kit.Caixa(cx, marcadoAgora ? Desenho.Cor("#2e2215") : Desenho.Cor("#241a11"),
                marcadoAgora ? cor : Desenho.ComAlfa(Desenho.Cor("#5d4329"), forca), 10, marcadoAgora ? 3 : 2);
            // Sem ramo próprio, o cartão usa a cor e o ícone padrão do elemento.
            Kit.Disco(cx, Desenho.ComAlfa(cor, marcadoAgora ? 1f : 0.75f * forca), 150f, 66f, 96f);
            Kit.Disco(cx, Desenho.Cor("#1c150f"), 150f, 66f, 88f);
            Kit.Pintar(Kit.Centro("Icone", cx, 150f, 66f, 48f, 48f),
                IconesVetor.Pegar(ramo != null ? ramo.Nos[0].Icone : "chama", 1.8f),
                Desenho.ComAlfa(cor, forca), false, false).preserveAspect = true;
            Kit.Texto(cx, elemento.Nome.ToUpperInvariant(), 0f, 122f, LarguraDoCartao, 30f,
                22, Desenho.ComAlfa(marcadoAgora ? cor : TituloCor, forca), true, TextAnchor.MiddleCenter);
            Kit.Texto(cx, ComoAge(elemento, player), 22f, 162f, LarguraDoCartao - 44f, 120f,
                15, Desenho.ComAlfa(Claro, forca), false, TextAnchor.UpperCenter);

            string aviso = marcadoAgora ? Idioma.T("escolha.marcado").ToUpperInvariant()
                : (tem ? Idioma.T("escolha.ja_tem", ("nivel", EssenciaDoMago.NivelDoElemento(player, elemento))).ToUpperInvariant() : "");
            if (aviso.Length > 0)
                Kit.Texto(cx, aviso, 0f, 284f, LarguraDoCartao, 20f, 12,
                    marcadoAgora ? Laranja : Rotulo, true, TextAnchor.MiddleCenter);

            // Only cards that can be chosen grow on hover and brighten their border.
            Interacao interacao = cx.gameObject.AddComponent<Interacao>();
            interacao.EscalaNoHover = pode ? 1.03f : 1f;
            interacao.Clarear = pode ? borda : null;
            // Clicking an eligible card marks it; an ineligible card calls EscolherGratis and
            // shows the returned text. Either way the overlay is rebuilt.
            interacao.AoClicar = () => {
                if (pode) {
                    marcado = elemento;
                    mensagemDaEscolha = "";
                } else {
                    mensagemDaEscolha = EssenciaDoMago.EscolherGratis(Player.m_localPlayer, elemento);
                }
                MontarEscolha();
            };
        }

        /// <summary>O que cada essência básica faz além do próprio dano.</summary>
        internal static string ComoAge(ElementoDaEssencia elemento, Player player)
        {
            // Three elements have a fixed text; ice and lightning build theirs from settings and
            // the player's levels; unknown Ids return an empty string.
            switch (elemento.Id) {
                case "fogo":
                case "veneno":
                case "espirito":  return Idioma.T("escolha.como_age." + elemento.Id);
                case "gelo":      return ComoAgeOGelo(player);
                case "relampago": return ComoAgeORelampago(player);
            }
            return "";
        }

        private static string ComoAgeOGelo(Player player)
        {
            // Extra damage is mentioned only when the setting is above zero.
            string texto = Idioma.T("escolha.como_age.gelo");
            if (Plugin.DanoExtraDoGelo.Value > 0f)
                texto += " " + Idioma.T("escolha.gelo.dano", ("dano", Catalogo.Numero(Plugin.DanoExtraDoGelo.Value)));

            ArmaEspectral mago = ArmasEspectrais.DoPoder(Poder.Iluminado);
            Ramo gelo = Ramos.PorId("gelo");
            // Levels are capped at 2 before indexing the slow and freeze tables.
            int lento = player != null && mago != null ? Mathf.Min(Ramos.Nivel(player, mago, gelo, 1), 2) : 0;
            int congelar = player != null && mago != null ? Mathf.Min(Ramos.Nivel(player, mago, gelo, 2), 2) : 0;
            texto += " " + Idioma.T("escolha.gelo.lentidao", ("lento", Idioma.Num(EfeitosDosRamos.LentoDoMago[lento] * 100f, "0")), ("tempo", Catalogo.Numero(EfeitosDosRamos.TempoLentoDoMago[lento])));
            // The freeze sentence appears only with a chance above zero.
            float chance = EfeitosDosRamos.ChanceDeCongelarDoMago(congelar);
            if (chance > 0f)
                texto += " " + Idioma.T("escolha.gelo.congelar", ("chance", Idioma.Num(chance * 100f, "0.#")), ("tempo", Catalogo.Numero(EfeitosDosRamos.TempoCongeladoDoMago[congelar])));
            return texto;
        }

        private static string ComoAgeORelampago(Player player)
        {
            // The area shock sentence needs both a positive area and positive damage.
            string texto = Idioma.T("escolha.como_age.relampago");
            if (Plugin.AreaDoRaio.Value > 0f && Plugin.DanoEmAreaDoRaio.Value > 0f)
                texto += " " + Idioma.T("escolha.relampago.choque", ("dano", Catalogo.Numero(Plugin.DanoEmAreaDoRaio.Value)), ("area", Catalogo.Numero(Plugin.AreaDoRaio.Value)));

            ArmaEspectral mago = ArmasEspectrais.DoPoder(Poder.Iluminado);
            // Chain level of the lightning branch's third node; without a player or mage weapon it
            // counts as 0.
            int cadeia = player != null && mago != null ? Ramos.Nivel(player, mago, Ramos.PorId("relampago"), 2) : 0;
            // A bought chain level selects the plural form for 1 or 2; otherwise the base chance
            // setting is described when positive.
            if (cadeia > 0)
                texto += " " + Idioma.Plural("escolha.relampago.cadeia", cadeia >= 2 ? 2 : 1);
            else if (Plugin.ChanceDeCadeiaDoRaio.Value > 0f)
                texto += " " + Idioma.T("escolha.relampago.chance", ("chance", Catalogo.Numero(Plugin.ChanceDeCadeiaDoRaio.Value)));
            return texto;
        }

        private static void ConfirmarEscolha(ElementoDaEssencia elemento)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;
            // The free element is requested once here; its reply is reused below.
            string resultado = EssenciaDoMago.EscolherGratis(player, elemento);

            // Se ainda não pode disparar, a escolha continua aberta com a resposta.
            if (!EssenciaDoMago.PodeDisparar(player)) {
                // On failure the overlay stays and shows the reply.
                mensagemDaEscolha = resultado;
                MontarEscolha();
                return;
            }
            // O mago já pode disparar: a caixa fica vazia e transparente e só
            // some quando o mouse se mexer, para o mesmo clique não cair na árvore.
            Kit.Limpar(escolha);
            // The overlay is emptied and its image made transparent, but the object stays in place
            // to absorb the confirming click.
            Image borda = escolha.GetComponent<Image>();
            if (borda != null) borda.color = Color.clear;
            RectTransform bloqueio = escolha;
            // The pointer position at the click is kept for the movement check.
            Vector3 mouseNoClique = ZInput.pointerPosition;
            // The check reschedules itself every 0.05 s until the pointer has moved at least 3 px
            // (squared distance 9) from the click, and gives up when the overlay was already
            // replaced or closed.
            void FecharAoMover()
            {
                if (escolha != bloqueio) return;      // já foi trocada ou fechada
                // Compares squared distances, so 9 means 3 px.
                if ((ZInput.pointerPosition - mouseNoClique).sqrMagnitude < 9f) {
                    Agendar(0.05f, FecharAoMover);
                    return;
                }
                FecharEscolha();
            }
            // The first check waits 0.4 s after the click.
            Agendar(0.4f, FecharAoMover);

            // Seleciona o nó do elemento e anima o leque a partir dele.
            marcado = null;
            mensagemDaEscolha = "";
            // The branch with the element's Id becomes the selection at node 0, so the card shows
            // the element just granted.
            Ramo destino = Ramos.PorId(elemento.Id);
            hover = null;
            selecao = new Alvo { Tipo = TipoAlvo.NoRamo, Ramo = destino, Numero = 0 };
            MarcarSelecao();
            // The stored reply is passed as the purchase result, so nothing is requested twice;
            // the plan animates the element's branch from node 0.
            Comprar(() => resultado, new PlanoDeAnimacao { Ramo = destino, No = 0 });
        }

        // =================================================================
        // Árvore da classe
        // =================================================================

        /// <summary>A árvore da classe: o tronco no centro (x=360), três
        /// fileiras de três talentos nas colunas 110/360/610, os galhos que
        /// saem do tronco para os lados, as divisórias entre fileiras e, nas
        /// abas com raiz, o poder de classe e a arma espectral.</summary>
        private static void MontarClasse()
        {
            // All lookup tables and root-node references are reset because the area was just
            // cleared.
            TrechosDaClasse.Clear();
            NosDaClasse.Clear();
            RotulosDasDivisorias.Clear();
            nivelDoPoder = null;
            nivelDaArma = null;
            rotuloDoPoder = null;
            pontoDoElemento = null;

            // Utilidades não tem a raiz dos poderes de classe.
            bool temRaiz = aba != Arvore.Utilidades;
            // The layout is chosen once per build from the current tab.
            Disposicao disp = Atual;
            Color vazio = Desenho.Cor("#3a2b1d");

            // Raízes decorativas que saem da base do tronco para os dois lados.
            if (temRaiz) {
                // Two dark curves spread from the trunk base at (360, 592) to the bottom edge at x
                // 245 and 475.
                NovoTrecho(null, LinhaUI.Curva(new Vector2(360f, 592f), new Vector2(330f, 598f), new Vector2(290f, AlturaArea), new Vector2(245f, AlturaArea), 24), 5f, vazio);
                NovoTrecho(null, LinhaUI.Curva(new Vector2(360f, 592f), new Vector2(390f, 598f), new Vector2(430f, AlturaArea), new Vector2(475f, AlturaArea), 24), 5f, vazio);
            }

            // O tronco, da base da janela até a última fileira.
            NovoTrecho("t1", new[] { new Vector2(360f, AlturaArea), new Vector2(360f, disp.Centro[1]) }, 12f,
                Madeira);
            // The upper trunk pieces start dark; AtualizarEstado recolors them right after the
            // build.
            NovoTrecho("t2", new[] { new Vector2(360f, disp.Centro[1]), new Vector2(360f, disp.Centro[2]) }, 12f, Escuro);
            NovoTrecho("t3", new[] { new Vector2(360f, disp.Centro[2]), new Vector2(360f, disp.Centro[3]) }, 12f, Escuro);
            // The gold root curves end at (245, 530) and (475, 530), the centres of the power and
            // weapon buttons placed below.
            if (temRaiz) {
                NovoTrecho(null, LinhaUI.Curva(new Vector2(360f, 566f), new Vector2(330f, 566f), new Vector2(290f, 552f), new Vector2(245f, 530f), 24), 7f, Ouro);
                NovoTrecho(null, LinhaUI.Curva(new Vector2(360f, 566f), new Vector2(390f, 566f), new Vector2(430f, 552f), new Vector2(475f, 530f), 24), 7f, Ouro);
            }

            // Galhos do tronco até os talentos das colunas laterais de cada fileira.
            for (int fil = 1; fil <= 3; fil++) {
                // Branches leave the trunk 28 px below the row centre and end at the side nodes,
                // which sit 18 px below the centre.
                float yPai = disp.Centro[fil];
                NovoTrecho(string.Format("g{0}0", fil), LinhaUI.Curva(new Vector2(360f, yPai + 28f), new Vector2(280f, yPai + 28f), new Vector2(170f, yPai + 18f), new Vector2(110f, yPai + 18f), 24), 6f, Escuro);
                NovoTrecho(string.Format("g{0}2", fil), LinhaUI.Curva(new Vector2(360f, yPai + 28f), new Vector2(440f, yPai + 28f), new Vector2(550f, yPai + 18f), new Vector2(610f, yPai + 18f), 24), 6f, Escuro);
            }

            // Divisórias das fileiras 2 e 3, do centro para cada lado.
            for (int fil = 2; fil <= 3; fil++) {
                // Each divider is two halves from the trunk outward, one px below the divider
                // height.
                float y = disp.Divisoria[fil];
                NovoTrecho(string.Format("l{0}e", fil), new[] { new Vector2(360f, y + 1f), new Vector2(0f, y + 1f) }, 2f,
                    Desenho.ComAlfa(Fechada, 0.7f));
                NovoTrecho(string.Format("l{0}d", fil), new[] { new Vector2(360f, y + 1f), new Vector2(LarguraArea, y + 1f) }, 2f,
                    Desenho.ComAlfa(Fechada, 0.7f));
            }

            // Every segment gets SubirCamada once all of them exist.
            for (int i = 0; i < Trechos.Count; i++) Trechos[i].SubirCamada();

            // Rótulos das divisórias: clicáveis, em negrito quando selecionados.
            for (int fil = 2; fil <= 3; fil++) {
                // A local copy of fil is captured, since the lambdas below must keep this row's
                // number.
                int alvoFil = fil;
                // Labels sit 21 px above their divider and start empty; AtualizarClasse sets their
                // text and color.
                Text rotulo = Kit.Texto(area, "", 12f, disp.Divisoria[fil] - 21f, AlturaArea, 18f, 11, Fechada,
                    false, TextAnchor.MiddleLeft);
                rotulo.raycastTarget = true;
                Interacao interacao = rotulo.gameObject.AddComponent<Interacao>();
                interacao.EscalaNoHover = 1f;
                Alvo alvo = new Alvo { Tipo = TipoAlvo.Portao, Numero = alvoFil };
                Ligar(interacao, alvo);
                // Highlighting a divider label makes it bold instead of moving a selector.
                Selecionaveis.Add(new KeyValuePair<Alvo, Action<bool>>(alvo, selecionado => {
                    rotulo.fontStyle = selecionado ? FontStyle.Bold : FontStyle.Normal;
                }));
                RotulosDasDivisorias[alvoFil] = rotulo;
            }

            // Up to three talents per row are placed, in catalog order, into the fixed columns
            // 110, 360 and 610.
            for (int fil = 1; fil <= 3; fil++) {
                var lista = Catalogo.DaArvore(aba, fil);
                for (int i = 0; i < lista.Count && i < 3; i++) {
                    Talento talento = lista[i];
                    // The middle talent sits on the trunk at the row centre; side talents sit 18
                    // px lower, where their branches end.
                    float y = i == 1 ? disp.Centro[fil] : disp.Centro[fil] + 18f; // as laterais ficam um pouco abaixo
                    NoUI no = new NoUI(area, Xs[i], y, 64f, 3, 28f, talento.Icone, talento.NiveisMax, 8f, true, 5f);
                    Registrar(no, new Alvo { Tipo = TipoAlvo.Talento, Id = talento.Id });
                    NosDaClasse[talento.Id] = no;
                }
            }

            // Utilidades ends here, without the root buttons.
            if (!temRaiz) return;

            // The power button sits at (245, 530) at the end of the left gold curve.
            Poder usada = Poderes.DaArvore(aba);
            ArmaEspectral criada = ArmasEspectrais.DoPoder(usada);

            NoUI botaoDaClasse = new NoUI(area, 245f, 530f, 84f, 4,
                38f, IconeDoPoder(usada), 0, 0f, false, 0f);
            Registrar(botaoDaClasse, new Alvo { Tipo = TipoAlvo.Poder });
            NosDaClasse["poder"] = botaoDaClasse;

            // The level chip at (269, 485) is up and to the right of the 84 px power button.
            nivelDoPoder = Emblema(269f, 485f);
            rotuloDoPoder = Kit.Encolher(Kit.Texto(area, "", 165f, 578f,
                160f, 18f, 12, Ouro, false, TextAnchor.UpperCenter), 9);

            // The weapon button, its chip and label are only created when the tree's power has a
            // weapon.
            if (criada != null) {
                NoUI armaDoPoder = new NoUI(area, 475f, 530f, 84f, 4, 38f,
                    IconeDaArma(criada), 0, 0f, false, 0f);
                Registrar(armaDoPoder, new Alvo { Tipo = TipoAlvo.Arma });
                NosDaClasse["arma"] = armaDoPoder;

                nivelDaArma = Emblema(499f, 485f);
                // Weapons with elements get a dot that AtualizarClasse colors with the chosen
                // element.
                if (criada.Elementos != null) {
                    pontoDoElemento = Kit.Disco(area, Color.white, 513f, 559f, 16f, "Elemento");
                    Kit.Pintar(Kit.Cheio("Aro", pontoDoElemento.rectTransform, 0f),
                        Desenho.Anel(0.13f), Desenho.Cor("#120c07"), false, false);
                }
                Kit.Encolher(Kit.Texto(area, Idioma.T("classe.rotulo.arma_espectral").ToUpperInvariant(), 395f, 578f,
                    160f, 18f, 12, Dourado, false, TextAnchor.UpperCenter), 9);
            }
        }

        /// <summary>
        /// Adds to the per-frame list; only keyed segments can be recolored by the state refresh.
        /// </summary>
        private static TrechoUI NovoTrecho(string chave, IList<Vector2> pontos, float largura, Color cor)
        {
            TrechoUI trecho = new TrechoUI(area, pontos, largura, cor);
            Trechos.Add(trecho);
            if (chave != null) TrechosDaClasse[chave] = trecho;
            return trecho;
        }

        // O chip de nível ao lado de um botão da raiz.
        private static Text Emblema(float x, float y)
        {
            // A 26 px gold chip whose text starts at 1 until AtualizarClasse writes the real
            // level.
            RectTransform chip = Kit.Retangulo("Nivel", area, x, y, 26f, 26f);
            Kit.Caixa(chip, Desenho.Cor("#3a2c0e"), PontoOuro, 13, 2, false);
            return Kit.Texto(chip, "1", 0f, 0f, 26f, 26f, 13, Dourado, true, TextAnchor.MiddleCenter);
        }

        internal static string IconeDoPoder(Poder poder)
        {
            // Two powers have their own icon; every other power uses the sun.
            if (poder == Poder.Vigilante) return "arco";
            if (poder == Poder.Berserker) return "machado";
            return "sol";
        }

        // =============================================================
        // Estados visuais das bolas e dos caminhos
        // =============================================================

        private enum Vista
        {
            /// <summary>
            /// Which content the window shows: the class tree or a weapon fan.
            /// </summary>
            Classe,
            Arma,
        }

        /// <summary>
        /// Ball and path state, also used as an index into the four color arrays.
        /// </summary>
        private enum Estado
        {
            Bloq,     // fileira ainda fechada
            Aberto,   // aberto, sem nível
            Parcial,  // com alguns níveis
            Max,      // todos os níveis
        }

        /// <summary>
        /// A closed row wins over the level; then 0 is open, reaching the maximum is full and
        /// anything between is partial: level 2 of 3 in an open row gives Parcial.
        /// </summary>
        private static Estado EstadoDe(int nivel, int max, bool aberta)
        {
            if (!aberta) return Estado.Bloq;
            if (nivel == 0) return Estado.Aberto;
            return nivel >= max ? Estado.Max : Estado.Parcial;
        }

        private static Dictionary<string, Color> CoresDaClasse(Player player)
        {
            // Computes the target color of every keyed segment for the current levels; callers
            // compare it with the segments' current colors.
            var cores = new Dictionary<string, Color>();
            int gastos = Catalogo.NiveisGastos(player, aba);
            // Index 0 is unused; rows 1 to 3 start full and turn false when any talent in them is
            // below its maximum.
            bool[] fileiraCheia = { true, true, true, true };
            bool temTalento = false;
            for (int fil = 1; fil <= 3; fil++) {
                var lista = Catalogo.DaArvore(aba, fil);
                for (int i = 0; i < lista.Count; i++) {
                    int nivel = Catalogo.Nivel(player, lista[i]);
                    // Any level in row 1 lights the first trunk piece of the Utilidades tab.
                    if (fil == 1 && nivel > 0) temTalento = true;
                    if (nivel < lista[i].NiveisMax) fileiraCheia[fil] = false;
                    // O talento do meio fica no próprio tronco: não tem galho.
                    if (i != 1) cores[string.Format("g{0}{1}", fil, i)] =
                        CorGalho[(int)EstadoDe(nivel, lista[i].NiveisMax, gastos >= Catalogo.Requisito(fil))];
                }
            }

            // Trees with a root keep the first trunk piece gold; Utilidades shows it teal once a
            // row 1 talent is bought, wood before that.
            cores["t1"] = aba != Arvore.Utilidades ? Ouro : (temTalento ? Aceso : Madeira);
            // The second piece turns gold when row 1 is complete, teal when enough levels are
            // spent to open row 2, and stays dark otherwise.
            cores["t2"] = fileiraCheia[1] ? Ouro : (gastos >= Catalogo.Requisito(2) ? Aceso : Escuro);
            // The third piece needs rows 1 and 2 complete to turn gold.
            cores["t3"] = fileiraCheia[1] && fileiraCheia[2] ? Ouro : (gastos >= Catalogo.Requisito(3) ? Aceso : Escuro);

            for (int fil = 2; fil <= 3; fil++) {
                // Both halves of a divider share a color: teal when the row above it is open, the
                // closed brown otherwise, at 70% alpha.
                Color dividida = Desenho.ComAlfa(gastos >= Catalogo.Requisito(fil) ? Aceso : Fechada, 0.7f);
                cores[string.Format("l{0}e", fil)] = dividida;
                cores[string.Format("l{0}d", fil)] = dividida;
            }
            return cores;
        }

        private static VisualNo VisualDoTalento(Player player, Talento talento, int gastos)
        {
            // Ball colors follow EstadoDe for this talent's level and row.
            int nivel = Catalogo.Nivel(player, talento);
            bool aberta = gastos >= Catalogo.Requisito(talento.Fileira);
            Estado estado = EstadoDe(nivel, talento.NiveisMax, aberta);
            // One pip per level: teal for bought levels, all gold when the talent is full.
            var pontos = new Color[talento.NiveisMax];
            for (int i = 0; i < pontos.Length; i++)
                pontos[i] = i < nivel ? (nivel >= talento.NiveisMax ? PontoOuro : PontoTeal) : PontoVazio;
            // Pode is set when the row is open, the talent below its maximum, and the balance
            // covers the next level's cost.
            return new VisualNo {
                Borda = CorBorda[(int)estado], Miolo = CorMiolo[(int)estado], Icone = CorIcone[(int)estado],
                Pontos = pontos, Cadeado = estado == Estado.Bloq,
                Pode = aberta && nivel < talento.NiveisMax && Essencia.Saldo(player) >= Catalogo.Custo(talento, nivel + 1),
            };
        }

        // A raiz é tratada à parte: não é um talento do catálogo, e fica dourada.
        private static VisualNo VisualDaRaiz(bool pulsar = false, bool brilhar = false)
        {
            // Root buttons always use the Max colors; the flags choose pulse and glow.
            return new VisualNo {
                Borda = CorBorda[3], Miolo = CorMiolo[3], Icone = CorIcone[3],
                Pode = pulsar, Brilho = brilhar, CorBrilho = PontoOuro,
            };
        }

        private static void AtualizarClasse(Player player, PlanoDeAnimacao plano)
        {
            // Target colors and spent levels are computed once for the whole refresh.
            Dictionary<string, Color> depois = CoresDaClasse(player);
            int gastos = Catalogo.NiveisGastos(player, aba);

            // Chegada de cada trecho e nó, no relógio da animação.
            var chegadas = new Dictionary<string, float>();

            // Animation runs only when the plan names a talent of the tab on screen; other plans,
            // or none, set colors immediately.
            if (plano != null && plano.Talento != null && plano.Talento.Arvore == aba) {
                Animar(plano.Talento, depois, chegadas);
            } else {
                // Without animation every keyed segment takes its target color at once.
                foreach (var par in depois) {
                TrechoUI trecho;
                if (TrechosDaClasse.TryGetValue(par.Key, out trecho)) trecho.Definir(par.Value);
                }
            }

            // Each talent node of this tab is refreshed; talents without a node, beyond the third
            // in a row, are skipped.
            foreach (Talento talento in Catalogo.Todos) {
                if (talento.Arvore != aba) continue;
                NoUI no;
                if (!NosDaClasse.TryGetValue(talento.Id, out no)) continue;
                VisualNo visual = VisualDoTalento(player, talento, gastos);
                float atraso;
                // A node with an arrival time starts 0.08 s before it, never below 0; others
                // receive −1.
                no.Definir(visual, chegadas.TryGetValue(talento.Id, out atraso) ? Mathf.Max(0f, atraso - 0.08f) : -1f);
            }

            // The power button glows when this tab's power is the chosen class.
            if (NosDaClasse.TryGetValue("poder", out NoUI raizDaClasse))
                raizDaClasse.Definir(VisualDaRaiz(false, Poderes.Escolhido(player) == Poderes.DaArvore(aba)), 0f);

            if (NosDaClasse.TryGetValue("arma", out NoUI raizDaArma)) {
                ArmaEspectral armaDaRaiz = ArmasEspectrais.DoPoder(Poderes.DaArvore(aba));
                // A arma do mago pulsa enquanto ainda falta escolher o elemento.
                bool semElemento = armaDaRaiz != null && armaDaRaiz.Elementos != null && !EssenciaDoMago.PodeDisparar(player);
                // The mage's weapon button pulses while no element lets the player fire.
                raizDaArma.Definir(VisualDaRaiz(semElemento, false), -1f);
            }

            // Rótulo de cada divisória: o texto troca na hora; a COR só
            // troca quando a linha dela termina de crescer.
            foreach (var par in RotulosDasDivisorias)
            {
                // Each divider label belongs to the row above it.
                int fil = par.Key;
                int necessario = Catalogo.Requisito(fil);
                bool aberta = gastos >= necessario;
                // The count form follows the required levels; faltam is how many more levels are
                // needed, 5 required with 3 spent gives 2.
                par.Value.text = Idioma.Plural(aberta ? "classe.divisoria.aberta" : "classe.divisoria.fechada", necessario, ("fileira", fil), ("faltam", necessario - gastos)).ToUpperInvariant();
                Color cor = Desenho.ComAlfa(aberta ? Aceso : Fechada, 0.85f);
                float chegada;
                // Only dividers animated by Animar have an arrival; Agendar counts it from now, so
                // the color changes halfway through the divider's fill.
                if (chegadas.TryGetValue("l" + fil, out chegada))
                {
                    Text rotulo = par.Value;
                    Agendar(chegada, () => { rotulo.color = cor; });
                }
                else par.Value.color = cor;
            }

            // The remaining texts belong to the root buttons.
            if (aba == Arvore.Utilidades) return;
            Poder poder = Poderes.DaArvore(aba);
            bool escolhida = Poderes.Escolhido(player) == poder;

            // Each root text is checked for null because its button may not exist on this tab.
            if (nivelDoPoder != null) nivelDoPoder.text = Poderes.Nivel(player, poder).ToString();
            if (rotuloDoPoder != null) {
                rotuloDoPoder.text = Idioma.T(escolhida ? "classe.rotulo.classe_escolhida" : "classe.rotulo.poder_de_classe").ToUpperInvariant();
                rotuloDoPoder.color = escolhida ? Dourado : Ouro;
                rotuloDoPoder.fontStyle = escolhida ? FontStyle.Bold : FontStyle.Normal;
            }
            ArmaEspectral criada = ArmasEspectrais.DoPoder(poder);
            if (nivelDaArma != null && criada != null) nivelDaArma.text = ArmasEspectrais.Nivel(player, criada).ToString();
            // The dot shows the chosen element's color once the player can fire, grey before that.
            if (pontoDoElemento != null)
                pontoDoElemento.color = EssenciaDoMago.PodeDisparar(player)
                    ? EssenciaDoMago.Escolhido(player).Cor : Desenho.Cor("#6a5b48");
        }

        /// <summary>O crescimento em cascata depois de aprender um talento: o
        /// tronco sobe até a fileira dele, depois o galho até o nó; os trechos
        /// das fileiras acima seguem; cada divisória que abriu cresce quando o
        /// tronco a alcança, e com ela os galhos da fileira que ela abre.</summary>
        private static void Animar(Talento aprendido, Dictionary<string, Color> depois, Dictionary<string, float> chegadas)
        {
            // Arrival times below depend on the current layout.
            Disposicao d = Atual;

            // Quando cada trecho do tronco começou a crescer, por fileira.
            var inicioDoTrecho = new Dictionary<int, float>();
            // Shared clock in seconds from the start of the animation; Tronco and branch fills
            // advance it.
            float relogio = 0f;

            // O tronco até a fileira do talento aprendido, um trecho depois do outro.
            for (int fil = 1; fil <= 3; fil++) {
                // Trunk pieces up to the talent's row fill one after another, only those whose
                // color changes.
                if (fil <= aprendido.Fileira && Trocou("t" + fil)) Tronco(fil);
            }
            // The talent's position in its row decides its branch key; the middle one has none.
            int posDoNo = Catalogo.DaArvore(aba, aprendido.Fileira).IndexOf(aprendido);
            string galho = string.Format("g{0}{1}", aprendido.Fileira, posDoNo);
            // O talento do meio fica no tronco e não tem galho.
            if (posDoNo != 1 && Trocou(galho)) {
                // A changed branch starts after the trunk pieces and delays the talent until it
                // finishes; learning a left talent of row 2 with t2 changed gives trunk 0–0.4,
                // branch 0.4–0.85, talent at 0.85.
                Encher(galho, relogio, TempoGalho);
                relogio += TempoGalho;
            }
            // With nothing changed the talent gets no arrival and updates at once.
            if (relogio > 0f) chegadas[aprendido.Id] = relogio;

            // O resto do tronco, acima da fileira aprendida.
            for (int fil = 1; fil <= 3; fil++)
                if (fil > aprendido.Fileira && Trocou("t" + fil)) Tronco(fil);

            // Cada divisória que abriu cresce quando o tronco chega à altura
            // dela, e os galhos da fileira que ela abre vêm logo depois.
            for (int fil = 2; fil <= 3; fil++) {
                // Only dividers whose color changes are animated.
                if (!Trocou(string.Format("l{0}e", fil))) continue;
                float i;
                // A divider waits for its own trunk piece; with no recorded start it uses the
                // current clock.
                float inicio = inicioDoTrecho.TryGetValue(fil, out i) ? i : relogio;
                int atual = fil;
                // Arrival of the trunk front at height y inside the piece below row atual: with
                // the root layout, row 2's divider at 345 is reached (405 − 345) / (405 − 250) ≈
                // 0.39 of the way, 0.155 s after the piece starts.
                float Chegada(float y) { return inicio + TempoTronco * Mathf.Clamp01((d.Centro[atual - 1] - y) / (d.Centro[atual - 1] - d.Centro[atual])); }

                // Both halves start together when the trunk front reaches the divider.
                float chegada = Chegada(d.Divisoria[fil]);
                Encher(string.Format("l{0}e", fil), chegada, TempoDivisoria);
                Encher(string.Format("l{0}d", fil), chegada, TempoDivisoria);
                // The label turns color halfway through the divider's 0.45 s fill.
                chegadas["l" + fil] = chegada + TempoDivisoria / 2f;
                // Branches of the opened row start when the front reaches their root 28 px below
                // the row centre: for row 2, (405 − 278) / 155 × 0.4 ≈ 0.33 s.
                float chegadaDoGalho = Chegada(d.Centro[fil] + 28f);
                List<Talento> lista = Catalogo.DaArvore(aba, fil);
                for (int p = 0; p < lista.Count; p++) {
                    // The middle talent sits on the trunk and arrives when its trunk piece
                    // finishes; side talents arrive at the end of their branch fill.
                    if (p == 1) chegadas[lista[p].Id] = inicio + TempoTronco;
                    else if (Trocou(string.Format("g{0}{1}", fil, p))) {
                        Encher(string.Format("g{0}{1}", fil, p), chegadaDoGalho, TempoGalho);
                        chegadas[lista[p].Id] = chegadaDoGalho + TempoGalho;
                    }
                }
            }
            // Any keyed segment whose Cor still differs from its target after the scheduling above
            // is set directly with Definir.
            foreach (var par in depois) {
                TrechoUI trecho;
                if (TrechosDaClasse.TryGetValue(par.Key, out trecho) && trecho.Cor != par.Value) trecho.Definir(par.Value);
            }

            // True only for an existing keyed segment whose color differs from its target.
            bool Trocou(string chave) { TrechoUI t; return TrechosDaClasse.TryGetValue(chave, out t) && t.Cor != depois[chave]; }
            void Encher(string chave, float atraso, float tempo, bool linear = false) { TrechosDaClasse[chave].Encher(depois[chave], atraso, tempo, linear); }
            // Fills one trunk piece linearly from the current clock, records its start for the
            // divider timing, then advances the clock by 0.4 s.
            void Tronco(int k) { Encher("t" + k, relogio, TempoTronco, true); inicioDoTrecho[k] = relogio; relogio += TempoTronco; }
        }

        // =================================================================
        // Fichas da classe
        // =================================================================

        private static Ficha FichaClasse(Player player, Alvo alvo)
        {
            // Levels spent in this tree are read once and passed to the cards that need them.
            int gastos = Catalogo.NiveisGastos(player, aba);
            // With nothing hovered or selected the card describes the whole tree.
            if (alvo == null) return FichaDaArvore(gastos);

            switch (alvo.Tipo) {
                case TipoAlvo.Talento:
                    return FichaDoTalento(player, Catalogo.PorId[alvo.Id], gastos);
                case TipoAlvo.Portao:
                    return FichaDaDivisoria(alvo.Numero, gastos);
                case TipoAlvo.Poder:
                    return FichaDoPoder(player);
                case TipoAlvo.Arma:
                    return FichaDaArmaNaRaiz(player);
                case TipoAlvo.Chefe:
                    return FichaDoChefe(player, alvo.Id);
                default:
                    return FichaDaArvore(gastos);
            }
        }

        /// <summary>
        /// Uses the open-state colors for the tree icon.
        /// </summary>
        private static Ficha FichaDaArvore(int gastos)
        {
            var ficha = new Ficha {
                Sub = Idioma.T("classe.arvore.sub"), Titulo = Catalogo.NomeArvore[(int)aba],
                Icone = Catalogo.IconeArvore[(int)aba], IconeCor = CorIcone[1], Fundo = CorMiolo[1], Borda = CorBorda[1],
            };
            ficha.Linha(Idioma.T("classe.arvore.niveis_gastos"), Idioma.T("classe.arvore.nesta_arvore", ("gastos", gastos)), Claro);
            ficha.Linha(Idioma.T("classe.arvore.como_usar"), aba == Arvore.Utilidades
                ? Idioma.T("classe.arvore.como_usar_utilidades")
                : Idioma.T("classe.arvore.como_usar_classe", ("tecla", Poderes.TeclaDaClasse)), Claro);
            ficha.Linha(Idioma.T("classe.arvore.origem"), Idioma.T("classe.arvore.origem_texto"), Claro);
            return ficha;
        }

        private static Ficha FichaDoTalento(Player player, Talento talento, int gastos)
        {
            // The next level's cost is requested even at maximum; it is only shown or compared
            // below the maximum.
            int nivel = Catalogo.Nivel(player, talento);
            bool aberta = gastos >= Catalogo.Requisito(talento.Fileira);
            // Estado chooses the disc colors exactly as on the ball.
            long custo = Catalogo.Custo(talento, nivel + 1);
            Estado estado = EstadoDe(nivel, talento.NiveisMax, aberta);
            long saldo = Essencia.Saldo(player);

            var ficha = new Ficha {
                Sub = Idioma.T("classe.talento.sub", ("fileira", talento.Fileira)), Titulo = talento.Nome, Icone = talento.Icone,
                IconeCor = CorIcone[(int)estado], Fundo = CorMiolo[(int)estado], Borda = CorBorda[(int)estado],
                Pontos = new List<Color>(), NivelTexto = Idioma.T("classe.talento.nivel", ("nivel", nivel), ("max", talento.NiveisMax)),
            };
            for (int i = 0; i < talento.NiveisMax; i++)
                ficha.Pontos.Add(i < nivel ? (nivel >= talento.NiveisMax ? PontoOuro : PontoTeal) : PontoVazio);

            ficha.Linha(Idioma.T("classe.agora"), talento.Efeito(nivel), nivel > 0 ? Agora : Rotulo);
            if (nivel < talento.NiveisMax)
                ficha.Linha(Idioma.T("classe.proximo_nivel"), talento.Efeito(nivel + 1), Proximo);
            else
                ficha.Linha(Idioma.T("classe.maximo"), Idioma.T("classe.talento.completo"), Dourado);

            if (nivel < talento.NiveisMax) {
                // O aumento só entra no texto quando o talento tem mais de um nível.
                bool variavel = talento.NiveisMax > 1 && Plugin.AumentoPorNivel.Value > 0f;
                ficha.Linha(Idioma.T("classe.custo"), Idioma.T(variavel ? "classe.talento.custo_com_aumento" : "classe.talento.custo", ("custo", Essencia.Formatar(custo)), ("nivel", nivel + 1), ("aumento", Catalogo.Numero(Plugin.AumentoPorNivel.Value))), Claro);
            }
            // Closed rows get a warning with the required and spent levels.
            if (!aberta) {
                int requisito = Catalogo.Requisito(talento.Fileira);
                ficha.Aviso = Idioma.Plural("classe.talento.aviso_fileira", requisito, ("gastos", gastos));
            }

            // The button text follows the first matching case: finished, row closed, not enough
            // balance with the missing amount, or an enabled purchase that animates the talent.
            if (nivel >= talento.NiveisMax) ficha.B1 = new BotaoDaFicha(Idioma.T("classe.botao.completo"), false, null);
            else if (!aberta) ficha.B1 = new BotaoDaFicha(Idioma.T("classe.botao.fileira_fechada"), false, null);
            else if (saldo < custo) ficha.B1 = new BotaoDaFicha(Idioma.T("classe.botao.faltam", ("quantia", Essencia.Formatar(custo - saldo))), false, null);
            else ficha.B1 = new BotaoDaFicha(Idioma.T("classe.botao.aprender", ("custo", Essencia.Formatar(custo))),
                true, () => Comprar(() => Catalogo.Comprar(Player.m_localPlayer, talento), new PlanoDeAnimacao { Talento = talento }));
            return ficha;
        }

        private static Ficha FichaDaDivisoria(int fileira, int gastos)
        {
            // The row opens once levels spent reach its requirement.
            int necessario = Catalogo.Requisito(fileira);
            bool aberta = gastos >= necessario;
            // Progress is spent over required, clamped to 0..1; a requirement of 0 or less counts
            // as full. 3 of 5 gives 0.6.
            var ficha = new Ficha {
                Sub = Idioma.T("classe.divisoria.sub"), Titulo = Idioma.T("classe.divisoria.titulo", ("fileira", fileira)), Icone = "arvore",
                IconeCor = aberta ? Agora : Rotulo, Fundo = aberta ? CorMiolo[2] : CorMiolo[0],
                Borda = aberta ? PontoTeal : Desenho.Cor("#5d4329"),
                Progresso = necessario <= 0 ? 1f : Mathf.Clamp01((float)gastos / necessario),
                ProgressoTexto = aberta ? Idioma.T("classe.divisoria.aberta_ponto") : Idioma.Plural("classe.divisoria.progresso", necessario, ("gastos", gastos)),
            };
            // Explains the requirement and the base cost of the row it opens, with or without the
            // per-level increase.
            ficha.Linha(Idioma.T("classe.divisoria.abre_com"), Idioma.Plural("classe.divisoria.abre_com_texto", necessario), Claro);
            ficha.Linha(Idioma.T("classe.divisoria.o_que_abre"),
                Idioma.T(Plugin.AumentoPorNivel.Value > 0f ? "classe.divisoria.o_que_abre_aumento" : "classe.divisoria.o_que_abre_fixo",
                    ("custo", Essencia.Formatar(Catalogo.CustoBase(fileira))), ("aumento", Catalogo.Numero(Plugin.AumentoPorNivel.Value))), Claro);
            return ficha;
        }

        private static Ficha FichaDoPoder(Player player)
        {
            // The power of the open tab, which may differ from the chosen class.
            Poder poder = Poderes.DaArvore(aba);
            int nivel = Poderes.Nivel(player, poder);
            long custo = Poderes.CustoDoNivel(nivel + 1);
            bool escolhida = Poderes.Escolhido(player) == poder;
            string tecla = Teclas.Nome(Plugin.TeclaPoder);

            var ficha = new Ficha {
                Sub = Idioma.T(escolhida ? "classe.poder.sub_escolhida" : "classe.poder.sub", ("tecla", tecla)),
                Titulo = Poderes.Nome[(int)poder],
                Icone = IconeDoPoder(poder), IconeCor = CorIcone[3], Fundo = CorMiolo[3], Borda = CorBorda[3],
            };
            ficha.Linha(Idioma.T("classe.poder.nivel_duracao", ("nivel", nivel), ("duracao", Poderes.Formatar(Poderes.Duracao(nivel)))),
                Poderes.TextoAtivo(poder), Claro);
            ficha.Linha(Idioma.T("classe.poder.passivo"), Poderes.EfeitoPassivo(poder), Agora);
            ficha.Linha(Idioma.T("classe.poder.recarga"),
                Idioma.T("classe.poder.recarga_texto", ("recarga", Poderes.Formatar(Plugin.RecargaPoder.Value))), Claro);
            ficha.Linha(Idioma.T("classe.poder.trocar"),
                Idioma.T("classe.poder.trocar_texto", ("tecla", Poderes.TeclaDaClasse)), Claro);
            // The chosen class adds a line with active, cooldown or ready state, and a disabled
            // entry in place of the choose action.
            if (escolhida) {
                double restante = Poderes.RecargaRestante(player);
                ficha.Linha(Idioma.T("classe.agora"), Poderes.Ativo(poder) ? Idioma.T("classe.poder.ativo")
                    : restante > 0 ? Idioma.T("classe.poder.em_recarga", ("tempo", Poderes.Formatar((float)restante)))
                    : Idioma.T("classe.poder.pronto"), Dourado);
                ficha.Extra = new BotaoDaFicha(Idioma.T("classe.poder.sua_classe"), false, null);
            } else {
                ficha.Extra = new BotaoDaFicha(Idioma.T("janela.escolher_classe", ("arvore", Catalogo.NomeArvore[(int)aba])), true, () => EscolherClasse(poder));
            }
            // The level purchase is enabled when the balance covers the next level and runs
            // without an animation plan.
            ficha.B1 = new BotaoDaFicha(Idioma.T("classe.poder.botao_nivel", ("nivel", nivel + 1), ("custo", Essencia.Formatar(custo))),
                Essencia.Saldo(player) >= custo, () => Comprar(() => Poderes.ComprarNivel(Player.m_localPlayer, poder), null));
            return ficha;
        }

        /// <summary>A ficha da arma espectral na raiz da árvore da classe.</summary>
        private static Ficha FichaDaArmaNaRaiz(Player player)
        {
            // Reached only from the weapon button, which MontarClasse creates only when the tab's
            // power has a weapon.
            ArmaEspectral criada = ArmasEspectrais.DoPoder(Poderes.DaArvore(aba));
            int nivel = ArmasEspectrais.Nivel(player, criada);
            int limite = ArmasEspectrais.LimiteDaPotencia(player);
            long custo = ArmasEspectrais.CustoDoNivel(nivel + 1);
            string biomaAlcancado = ArmasEspectrais.NomeBioma[ArmasEspectrais.BiomaAlcancado(player)];
            // A weapon with elements whose player cannot fire yet shows base strength, a warning
            // and an entry leading to the free element choice.
            bool semElemento = criada.Elementos != null && !EssenciaDoMago.PodeDisparar(player);

            var ficha = new Ficha {
                Sub = Idioma.T("classe.arma.sub", ("tecla", Teclas.Nome(Plugin.TeclaArma))),
                Titulo = ArmasEspectrais.NomePara(criada, player),
                Icone = IconeDaArma(criada), IconeCor = CorIcone[3], Fundo = CorMiolo[3], Borda = CorBorda[3],
                Extra = new BotaoDaFicha(Idioma.T(semElemento
                    ? "classe.arma.escolher_gratis" : "classe.arma.abrir_arvore"), true,
                    () => AbrirArvoreDaArma(criada)),
            };
            float forca = ArmasEspectrais.Forca(criada, player);
            ficha.Linha(Idioma.T("classe.arma.potencia", ("nivel", nivel), ("limite", limite)), semElemento
                ? Idioma.T("classe.arma.dano_sem_elemento", ("forca", Idioma.Num(forca, "0")))
                : ArmasEspectrais.DescricaoDoDano(criada, player), Dourado);
            ficha.Linha(Idioma.T("classe.arma.fraca"),
                Idioma.T("classe.arma.fraca_texto", ("fracao", Idioma.Num(Plugin.FracaoDoBioma.Value * 100f, "0")), ("bioma", biomaAlcancado), ("bonus", Idioma.Num(Plugin.BonusPorNivelArma.Value, "0"))), Claro);
            ficha.Linha(Idioma.T("classe.arma.defesa"), ArmasEspectrais.TextoDaDefesa(criada, player), Claro);
            if (criada.Elementos != null) {
                ElementoDaEssencia gratis = EssenciaDoMago.Gratis(player);
                ElementoDaEssencia escolhido = EssenciaDoMago.Escolhido(player);
                float piso = Plugin.PisoDaEssencia.Value;
                // Without an element the eitr shown is the level 1 cost; otherwise it is the cost
                // of firing the chosen element.
                float eitrUso = semElemento ? EssenciaDoMago.EitrDoNivel(1)
                    : EssenciaDoMago.EitrDoDisparo(player, escolhido);
                ficha.Linha(Idioma.T("classe.arma.essencia"), Idioma.T("classe.arma.essencia_texto", ("eter", Idioma.Num(eitrUso, "0")), ("por_nivel", Idioma.Num(Plugin.EitrPorNivelDaEssencia.Value, "0"))) +
                    (piso > 0f ? " " + Idioma.T("classe.arma.essencia_piso", ("piso", Idioma.Num(piso, "0"))) : "")
                    + (gratis == null ? "" : " " + Idioma.T("classe.arma.essencia_gratis", ("elemento", gratis.Nome), ("tecla", Teclas.Nome(Plugin.TeclaRoda)))), Claro);
                if (semElemento) ficha.Aviso = Idioma.T("classe.arma.aviso_sem_gratis");
            }
            // At the potency limit the entry is disabled; otherwise it is enabled when the balance
            // covers level nivel + 1.
            ficha.B1 = nivel >= limite ? new BotaoDaFicha(Idioma.T("classe.arma.limite", ("limite", limite)), false, null)
                : new BotaoDaFicha(Idioma.T("classe.arma.botao_potencia", ("nivel", nivel + 1), ("custo", Essencia.Formatar(custo))),
                    Essencia.Saldo(player) >= custo, () => Comprar(() => ArmasEspectrais.ComprarNivel(Player.m_localPlayer, criada), null));
            return ficha;
        }
    }
}
