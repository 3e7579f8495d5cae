using HarmonyLib;
using System.Globalization;
using UnityEngine;

namespace Talentos;

// A Essência, moeda dos talentos.
//
// O jogador ganha essência matando bichos, na proporção da vida e do nível
// deles. Cada abate é pago por RPC, porque quem roda `Character.OnDeath` é o
// dono do bicho. O saldo fica no customData do jogador, que o jogo já salva
// sozinho.
internal static class Essencia
{
    private const string ChaveSaldo = "evlalin.talentos.essencia";
    internal const string RpcGanho = "evlalin.talentos.GanhoEssencia";

    /// <summary>
    /// A missing or unreadable value counts as 0.
    /// </summary>
    internal static long Saldo(Player player)
        => player != null && player.m_customData.TryGetValue(ChaveSaldo, out string s) && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : 0;

    internal static void Adicionar(Player player, long quantia)
    {
        // Zero and negative amounts are ignored.
        if (player == null || quantia <= 0L) return;
        player.m_customData[ChaveSaldo] = (Saldo(player) + quantia).ToString(CultureInfo.InvariantCulture);
    }

    // Falso se o jogador não tem o suficiente; a troca é recusada antes de mexer em qualquer reserva.
    internal static bool Gastar(Player player, long quantia)
    {
        // With a null player the balance reads 0, so any request is refused. Spending 0 succeeds
        // without changing anything.
        long s = Saldo(player);
        if (player == null || quantia < 0L || s < quantia) return false;
        player.m_customData[ChaveSaldo] = (s - quantia).ToString(CultureInfo.InvariantCulture);
        return true;
    }

    internal static string Formatar(long valor) => Idioma.Inteiro(valor);

    // Valor por nível, lido da configuração como lista separada por vírgulas.
    private static readonly int[] TabelaPadrao = [2, 5, 20, 50, 100, 200];
    internal static int[] TabelaPorEstrela()
    {
        // A single invalid entry discards the whole list and uses the default.
        string[] partes = Plugin.ValoresPorEstrela.Value.Split(',');
        int[] tabela = new int[partes.Length];
        for (int i = 0; i < partes.Length; i++)
            if (!int.TryParse(partes[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out tabela[i]))
            {
                Plugin.Log.LogWarning($"Valor por estrelas inválido: '{Plugin.ValoresPorEstrela.Value}'. Usando o padrão.");
                return TabelaPadrao;
            }
        return tabela.Length == 0 ? TabelaPadrao : tabela;
    }

    // Fórmula: o nível do bicho escolhe o valor da tabela, proporcional à
    // vida máxima:
    //   valor = tabela[nível - 1] * vida / Plugin.DivisorVidaBase.
    internal static int Calcular(Character bicho)
    {
        int[] tabela = TabelaPorEstrela();
        // Level 1 uses the first entry. Levels beyond the table use the last entry.
        int i = Mathf.Clamp(bicho.GetLevel() - 1, 0, tabela.Length - 1);
        // With the default table, a level-2 creature with 200 health and a divisor of 100 gives 5
        // × 200 / 100 = 10. The result is never below 1.
        float v = tabela[i] * bicho.m_health / Plugin.DivisorVidaBase.Value;
        return Mathf.Max(1, Mathf.RoundToInt(v));
    }

    // Recebido pelo jogador que ganha a essência.
    internal static void RPC_Ganho(long remetente, int quantia, string nomeBicho)
    {
        // A peer without a player in the world drops the reward.
        var player = Player.m_localPlayer;
        if (player == null) return;
        Adicionar(player, quantia);
        string msg = Idioma.T("essencia.ganho", ("quantia", Formatar(quantia)), ("saldo", Formatar(Saldo(player))));
        MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, msg, 0, Icone.Essencia, false, true);
        Janela.AtualizarSeAberta();
        Plugin.Log.LogDebug($"Essência +{quantia} por {nomeBicho}");
    }
}

