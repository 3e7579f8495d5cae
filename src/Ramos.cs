/*
 * Defines five elemental branches, each with three nodes, and keeps each character's levels per
 * weapon and branch as comma-separated text in the player's custom data. Niveis is the only reader
 * of that text and Comprar is the only writer; every other query goes through Niveis, so clamping
 * and the mage's free-essence floor apply everywhere. Comprar checks the level cap, then the
 * unlock chain, then the Essence payment before saving. SomarElementos and BonusDaEssencia turn
 * node-0 levels into elemental damage, and the remaining methods build display text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    /// <summary>Os cinco ramos da árvore das armas espectrais e dos magos.</summary>
    internal static class Ramos
    {
        /// <summary>
        /// Node order matters: index 0 is the branch's damage node, and Liberado lets index 1 or 2
        /// open only once the node before it has a level. PorNivel is the damage fraction each
        /// node-0 level adds.
        /// </summary>
        internal static readonly List<Ramo> Todos = new List<Ramo>
        {
            new Ramo { Id = "fogo", Cor = Desenho.Cor("#ff7a2a"), PorNivel = 0.10f, Angulo = -62f,
                Nos = new[] { No("dano.fogo", "chama"), No("ramo.fogo.queimadura", "brasa"),
                              No("ramo.fogo.explosao", "explosao") } },
            new Ramo { Id = "gelo", Cor = Desenho.Cor("#73ccff"), PorNivel = 0.10f, Angulo = -31f,
                Nos = new[] { No("dano.gelo", "floco"), No("ramo.gelo.lentidao", "ampulheta"),
                              No("ramo.gelo.congelar", "gelo") } },
            new Ramo { Id = "relampago", Cor = Desenho.Cor("#a970ff"), PorNivel = 0.10f, Angulo = 0f,
                Nos = new[] { No("dano.relampago", "raio"), No("ramo.relampago.choque", "choque"),
                              No("ramo.relampago.cadeia", "corrente") } },
            new Ramo { Id = "veneno", Cor = Desenho.Cor("#6ff24a"), PorNivel = 0.12f, Angulo = 31f,
                Nos = new[] { No("dano.veneno", "gota"), No("ramo.veneno.toxina", "caveira"),
                              No("ramo.veneno.praga", "nuvem") } },
            new Ramo { Id = "espirito", Cor = Desenho.Cor("#e6f4ff"), PorNivel = 0.12f, Angulo = 62f,
                Nos = new[] { No("dano.espirito", "fantasma"), No("ramo.espirito.assombro", "coracao"),
                              No("ramo.espirito.banir", "sol") } },
        };

        private static readonly Dictionary<string, Ramo> PorIdInterno =
            Todos.ToDictionary(r => r.Id);

        private static NoDoRamo No(string chave, string icone) =>
            new NoDoRamo { Chave = chave, Icone = icone };

        /// <summary>
        /// Returns null for a null or unknown id instead of throwing, and callers rely on that to
        /// mean "no branch".
        /// </summary>
        internal static Ramo PorId(string id) =>
            id != null && PorIdInterno.TryGetValue(id, out var r) ? r : null;

        private static string Chave(ArmaEspectral arma, Ramo ramo) =>
            "evlalin.talentos.ramo." + arma.Id + "." + ramo.Id;

        /// <summary>
        /// A weapon counts as a mage weapon only when its Elementos is non-null.
        /// </summary>
        internal static bool EhMago(ArmaEspectral arma) => arma != null && arma.Elementos != null;

        /// <summary>Máximo por nó: 0 = nível do ramo (até III, no mago até VI),
        /// 1 e 2 = os nós da arma (até II).</summary>
        internal static int MaxDoNo(ArmaEspectral arma, int no)
        {
            if (no > 0)
            {
                // The two weapon nodes cap at level 2 on every weapon.
                return 2;
            }

            return EhMago(arma) ? 6 : 3;
        }

        /// <summary>
        /// The branch total is node 0's cap plus two nodes of 2, so 7 on a regular weapon and 10 on
        /// a mage.
        /// </summary>
        internal static int MaxDoRamo(ArmaEspectral arma) => MaxDoNo(arma, 0) + 4;

        internal static int[] Niveis(Player player, ArmaEspectral arma, Ramo ramo)
        {
            // [0] = nível do ramo, [1] e [2] = os nós da arma.
            var niveis = new int[3];
            // With a null argument every level reads as 0.
            if (player == null || arma == null || ramo == null)
            {
                return niveis;
            }

            // Missing parts stay 0, and TryParse leaves 0 for an unreadable part. For example,
            // "2,5,x" on a regular weapon gives [2,2,0] after clamping.
            if (player.m_customData.TryGetValue(Chave(arma, ramo), out var texto))
            {
                var partes = texto.Split(',');
                for (var i = 0; i < 3 && i < partes.Length; i++)
                {
                    int.TryParse(partes[i], NumberStyles.Integer, CultureInfo.InvariantCulture,
                        out niveis[i]);
                    niveis[i] = Mathf.Clamp(niveis[i], 0, MaxDoNo(arma, i));
                }
            }

            // A essência grátis do mago dá o nível 1 do próprio ramo.
            if (EhMago(arma) && EssenciaDoMago.Gratis(player)?.Id == ramo.Id)
            {
                // This floor is applied on read and is not saved here, but Comprar writes the
                // whole array back, so it becomes stored after any purchase on that branch.
                niveis[0] = Mathf.Max(niveis[0], 1);
            }

            return niveis;
        }

        internal static int Nivel(Player player, ArmaEspectral arma, Ramo ramo, int no = 0) =>
            Niveis(player, arma, ramo)[no];

        internal static int Total(Player player, ArmaEspectral arma, Ramo ramo) =>
            Niveis(player, arma, ramo).Sum();

        /// <summary>O nó só abre com o anterior num nível.</summary>
        internal static bool Liberado(Player player, ArmaEspectral arma, Ramo ramo, int no) =>
            no == 0 || Nivel(player, arma, ramo, no - 1) >= 1;

        internal static bool Ativo(Player player, ArmaEspectral arma, Ramo ramo)
        {
            if (!EhMago(arma))
            {
                // A regular weapon has every branch active.
                return true;
            }

            // No mago só vale o ramo da essência escolhida.
            return EssenciaDoMago.Escolhido(player).Id == ramo.Id;
        }

        /// <summary>Custo de subir o nó ao nível que o chamador manda.</summary>
        internal static long Custo(int no, int nivelDesejado) =>
            (long)System.Math.Round(Plugin.PrecoDoNo[no].Value *
                                    System.Math.Pow(Plugin.MultiplicadorDoRamo.Value,
                                        System.Math.Max(0, nivelDesejado - 1)));

        /// <summary>Sobe o nó do ramo cobrando em Essência. Devolve a mensagem a mostrar.</summary>
        internal static string Comprar(Player player, ArmaEspectral arma, Ramo ramo, int no)
        {
            var niveis = Niveis(player, arma, ramo);
            var casa = ramo.Nos[no];
            var maximo = MaxDoNo(arma, no);

            // The cap is checked before the unlock rule, so a full node reports as complete, never
            // as locked.
            if (niveis[no] >= maximo)
            {
                return Idioma.T("ramo.completo", ("no", casa.Nome));
            }

            if (!Liberado(player, arma, ramo, no))
            {
                return Idioma.T("ramo.libere",
                    ("anterior", ramo.Nos[no - 1].Nome), ("no", casa.Nome));
            }

            var nivelDesejado = niveis[no] + 1;
            var custo = Custo(no, nivelDesejado);
            // Nothing is saved when the payment fails, so levels stay unchanged.
            if (!Essencia.Gastar(player, custo))
            {
                return Idioma.T("ramo.falta", ("no", casa.Nome),
                    ("nivel", nivelDesejado), ("custo", Essencia.Formatar(custo)));
            }

            // Subir a base de uma essência que o mago ainda não possui libera essa essência.
            var escolheu = EhMago(arma) && no == 0 &&
                           !EssenciaDoMago.Possui(player, EssenciaDoMago.PorId(ramo.Id));

            niveis[no]++;
            // All three levels are rewritten together in invariant culture, so Niveis can parse
            // them back in any locale.
            player.m_customData[Chave(arma, ramo)] = string.Join(",",
                niveis.Select(n => n.ToString(CultureInfo.InvariantCulture)));

            if (escolheu)
            {
                return Idioma.T("ramo.liberado", ("ramo", ramo.Nome), ("tecla", Teclas.Nome(Plugin.TeclaRoda)));
            }

            return Idioma.T("ramo.subiu", ("no", casa.Nome), ("nivel", niveis[no]));
        }

        /// <summary>O que o nível n daquela casa dá no ramo.</summary>
        internal static string TextoDoNo(ArmaEspectral arma, Ramo ramo, int no, int n)
        {
            if (no > 0)
            {
                // Frost nodes on a mage take their text from a separate source instead of the
                // branch's Efeito table.
                if (EhMago(arma) && ramo.Id == "gelo")
                {
                    return EfeitosDosRamos.TextoDoGeloNoMago(no, Mathf.Clamp(n, 1, 2));
                }

                // The level is clamped to 1–2 so it always indexes one of the two entries,
                // including when n is 0.
                return ramo.Nos[no].Efeito[Mathf.Clamp(n, 1, 2) - 1];
            }

            // The node-0 percentage is PorNivel × 100 × n; poison at level 3 gives 36.
            var percentual = Catalogo.Numero(ramo.PorNivel * 100f * n);

            if (!EhMago(arma))
            {
                return Idioma.T($"ramo.{ramo.Id}.nivel", ("percentual", percentual));
            }

            return Idioma.T("ramo.nivel_da_essencia",
                ("essencia", EssenciaDoMago.PorId(ramo.Id).NomeDaEssencia),
                ("percentual", percentual),
                ("eter", Idioma.Num(EssenciaDoMago.EitrDoNivel(n), "0")));
        }

        private static void Somar(ref HitData.DamageTypes dano, string ramo, float valor)
        {
            // An unknown id adds nothing.
            switch (ramo)
            {
                case "fogo":      dano.m_fire += valor;      break;
                case "gelo":      dano.m_frost += valor;     break;
                case "relampago": dano.m_lightning += valor; break;
                case "veneno":    dano.m_poison += valor;    break;
                case "espirito":  dano.m_spirit += valor;    break;
            }
        }

        /// <summary>Multiplicador do dano de fogo pelo nó da queimadura: +25% no nível 1,
        /// +50% no nível 2. Com <paramref name="elemento"/>, só vale se ele for o Fogo.</summary>
        internal static float MultiplicadorDaQueimadura(Player player, ArmaEspectral arma,
            ElementoDaEssencia elemento = null)
        {
            var ramo = PorId("fogo");
            // With an element given, only its Id decides, and Ativo is not consulted; without one,
            // the fire branch must be active for this weapon.
            if ((elemento != null ? elemento.Id != ramo.Id : !Ativo(player, arma, ramo)))
            {
                return 1f;
            }

            var nivel = Nivel(player, arma, ramo, 1);
            // Reads node 1 of the fire branch, the burn node.
            return nivel >= 2 ? 1.5f : nivel == 1 ? 1.25f : 1f;
        }

        /// <summary>Soma o dano elemental de cada ramo e multiplica o fogo pelo da queimadura.</summary>
        internal static void SomarElementos(Player player, ArmaEspectral arma, float forca,
            ref HitData.DamageTypes dano)
        {
            foreach (var ramo in Todos)
            {
                var nivel = Nivel(player, arma, ramo, 0);
                if (nivel > 0)
                {
                    // Each branch's node-0 level adds force × PorNivel × level of its element.
                    // With force 50 and fire at level 3, that is 50 × 0.10 × 3 = 15 fire.
                    Somar(ref dano, ramo.Id, forca * ramo.PorNivel * nivel);
                }
            }

            var multiplicador = MultiplicadorDaQueimadura(player, arma);
            if (multiplicador != 1f)
            {
                // The multiplier scales all the fire already in dano, including fire that came in
                // before this call; the 15 above becomes 22.5 at burn level 2.
                dano.m_fire *= multiplicador;
            }
        }

        /// <summary>O bônus da bola do mago para aquele elemento.</summary>
        internal static float BonusDaEssencia(Player player, ArmaEspectral arma, ElementoDaEssencia elemento)
        {
            var ramo = PorId(elemento?.Id);
            // Returns a fraction; poison at level 2 gives 0.12 × 2 = 0.24, and a null or unknown
            // element gives 0.
            return ramo != null ? ramo.PorNivel * Nivel(player, arma, ramo, 0) : 0f;
        }

        internal static string ParteDoDano(float valor, string tipo)
        {
            return Idioma.T("ramo.resumo." + tipo, ("valor", Idioma.Num(valor, "0")));
        }

        /// <summary>Os tipos de dano que a arma está fazendo.</summary>
        internal static string ResumoDoDano(ArmaEspectral arma, Player player)
        {
            var dano = ArmasEspectrais.DanoAtual(arma, player);
            var partes = new List<string>();
            void Parte(float valor, string tipo)
            {
                // Amounts under 0.5 are left out, so values that would print as 0 never appear.
                if (valor >= 0.5f)
                {
                    partes.Add(ParteDoDano(valor, tipo));
                }
            }

            Parte(dano.m_slash, "cortante");
            Parte(dano.m_pierce, "perfurante");
            Parte(dano.m_blunt, "esmagador");
            Parte(dano.m_fire, "fogo");
            Parte(dano.m_frost, "gelo");
            Parte(dano.m_lightning, "relampago");
            Parte(dano.m_poison, "veneno");
            Parte(dano.m_spirit, "espirito");

            // Parts keep the fixed order above, and the text is "0" when nothing is listed.
            return partes.Count > 0 ? string.Join(" + ", partes) : "0";
        }
    }
}
