/*
 * Stores and applies each player's levels in five elemental branches, kept separately for every
 * weapon. Levels live in the player's custom data as one "a,b,c" string per weapon and branch:
 * Niveis parses and clamps that string, and Comprar checks the node, spends Essence and writes the
 * incremented levels back. The damage helpers read those same levels to add elemental damage,
 * scale fire damage and size an Essence bonus. The static constructor builds the branch table once
 * and indexes it by Id; PorId and the damage code depend on those Ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>
    /// Os 5 ramos elementais da arma, cada um com um nó de elemento (0) e dois de efeito. Por arma:
    /// cada uma tem a sua própria customização. Na arma de mago o nó de elemento é a Essência daquele
    /// espectro, e é nele que se escolhe o elemento.
    /// </summary>
    internal static class Ramos
    {
        /// <summary>
        /// Fixed order of the five branches, set by the static constructor; SomarElementos and any
        /// other caller iterating it see them in this order.
        /// </summary>
        internal static readonly List<Ramo> Todos;
        private static readonly Dictionary<string, Ramo> PorIdInterno;

        /// <summary>
        /// Null or unknown ids give null rather than throwing.
        /// </summary>
        internal static Ramo PorId(string id) =>
            id != null && PorIdInterno.TryGetValue(id, out Ramo r) ? r : null;

        /// <summary>
        /// One custom-data entry per weapon and branch, e.g. arma.Id "x" with branch "fogo" gives
        /// "evlalin.talentos.ramo.x.fogo"; changing this string drops every saved level.
        /// </summary>
        private static string Chave(ArmaEspectral arma, Ramo ramo) => "evlalin.talentos.ramo." + arma.Id + "." + ramo.Id;

        /// <summary>
        /// A weapon counts as a mage weapon only when its Elementos is non-null. That raises the
        /// element node's cap to 6, makes Ativo compare against the chosen Essence, and changes the
        /// wording in TextoDoNo.
        /// </summary>
        internal static bool EhMago(ArmaEspectral arma) => arma != null && arma.Elementos != null;

        /// <summary>Máximo de um nó. O nó de elemento (0) vai a 3, ou a 6 numa arma de mago; os de efeito, a 2.</summary>
        internal static int MaxDoNo(ArmaEspectral arma, int no) => no > 0 ? 2 : EhMago(arma) ? 6 : 3;

        /// <summary>
        /// The element node's cap plus two effect nodes at 2 each: 7 on a normal weapon, 10 on a
        /// mage weapon.
        /// </summary>
        internal static int MaxDoRamo(ArmaEspectral arma) => MaxDoNo(arma, 0) + 4;

        /// <summary>
        /// Always returns a new three-slot array, so callers may change it freely. If the player,
        /// weapon or branch is missing, or nothing is saved, the result is {0,0,0}.
        /// </summary>
        internal static int[] Niveis(Player player, ArmaEspectral arma, Ramo ramo)
        {
            int[] niveis = new int[3];
            if (player == null || arma == null || ramo == null || !player.m_customData.TryGetValue(Chave(arma, ramo), out string t))
                return niveis;
            // A saved "2,1" gives {2,1,0}; parts after the third are ignored.
            string[] partes = t.Split(',');
            for (int n = 0; n < 3 && n < partes.Length; n++)
            {
                // On a failed parse, TryParse writes 0 into the slot, so "9,x,1" on a normal
                // weapon becomes {3,0,1} after the clamp. The invariant culture matches the format
                // Comprar writes.
                int.TryParse(partes[n], NumberStyles.Integer, CultureInfo.InvariantCulture, out niveis[n]);
                // Keeps every level within 0..MaxDoNo, so negative or oversized saved values can
                // never reach the damage math.
                niveis[n] = Mathf.Clamp(niveis[n], 0, MaxDoNo(arma, n));
            }
            return niveis;
        }

        /// <summary>
        /// Parses the whole saved entry again on every call; no must be 0, 1 or 2.
        /// </summary>
        internal static int Nivel(Player player, ArmaEspectral arma, Ramo ramo, int no) => Niveis(player, arma, ramo)[no];

        /// <summary>
        /// Sum of the three nodes, so it never exceeds MaxDoRamo.
        /// </summary>
        internal static int Total(Player player, ArmaEspectral arma, Ramo ramo) => Niveis(player, arma, ramo).Sum();

        /// <summary>
        /// The nodes form a chain 0 → 1 → 2: node 0 is always open, and each later node opens once
        /// the node before it reaches level 1.
        /// </summary>
        internal static bool Liberado(Player player, ArmaEspectral arma, Ramo ramo, int no) =>
            no == 0 || Nivel(player, arma, ramo, no - 1) >= 1;

        /// <summary>O ramo elemental só faz efeito se for o Espectro escolhido.</summary>
        internal static bool Ativo(Player player, ArmaEspectral arma, Ramo ramo) =>
            !EhMago(arma) || EssenciaDoMago.Escolhido(player).Id == ramo.Id;

        /// <summary>Essência do nível que vai ser comprado: o preço do nó multiplicado a cada nível.</summary>
        internal static long Custo(int no, int nivelDesejado) =>
            (long)Math.Round(Plugin.PrecoDoNo[no].Value * Math.Pow(Plugin.MultiplicadorDoRamo.Value, Math.Max(0, nivelDesejado - 1)));

        /// <summary>
        /// Returns a message in every case. The checks run in a fixed order (full, locked, then
        /// payment), so Essence is only spent when the node can actually rise, and the saved entry
        /// is only written after payment succeeds.
        /// </summary>
        internal static string Comprar(Player player, ArmaEspectral arma, Ramo ramo, int no)
        {
            int[] niveis = Niveis(player, arma, ramo);
            // Node names and effect texts come from the branch table, indexed by the same node
            // number as the levels array.
            NoDoRamo info = ramo.Nos[no];
            int max = MaxDoNo(arma, no);
            if (niveis[no] >= max)
                return info.Nome + " já está completo.";
            if (!Liberado(player, arma, ramo, no))
                return "Libere " + ramo.Nos[no - 1].Nome + " (nível 1) para abrir " + info.Nome + ".";
            // Priced at the next level: a node at level 1 costs Custo(no, 2), which is the node
            // price times the multiplier once.
            long custo = Custo(no, niveis[no] + 1);
            // If Gastar returns false, nothing is written and the levels stay as they were.
            if (!Essencia.Gastar(player, custo))
                return string.Format("Falta Essência: {0} nível {1} custa {2}.", info.Nome, niveis[no] + 1, Essencia.Formatar(custo));

            // O nó de elemento de uma arma de mago é a Essência daquele espectro: a primeira
            // compra avisa que falta escolher o elemento.
            bool precisaEscolher = EhMago(arma) && no == 0 && !EssenciaDoMago.Possui(player, EssenciaDoMago.PorId(ramo.Id));

            // The whole array is serialized back over the entry. This also rewrites any values
            // that Niveis clamped or parsed as 0.
            niveis[no]++;
            player.m_customData[Chave(arma, ramo)] = string.Join(",", niveis.Select(n => n.ToString(CultureInfo.InvariantCulture)));
            // precisaEscolher was computed before the write, from whether the player already owns
            // that Essence, not from the node level.
            if (precisaEscolher)
                return "Essência de " + ramo.Nome + " liberada: escolha o elemento na Potência da Essência.";
            return string.Format("{0} subiu para o nível {1}.", info.Nome, niveis[no]);
        }

        /// <summary>Texto de um nó no nível n (1 ou 2 nos nós de efeito).</summary>
        internal static string TextoDoNo(ArmaEspectral arma, Ramo ramo, int no, int n)
        {
            // Effect nodes show their text by level, with n clamped to 1..2, so level 0 shows the
            // level-1 text. The element node has no Efeito array, so it must not reach this line.
            if (no > 0)
                return ramo.Nos[no].Efeito[Mathf.Clamp(n, 1, 2) - 1];
            // For example, Fogo (PorNivel 0.1) at level 3 sends 30 to Catalogo.Numero.
            string pct = Catalogo.Numero(ramo.PorNivel * 100f * n);
            return EhMago(arma) ? "Essência de " + ramo.Nome + " com +" + pct + "% de dano" : "+" + pct + "% do dano " + ramo.Texto;
        }

        /// <summary>
        /// Maps a branch Id to its damage field. An Id with no case adds nothing, so these strings
        /// must match the Ids set in the static constructor.
        /// </summary>
        private static void Somar(ref HitData.DamageTypes dano, string ramo, float valor)
        {
            switch (ramo)
            {
                case "fogo": dano.m_fire += valor; break;
                case "gelo": dano.m_frost += valor; break;
                case "relampago": dano.m_lightning += valor; break;
                case "veneno": dano.m_poison += valor; break;
                case "espirito": dano.m_spirit += valor; break;
            }
        }

        /// <summary>O nó de Queimadura: +25% ou +50% no dano de fogo, se o ramo de fogo estiver ativo.</summary>
        internal static float MultiplicadorDaQueimadura(Player player, ArmaEspectral arma)
        {
            // Queimadura is node 1 of the "fogo" branch.
            Ramo ramo = PorId("fogo");
            if (!Ativo(player, arma, ramo))
                return 1f;
            // Level 2 gives ×1.5, level 1 gives ×1.25, and anything else leaves fire damage
            // unchanged.
            return Nivel(player, arma, ramo, 1) >= 2 ? 1.50f : Nivel(player, arma, ramo, 1) >= 1 ? 1.25f : 1f;
        }

        /// <summary>
        /// Soma ao dano, por ramo elemental com nível, <c>forca × fração por nível × nível</c> naquele
        /// elemento, e depois aplica a Queimadura ao dano de fogo.
        /// </summary>
        internal static void SomarElementos(Player player, ArmaEspectral arma, float forca, ref HitData.DamageTypes dano)
        {
            // Every branch with an element-node level above 0 adds its share. For example, forca
            // 100 with Veneno (0.12) at level 2 adds 24 poison.
            foreach (Ramo ramo in Todos)
            {
                int nivel = Nivel(player, arma, ramo, 0);
                if (nivel <= 0)
                    continue;
                Somar(ref dano, ramo.Id, forca * ramo.PorNivel * nivel);
            }
            // Applied after all the additions, so it scales the entire fire total, including fire
            // already in dano: 50 fire with Queimadura at level 2 becomes 75.
            dano.m_fire *= MultiplicadorDaQueimadura(player, arma);
        }

        /// <summary>
        /// Bônus do dano de uma Essência: a fração por nível do nó de elemento daquele espectro
        /// vezes o seu nível; 0 se o elemento não tem ramo.
        /// </summary>
        internal static float BonusDaEssencia(Player player, ArmaEspectral arma, ElementoDaEssencia elemento)
        {
            // A null elemento gives a null id, PorId returns null, and the bonus is 0.
            Ramo ramo = PorId(elemento?.Id);
            // For example, Veneno at level 4 gives 0.12 × 4 = 0.48.
            return ramo == null ? 0f : ramo.PorNivel * Nivel(player, arma, ramo, 0);
        }

        /// <summary>Uma linha com o dano atual da arma, por tipo.</summary>
        internal static string ResumoDoDano(ArmaEspectral arma, Player player)
        {
            HitData.DamageTypes h = ArmasEspectrais.DanoAtual(arma, player);
            List<string> partes = new List<string>();
            // Values below 0.5 are left out, so the zero-decimal format never prints a "0" part.
            void Parte(float valor, string nome) { if (valor >= 0.5f) partes.Add(string.Format("{0:0} {1}", valor, nome)); }
            Parte(h.m_slash, "cortante"); Parte(h.m_pierce, "perfurante"); Parte(h.m_blunt, "esmagador");
            Parte(h.m_fire, "de fogo"); Parte(h.m_frost, "de gelo"); Parte(h.m_lightning, "de relâmpago");
            Parte(h.m_poison, "de veneno"); Parte(h.m_spirit, "de espírito");
            // If every damage type is below 0.5, the summary is just "0".
            return partes.Count == 0 ? "0" : string.Join(" + ", partes);
        }

        /// <summary>
        /// Runs once, before Ramos is first used. The list is built before the dictionary because
        /// the dictionary is made from it.
        /// </summary>
        static Ramos()
        {
            Todos = new List<Ramo>
            {
                new Ramo
                {
                    // Each Id is part of the saved-data key, a case in Somar and the key used by
                    // PorId. In each Nos array, entry 0 is the element node with no Efeito, and
                    // entries 1 and 2 hold two texts, indexed by level minus one.
                    Id = "fogo",
                    Nome = "Fogo",
                    Cor = Desenho.Cor("#ff7a2a"),
                    PorNivel = 0.1f,
                    Angulo = -62f,
                    Texto = "em fogo, que queima por 5 s e acumula a cada golpe",
                    Nos = new[]
                    {
                        new NoDoRamo { Nome = "Fogo", Icone = "chama" },
                        new NoDoRamo
                        {
                            Nome = "Queimadura",
                            Icone = "brasa",
                            Efeito = new[]
                            {
                                "a queimadura pulsa 1,5 vez por segundo (o normal é 1) e causa +25% de dano",
                                "a queimadura pulsa 2 vezes por segundo e causa +50% de dano"
                            }
                        },
                        new NoDoRamo
                        {
                            Nome = "Explosão",
                            Icone = "explosao",
                            Efeito = new[]
                            {
                                "15% de chance por acerto de explodir: 50% do dano em fogo a 4 m (recarga de 3 s)",
                                "30% de chance por acerto de explodir: 50% do dano em fogo a 4 m (recarga de 3 s)"
                            }
                        }
                    }
                },
                new Ramo
                {
                    Id = "gelo",
                    Nome = "Gelo",
                    Cor = Desenho.Cor("#73ccff"),
                    PorNivel = 0.1f,
                    Angulo = -31f,
                    Texto = "em gelo, na hora, com a lentidão natural do jogo",
                    Nos = new[]
                    {
                        new NoDoRamo { Nome = "Gelo", Icone = "floco" },
                        new NoDoRamo
                        {
                            Nome = "Lentidão",
                            Icone = "ampulheta",
                            Efeito = new[]
                            {
                                "lentidão garantida de 30% por 3 s, até em bicho grande",
                                "lentidão garantida de 50% por 3 s, até em bicho grande"
                            }
                        },
                        new NoDoRamo
                        {
                            Nome = "Congelar",
                            Icone = "gelo",
                            Efeito = new[]
                            {
                                "10% de chance de congelar por 1,5 s (chefes só ficam lentos; o mesmo alvo só depois de 8 s)",
                                "20% de chance de congelar por 2,5 s (chefes só ficam lentos; o mesmo alvo só depois de 8 s)"
                            }
                        }
                    }
                },
                new Ramo
                {
                    Id = "relampago",
                    Nome = "Relâmpago",
                    Cor = Desenho.Cor("#b88cff"),
                    PorNivel = 0.1f,
                    Angulo = 0f,
                    Texto = "em relâmpago, na hora",
                    Nos = new[]
                    {
                        new NoDoRamo { Nome = "Relâmpago", Icone = "raio" },
                        new NoDoRamo
                        {
                            Nome = "Choque",
                            Icone = "choque",
                            Efeito = new[]
                            {
                                "15% de chance de atordoar (interrompe o ataque do inimigo; chefes não)",
                                "30% de chance de atordoar (interrompe o ataque do inimigo; chefes não)"
                            }
                        },
                        new NoDoRamo
                        {
                            Nome = "Cadeia",
                            Icone = "corrente",
                            Efeito = new[]
                            {
                                "o relâmpago salta para 1 inimigo a até 8 m, com metade do dano de relâmpago",
                                "o relâmpago salta para 2 inimigos a até 8 m, com metade do dano de relâmpago"
                            }
                        }
                    }
                },
                new Ramo
                {
                    Id = "veneno",
                    Nome = "Veneno",
                    Cor = Desenho.Cor("#6ff24a"),
                    PorNivel = 0.12f,
                    Angulo = 31f,
                    Texto = "em veneno, ao longo de 5 a 10 s (não acumula: vale o maior)",
                    Nos = new[]
                    {
                        new NoDoRamo { Nome = "Veneno", Icone = "gota" },
                        new NoDoRamo
                        {
                            Nome = "Toxina",
                            Icone = "caveira",
                            Efeito = new[]
                            {
                                "inimigo envenenado causa 10% menos dano",
                                "inimigo envenenado causa 20% menos dano"
                            }
                        },
                        new NoDoRamo
                        {
                            Nome = "Praga",
                            Icone = "nuvem",
                            Efeito = new[]
                            {
                                "ao morrer envenenado, passa 50% do veneno para quem estiver a até 5 m",
                                "ao morrer envenenado, passa 100% do veneno para quem estiver a até 5 m"
                            }
                        }
                    }
                },
                new Ramo
                {
                    Id = "espirito",
                    Nome = "Espírito",
                    Cor = Desenho.Cor("#e6f4ff"),
                    PorNivel = 0.12f,
                    Angulo = 62f,
                    Texto = "em espírito, ao longo de 3 s (só fere mortos-vivos)",
                    Nos = new[]
                    {
                        new NoDoRamo { Nome = "Espírito", Icone = "fantasma" },
                        new NoDoRamo
                        {
                            Nome = "Assombro",
                            Icone = "coracao",
                            Efeito = new[]
                            {
                                "cada golpe em morto-vivo cura 1% da sua vida máxima",
                                "cada golpe em morto-vivo cura 2% da sua vida máxima"
                            }
                        },
                        new NoDoRamo
                        {
                            Nome = "Banir",
                            Icone = "sol",
                            Efeito = new[]
                            {
                                "morto-vivo com menos de 15% de vida é destruído na hora (chefes não)",
                                "morto-vivo com menos de 25% de vida é destruído na hora (chefes não)"
                            }
                        }
                    }
                }
            };
            // ToDictionary throws if two branches share an Id, so every Id must be unique.
            PorIdInterno = Todos.ToDictionary(r => r.Id);
        }
    }
}
