using HarmonyLib;
using UnityEngine.UI;

namespace Talentos
{
    // Barra do inventário: montada quando o inventário abre e atualizada enquanto ele está visível;
    // ao fechar, a janela fecha junto e a seleção de ofertas é desfeita.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    internal static class CriarBarraDoInventario
    {
        /// <summary>
        /// Runs on every Show, so Criar is called again each time the same InventoryGui opens.
        /// </summary>
        private static void Postfix(InventoryGui __instance) => BarraDoInventario.Criar(__instance);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    internal static class AtualizarBarraDoInventario
    {
        private static void Postfix(InventoryGui __instance)
        {
            // Update runs every frame, shown or not; the bar refreshes only while the inventory is
            // visible.
            if (InventoryGui.IsVisible()) BarraDoInventario.Atualizar(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    internal static class FecharComInventario
    {
        private static void Postfix()
        {
            Janela.Fechar();
            Oferenda.SairDoLote(); // a seleção de ofertas não sobrevive a sair do inventário
        }
    }
}
