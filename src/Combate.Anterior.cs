using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// Weapon-skill groups that decide which talents apply. A skill outside these groups gets none
    /// of the melee, bow or magic bonuses.
    /// </summary>
    internal static class Combate
    {
        internal static bool CorpoACorpo(Skills.SkillType skill)
        {
            return skill == Skills.SkillType.Swords || skill == Skills.SkillType.Knives
                || skill == Skills.SkillType.Clubs || skill == Skills.SkillType.Polearms
                || skill == Skills.SkillType.Spears || skill == Skills.SkillType.Axes
                || skill == Skills.SkillType.Unarmed;
        }

        internal static bool Disparo(Skills.SkillType skill)
        {
            return skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows;
        }

        internal static bool Magia(Skills.SkillType skill)
        {
            return skill == Skills.SkillType.ElementalMagic || skill == Skills.SkillType.BloodMagic;
        }
    }

    // Dano causado pelo jogador: corpo a corpo (Força Bruta, Golpe de Misericórdia, Golpe Atordoante e,
    // no poder Berserker, o ganho de Sede de Sangue — este é fixo, não depende de talento),
    // arco/besta (Olho de Águia, Caçador Silencioso, Tiro de Longe), magia (Foco Elemental) e o multiplicador
    // dos chefes (+2,5% em todos os ataques, Fader derrotado).
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class DanoCausado
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            Player player = Player.m_localPlayer;
            // Only hits dealt by the local player to another character count; the player hitting
            // themselves is skipped.
            if (player == null || hit == null || __instance == player || hit.GetAttacker() != player)
                return;

            // Records the time of combat even when no modifier ends up applying.
            Poderes.UltimoCombate = Time.time;

            // O multiplicador dos chefes vale para qualquer ataque do jogador.
            float mult = Chefes.D("fader") ? 1.025f : 1f;

            if (Combate.CorpoACorpo(hit.m_skill))
            {
                mult += 0.03f * Efeitos.N("forca_bruta");
                // Checks the target's health before this hit is applied.
                if (__instance.GetHealthPercentage() < 0.3f)
                    mult += 0.10f * Efeitos.N("golpe_de_misericordia");
                hit.m_staggerMultiplier *= 1f + 0.15f * Efeitos.N("golpe_atordoante");
            }
            else if (Combate.Disparo(hit.m_skill))
            {
                mult += 0.03f * Efeitos.N("olho_de_aguia");
                if (Vector3.Distance(player.transform.position, __instance.transform.position) > 25f)
                    mult += 0.10f * Efeitos.N("tiro_de_longe");
                hit.m_backstabBonus *= 1f + 0.15f * Efeitos.N("cacador_silencioso");
            }
            else if (Combate.Magia(hit.m_skill))
            {
                mult += 0.05f * Efeitos.N("foco_elemental");
            }

            // Poderes ativos: o Iluminado dobra o dano mágico; o Vigilante aplica o percentual configurado
            // nos tiros com arco e besta.
            if (Combate.Magia(hit.m_skill) && Poderes.Ativo(Poder.Iluminado))
                mult *= 2f;
            if (Combate.Disparo(hit.m_skill) && Poderes.Ativo(Poder.Vigilante))
                mult *= Plugin.DanoPorFlechaVigilante.Value / 100f;

            // Skips ApplyModifier when there is nothing to change.
            if (mult != 1f)
                hit.ApplyModifier(mult);

            // Sede de Sangue e o passivo do Berserker: parte do dano corpo a corpo vira vida.
            if (Combate.CorpoACorpo(hit.m_skill))
            {
                // The heal uses the damage after the modifiers. For example, 100 damage at Sede
                // level 3 plus Berserker heals 100 × 0.16 = 16.
                float cura = 0.02f * Efeitos.N("sede_de_sangue")
                    + (Poderes.PassivoAtivo(Poder.Berserker) ? 0.10f : 0f);
                if (cura > 0f)
                    player.Heal(hit.GetTotalDamage() * cura, false);
            }
        }
    }

    // Fôlego de Guerra: -3% de vigor por nível nos ataques corpo a corpo.
    [HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackStamina))]
    internal static class FolegoDeGuerra
    {
        private static void Postfix(Attack __instance, ref float __result)
        {
            // Only the local player's own weapon attacks; an attack without a weapon is left
            // unchanged.
            if (!Efeitos.EhLocal(__instance.m_character) || __instance.m_weapon == null)
                return;
            if (Combate.CorpoACorpo(__instance.m_weapon.m_shared.m_skillType))
                __result *= 1f - 0.03f * Efeitos.N("folego_de_guerra");
        }
    }

    // Muralha de Escudos e Aparo Perfeito: a janela de aparo (0,25 s) amplia no Aparo Perfeito (+20%
    // por nível); o poder bloqueado sobe no Muralha; e o escudo bloqueado gasta menos vigor (-5% por nível).
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
    internal static class Bloqueio
    {
        /// <summary>
        /// A flag shared with PoderDeBloqueio. It is true only between this method's Prefix and
        /// Postfix, which lets GetBlockPower know who is blocking.
        /// </summary>
        internal static bool BloqueioDoJogadorLocal;

        private static void Prefix(Humanoid __instance)
        {
            BloqueioDoJogadorLocal = Efeitos.EhLocal(__instance);
        }

        private static void Postfix()
        {
            BloqueioDoJogadorLocal = false;
        }

        private const float JanelaOriginal = 0.25f;

        /// <summary>
        /// Swaps the first 0.25f constant for a call to JanelaDeAparo(this). If no such constant is
        /// found, the method is left unchanged and a warning is logged.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<CodeInstruction> Transpiler(
            System.Collections.Generic.IEnumerable<CodeInstruction> instrucoes)
        {
            var lista = System.Linq.Enumerable.ToList(instrucoes);
            int posicao = lista.FindIndex(i =>
                i.opcode == System.Reflection.Emit.OpCodes.Ldc_R4
                && i.operand is float valor && Mathf.Approximately(valor, JanelaOriginal));
            if (posicao < 0)
            {
                Plugin.Log.LogWarning("Aparo Perfeito: não achei a janela de aparo (0,25 s); o talento fica sem efeito.");
                return lista;
            }
            var original = lista[posicao];
            // no lugar da constante entra o próprio personagem (this, arg 0); um rótulo que apontava a constante passa a apontar o ldarg.0
            var carregaPersonagem = new CodeInstruction(System.Reflection.Emit.OpCodes.Ldarg_0);
            // Moving the labels keeps any branch that targeted the constant landing on the new
            // load.
            carregaPersonagem.labels.AddRange(original.labels);
            lista[posicao] = carregaPersonagem;
            lista.Insert(posicao + 1, new CodeInstruction(System.Reflection.Emit.OpCodes.Call,
                AccessTools.Method(typeof(Bloqueio), nameof(JanelaDeAparo))));
            return lista;
        }

        private static float JanelaDeAparo(Humanoid quemBloqueia)
        {
            float janela = JanelaOriginal;
            if (Efeitos.EhLocal(quemBloqueia))
                janela *= 1f + 0.20f * Efeitos.N("aparo_perfeito");
            return janela;
        }
    }

    // Muralha de Escudos: mais poder de bloqueio enquanto o jogador local bloqueia.
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPower), typeof(float))]
    internal static class PoderDeBloqueio
    {
        private static void Postfix(ref float __result)
        {
            if (Bloqueio.BloqueioDoJogadorLocal)
                __result *= 1f + 0.10f * Efeitos.N("muralha_de_escudos");
        }
    }

    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyBlockStaminaUsage))]
    internal static class VigorAoBloquear
    {
        private static void Postfix(SEMan __instance, ref float staminaUse)
        {
            // A zero or negative stamina use is left alone.
            if (staminaUse > 0f && Efeitos.EhLocal(__instance.m_character))
                staminaUse *= 1f - 0.05f * Efeitos.N("muralha_de_escudos");
        }
    }

    // Valhalla Pode Esperar (1): abaixo de 20% de vida, metade do vigor cheio e 30% menos dano recebido por 8 s;
    // recarga de 5 min. O redutor e o limiar filtram pelo personagem local.
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    internal static class ValhallaPodeEsperar
    {
        private static float protecaoAte, prontoEm;

        private static void Prefix(Character __instance, HitData hit)
        {
            // Only hits landing inside the 8 s protection window are reduced, by 30%.
            if (Time.time < protecaoAte && Efeitos.EhLocal(__instance))
                hit.ApplyModifier(0.7f);
        }

        private static void Postfix(Character __instance)
        {
            // Runs after the damage, so the health read is the value after the hit. The trigger
            // cannot fire again until prontoEm.
            if (!Efeitos.EhLocal(__instance) || __instance.IsDead()
                || Time.time < prontoEm || Efeitos.N("valhalla_pode_esperar") <= 0)
                return;
            // Requires being alive with health under 20%, so a lethal hit does not trigger it.
            if (__instance.GetHealth() > 0f && __instance.GetHealthPercentage() < 0.2f
                && __instance is Player player)
            {
                player.AddStamina(player.GetMaxStamina() * 0.5f);
                protecaoAte = Time.time + 8f;
                prontoEm = Time.time + 300f;
                player.Message(MessageHud.MessageType.Center, "Valhalla pode esperar!");
            }
        }
    }
}
