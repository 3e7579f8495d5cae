using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    // Atualiza a janela a cada frame.
    internal sealed class ComportamentoDaJanela : MonoBehaviour
    {
        private void Update() => Janela.Atualizar();
    }

    // Com a janela aberta, o inventário não abre com E nem com Usar, e o Esc fecha a janela
    // (ou a Oferenda) antes do inventário.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    internal static class EscNaJanela
    {
        private static bool Prefix()
        {
            // While a popup is shown, the inventory handles its input as usual.
            if (UnifiedPopup.IsVisible()) return true;

            if (Janela.Aberta && (Input.GetKeyDown(KeyCode.E) || ZInput.GetButtonDown("Use"))) return false;

            if (!ZInput.GetKeyDown(KeyCode.Escape, true)) return true;
            // Returning false skips the inventory's own Update this frame. The same Esc therefore
            // never also closes the inventory.
            if (Janela.TratarEsc()) return false;
            return !Oferenda.TratarEsc();
        }
    }
}
