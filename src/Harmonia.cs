using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Utils;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace Talentos
{
    // A tecla da arma alterna a arma espectral do poder escolhido; a fila de invocação é
    // atendida a cada quadro.
    [HarmonyPatch(typeof(Player), "Update")]
    internal static class TeclaDaArmaEspectral
    {
        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;
            // A roda divide a tecla com a arma: o que ela tomou neste quadro não troca a arma.
            bool daRoda = false;
            try { daRoda = RodaDosElementos.Atualizar(__instance); }
            catch (Exception erro) { RodaDosElementos.Desligar(erro); }
            if (!daRoda && __instance.TakeInput() && Teclas.Apertou(Plugin.TeclaArma))
                ArmasEspectrais.Alternar(__instance);
            // Runs every frame even without input focus, so a queued summon still completes or
            // expires while a menu is open.
            ArmasEspectrais.AtualizarFila(__instance); // após o Alternar
        }
    }

    // Transpiler no EquipItem: a checagem de inventário é a única coisa que o impede. A arma
    // invocada não ocupa mochila e passa como se estivesse nela.
    [HarmonyPatch(typeof(Humanoid), "EquipItem")]
    internal static class EquiparArmaEspectral
    {
        /// <summary>
        /// Only the first ContainsItem call is replaced. Any later one in EquipItem stays as it
        /// was.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instrucoes)
        {
            MethodInfo contem = AccessTools.Method(typeof(Inventory), nameof(Inventory.ContainsItem));
            var saida = new System.Collections.Generic.List<CodeInstruction>(instrucoes);
            int i = saida.FindIndex(instrucao => instrucao.Calls(contem));
            if (i < 0)
            {
                Plugin.Log.LogWarning("Arma espectral: não achei a checagem de inventário ao equipar; a arma não vai poder ser invocada.");
                return saida;
            }

            // A static call with the inventory as its first parameter consumes the same stack as
            // the instance call it replaces.
            saida[i].opcode = System.Reflection.Emit.OpCodes.Call;
            saida[i].operand = AccessTools.Method(typeof(EquiparArmaEspectral), nameof(ContemOuEspectral));
            return saida;
        }

        private static bool ContemOuEspectral(Inventory inventario, ItemDrop.ItemData item)
        {
            // The spectral check comes first, so ContainsItem is never asked about an item that is
            // not in any inventory.
            return ArmasEspectrais.EhEspectral(item) || inventario.ContainsItem(item);
        }
    }

    // Dano da arma espectral pela régua do bioma, com o acréscimo do nível do mundo.
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage), new[] { typeof(int), typeof(float) })]
    internal static class DanoDaArmaEspectral
    {
        private static void Postfix(ItemDrop.ItemData __instance, float worldLevel, ref HitData.DamageTypes __result)
        {
            ArmaEspectral arma = ArmasEspectrais.DoItem(__instance);
            // Always uses the local player's level and biome, whichever character holds the item.
            if (arma == null || Player.m_localPlayer == null) return;
            HitData.DamageTypes dano = ArmasEspectrais.Dano(arma, Player.m_localPlayer, __instance);
            // O disparo carregado da Mão do Juízo Final leva todos os elementos aprendidos.
            if (MaoDoJuizo.NesteDisparo) dano = MaoDoJuizo.Dano(arma, Player.m_localPlayer, dano, EssenciaDoMago.DoItem(__instance));
            if (worldLevel > 0f && Game.instance != null)
                dano.IncreaseEqually(worldLevel * Game.instance.m_worldLevelGearBaseDamage, true);

            __result = dano;
        }
    }

    // Arqueiro: chance de não gastar flecha (com o passivo do Vigilante nunca gasta) e a rota
    // de fuga.
    internal static class Arqueiro
    {
        internal static float RotaDeFugaAte; // até quando dura a corrida da rota de fuga

        private static float rotaDeFugaProntaEm;

        internal static bool NaoGastaFlecha()
        {
            if (Poderes.PassivoAtivo(Poder.Vigilante)) return true;
            int n = Efeitos.N("aljava_infinita");
            // 10% per rank. Example: rank 3 gives 30%, and rank 10 or more never spends.
            return n > 0 && UnityEngine.Random.value < 0.1f * n;
        }

        internal static void TentarRotaDeFuga(Player player)
        {
            // The 60 s cooldown counts from the trigger, not from the end of the sprint.
            if (Time.time < rotaDeFugaProntaEm || Efeitos.N("rota_de_fuga") <= 0) return;
            RotaDeFugaAte = Time.time + 4f;
            rotaDeFugaProntaEm = Time.time + 60f;
            player.Message(MessageHud.MessageType.TopLeft, "Rota de fuga!");
        }
    }

    // Mão firme: o arco carrega mais rápido e a besta recarrega mais rápido; respiração
    // controlada gasta menos stamina ao puxar.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAttackDrawPercentage))]
    internal static class MaoFirmeArco
    {
        private static void Postfix(Humanoid __instance, ref float __result)
        {
            if (__result > 0f && __result < 1f && Efeitos.EhLocal(__instance))
                __result = Mathf.Clamp01(__result / (1f - 0.03f * Efeitos.N("mao_firme")));
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetWeaponLoadingTime))]
    internal static class MaoFirmeBesta
    {
        private static void Postfix(ref float __result)
        {
            // 3% per rank. Example: rank 5 gives ×0.85.
            if (Player.m_localPlayer != null) __result *= 1f - 0.03f * Efeitos.N("mao_firme");
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDrawStaminaDrain))]
    internal static class RespiracaoControlada
    {
        private static void Postfix(ref float __result)
        {
            if (Player.m_localPlayer != null) __result *= 1f - 0.03f * Efeitos.N("respiracao_controlada");
        }
    }

    // Flecha certeira: os disparos saem mais rápidos.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class FlechaCerteira
    {
        private static void Prefix(Character owner, ref Vector3 velocity, ItemDrop.ItemData item)
        {
            if (Efeitos.EhLocal(owner) && item != null && Combate.Disparo(item.m_shared.m_skillType))
                velocity *= 1f + 0.1f * Efeitos.N("flecha_certeira");
        }
    }

    [HarmonyPatch(typeof(Attack), nameof(Attack.UseAmmo))]
    internal static class GastoDeFlecha
    {
        internal static bool Poupar;

        private static void Prefix(Attack __instance)
        {
            // Set for the duration of UseAmmo only, so the RemoveItem skip below applies just to
            // ammo taken by that call. It is cleared in the postfix.
            Poupar = Efeitos.EhLocal(__instance.m_character) && __instance.m_weapon != null &&
                Combate.Disparo(__instance.m_weapon.m_shared.m_skillType) && Arqueiro.NaoGastaFlecha();
        }

        private static void Postfix() => Poupar = false;
    }

    [HarmonyPatch(typeof(Inventory), nameof(Inventory.RemoveItem), typeof(ItemDrop.ItemData), typeof(int))]
    internal static class NaoTirarFlecha
    {
        private static bool Prefix(ref bool __result)
        {
            if (!GastoDeFlecha.Poupar) return true;
            // Reports success so UseAmmo carries on as if the arrow had been taken.
            __result = true;
            return false;
        }
    }

    // Passos de caçador: mais rápido enquanto puxa o arco; rota de fuga: 40% mais rápido
    // enquanto dura.
    [HarmonyPatch]
    internal static class VelocidadeDoArqueiro
    {
        private static System.Collections.Generic.IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(Player), nameof(Player.GetJogSpeedFactor));
            yield return AccessTools.Method(typeof(Player), nameof(Player.GetRunSpeedFactor));
        }

        private static void Postfix(Player __instance, ref float __result)
        {
            if (!Efeitos.EhLocal(__instance)) return;
            if (__instance.IsDrawingBow()) __result *= 1f + 0.1f * Efeitos.N("passos_de_cacador");
            // Stacks with the draw bonus. Example: rank 2 drawing during the escape gives 1.2 ×
            // 1.4 = 1.68.
            if (Time.time < Arqueiro.RotaDeFugaAte) __result *= 1.4f; // rota de fuga
        }
    }

    // Golpe corpo a corpo recebido dispara a rota de fuga: 4 s de corrida, 60 s de espera.
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    internal static class GatilhoRotaDeFuga
    {
        private static void Postfix(Character __instance, HitData hit)
        {
            // Only a living local character hit in melee by a known attacker triggers it.
            if (Efeitos.EhLocal(__instance) && hit != null && !hit.m_ranged &&
                hit.GetAttacker() != null && !__instance.IsDead())
                Arqueiro.TentarRotaDeFuga((Player)__instance);
        }
    }
}
