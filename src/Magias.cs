using HarmonyLib;
using System.Linq;
using UnityEngine;

namespace Talentos
{
    // As magias das teclas: Olho do Abismo, Mão do Juízo Final e Barreira Arcana, com o
    // custo em Eitr e a recarga de cada uma.
    internal static class Magias
    {
        /// <summary>
        /// The barrier's cost and cooldown are fixed here, unlike the eye's, which come from the
        /// plugin options.
        /// </summary>
        private const float EitrDaBarreira = 30f;
        private const float RecargaDaBarreira = 15f;

        /// <summary>
        /// These hold the Time.time at which each spell is ready again. They start at 0, so both
        /// spells are ready at once.
        /// </summary>
        private static float olhoPronto;
        private static float barreiraPronta;

        internal static void RegistrarEfeitos() => MaoDoJuizo.RegistrarEfeitos();

        // O nome da magia, tirado do catálogo.
        internal static string NomeDa(string idDoTalento) => Catalogo.PorId[idDoTalento].Nome;

        // Custo em Eitr depois de descontar a Economia Arcana.
        internal static float Custo(float custoBase) => custoBase * (1f - 0.05f * Efeitos.N("economia_arcana"));

        // Sem o Eitr, a magia nem começa.
        private static bool Pagar(Player player, string nome, float custoBase)
        {
            // Economia Arcana takes 5% off per level. At level 2, a base of 40 costs 36.
            float eitr = Custo(custoBase);
            // The message and the false return come before UseEitr, so nothing is spent when the
            // player is short.
            if (!player.HaveEitr(eitr))
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("magia.eter_insuficiente",
                    ("magia", nome)));
                return false;
            }
            player.UseEitr(eitr);
            return true;
        }

        // Sem nível, pede a compra. Em recarga, diz quanto falta, em vez de cair em silêncio.
        internal static bool Pronta(Player player, string nome, int nivel, float prontaEm)
        {
            if (nivel <= 0)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("magia.comprar", ("magia", nome)));
                return false;
            }

            // Poderes.SemRecarga lets the player skip the wait. The countdown rounds up, so 0.2 s
            // left shows 1.
            if (Time.time < prontaEm && !Poderes.SemRecarga(player))
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("magia.em_recarga",
                    ("magia", nome), ("segundos", Mathf.CeilToInt(prontaEm - Time.time))));
                return false;
            }
            return true;
        }

        // Recarga do Olho do Abismo por nível. Reduz 0,25 da recarga base por nível (nível 1-3):
        //   N1 -> x1,00 ; N2 -> x0,75 ; N3 -> x0,50
        internal static float RecargaDoOlho(int nivel)
        {
            // With an option of 120 s this gives 120 s at N1, 90 s at N2 and 60 s at N3. Level 0 is
            // clamped to 1, but Pronta already rejects it.
            return Plugin.RecargaDoOlho.Value
                   * (1.25f - 0.25f * Mathf.Clamp(nivel, 1, 3));
        }

        // --- Olho do Abismo ----------------------------------------------------------
        internal static void AbrirOlho(Player player)
        {
            int nivel = Efeitos.N("olho_do_abismo");
            string nome = NomeDa("olho_do_abismo");
            if (!Pronta(player, nome, nivel, olhoPronto)) return;
            if (!Pagar(player, nome, Plugin.EitrDoOlho.Value)) return;

            // The cooldown starts only after Pagar has taken the Eitr.
            olhoPronto = Time.time + RecargaDoOlho(nivel);
            OlhoDoAbismo.Abrir(player);
        }

        // Quantos tiros a barreira absorve, pela opção de absorção:
        //   N1 = metade, N2 = três quartos, N3 = a opção inteira.
        internal static float DisparosDaBarreira(int nivel)
        {
            // With an option of 8 this gives 4 shots at N1, 6 at N2 and 8 at N3.
            return Plugin.AbsorcaoDaBarreira.Value * (0.25f + 0.25f * Mathf.Clamp(nivel, 1, 3));
        }

        // A absorção de uma barreira é o dano que o cajado espectral atual faria num tiro,
        // multiplicado pelo nº de disparos do nível da barreira.
        internal static float AbsorcaoDaBarreira(Player player, int nivel)
        {
            ArmaEspectral arma = ArmasEspectrais.DoPoder(Poder.Iluminado);
            // This returns 0 without a spectral weapon. BarreiraArcana raises that to 1.
            if (player == null || arma == null) return 0f;
            // Divide o multiplicador do elemento escolhido pra nao contar duas vezes.
            return ArmasEspectrais.DanoAtual(arma, player).GetTotalDamage()
                   / EssenciaDoMago.MultiplicadorDoElemento(EssenciaDoMago.Escolhido(player))
                   * DisparosDaBarreira(nivel);
        }

        // O "Staff_shield" é o efeito de escudo que o cajado vanilla toca. Se esta
        // versão do jogo trocou o nome, cai para o primeiro efeito de escudo que
        // achar no diretório.
        private static StatusEffect EscudoDoCajado()
        {
            ObjectDB db = ObjectDB.instance;
            if (db == null) return null;

            // The `as SE_Shield` cast turns a non-shield effect with this name into null, so the
            // search below runs.
            StatusEffect escudo = db.GetStatusEffect("Staff_shield".GetStableHashCode()) as SE_Shield;
            if (escudo == null)
            {
                escudo = db.m_StatusEffects.FirstOrDefault(s => s is SE_Shield);
            }
            return escudo;
        }

        // --- Barreira Arcana ---------------------------------------------------------
        internal static void BarreiraArcana(Player player)
        {
            int nivel = Efeitos.N("barreira_arcana");
            string nome = NomeDa("barreira_arcana");
            if (!Pronta(player, nome, nivel, barreiraPronta)) return;

            StatusEffect fonte = EscudoDoCajado();
            if (fonte == null)
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("magia.escudo_nao_encontrado",
                    ("magia", nome)));
                return;
            }
            // The shield effect is looked up before paying, so a missing effect costs no Eitr.
            if (!Pagar(player, nome, EitrDaBarreira)) return;

            barreiraPronta = Time.time + RecargaDaBarreira;
            // Any running barrier is removed first, so a recast replaces it and the values set
            // below apply to the new one.
            player.GetSEMan().RemoveStatusEffect(fonte.NameHash());
            SE_Shield barreira = player.GetSEMan().AddStatusEffect(fonte.NameHash()) as SE_Shield;
            if (barreira == null) return;

            // The absorption is at least 1, so a barrier without a spectral weapon still has a
            // value above zero.
            barreira.m_totalAbsorbDamage = Mathf.Max(1f, AbsorcaoDaBarreira(player, nivel));
            // O efeito fixo do jogo não acompanha a duração escolhida, por isso
            // ela é posta aqui.
            barreira.m_ttl = Plugin.DuracaoDaBarreira.Value;
            // Quebrar a barreira sobe a Magia Elemental.
            barreira.m_levelUpSkillOnBreak = global::Skills.SkillType.ElementalMagic;
        }
    }

    // As três teclas: cada uma usa a sua magia.
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    internal static class TeclasDasMagias
    {
        private static void Postfix(Player __instance)
        {
            // Player.Update runs for every player in view. Only the local one reads keys.
            if (__instance != Player.m_localPlayer) return;
            if (!__instance.TakeInput() || __instance.IsDead() || RodaDosElementos.Aberta) return;

            // The else-if chain casts one spell per frame. If several keys are pressed, the first
            // in this order wins.
            if (Teclas.Apertou(Plugin.TeclaOlhoDoAbismo)) Magias.AbrirOlho(__instance);
            else if (Teclas.Apertou(Plugin.TeclaJuizoFinal)) MaoDoJuizo.Carregar(__instance);
            else if (Teclas.Apertou(Plugin.TeclaBarreiraArcana)) Magias.BarreiraArcana(__instance);
        }
    }
}
