using HarmonyLib;
using System;
using UnityEngine;

namespace Talentos
{
    // A Economia Arcana também desconta o Eitr dos ataques do jogador local.
    [HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackEitr), new Type[] { typeof(Character), typeof(ItemDrop.ItemData) })]
    internal static class EconomiaArcanaAtaque
    {
        private static void Postfix(Character character, ref float __result)
        {
            if (Efeitos.EhLocal(character))
            {
                // This uses the same 5% per level as Magias.Custo. At level 2, an attack costing
                // 20 costs 18.
                __result *= 1f - 0.05f * Efeitos.N("economia_arcana");
            }
        }
    }

    // E o Eitr gasto enquanto a arma é puxada.
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDrawEitrDrain))]
    internal static class EconomiaArcanaPuxar
    {
        private static void Postfix(ref float __result)
        {
            if (Player.m_localPlayer != null)
            {
                __result *= 1f - 0.05f * Efeitos.N("economia_arcana");
            }
        }
    }

    // Devolve parte do Eitr de um disparo quando o projétil dele acerta um inimigo,
    // uma vez por disparo.
    internal static class SifaoDeEter
    {
        /// <summary>
        /// Saindo is only set while FireProjectileBurst runs. Acertando is only set while
        /// Projectile.OnHit runs.
        /// </summary>
        internal static DisparoDoSifao Saindo;
        internal static DisparoDoSifao Acertando;

        internal static void Devolver(Player player, Character alvo)
        {
            DisparoDoSifao disparo = Acertando;
            // Every projectile of one burst shares the same DisparoDoSifao. Devolvido therefore
            // limits the refund to one per burst, even when several of them hit.
            if (disparo == null || disparo.Devolvido || !EfeitosDosRamos.Inimigo(alvo)) return;

            int nivel = Efeitos.N("sifao_de_eter");
            if (nivel <= 0) return;

            disparo.Devolvido = true;
            // The refund is 10% per level. A 20 Eitr shot at level 3 returns 6.
            player.AddEitr(disparo.Eitr * 0.1f * nivel);
        }
    }

    // O Eitr de um disparo, que viaja junto com o projétil.
    internal sealed class DisparoDoSifao
    {
        internal float Eitr;
        internal bool Devolvido;
    }

    internal sealed class SifaoDoProjetil : MonoBehaviour
    {
        internal DisparoDoSifao Disparo;
    }

    // Guarda o Eitr de cada disparo de magia do jogador local enquanto ele sai.
    // `FireProjectileBurst` é o ponto por onde passam os disparos da arma.
    [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
    internal static class SifaoNoDisparo
    {
        private static void Prefix(Attack __instance)
        {
            // Saindo is cleared first, so a shot that fails the checks below never inherits the
            // previous shot's record.
            SifaoDeEter.Saindo = null;

            ItemDrop.ItemData arma = __instance.m_weapon;
            if (!Efeitos.EhLocal(__instance.m_character) || arma == null
                || !Combate.Magia(arma.m_shared.m_skillType)
                || Efeitos.N("sifao_de_eter") <= 0 || Iluminado.Ativo)
            {
                return;
            }

            float eitr = __instance.GetAttackEitr();
            // Shots that cost no Eitr are not recorded, so they return nothing.
            if (eitr > 0f) SifaoDeEter.Saindo = new DisparoDoSifao { Eitr = eitr };
        }

        /// <summary>
        /// A Finalizer also runs when the burst throws, so Saindo never outlives the burst.
        /// </summary>
        private static void Finalizer()
        {
            SifaoDeEter.Saindo = null;
        }
    }

    // O projétil anda depois que o disparo acaba, por isso o marca na hora de nascer.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class SifaoNoProjetil
    {
        private static void Postfix(Projectile __instance, Character owner)
        {
            if (SifaoDeEter.Saindo != null && Efeitos.EhLocal(owner))
            {
                // This shares the reference instead of copying it. That shared object is what
                // makes Devolvido apply per burst.
                __instance.gameObject.AddComponent<SifaoDoProjetil>().Disparo = SifaoDeEter.Saindo;
            }
        }
    }

    // Leva a marca de quem acertou para `Character.Damage`, que não a recebe, e traz de
    // volta a de quem estava acertando antes, caso um acerto aninhe outro.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    internal static class SifaoNoAcerto
    {
        private static void Prefix(Projectile __instance, out DisparoDoSifao __state)
        {
            // The previous value is saved in __state because an OnHit can trigger another OnHit
            // inside it.
            __state = SifaoDeEter.Acertando;
            SifaoDeEter.Acertando = __instance.TryGetComponent(out SifaoDoProjetil marca)
                ? marca.Disparo : null;
        }

        private static void Finalizer(DisparoDoSifao __state)
        {
            // The previous value is restored even if OnHit throws, so Acertando never points at a
            // finished hit.
            SifaoDeEter.Acertando = __state;
        }
    }
}
