/*
 * Pays each character a one-time Essence credit for levels already bought of three powers and of
 * every spectral weapon, equal to how much a doubling old price exceeded the current price. A
 * marker in the player's custom data records that the refund ran, and it is written before any
 * Essence is added, even when the amount is zero. A postfix on Player.OnSpawned runs this for the
 * local player, and a coroutine shows the notice a few seconds later.
 */
using System;
using System.Collections;
using System.Globalization;
using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// Uma vez por personagem: devolve em Essência a diferença entre os preços antigos e
    /// os novos dos níveis já comprados do Berserker, do Vigilante, do Iluminado e das
    /// armas espectrais. O que já foi reembolsado nunca é devolvido de novo.
    /// </summary>
    internal static class Reembolso
    {
        private const string Chave = "evlalin.talentos.reembolso.0925";
        private const double BaseAntiga = 15000;
        private const int NivelMaximo = 40;

        /// <summary>
        /// The old price doubled from the base: level 3 was 15000 × 2² = 60000. Level 1 had no
        /// price.
        /// </summary>
        private static long PrecoAntigo(int nivel) =>
            nivel > 1 ? (long)Math.Round(BaseAntiga * Math.Pow(2, nivel - 1)) : 0L;

        internal static long Calcular(Player player)
        {
            long diferenca = 0;

            // Cada nível já comprado devolve o que o preço antigo tinha a mais.
            // Começa no 2: o nível 1 não tinha preço antigo.
            void Conta(int nivel, long novo)
            {
                // Only positive differences count, so a level that now costs more than before
                // subtracts nothing.
                diferenca += Math.Max(0, PrecoAntigo(nivel) - novo);
            }

            foreach (var poder in new[] { Poder.Berserker, Poder.Vigilante, Poder.Iluminado })
            {
                // Levels are capped at NivelMaximo, which also bounds the powers of two in
                // PrecoAntigo.
                var niveis = Math.Min(Poderes.Nivel(player, poder), NivelMaximo);
                for (var nivel = 2; nivel <= niveis; nivel++)
                {
                    Conta(nivel, Poderes.CustoDoNivel(nivel));
                }
            }

            foreach (var arma in ArmasEspectrais.Todas)
            {
                var niveis = Math.Min(ArmasEspectrais.Nivel(player, arma), NivelMaximo);
                for (var nivel = 2; nivel <= niveis; nivel++)
                {
                    Conta(nivel, ArmasEspectrais.CustoDoNivel(nivel));
                }
            }

            return diferenca;
        }

        internal static void Aplicar(Player player)
        {
            if (player.m_customData.ContainsKey(Chave))
            {
                return;
            }

            var valor = Calcular(player);
            // Recording the amount first makes a later spawn return early, including when nothing
            // was owed.
            player.m_customData[Chave] =
                valor.ToString(CultureInfo.InvariantCulture);
            if (valor <= 0)
            {
                return;
            }

            Essencia.Adicionar(player, valor);
            Plugin.Log.LogInfo(
                $"Reembolso da 0.9.25: +{valor} de Essência " +
                "(preços novos dos modos e das armas de classe)");
            player.StartCoroutine(Avisar(player, valor));
        }

        private static IEnumerator Avisar(Player player, long valor)
        {
            // The delay lets the notice appear after spawning has settled; the checks after it
            // skip the notice if the player was destroyed or is no longer the local player.
            yield return new WaitForSeconds(6f);
            if (player == null || player != Player.m_localPlayer)
            {
                yield break;
            }

            var texto = Idioma.T("poder.reembolso", ("valor", Essencia.Formatar(valor)));
            player.Message(MessageHud.MessageType.Center, texto);
            MessageHud.instance?.ShowMessage(
                MessageHud.MessageType.TopLeft, texto, 0, Icone.Essencia);
            Janela.AtualizarSeAberta();
        }
    }

    [HarmonyPatch(typeof(Player), "OnSpawned")]
    internal static class ReembolsoAoEntrar
    {
        private static void Postfix(Player __instance)
        {
            // Exceptions are logged rather than rethrown, so a refund failure does not interrupt
            // the rest of the spawn.
            try
            {
                if (__instance == Player.m_localPlayer)
                {
                    Reembolso.Aplicar(__instance);
                }
            }
            catch (Exception excecao)
            {
                Plugin.Log.LogError($"Erro ao devolver a diferença dos preços antigos: {excecao}");
            }
        }
    }
}
