using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    // Recompensas dos chefes: registro de chefes derrotados no save do player e seus efeitos passivos.
    internal sealed class Chefe
    {
        internal string Id, Chave;
        // Um chefe pode ter várias fases com nomes diferentes, e todas contam como a mesma vitória.
        internal string[] NomesInternos;
        // Textos sempre no idioma do momento (ver Idioma.cs).
        internal string Nome => Idioma.T("chefe." + Id);
        internal string Atributo => Idioma.T("chefes." + Id + ".atributo");

        internal Chefe(string id, params string[] nomesInternos)
        {
            Id = id;
            NomesInternos = nomesInternos;
            // Only the key's presence marks a defeat; its value is never read.
            Chave = "evlalin.talentos.chefe." + id;
        }
    }

    internal static class Chefes
    {
        internal const string RpcDerrotado = "evlalin.talentos.ChefeDerrotado";
        /// <summary>
        /// Seconds of Time.time: 1200 is 20 minutes.
        /// </summary>
        private const float IntervaloEntreFases = 1200f;

        internal static Chefe ComId(string id) =>
            id != null && PorId.TryGetValue(id, out Chefe chefe) ? chefe : null;

        internal static Chefe PorNomeInterno(string nome) =>
            Todos.FirstOrDefault(c => c.NomesInternos.Contains(nome));

        internal static bool Derrotado(Player player, Chefe chefe) =>
            player != null && player.m_customData.ContainsKey(chefe.Chave);

        // Atalho para os efeitos passivos: o jogador atual derrotou este chefe?
        internal static bool D(string id) => Derrotado(Player.m_localPlayer, PorId[id]);

        // A cadeia de Essência paga ao matar o chefe: básico + soma × posição na lista.
        internal static int Total(Chefe chefe) =>
            Plugin.EssenciaPrimeiroChefe.Value + Plugin.SomaPorChefe.Value * Todos.IndexOf(chefe);

        // Parte guardada no troféu (porcentagem configurada); o resto é pago no abate.
        internal static float Trofeu(Chefe chefe) => Total(chefe) * Plugin.ParteDoTrofeu.Value / 100f;
        /// <summary>
        /// Example: first chief 100, add 50 per chief; the third chief (index 2) totals 200. With a
        /// 25% trophy share, 50 goes to the trophy and 150 to the kill.
        /// </summary>
        internal static int Abate(Chefe chefe) => Mathf.RoundToInt(Total(chefe) - Trofeu(chefe));

        // Roda em todo cliente: paga o abate e registra a vitória no personagem local.
        internal static void RPC_Derrotado(long remetente, string id)
        {
            Player player = Player.m_localPlayer;
            // Ids unknown on this client are ignored.
            if (player == null || !PorId.TryGetValue(id, out Chefe chefe)) return;
            // Payment comes before the defeat check, so a repeat kill still pays; only the record
            // and the message happen once.
            PagarAbate(chefe);
            if (Derrotado(player, chefe)) return;
            player.m_customData[chefe.Chave] = "1";
            player.Message(MessageHud.MessageType.Center, Idioma.T("chefes.derrotado", ("chefe", chefe.Nome), ("atributo", chefe.Atributo)));
            Janela.AtualizarSeAberta(); // cartão com efeitos novos — só se o Catálogo estiver na frente
        }

        // Chefe de várias fases paga uma vez só: outra fase morrendo dentro do intervalo não paga de novo.
        private static readonly Dictionary<string, float> UltimoPagamento = new();
        private static void PagarAbate(Chefe chefe)
        {
            // Single-phase chiefs always pay. The last-payment times live only in memory on each
            // client and restart with the game.
            if (chefe.NomesInternos.Length > 1 && UltimoPagamento.TryGetValue(chefe.Id, out float ultimo)
                && Time.time - ultimo < IntervaloEntreFases) return; // a mesma fase morrendo de novo
            UltimoPagamento[chefe.Id] = Time.time;
            int abate = Chefes.Abate(chefe);
            // A trophy share of 100% leaves nothing for the kill, so no essence is paid.
            if (abate > 0) Essencia.RPC_Ganho(0, abate, chefe.Nome);
        }

        /// <summary>
        /// The position in this list sets the essence from Total, so reordering changes every
        /// chief's payout.
        /// </summary>
        internal static readonly List<Chefe> Todos = new()
        {
            new Chefe("eikthyr", "$enemy_eikthyr"),
            new Chefe("anciao", "$enemy_gdking"),
            new Chefe("massa_ossea", "$enemy_bonemass"),
            new Chefe("moder", "$enemy_dragon"),
            new Chefe("yagluth", "$enemy_goblinking"),
            new Chefe("rainha", "$enemy_seekerqueen"),
            new Chefe("fader", "$enemy_fader"),
            new Chefe("kall", "$enemy_frozenking", "$enemy_frozenking_p3"),
        };

        private static readonly Dictionary<string, Chefe> PorId = Todos.ToDictionary(c => c.Id);

    }

    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    internal static class RegistrarRpcChefes
    {
        /// <summary>
        /// Registered again on each Game.Start.
        /// </summary>
        private static void Postfix() =>
            ZRoutedRpc.instance.Register<string>(Chefes.RpcDerrotado, Chefes.RPC_Derrotado);
    }

    // Resistências dadas pelos chefes derrotados ao dano recebido pelo jogador local.
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    internal static class ResistenciasDosChefes
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            // Only damage taken by the local player is reduced.
            if (hit == null || !Efeitos.EhLocal(__instance)) return;
            // 0.875 takes 12.5% off each element; Kall takes 5% off the three physical types.
            if (Chefes.D("massa_ossea")) hit.m_damage.m_poison *= 0.875f;
            if (Chefes.D("moder")) hit.m_damage.m_frost *= 0.875f;
            if (Chefes.D("yagluth")) hit.m_damage.m_fire *= 0.875f;
            if (Chefes.D("kall"))
            {
                hit.m_damage.m_blunt *= 0.95f;
                hit.m_damage.m_slash *= 0.95f;
                hit.m_damage.m_pierce *= 0.95f;
            }
        }
    }

    // Eikthyr derrotado: o pulo gasta menos vigor.
    [HarmonyPatch(typeof(SEMan), "ModifyJumpStaminaUsage")]
    internal static class PuloDeEikthyr
    {
        private static void Postfix(SEMan __instance, ref float staminaUse)
        {
            // 5% less stamina per jump.
            if (Efeitos.EhLocal(__instance.m_character) && Chefes.D("eikthyr")) staminaUse *= 0.95f;
        }
    }
}
