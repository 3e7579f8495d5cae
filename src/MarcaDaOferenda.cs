using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    // Marca das ofertas sobre o slot de um item do inventário: fundo dourado, borda e valor no canto
    // quando o item está marcado; o item equipado ganha um véu.
    internal sealed class MarcaDaOferenda : MonoBehaviour
    {
        private int estado = -1; // -1 escondido, 0 vazio, 1 equipado, 2 marcado, 3 normal
        private Image fundo, borda, veu;
        private RectTransform selo;
        private Text valor;
        private ItemDrop.ItemData mostrado; // o item mostrado por último

        private void Montar()
        {
            // fundo doubles as the built flag: every part is created in this one call, so a single
            // check covers them all and repeated calls build nothing twice.
            if (fundo != null) return;
            RectTransform cela = (RectTransform)transform;
            fundo = Kit.Pintar(Kit.Cheio("evlalin_fundo", cela), Desenho.Arredondado(3), Color.clear);
            // Atrás do ícone: o fundo não pode cobri-lo.
            InventoryElement elemento = GetComponent<InventoryElement>();
            Transform icone = elemento != null && elemento.m_icon != null ? elemento.m_icon.transform : null;
            while (icone != null && icone.parent != cela) icone = icone.parent;
            // Taking the icon's index pushes the icon one place up, so the background draws under
            // it; with no icon found it goes first.
            fundo.transform.SetSiblingIndex(icone != null ? icone.GetSiblingIndex() : 0);
            veu = Kit.Pintar(Kit.Cheio("evlalin_veu", cela), Desenho.Arredondado(3), new Color(0.05f, 0.07f, 0.1f, 0.55f));
            borda = Kit.Pintar(Kit.Cheio("evlalin_borda", cela, 0), Desenho.Moldura(3, 3), Desenho.Cor("#f2c14e"));
            selo = Kit.Retangulo("evlalin_valor", cela, 0, 0, 60, 18);
            selo.anchorMin = new Vector2(1f, 1f); selo.anchorMax = new Vector2(1f, 1f);
            selo.pivot = new Vector2(1f, 0.5f); selo.anchoredPosition = new Vector2(6f, 0);
            Kit.Caixa(selo, Desenho.Cor("#3a2c0e"), Desenho.Cor("#f2c14e"), 9, 1);
            valor = Kit.Texto(selo, "", 0, 0, 60, 18, 11, Desenho.Cor("#ffe39a"));
        }

        internal void Mostrar(ItemDrop.ItemData item)
        {
            Montar();
            bool marcado = Oferenda.Marcado(item);
            int estado = item == null ? 0 : item.m_equipped ? 1 : marcado ? 2 : 3;
            // Sem mudança, nada se redesenha; o item é conferido junto do estado porque a mesma
            // célula pode passar a mostrar outro item, e o valor porque o preço muda com a configuração.
            string texto = marcado ? "+" + Essencia.Formatar(Oferenda.ValorDe(item)) : "";
            if (estado == this.estado && item == mostrado && valor.text == texto) return;
            this.estado = estado; mostrado = item;
            fundo.enabled = true;
            fundo.color = marcado ? new Color(0.23f, 0.17f, 0.055f, 0.9f) : new Color(0.08f, 0.27f, 0.26f, 0.55f);
            // Each SetAsLastSibling lifts its part to the top, so the final order is veil, then
            // border, then the value badge.
            veu.enabled = item != null && item.m_equipped; veu.transform.SetAsLastSibling();
            borda.enabled = marcado; borda.transform.SetAsLastSibling();
            selo.gameObject.SetActive(marcado);
            valor.text = texto;
            if (marcado)
            {
                // The badge grows with the text plus 12 of padding: a preferredWidth of 30.4 gives
                // 31 + 12 = 43.
                float largura = Mathf.Ceil(valor.preferredWidth) + 12f;
                selo.sizeDelta = new Vector2(largura, 18f);
                valor.rectTransform.sizeDelta = new Vector2(largura, 18f);
                selo.SetAsLastSibling();              // acima do ícone, para o valor aparecer por cima dele
            }
        }

        internal void Esconder()
        {
            // Does nothing if Montar never ran or the mark is already hidden.
            if (fundo == null || estado == -1) return;
            estado = -1; mostrado = null;
            fundo.enabled = false; veu.enabled = false; borda.enabled = false; selo.gameObject.SetActive(false);
        }
    }
}