// Registra o RPC quando o jogo sobe a rede.
[HarmonyPatch(typeof(Game), nameof(Game.Start))]
internal static class RegistrarRpcEssencia
{
    /// <summary>
    /// The handler has to be registered on every peer before any kill is paid by RPC.
    /// </summary>
    private static void Postfix()
        => ZRoutedRpc.instance.Register<int, string>(Essencia.RpcGanho, Essencia.RPC_Ganho);
}

// O dano de um bicho domado conta como dano do jogador que ele segue, para
// que o abate seja creditado a esse jogador.
[HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
internal static class CreditoDeInvocacao
{
    /// <summary>
    /// Only the target's owner writes its ZDO, so the credit is recorded there.
    /// </summary>
    private static void Prefix(Character __instance, HitData hit)
    {
        var nview = __instance.m_nview;
        if (nview == null || !nview.IsValid() || !nview.IsOwner() || __instance.IsPlayer()) return;
        var bicho = hit.GetAttacker();
        if (bicho == null || bicho.IsPlayer() || !bicho.IsTamed()) return;
        // The follow value is stored under s_attackers + that name. The payment code looks up the
        // same key with the player's name.
        string nomeDoDono = bicho.m_nview != null && bicho.m_nview.IsValid()
            ? bicho.m_nview.GetZDO().GetString(ZDOVars.s_follow, "")
            : "";
        if (string.IsNullOrEmpty(nomeDoDono)) return;

        var alvo = nview.GetZDO();
        RegistrarVoto(alvo, nomeDoDono);
    }

    private static void RegistrarVoto(ZDO zdo, string nome)
    {
        string chave = ZDOVars.s_attackers.ToString() + nome;
        // The count goes up only the first time, so it matches the number of distinct names.
        if (!zdo.GetBool(chave))
        {
            zdo.Set(chave, true);
            zdo.Set(ZDOVars.s_attackers, zdo.GetInt(ZDOVars.s_attackers) + 1, false);
        }
    }
}

// Ganho por matar. Roda no dono do bicho; cada jogador que o feriu recebe,
// localmente ou por RPC.
[HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
internal static class RecompensaPorAbate
{
    private static void Prefix(Character __instance)
    {
        var nview = __instance.m_nview;
        // Tamed creatures pay nothing. Only the owner pays, so each kill is paid once.
        if (__instance is Player || nview == null || !nview.IsValid() || !nview.IsOwner() || __instance.IsTamed()) return;
        var zdo = nview.GetZDO();

        if (__instance.IsBoss())
        {
            // Um chefe não dá essência: avisa a quem lutou contra ele que foi derrotado.
            if (Chefes.PorNomeInterno(__instance.m_name) is { } chefe)
                ParaQuemCausouDano(zdo,
                    () => Chefes.RPC_Derrotado(0, chefe.Id),
                    uid => ZRoutedRpc.instance.InvokeRoutedRPC(uid, Chefes.RpcDerrotado, [chefe.Id]));
            return;
        }

        // The amount is computed once, and each attacker receives all of it, not a share.
        int quantia = Essencia.Calcular(__instance);
        string nome = __instance.m_name;
        ParaQuemCausouDano(zdo, () => Essencia.RPC_Ganho(0, quantia, nome),
            uid => ZRoutedRpc.instance.InvokeRoutedRPC(uid, Essencia.RpcGanho, quantia, nome));
    }

    // O abate pago a todos que causaram dano, inclusive via bicho domado.
    private static void ParaQuemCausouDano(ZDO zdo, System.Action local, System.Action<long> remoto)
    {
        foreach (var jogador in ZNet.instance.GetPlayerList())
        {
            var uid = jogador.m_characterID;
            // Players without a character in the world are skipped.
            if (uid.IsNone()) continue;
            if (!zdo.GetBool(ZDOVars.s_attackers + jogador.m_name)) continue;
            // The local player is paid directly, with 0 as the sender, instead of through an RPC
            // to itself.
            if (jogador.m_characterID == ZNet.instance.LocalPlayerCharacterID && Player.m_localPlayer != null)
                local();
            else
                remoto(uid.UserID);
        }
    }
}
