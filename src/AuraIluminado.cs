using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos
{
    // O círculo do Modo Iluminado: em volta do mago com o modo aceso, num raio de
    // RaioDoCirculo, quem está dentro soma DanoDoCirculo% ao dano que causa e recupera
    // CuraDoCirculo de vida por segundo. O modo vem do ZDO de cada jogador, então cada um
    // sente o círculo do mago que está perto dele, e não só o seu.
    internal static class AuraIluminado
    {
        private static StatusEffect efeito;
        private static int hashDoEfeito;

        // O efeito que mostra, no HUD, que o jogador está dentro do círculo.
        internal static void RegistrarEfeitos()
        {
            // Built at runtime and registered through Jotunn, as the other effects of the mod.
            StatusEffect circulo = ScriptableObject.CreateInstance<StatusEffect>();
            circulo.name = "evlalin_CirculoDoIluminado";
            circulo.m_icon = Icone.Arvore;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(circulo, false));
            hashDoEfeito = circulo.NameHash();
            efeito = circulo;
            Nomear();
            // Nomear renames the effect again whenever the language changes.
            Idioma.Mudou += Nomear;
        }

        private static void Nomear()
        {
            Idioma.NomearEfeito(efeito, hashDoEfeito, Idioma.T("poder.iluminado.circulo"),
                Idioma.T("poder.iluminado.circulo_dica",
                    ("dano", Idioma.Numero(Plugin.DanoDoCirculo.Value)),
                    ("cura", Idioma.Numero(Plugin.CuraDoCirculo.Value))));
        }

        /// <summary>
        /// The circle's hold on the player: 0 outside every circle; inside, the
        /// Transformacao.FatorDoCirculo of the mage, 0 until the landing and rising to 1 after it.
        /// With two mages around, the stronger circle counts; circles do not add up.
        /// </summary>
        internal static float Influencia(Player player)
        {
            float maior = 0f;
            foreach (Character personagem in Character.GetAllCharacters())
            {
                if (personagem is not Player mago)
                {
                    continue;
                }
                EstadoDoModo estado = Transformacao.Ler(mago);
                // Ler keeps a mode for 1.5 s past its end so the animation can close; the circle
                // itself ends on time.
                if (estado.Poder != Poder.Iluminado || estado.Restante <= 0f
                    || Vector3.Distance(mago.transform.position, player.transform.position) > Plugin.RaioDoCirculo.Value)
                {
                    continue;
                }
                maior = Mathf.Max(maior, Transformacao.FatorDoCirculo(mago));
            }
            return maior;
        }

        // A cada quadro, no jogador local: cura dentro do círculo e o efeito no HUD.
        internal static void Atualizar(Player player)
        {
            float fator = Influencia(player);
            SEMan se = player.GetSEMan();
            if (fator > 0f)
            {
                if (!se.HaveStatusEffect(hashDoEfeito))
                {
                    // Named again on entry, so the tip shows the values in force now.
                    Nomear();
                    se.AddStatusEffect(hashDoEfeito, true);
                }
                // Per frame, so a full second inside heals CuraDoCirculo at full strength.
                player.Heal(Plugin.CuraDoCirculo.Value * fator * Time.deltaTime, false);
            }
            else if (se.HaveStatusEffect(hashDoEfeito))
            {
                se.RemoveStatusEffect(hashDoEfeito);
            }
        }
    }

    // O círculo do Iluminado, quadro a quadro, no jogador local.
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    internal static class CirculoDoIluminado
    {
        private static void Postfix(Player __instance)
        {
            if (__instance == Player.m_localPlayer && !__instance.IsDead())
            {
                AuraIluminado.Atualizar(__instance);
            }
        }
    }

    // Dentro do círculo, o dano que o jogador local causa sobe DanoDoCirculo%.
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class DanoNoCirculo
    {
        private static void Prefix(Character __instance, HitData hit)
        {
            Player jogador = Player.m_localPlayer;
            // Only hits dealt by the local player to someone else; each client raises its own
            // player's hits.
            if (jogador == null || hit == null || __instance == jogador || hit.GetAttacker() != jogador)
            {
                return;
            }
            float fator = AuraIluminado.Influencia(jogador);
            if (fator > 0f)
            {
                // 10% at full strength multiplies by 1.1.
                hit.ApplyModifier(1f + Plugin.DanoDoCirculo.Value / 100f * fator);
            }
        }
    }
}
