/*
 * Turns monster kills into Essência de Valheim for every player who hurt the monster. The balance
 * is a number stored as text in the player's m_customData. A tamed creature's hit marks its owner
 * as an attacker on the target's ZDO. When the creature dies, its owner reads those marks and
 * credits each marked player, directly for the local player and through the routed RPC registered
 * at Game.Start for the others. The receiving client adds the amount, shows a message and
 * refreshes the window.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    // A Essência de Valheim: moeda ganha ao derrotar monstros, calculada pela
    // tabela por estrela multiplicada pela vida base do bicho.

    internal static class Essencia
    {
        private const string ChaveSaldo = "evlalin.talentos.essencia";
        internal const string RpcGanho = "evlalin.talentos.GanhoEssencia";

        private static readonly CultureInfo PtBr = new CultureInfo("pt-BR");

        // O que cai por estrela, sem o multiplicador de vida.
        private static readonly int[] TabelaPadrao = { 2, 5, 20, 50, 100, 200 };

        // O saldo mora nos customData do jogador; sem jogador ou sem valor, zero.
        internal static long Saldo(Player player)
        {
            string bruto;
            // The text is parsed with the invariant culture, so a stored value that is missing or
            // unreadable counts as 0 instead of throwing.
            if (player != null && player.m_customData.TryGetValue(ChaveSaldo, out bruto) && long.TryParse(bruto, NumberStyles.Integer, CultureInfo.InvariantCulture, out long saldo))
            {
                return saldo;
            }
            return 0L;
        }

        internal static void Adicionar(Player player, long quantia)
        {
            // Zero and negative amounts are ignored, so this method can only raise the balance.
            if (player == null || quantia <= 0L) { return; }
            player.m_customData[ChaveSaldo] = (Saldo(player) + quantia).ToString(CultureInfo.InvariantCulture);
        }

        internal static bool Gastar(Player player, long quantia)
        {
            long atual = Saldo(player);
            // Negative amounts and amounts above the balance fail without changing anything; an
            // amount of zero succeeds and writes back the same value.
            if (player == null || quantia < 0L || atual < quantia) { return false; }
            player.m_customData[ChaveSaldo] = (atual - quantia).ToString(CultureInfo.InvariantCulture);
            return true;
        }

        internal static string Formatar(long valor)
        {
            // Grouped in the pt-BR style with no decimals, so 1234567 is shown as "1.234.567".
            return valor.ToString("N0", PtBr);
        }

        // A tabela configurável: se algum valor for inválido, usa o padrão e avisa no log.
        private static int[] TabelaPorEstrela()
        {
            // The setting is parsed again on every call, so config changes apply at the next kill.
            // One bad entry discards the whole list rather than only that entry.
            string[] partes = Plugin.ValoresPorEstrela.Value.Split(',');
            var tabela = new int[partes.Length];
            for (int i = 0; i < partes.Length; i++)
            {
                if (!int.TryParse(partes[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out tabela[i]))
                {
                    Plugin.Log.LogWarning("Valor por estrelas inválido: '" + Plugin.ValoresPorEstrela.Value + "'. Usando o padrão.");
                    return TabelaPadrao;
                }
            }
            if (tabela.Length == 0) { return TabelaPadrao; }
            return tabela;
        }

        internal static int Calcular(Character bicho)
        {
            int[] tabela = TabelaPorEstrela();
            // Level 1 means no stars and uses index 0; stars beyond the table length reuse its
            // last entry.
            int estrela = Mathf.Clamp(bicho.GetLevel() - 1, 0, tabela.Length - 1);
            // Example with the default table: a level 3 creature (two stars) gets 20; with
            // m_health 200 and a divisor of 100 that is 20 * 200 / 100 = 40.
            float massa = tabela[estrela] * bicho.m_health / Plugin.DivisorVidaBase.Value;
            // Rounded, and never below 1, so every counted kill pays something.
            return Mathf.Max(1, Mathf.RoundToInt(massa));
        }

        internal static void RPC_Ganho(long remetente, int quantia, string nomeBicho)
        {
            // Runs on the client that receives the reward and always credits its own local player;
            // remetente is not used.
            Player player = Player.m_localPlayer;
            if (player == null) { return; }
            Adicionar(player, quantia);
            string msg = "+" + Formatar(quantia) + " Essência de Valheim (" + Formatar(Saldo(player)) + ")";
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, msg, 0, Icone.Essencia, false, true);
            Janela.AtualizarSeAberta();
            Plugin.Log.LogDebug(string.Format("Essência +{0} por {1}", quantia, nomeBicho));
        }
    }

    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    internal static class RegistrarRpcEssencia
    {
        private static void Postfix()
        {
            // Registered after Game.Start so the handler is in place before any kill can send this
            // RPC.
            ZRoutedRpc.instance.Register<int, string>(Essencia.RpcGanho, Essencia.RPC_Ganho);
        }
    }

    // O golpe de um bicho domado marca o dono dele (ZDOVars.s_follow) como
    // atacante no ZDO do alvo, para que receba a recompensa do abate.
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    internal static class CreditoDeInvocacao
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            // só o dono do alvo grava a marca
            ZNetView view = __instance.m_nview;
            // Only the owner of the hit creature writes the mark, so the ZDO has one writer.
            // Players are never marked as targets.
            if (view == null || !view.IsValid() || !view.IsOwner() || __instance.IsPlayer()) { return; }
            Character attacker = hit.GetAttacker();
            if (attacker == null || attacker.IsPlayer() || !attacker.IsTamed()) { return; }
            if (attacker.m_nview == null || !attacker.m_nview.IsValid()) { return; }
            // The owner is stored as a name, which matches the m_name lookup that the kill reward
            // uses.
            string dono = attacker.m_nview.GetZDO().GetString(ZDOVars.s_follow, "");
            if (string.IsNullOrEmpty(dono)) { return; }
            ZDO zdo = view.GetZDO();
            string chave = ZDOVars.s_attackers + dono;
            // The attacker count grows only the first time a given owner is marked, so repeated
            // hits by the same pet are counted once.
            if (!zdo.GetBool(chave))
            {
                zdo.Set(chave, true);
                zdo.Set(ZDOVars.s_attackers, zdo.GetInt(ZDOVars.s_attackers, 0) + 1);
            }
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
    internal static class RecompensaPorAbate
    {
        private static void Prefix(Character __instance)
        {
            ZNetView view = __instance.m_nview;
            // Only the owner of the dying creature hands out rewards, so each kill pays once
            // across the session. Tamed creatures and players pay nothing.
            if (__instance is Player || view == null || !view.IsValid() || !view.IsOwner() || __instance.IsTamed()) { return; }
            ZDO zdo = view.GetZDO();
            // Bosses never pay essence. A boss not found by Chefes.PorNomeInterno gives no reward
            // at all.
            if (__instance.IsBoss())
            {
                Chefe chefe = Chefes.PorNomeInterno(__instance.m_name);
                if (chefe != null)
                {
                    ParaQuemCausouDano(zdo, () => Chefes.RPC_Derrotado(0L, chefe.Id), uid => ZRoutedRpc.instance.InvokeRoutedRPC(uid, "evlalin.talentos.ChefeDerrotado", chefe.Id));
                }
                return;
            }
            // The amount is computed once on the owner, and every marked player gets that same
            // full amount; it is not split among them.
            int quantia = Essencia.Calcular(__instance);
            string nome = __instance.m_name;
            ParaQuemCausouDano(zdo, () => Essencia.RPC_Ganho(0L, quantia, nome), uid => ZRoutedRpc.instance.InvokeRoutedRPC(uid, Essencia.RpcGanho, quantia, nome));
        }

        // A marca de dano mora no ZDO do alvo, uma por jogador.
        private static void ParaQuemCausouDano(ZDO zdo, Action local, Action<long> remoto)
        {
            foreach (ZNet.PlayerInfo info in ZNet.instance.GetPlayerList())
            {
                if (zdo.GetBool(ZDOVars.s_attackers + info.m_name))
                {
                    // The local player's reward is applied by a direct call; every other marked
                    // player gets the routed RPC sent to their user id.
                    if (info.m_characterID == ZNet.instance.LocalPlayerCharacterID && Player.m_localPlayer != null)
                    {
                        local();
                    }
                    else
                    {
                        remoto(info.m_characterID.UserID);
                    }
                }
            }
        }
    }

    // Um elemento da Essência de Valheim, com seu prefab e ícone gerados.

    internal sealed class ElementoDaEssencia
    {
        internal string Id;
        internal string Nome;
        internal Color Cor;
        internal string Fonte;
        internal bool Pintar;
        internal bool Basico;
        internal Func<float, HitData.DamageTypes> Dano;
        internal GameObject PrefabCriado;
        internal Sprite Icone;
        /// <summary>
        /// Derived from Id, so Id "fogo" gives the prefab name "evlalin_Essencia_fogo" and the key
        /// "evlalin.talentos.elemento.fogo".
        /// </summary>
        internal string Prefab { get { return "evlalin_Essencia_" + Id; } }
        internal string Chave { get { return "evlalin.talentos.elemento." + Id; } }
    }
}
