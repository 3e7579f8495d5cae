using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    // Coloca dois botões sobre o inventário, ao lado do painel do personagem:
    // o primeiro abre e fecha a Árvore de Talentos, o segundo abre a oferenda.
    // Enquanto o painel do personagem não existir, a criação tenta de novo na
    // próxima vez que o inventário for aberto.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    internal static class BotaoInventario
    {
        /// <summary>
        /// Side of each square button; the offering button sits this far plus a 26-unit gap below
        /// the tree button, leaving room for its caption.
        /// </summary>
        const float Tamanho = 56f;

        /// <summary>
        /// Only the tree button is kept; once it exists, later openings of the inventory create
        /// nothing, so the offering button is made at most once too.
        /// </summary>
        static GameObject botaoArvore;

        private static void Postfix(InventoryGui __instance)
        {
            // If the character panel is missing, nothing is created and the next Show call tries
            // again.
            if (botaoArvore != null || __instance.m_player == null)
            {
                return;
            }

            float x = Plugin.BotaoX.Value;
            float y = Plugin.BotaoY.Value;
            botaoArvore = Criar(__instance.m_player, "TalentosEvlalin_Botao", Icone.Arvore, x, y,
                Janela.Alternar);
            // With the default side of 56, a tree button at y = 10 puts the offering button at y =
            // 92.
            GameObject oferenda = Criar(__instance.m_player, "TalentosEvlalin_Oferenda", Icone.Essencia,
                x, y + Tamanho + 26f, Oferenda.AoClicar);
            // Um rótulo abaixo do ícone, para deixar claro o que o botão abre.
            Legenda(oferenda.transform, "Oferenda");
        }

        private static GameObject Criar(RectTransform painelJogador, string nome,
            Sprite sprite, float x, float y, UnityEngine.Events.UnityAction acao)
        {
            var go = new GameObject(nome, typeof(RectTransform), typeof(Image), typeof(Button));
            var rect = (RectTransform)go.transform;
            // Passing false keeps the local layout values instead of preserving the world position
            // under the new parent.
            rect.SetParent(painelJogador, false);
            // Ancora no canto superior direito do painel do personagem.
            rect.anchorMin = new Vector2(1f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            // The pivot at the top-left corner makes x grow rightwards from the panel's right
            // edge, so the button sits beside the panel rather than over it.
            rect.pivot = new Vector2(0f, 1f);
            // Y é positivo para baixo do topo.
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
