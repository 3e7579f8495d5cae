/*
 * Harmony patches that attach the mode animation and the talent bonuses to game methods. The two
 * transformation patches split the work: after each Player.Update the local player's mode is
 * updated, and each player's body gets a ModoVisual component, created on first use and driven
 * every animation late update. The other patches scale game values by a talent's grade from
 * Efeitos.N. They do this by adjusting a result in a postfix, changing hit data in a prefix,
 * replacing a method with a prefix that returns false, or rewriting IL in a transpiler. Many of
 * them act only when Efeitos.EhLocal accepts the character.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Talentos;

// A animação dos modos na tela, quadro a quadro, no jogador local
[HarmonyPatch(typeof(Player), "Update")]
internal static class TransformacaoDoJogadorLocal
{
    /// <summary>
    /// Set on the first exception and never cleared, so one failing frame turns off the screen
    /// animation for the rest of the session instead of logging an error every frame.
    /// </summary>
    private static bool desligado;

    private static void Postfix(Player __instance)
    {
        // Every Player runs Update, so this check keeps the ZDO writes and screen effects to the
        // one character this client controls.
        if (desligado || __instance != Player.m_localPlayer) return;
        try
        {
            Transformacao.AtualizarLocal(__instance);
        }
        catch (System.Exception e)
        {
            desligado = true;
            Plugin.Log.LogError($"Animação dos modos (tela) desligada nesta sessão: {e}");
        }
    }
}

// O corpo de cada jogador segue o modo que está no seu ZDO
[HarmonyPatch(typeof(CharacterAnimEvent), "CustomLateUpdate")]
internal static class TransformacaoNoCorpo
{
    private static void Postfix(CharacterAnimEvent __instance)
    {
        // Nothing is drawn on a headless instance, and non-player characters are skipped; the
        // pattern match also yields the Player cast.
        if (Transformacao.SemTela || __instance.m_character is not Player jogador) return;
        // The component is added lazily the first time a player's animation updates, so players
        // who appear later get one too.
        if (!jogador.TryGetComponent<ModoVisual>(out var visual))
            visual = jogador.gameObject.AddComponent<ModoVisual>();
        visual.QuadroSeguro(jogador, __instance);
    }
}

// Mais peso carregado por grau
[HarmonyPatch(typeof(Player), nameof(Player.GetMaxCarryWeight))]
internal static class CostasDeMula
{
    private static void Postfix(Player __instance, ref float __result)
    {
        // Game.m_carryWeightRate scales the bonus: grade 2 at a rate of 1 adds 80.
        if (Efeitos.EhLocal(__instance))
            __result += 40f * Efeitos.N("costas_de_mula") * Game.m_carryWeightRate;
    }
}

// Correr gasta menos fôlego por grau
[HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyRunStaminaDrain))]
internal static class FolegoDeCorredor
{
    private static void Postfix(SEMan __instance, ref float drain)
    {
        if (!Efeitos.EhLocal(__instance.m_character)) return;
        // Each grade cuts the drain by 20%, clamped at zero: grade 2 leaves 0.6 of it, and grade 5
        // or more leaves nothing.
        drain *= Mathf.Max(0f, 1f - 0.2f * Efeitos.N("folego_de_corredor"));
        // The boss bonus multiplies after the talent, so grade 2 with it gives 0.6 × 0.95 = 0.57.
        if (Chefes.D("eikthyr"))
            drain *= 0.95f;
    }
}

// A comida dura mais por grau
internal static class BarrigaCheia
{
    /// <summary>
    /// Grade 0 gives 1, which the other patches treat as no bonus; grade 3 gives 1.6.
    /// </summary>
    internal static float Multiplicador => 1f + 0.2f * Efeitos.N("barriga_cheia");

    /// <summary>
    /// Needs a positive burn time and at least one of health, stamina or eitr, so an item with only
    /// a duration does not count.
    /// </summary>
    internal static bool EhComida(ItemDrop.ItemData.SharedData dados)
        => dados != null && dados.m_foodBurnTime > 0f
            && (dados.m_food > 0f || dados.m_foodStamina > 0f || dados.m_foodEitr > 0f);
}

[HarmonyPatch(typeof(Player), "EatFood")]
internal static class BarrigaCheiaAoComer
{
    private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
    {
        // A false __result means the food was not eaten, so nothing is extended.
        if (!__result || item == null || !Efeitos.EhLocal(__instance) || !BarrigaCheia.EhComida(item.m_shared)) return;
        // The extra time is the proportional part of the base duration: 1800 s at a multiplier of
        // 1.4 adds 720 s.
        float extra = (BarrigaCheia.Multiplicador - 1f) * item.m_shared.m_foodBurnTime;
        if (extra <= 0f) return;
        // Matches by shared name and returns after the first match, so the extra is added once.
        foreach (var comida in __instance.GetFoods())
        {
            if (comida.m_item != null && comida.m_item.m_shared.m_name == item.m_shared.m_name)
            {
                comida.m_time += extra;
                return;
            }
        }
    }
}

// Pode comer de novo quando falta metade da duração aumentada
[HarmonyPatch(typeof(Player.Food), "CanEatAgain")]
internal static class BarrigaCheiaComerDeNovo
{
    private static void Postfix(Player.Food __instance, ref bool __result)
    {
        float multiplicador = BarrigaCheia.Multiplicador;
        // Overrides the game's answer only when there is a bonus: with a burn time of 1800 and a
        // multiplier of 1.4, eating again opens once less than 1260 s remain.
        if (multiplicador > 1f && __instance.m_item != null)
            __result = __instance.m_time < __instance.m_item.m_shared.m_foodBurnTime * multiplicador / 2f;
    }
}

// A dica do item mostra a duração aumentada
[HarmonyPatch(typeof(ItemDrop.ItemData), "GetTooltip", typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
internal static class BarrigaCheiaNaDica
{
    private static void Postfix(ItemDrop.ItemData item, ref string __result)
    {
        if (item == null || item.m_shared == null || __result == null) return;
        var anexo = item.m_shared.m_appendToolTip;
        // Falls back to the item named in m_appendToolTip when the hovered item is not food
        // itself.
        var dados = BarrigaCheia.EhComida(item.m_shared)
            ? item.m_shared
            : anexo != null ? anexo.m_itemData?.m_shared : null;
        int grau = Efeitos.N("barriga_cheia");
        if (!BarrigaCheia.EhComida(dados) || grau <= 0) return;
        float duracao = dados.m_foodBurnTime;
        string original = "$item_food_duration: <color=orange>" + ItemDrop.ItemData.GetDurationString(duracao) + "</color>";
        // Looks for the game's exact duration text; if it is not found, the tooltip is left as it
        // is.
        int onde = __result.IndexOf(original, System.StringComparison.Ordinal);
        if (onde < 0) return;
        string novo = "$item_food_duration: <color=orange>"
            + ItemDrop.ItemData.GetDurationString(Mathf.Round(duracao * BarrigaCheia.Multiplicador)).TrimEnd()
            + "</color> "
            + Idioma.T("talento.barriga_cheia.na_dica",
                ("talento", (object)Catalogo.PorId["barriga_cheia"].Nome),
                ("valor", (object)Catalogo.Numero(20f * grau)));
        // Only the first occurrence is swapped for the rounded duration plus the talent note.
        __result = __result.Remove(onde, original.Length).Insert(onde, novo);
    }
}

// Trote e corrida mais rápidos por grau
[HarmonyPatch]
internal static class PernasDeCervo
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(Player), "GetJogSpeedFactor");
        yield return AccessTools.Method(typeof(Player), "GetRunSpeedFactor");
    }

    /// <summary>
    /// Both jog and run get the same factor: grade 2 makes them 1.2 times faster.
    /// </summary>
    private static void Postfix(Player __instance, ref float __result)
    {
        if (Efeitos.EhLocal(__instance))
            __result *= 1f + 0.1f * Efeitos.N("pernas_de_cervo");
    }
}

// Mais dano de machado e de picareta em árvores, troncos, rochas e destrutíveis
[HarmonyPatch]
internal static class LenhadorEMinerador
{
    private static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(TreeBase), "Damage");
        yield return AccessTools.Method(typeof(TreeLog), "Damage");
        yield return AccessTools.Method(typeof(MineRock), "Damage");
        yield return AccessTools.Method(typeof(MineRock5), "Damage");
        yield return AccessTools.Method(typeof(Destructible), "Damage");
    }

    /// <summary>
    /// Runs before Damage, so the target applies the scaled hit; only hits whose attacker is the
    /// local player are changed.
    /// </summary>
    private static void Prefix(HitData hit)
    {
        if (hit == null || Player.m_localPlayer == null || hit.GetAttacker() != Player.m_localPlayer) return;
        float fator = 1f + 0.5f * Efeitos.N("lenhador_e_minerador");
        // The boss bonus applies to chop only: grade 1 with it gives chop ×1.625 and pickaxe ×1.5.
        hit.m_damage.m_chop *= fator + (Chefes.D("anciao") ? 0.125f : 0f);
        hit.m_damage.m_pickaxe *= fator;
    }
}

// O descanso dura mais por grau
[HarmonyPatch(typeof(SE_Rested), nameof(SE_Rested.UpdateTTL))]
internal static class RepousoProfundo
{
    private static bool Prefix(SE_Rested __instance)
    {
        if (__instance.m_character is not Player jogador || !Efeitos.EhLocal(jogador)) return true;
        // Rebuilds the rested duration from the base TTL plus the comfort above level 1, then adds
        // 600 s per grade.
        float ttl = __instance.m_baseTTL + ((jogador.GetComfortLevel() - 1) * __instance.m_TTLPerComfortLevel) + 600f * Efeitos.N("repouso_profundo");
        // Só renova quando o novo tempo passa do que resta
        if (ttl > __instance.m_ttl - __instance.m_time) { __instance.m_ttl = ttl; __instance.m_time = 0f; }
        // Returning false skips the original UpdateTTL, so this prefix alone sets the TTL.
        return false;
    }
}

// Chance de um item a mais na colheita: o bônus entra no envio do RPC_Pick
[HarmonyPatch(typeof(Pickable), nameof(Pickable.Interact))]
internal static class ColheitaFarta
{
    private static System.Collections.Generic.IEnumerable<CodeInstruction> Transpiler(
        System.Collections.Generic.IEnumerable<CodeInstruction> instrucoes)
    {
        var codigo = System.Linq.Enumerable.ToList(instrucoes);
        // Anchors on the "RPC_Pick" string load, then takes the first box after it; the call
        // inserted before that box takes the int on the stack and returns the changed value to be
        // boxed.
        int ancora = codigo.FindIndex(i => i.opcode == System.Reflection.Emit.OpCodes.Ldstr && i.operand as string == "RPC_Pick");
        int box = ancora < 0 ? -1 : codigo.FindIndex(ancora, i => i.opcode == System.Reflection.Emit.OpCodes.Box);
        // If either anchor is missing, the IL is returned unchanged.
        if (box < 0) { Plugin.Log.LogWarning("Colheita Farta: não achei o envio do RPC_Pick; o talento fica sem efeito."); return codigo; }
        codigo.Insert(box, new CodeInstruction(System.Reflection.Emit.OpCodes.Call, AccessTools.Method(typeof(ColheitaFarta), nameof(Bonus))));
        return codigo;
    }

    private static int Bonus(int bonusAtual)
    {
        int grau = Efeitos.N("colheita_farta");
        // 15% per grade: grade 2 gives a 30% chance, and grade 7 or more always adds one.
        return grau > 0 && Random.value < 0.15f * grau ? bonusAtual + 1 : bonusAtual;
    }
}

// Imune a frio e congelamento
[HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short))]
internal static class SangueQuente
{
    private static bool Prefix(SEMan __instance, int nameHash, ref StatusEffect __result)
    {
        // Blocks only cold and freezing, for the local character with at least one grade; a null
        // __result with false skips adding the effect.
        if ((nameHash == SEMan.s_statusEffectCold || nameHash == SEMan.s_statusEffectFreezing)
            && Efeitos.EhLocal(__instance.m_character) && Efeitos.N("sangue_quente") > 0)
        { __result = null; return false; }
        return true;
    }
}
