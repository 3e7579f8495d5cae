/*
 * Converts inventory items into essence, either the item currently being dragged or a batch of
 * items marked by clicking. Both paths refuse equipped and quest items when the item is chosen,
 * ask for confirmation in a yes/no popup, check again on confirmation, remove the items, credit
 * Essencia with the value from Valor.DoItem and refresh the window. Batch state lives in the
 * static Marcados set and the EmLote flag. Oferenda shares that state with the two Harmony
 * prefixes, which, while EmLote is true, turn player-grid clicks into mark toggles and block right
 * clicks.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Talentos
{
    /// <summary>Troca itens do inventário por essência: um de cada vez, o que
    /// está sendo arrastado, ou vários marcados em lote.</summary>
    internal static class Oferenda
    {
        /// <summary>
        /// Items marked for the current batch. The set is cleared on entering and leaving batch
        /// mode, and Conferir prunes anything that has left the inventory or been equipped.
        /// </summary>
        private static readonly HashSet<ItemDrop.ItemData> Marcados = new HashSet<ItemDrop.ItemData>();

        /// <summary>
        /// True between EntrarNoLote and SairDoLote. The Harmony prefixes below read it to change
        /// what inventory clicks do.
        /// </summary>
        internal static bool EmLote { get; private set; }

        internal static int Quantos
        {
            get { return Marcados.Count; }
        }

        internal static bool Marcado(ItemDrop.ItemData item)
        {
            return item != null && Marcados.Contains(item);
        }

        /// <summary>Com um item arrastado, pede confirmação para oferecê-lo; sem
        /// nenhum, entra no modo de lote.</summary>
        internal static void AoClicar()
        {
            InventoryGui gui = InventoryGui.instance;
            Player player = Player.m_localPlayer;
            if (gui == null || player == null)
            {
                return;
            }
            // Drag state of the inventory GUI. With no dragged item or no source inventory, the
            // click starts batch marking instead.
            ItemDrop.ItemData item = gui.m_dragItem;
            Inventory origem = gui.m_dragInventory;
            int quantidade = gui.m_dragAmount;
            if (item == null || origem == null)
            {
                EntrarNoLote();
                return;
            }
            if (item.m_equipped)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("oferenda.desequipe"), 0, null);
                return;
            }
            // The value is taken for the dragged amount, not the whole stack, and is fixed here.
            // Confirmar credits this number as passed in.
            long valor = Valor.DoItem(item, quantidade);
            string nome = Localization.instance.Localize(item.m_shared.m_name);
            // Como no lote, um item de missão não é oferecido.
            if (item.m_shared.m_questItem)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("oferenda.nao_pode", ("item", nome)), 0, null);
                return;
            }
            string texto = Idioma.T("oferenda.confirmar_um", ("quantidade", quantidade), ("item", nome),
                ("valor", Essencia.Formatar(valor)));
            UnifiedPopup.Push(new YesNoPopup(Idioma.T("oferenda.titulo"), texto, () =>
            {
                // Yes pops the popup and then carries out the offer. No only pops it, leaving the
                // drag as it was.
                UnifiedPopup.Pop();
                Confirmar(item, origem, quantidade, valor, nome);
            }, UnifiedPopup.Pop, false, false));
        }

        private static void Confirmar(ItemDrop.ItemData item, Inventory origem, int quantidade, long valor,
                                      string nome)
        {
            Player player = Player.m_localPlayer;
            InventoryGui gui = InventoryGui.instance;
            // Checked again because time passes between the click and the confirmation. If the
            // item has left the source inventory or been equipped, nothing happens.
            if (player == null || gui == null || !origem.ContainsItem(item) || item.m_equipped)
            {
                return;
            }
            // Removes exactly the dragged amount. If removal fails, no essence is credited and the
            // drag is kept.
            if (!origem.RemoveItem(item, quantidade))
            {
                return;
            }
            // The drag is cleared only after a successful removal, so the cursor no longer holds
            // the offered item.
            gui.SetupDragItem(null, null, 1);
            Essencia.Adicionar(player, valor);
            player.Message(MessageHud.MessageType.TopLeft,
                Idioma.T("oferenda.feito_um", ("quantidade", quantidade), ("item", nome),
                    ("valor", Essencia.Formatar(valor)), ("saldo", Essencia.Formatar(Essencia.Saldo(player)))),
                0, Icone.Essencia);
            Janela.AtualizarSeAberta();
        }

        internal static void EntrarNoLote()
        {
            InventoryGui gui = InventoryGui.instance;
            // A pending drag is dropped so batch mode starts with nothing on the cursor. Each
            // batch starts with an empty mark set.
            if (gui != null && gui.m_dragItem != null)
            {
                gui.SetupDragItem(null, null, 1);
            }
            Marcados.Clear();
            EmLote = true;
        }

        internal static void SairDoLote()
        {
            Marcados.Clear();
            EmLote = false;
        }

        /// <summary>
        /// Returns true when Esc was used to leave batch mode, telling the caller the key was
        /// consumed. Returns false when not in batch mode.
        /// </summary>
        internal static bool TratarEsc()
        {
            if (!EmLote)
            {
                return false;
            }
            SairDoLote();
            return true;
        }

        internal static void Alternar(ItemDrop.ItemData item)
        {
            Player player = Player.m_localPlayer;
            if (item == null || player == null)
            {
                return;
            }
            string nome = Localization.instance.Localize(item.m_shared.m_name);
            if (item.m_equipped)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("oferenda.equipado", ("item", nome)), 0, null);
                return;
            }
            if (item.m_shared.m_questItem)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("oferenda.nao_pode", ("item", nome)), 0, null);
                return;
            }
            // Toggle: Remove returns false when the item was not marked, and then it is added.
            // Clicking a marked item again unmarks it.
            if (!Marcados.Remove(item))
            {
                Marcados.Add(item);
            }
        }

        /// <summary>Tira da marcação o que saiu do inventário ou foi equipado.</summary>
        internal static void Conferir(Inventory inventario)
        {
            if (Marcados.Count == 0)
            {
                return;
            }
            // Unmarks items that are null, now equipped, or no longer in the given inventory, so
            // counts and totals include only what can still be offered.
            Marcados.RemoveWhere(item => item == null || item.m_equipped || !inventario.ContainsItem(item));
        }

        internal static long Total()
        {
            // Batch mode counts whole stacks: an item with m_stack 20 contributes
            // Valor.DoItem(item, 20).
            return Marcados.Sum(item => Valor.DoItem(item, item.m_stack));
        }

        internal static long ValorDe(ItemDrop.ItemData item)
        {
            return Valor.DoItem(item, item.m_stack);
        }

        internal static void PedirConfirmacao()
        {
            Player player = Player.m_localPlayer;
            if (!EmLote || player == null)
            {
                return;
            }
            // Pruned before counting so the title, list and total describe only items still
            // offerable.
            Conferir(player.GetInventory());
            if (Marcados.Count == 0)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("oferenda.lote.nenhum"), 0, null);
                return;
            }
            int quantos = Marcados.Count;
            string lista = string.Join(", ", Marcados.Select(item =>
            {
                string nome = Localization.instance.Localize(item.m_shared.m_name);
                // Single items show just the name. Stacks show the name and count, so a stack of
                // 20 is listed as the name followed by × 20.
                return item.m_stack <= 1 ? nome : nome + " × " + item.m_stack;
            }));
            long total = Total();
            string titulo = Idioma.Plural("oferenda.lote.titulo", quantos);
            string texto = Idioma.T("oferenda.lote.confirmar", ("lista", lista), ("total", Essencia.Formatar(total)));
            UnifiedPopup.Push(new YesNoPopup(titulo, texto, () =>
            {
                UnifiedPopup.Pop();
                OferecerMarcados();
            }, UnifiedPopup.Pop, false, false));
        }

        private static void OferecerMarcados()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            Inventory inventario = player.GetInventory();
            Conferir(inventario);
            long total = 0L;
            int oferecidos = 0;
            // Iterates over a copy of the set. Each item's value is read before removal and added
            // only when RemoveItem succeeds, so the total and the count match what actually left
            // the inventory.
            foreach (ItemDrop.ItemData item in Marcados.ToList())
            {
                long valor = Valor.DoItem(item, item.m_stack);
                if (inventario.RemoveItem(item))
                {
                    total += valor;
                    oferecidos++;
                }
            }
            // Batch mode ends after any confirmation, even when nothing could be removed. In that
            // case no essence is given and no message is shown.
            SairDoLote();
            if (oferecidos == 0)
            {
                return;
            }
            Essencia.Adicionar(player, total);
            player.Message(MessageHud.MessageType.TopLeft,
                Idioma.Plural("oferenda.lote.feito", oferecidos, ("valor", Essencia.Formatar(total)),
                    ("saldo", Essencia.Formatar(Essencia.Saldo(player)))),
                0, Icone.Essencia);
            Janela.AtualizarSeAberta();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "OnSelectedItem")]
    internal static class MarcarNaOferenda
    {
        /// <summary>
        /// In batch mode every item selection is swallowed, so nothing is picked up. Only
        /// selections in the player's own grid toggle marks; clicks in any other grid do nothing.
        /// </summary>
        private static bool Prefix(InventoryGui __instance, InventoryGrid grid, ItemDrop.ItemData item)
        {
            if (!Oferenda.EmLote)
            {
                return true;
            }
            if (grid == __instance.m_playerGrid)
            {
                Oferenda.Alternar(item);
            }
            return false;
        }
    }

    /// <summary>Botão direito não usa item em modo oferenda.</summary>
    [HarmonyPatch(typeof(InventoryGui), "OnRightClickItem")]
    internal static class SemUsarNaOferenda
    {
        private static bool Prefix()
        {
            // Returning false skips the game's right-click handler while batch mode is on.
            return !Oferenda.EmLote;
        }
    }
}
