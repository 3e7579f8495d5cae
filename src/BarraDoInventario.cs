using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    // Coloca dois botões embaixo do inventário, abaixo do painel do personagem:
    // o primeiro abre e fecha a Árvore de Talentos, o segundo abre a oferenda.
    // Em lote, a barra mostra quantos itens estão marcados e quanto valem, e os
    // slots do inventário levam as marcas.
    // Enquanto o painel do personagem não existir, a criação tenta de novo na
    // próxima vez que o inventário for aberto.
    internal static class BarraDoInventario
    {
        /// <summary>
        /// Side of each square button; the offering button sits this far plus Vao to the right
        /// of the tree button, and the batch panel as far again.
        /// </summary>
        const float Tamanho = 56f;
        const float Vao = 10f;

        /// <summary>
        /// Only the tree button is checked; once it exists, later openings of the inventory create
        /// nothing, so the offering button is made at most once too.
        /// </summary>
        static GameObject botaoArvore;
        static GameObject botaoOferenda;

        // Painel do lote (contagem, total e o botão de oferecer): só aparece em modo de lote.
        static RectTransform lote;
        static Text contagem;

        internal static void Criar(InventoryGui gui)
        {
            // If the character panel is missing, nothing is created and the next Show call tries
            // again.
            if (botaoArvore != null || gui.m_player == null)
            {
                return;
            }
            // Com outro idioma a barra se desmonta e o próximo quadro a monta com os textos novos.
            Idioma.Mudou -= Desmontar;
            Idioma.Mudou += Desmontar;

            float x = Plugin.BarraX.Value;
            float y = Plugin.BarraY.Value + 8f; // 8 de folga abaixo do painel
            botaoArvore = Criar(gui.m_player, "TalentosEvlalin_Botao", Icone.Arvore, x, y,
                Janela.Alternar);
            // With the default side of 56, a tree button at x = 0 puts the offering button at x =
            // 66 and the batch panel at x = 132.
            botaoOferenda = Criar(gui.m_player, "TalentosEvlalin_Oferenda", Icone.Essencia,
                x + Tamanho + Vao, y, Oferenda.AoClicar);
            // Um rótulo abaixo do ícone, para deixar claro o que o botão abre.
            Legenda(botaoOferenda.transform, Idioma.T("oferenda.botao"));

            // Retangulo ancora no topo; o painel passa para o mesmo canto de baixo dos botões.
            lote = Kit.Retangulo("TalentosEvlalin_Lote", gui.m_player, x + 2f * (Tamanho + Vao), y, 300f, Tamanho);
            lote.anchorMin = Vector2.zero;
            lote.anchorMax = Vector2.zero;
            Kit.Caixa(lote, new Color(0f, 0f, 0f, 0.55f), Desenho.Cor("#f2c14e"), 6, 1);
            contagem = Kit.Encolher(Kit.Texto(lote, "", 10f, 4f, 196f, Tamanho - 8f, 13,
                new Color(1f, 0.631f, 0.235f, 1f), false, TextAnchor.MiddleLeft), 10);
            Kit.Botao(lote, Idioma.T("oferenda.lote.oferecer"), 212f, 12f, 80f, 32f, Oferenda.PedirConfirmacao);
            lote.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs every frame while the inventory is visible. In batch mode the player's slots carry
        /// the marks and the panel shows the count and total; outside it the marks are hidden.
        /// </summary>
        internal static void Atualizar(InventoryGui gui)
        {
            Player player = Player.m_localPlayer;
            if (lote == null) Criar(gui);
            // Until Criar has built the bar there is nothing to refresh.
            if (lote == null || player == null)
            {
                return;
            }
            bool emLote = Oferenda.EmLote;
            lote.gameObject.SetActive(emLote);
            Inventory inventario = player.GetInventory();
            if (emLote)
            {
                // O que saiu do inventário ou foi equipado deixa a conta antes de ela ser mostrada.
                Oferenda.Conferir(inventario);
                contagem.text = Idioma.T("oferenda.lote.barra", ("quantos", Oferenda.Quantos),
                    ("total", Essencia.Formatar(Oferenda.Total())));
            }
            foreach (InventoryGrid.Element elemento in gui.m_playerGrid.m_elements)
            {
                MarcaDaOferenda marca = elemento.m_go.GetComponent<MarcaDaOferenda>();
                if (!emLote)
                {
                    // Fora do lote, só se escondem as marcas que já existem.
                    if (marca != null) marca.Esconder();
                    continue;
                }
                // The mark is added to a slot the first time batch mode shows it.
                if (marca == null) marca = elemento.m_go.AddComponent<MarcaDaOferenda>();
                marca.Mostrar(inventario.GetItemAt(elemento.m_pos.x, elemento.m_pos.y));
            }
        }

        private static void Desmontar()
        {
            if (botaoArvore == null) return;
            Object.Destroy(botaoArvore);
            Object.Destroy(botaoOferenda);
            Object.Destroy(lote.gameObject);
            botaoArvore = null;
            lote = null;
        }

        private static GameObject Criar(RectTransform painelJogador, string nome,
            Sprite sprite, float x, float y, UnityEngine.Events.UnityAction acao)
        {
            var go = new GameObject(nome, typeof(RectTransform), typeof(Image), typeof(Button));
            var rect = (RectTransform)go.transform;
            // Passing false keeps the local layout values instead of preserving the world position
            // under the new parent.
            rect.SetParent(painelJogador, false);
            // Ancora no canto inferior esquerdo do painel do personagem.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            // The pivot at the top-left corner makes y grow downwards from the panel's bottom
            // edge, so the button sits below the panel rather than over it.
            rect.pivot = new Vector2(0f, 1f);
            // Y é positivo para baixo da borda de baixo.
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(Tamanho, Tamanho);

            Image fundo = go.GetComponent<Image>();
            fundo.color = new Color(0f, 0f, 0f, 0.55f);

            var iconeObjeto = new GameObject("Icone", typeof(RectTransform), typeof(Image));
            var iconeRect = (RectTransform)iconeObjeto.transform;
            iconeRect.SetParent(rect, false);
            iconeRect.anchorMin = Vector2.zero;
            iconeRect.anchorMax = Vector2.one;
            iconeRect.offsetMin = new Vector2(4f, 4f);
            // A 4-unit inset on every side leaves the dark background visible as a frame around
            // the icon.
            iconeRect.offsetMax = new Vector2(-4f, -4f);
            Image icone = iconeObjeto.GetComponent<Image>();
            icone.sprite = sprite;
            icone.preserveAspect = true;
            // The icon does not take raycasts, so clicks reach the button's background image.
            icone.raycastTarget = false;

            Button botao = go.GetComponent<Button>();
            // The background, not the icon, is tinted on hover and press.
            botao.targetGraphic = fundo;
            ColorBlock cores = botao.colors;
            cores.highlightedColor = new Color(1f, 0.85f, 0.55f, 1f);
            cores.pressedColor = new Color(1f, 0.631f, 0.235f, 1f);
            botao.colors = cores;
            botao.onClick.AddListener(acao);
            return go;
        }

        private static void Legenda(Transform botao, string texto)
        {
            var objeto = new GameObject("Legenda", typeof(RectTransform), typeof(Text), typeof(Outline));
            var rect = (RectTransform)objeto.transform;
            rect.SetParent(botao, false);
            rect.anchorMin = new Vector2(0.5f, 0f);
            rect.anchorMax = new Vector2(0.5f, 0f);
            // The caption hangs from its top edge at the button's bottom centre, 2 units below it.
            rect.pivot = new Vector2(0.5f, 1f);
            rect.anchoredPosition = new Vector2(0f, -2f);
            rect.sizeDelta = new Vector2(100f, 22f);
            Text label = objeto.GetComponent<Text>();
            label.font = GUIManager.Instance.AveriaSerifBold;
            label.fontSize = 15;
            label.alignment = TextAnchor.UpperCenter;
            label.color = new Color(1f, 0.631f, 0.235f, 1f);
            label.text = texto;
            label.raycastTarget = false;
            objeto.GetComponent<Outline>().effectColor = new Color(0f, 0f, 0f, 0.85f);
        }
    }
}
