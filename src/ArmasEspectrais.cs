/*
 * Defines the three class weapons (sword, bow and mage essence), builds their damage and block
 * from per-biome ladders of vanilla reference items, sells level upgrades and summons or stows
 * them in the player's hands. Damage flows from Forca, which takes the ladder value at
 * BiomaAlcancado and scales it by level, into Calcular, which turns it into a physical type or an
 * element's damage. Summoning and stowing share the static fields guardando, guardarEm,
 * depoisDeGuardar and invocarAte as a one-slot queue. Alternar, AoTrocarDeClasse and ChamarNaMao
 * start requests, and AtualizarFila must be called repeatedly to finish a stow after
 * TempoDeGuardar or a summon that waits for an attack or dodge to end. Registrar must run first so
 * CriarItens builds the prefabs once vanilla prefabs exist; the ladders are built lazily on first
 * use.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Talentos
{
    // As armas dos poderes de classe: a espada, o arco e a essência do mago.
    // Nenhuma é craftável: são invocadas na mão e sobem de nível por compra.
    internal static class ArmasEspectrais
    {
        // Nível máximo de bioma da escada de potência.
        internal const int BiomaMaximo = 8;

        /// <summary>
        /// Indexed by biome number, so slot 0 is only a placeholder and slots 1 to 8 line up with
        /// BiomaAlcancado.
        /// </summary>
        private static readonly string[] ChavesDoBioma =
        {
            "", "bioma.prado", "bioma.floresta_negra", "bioma.pantano", "bioma.montanha",
            "bioma.planicie", "bioma.terras_nevoadas", "bioma.terras_cinzentas", "bioma.norte_profundo",
        };

        /// <summary>
        /// Resolved through Idioma.Lista on every access, so the names follow the current language;
        /// callers index it with a biome number from 1 to BiomaMaximo.
        /// </summary>
        internal static string[] NomeBioma => Idioma.Lista(ChavesDoBioma);

        // As armas de referência de uma mão, por bioma.
        private static readonly string[][] ReguaDeUmaMao =
        {
            null,
            new[] { "AxeFlint", "KnifeFlint" },
            new[] { "SwordBronze" },
            new[] { "SwordIron" },
            new[] { "SwordSilver" },
            new[] { "SwordBlackmetal" },
            new[] { "SwordMistwalker" },
            new[] { "SwordNiedhogg" },
            new string[0],
        };

        /// <summary>
        /// DoPoder returns the first entry whose Poder matches, so each power should appear once.
        /// Each Referencias array has nine slots read from index 1 to 8; slot 0 is never read, and
        /// the empty slot 8 leaves r[8] at zero, which MontarRegua then raises to 1.25 times biome
        /// 7.
        /// </summary>
        internal static readonly List<ArmaEspectral> Todas = new List<ArmaEspectral>
        {
            new ArmaEspectral
            {
                // NumerosDe differs from the first model, so CopiarNumeros replaces the model's
                // attacks with those of SwordBlackmetal; Enfeitar only runs when the first model,
                // SwordGold, is the one found.
                Id = "espada",
                Poder = Poder.Berserker,
                Prefab = "evlalin_EspadaEspectral",
                TipoDeDano = HitData.DamageType.Slash,
                TipoNoResumo = "cortante",
                Modelos = new[] { "SwordGold", "SwordBlackmetal", "SwordIron" },
                NumerosDe = "SwordBlackmetal",
                Enfeitar = EspinhosDaEspada.Adicionar,
                Referencias = ReguaDeUmaMao,
                FracaoDaDefesa = () => Plugin.DefesaDaEspada.Value / 100f,
            },
            new ArmaEspectral
            {
                Id = "arco",
                Poder = Poder.Vigilante,
                Prefab = "evlalin_ArcoEspectral",
                TipoDeDano = HitData.DamageType.Pierce,
                TipoNoResumo = "perfurante",
                Modelos = new[] { "BowGold", "BowHuntsman", "BowFineWood", "Bow" },
                NumerosDe = "BowHuntsman",
                Enfeitar = EstrelasDoArco.Adicionar,
                // A referência de cada bioma é a soma do arco com a flecha daquele bioma.
                Referencias = new[]
                {
                    null,
                    new[] { "Bow+ArrowWood" },
                    new[] { "BowFineWood+ArrowBronze", "BowFineWood+ArrowFlint" },
                    new[] { "BowHuntsman+ArrowIron" },
                    new[] { "BowDraugrFang+ArrowSilver", "BowDraugrFang+ArrowObsidian" },
                    new[] { "BowDraugrFang+ArrowNeedle" },
                    new[] { "BowSpineSnap+ArrowCarapace" },
                    new[] { "BowAshlands+ArrowCharred" },
                    new string[0],
                },
                Ajustar = SemFlechas,
            },
            new ArmaEspectral
            {
                Id = "essencia",
                Poder = Poder.Iluminado,
                Referencias = ReguaDeUmaMao,
                Elementos = EssenciaDoMago.Elementos,
                FracaoDaDefesa = () => Plugin.DefesaDaEssencia.Value / 100f,
            },
        };

        /// <summary>
        /// Static initializers run in textual order, so this must stay below Todas; moved above it,
        /// MontarPorPrefab would iterate a list that is still null.
        /// </summary>
        private static readonly Dictionary<string, ArmaEspectral> PorPrefab = MontarPorPrefab();

        /// <summary>
        /// Floor for the computed block and the fallback when no model data can be found.
        /// </summary>
        internal const float BloqueioMinimo = 3f;

        /// <summary>
        /// Starts far in the past so the first gesture is never throttled by GestoTempoDeEspera.
        /// </summary>
        private static float ultimoGesto = -999f;

        // Quanto tempo um pedido de invocação espera o fim de um ataque ou esquiva.
        private const float EsperaMaxima = 1.5f;

        /// <summary>
        /// Zero means no summon is pending; a positive value is the Time.time deadline until which
        /// AtualizarFila keeps waiting for the attack or dodge to end.
        /// </summary>
        private static float invocarAte;

        /// <summary>
        /// Delay between starting a stow and the actual unequip, leaving time for the gesture
        /// animation.
        /// </summary>
        internal const float TempoDeGuardar = 0.3f;

        /// <summary>
        /// Non-null while a stow is in progress; Alternar ignores presses then, and ChamarNaMao and
        /// AoTrocarDeClasse only retarget depoisDeGuardar.
        /// </summary>
        private static ItemDrop.ItemData guardando;
        private static float guardarEm;
        /// <summary>
        /// Weapon to summon once the stow finishes; null means the stow ends there.
        /// </summary>
        private static ArmaEspectral depoisDeGuardar;

        private static Dictionary<string, ArmaEspectral> MontarPorPrefab()
        {
            var por = new Dictionary<string, ArmaEspectral>();
            foreach (ArmaEspectral arma in Todas)
            {
                // The essence has no Prefab of its own, so only its element prefabs are
                // registered; a later duplicate name overwrites the earlier one.
                if (arma.Prefab != null) por[arma.Prefab] = arma;
                if (arma.Elementos != null)
                    foreach (ElementoDaEssencia el in arma.Elementos)
                        por[el.Prefab] = arma;
            }
            return por;
        }

        // O nome que a arma tem para o jogador: na essência é o do elemento escolhido.
        internal static string NomePara(ArmaEspectral arma, Player player)
        {
            // The essence's name depends on the chosen element, with a generic name while no
            // element can be fired.
            if (arma.Elementos != null)
            {
                if (!EssenciaDoMago.PodeDisparar(player))
                    return Idioma.T("mago.essencia_do_mago");
                return EssenciaDoMago.Escolhido(player).NomeDaEssencia;
            }
            return arma.Nome;
        }

        internal static Sprite IconePara(ArmaEspectral arma, Player player)
        {
            if (arma.Elementos != null && !EssenciaDoMago.PodeDisparar(player))
                return Icone.Essencia;
            // Uses the chosen element's icon when it has one, otherwise the weapon's own icon.
            Sprite essencia = arma.Elementos == null ? null : EssenciaDoMago.Escolhido(player).Icone;
            return essencia != null ? essencia : arma.Icone;
        }

        private static GameObject PrefabPara(ArmaEspectral arma, Player player)
        {
            // For the essence the summoned prefab is the chosen element's, so switching element
            // changes what Invocar equips.
            return arma.Elementos != null ? EssenciaDoMago.Escolhido(player).PrefabCriado
                : arma.PrefabCriado;
        }

        // A arma que pertence a um poder.
        internal static ArmaEspectral DoPoder(Poder poder)
        {
            // Poder.Nenhum matches no entry and yields null, which Alternar turns into the
            // how-to-choose message.
            return Todas.FirstOrDefault(a => a.Poder == poder);
        }

        // A arma a que um item pertence; null para qualquer outra coisa.
        internal static ArmaEspectral DoItem(ItemDrop.ItemData item)
        {
            // Matches by drop prefab name; Invocar sets m_dropPrefab on each summoned clone, which
            // is what makes it recognizable here.
            if (item != null && item.m_dropPrefab != null &&
                PorPrefab.TryGetValue(item.m_dropPrefab.name, out ArmaEspectral arma))
                return arma;
            return null;
        }

        internal static bool EhEspectral(ItemDrop.ItemData item) => DoItem(item) != null;

        internal static int Nivel(Player player, ArmaEspectral arma)
        {
            // A missing, unparsable or below-1 value reads as level 1, so "0" and "-3" both give
            // 1.
            return player != null && player.m_customData.TryGetValue(arma.Chave, out string valor)
                   && int.TryParse(valor, System.Globalization.NumberStyles.Integer,
                       System.Globalization.CultureInfo.InvariantCulture, out int nivel)
                ? Mathf.Max(1, nivel) : 1;
        }

        // Preço de chegar a um nível: o nível 2 custa CustoDoNivel2Arma e cada um a seguir
        // multiplica por MultiplicadorDaArma.
        internal static long CustoDoNivel(int nivelDesejado)
        {
            // Level 1 or less costs 0. With, say, CustoDoNivel2Arma 100 and MultiplicadorDaArma
            // 1.5, level 3 costs 150 and level 4 costs 100 × 1.5² = 225.
            return nivelDesejado <= 1
                ? 0
                : (long)System.Math.Round(
                    Plugin.CustoDoNivel2Arma.Value * System.Math.Pow(Plugin.MultiplicadorDaArma.Value, nivelDesejado - 2));
        }

        /// <summary>
        /// The level cap equals the biome reached, so no weapon can pass BiomaMaximo.
        /// </summary>
        internal static int LimiteDaPotencia(Player player) => BiomaAlcancado(player);

        // Compra o próximo nível da arma, se o limite do bioma e a carteira deixarem.
        internal static string ComprarNivel(Player player, ArmaEspectral arma)
        {
            int nivel = Nivel(player, arma);
            int limite = LimiteDaPotencia(player);
            // At the cap no essence is spent; the message names the biome at index limite.
            if (nivel >= limite)
            {
                return Idioma.T("arma.limite", ("potencia", arma.Potencia), ("bioma", NomeBioma[limite]),
                    ("limite", limite));
            }
            int desejado = nivel + 1;
            long preco = CustoDoNivel(desejado);
            // When Gastar reports failure, the level is left unchanged.
            if (!Essencia.Gastar(player, preco))
                return Idioma.T("arma.falta", ("potencia", arma.PotenciaNoNivel(desejado)),
                    ("custo", Essencia.Formatar(preco)));

            // Written with the invariant culture so Nivel parses it back the same way in every
            // locale.
            player.m_customData[arma.Chave] = desejado.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Idioma.T("arma.subiu", ("potencia", arma.Potencia), ("nivel", desejado));
        }

        // O bioma alcançado: 1 sem chefes derrotados, e um a mais por cada chefe na ordem
        // da lista, até o último bioma.
        internal static int BiomaAlcancado(Player player)
        {
            // A boss at index i lifts the result to i + 2 even if earlier bosses were not beaten:
            // with indices 0 and 2 defeated, the result is max(1, 2, 4) = 4, capped at 8.
            int maior = 1;
            for (int i = 0; i < Chefes.Todos.Count; i++)
                if (Chefes.Derrotado(player, Chefes.Todos[i]))
                    maior = Mathf.Max(maior, i + 2);
            return Mathf.Min(maior, BiomaMaximo);
        }

        // O dano da arma: o da referência do bioma, na fração do bioma e com o bônus por nível.
        internal static float Forca(ArmaEspectral arma, Player player)
        {
            // Before ObjectDB has items there is no ladder, and the damage is 0.
            float[] regua = Regua(arma);
            if (regua == null) return 0;
            int nivel = Mathf.Max(1, Nivel(player, arma));
            // Example: ladder 40, FracaoDoBioma 0.5, BonusPorNivelArma 10, level 3 gives 40 × 0.5
            // × 1.2 = 24.
            return regua[BiomaAlcancado(player)] * Plugin.FracaoDoBioma.Value
                   * (1f + Plugin.BonusPorNivelArma.Value / 100f * (nivel - 1));
        }

        // Régua (bioma → valor). Só monta com os itens do jogo carregados, para não guardar
        // uma régua vazia.
        private static float[] Regua(ArmaEspectral arma)
        {
            // MontarRegua returns null too early, and storing null leaves the cache empty, so the
            // next call tries again.
            return arma.Regua ?? (arma.Regua = MontarRegua(arma, "dano", ForcaDaReferencia));
        }

        private static float[] ReguaDeDefesa(ArmaEspectral arma) =>
            arma.ReguaDeDefesa ?? (arma.ReguaDeDefesa = MontarRegua(arma, "bloqueio", BloqueioDaReferencia));

        private static float[] MontarRegua(ArmaEspectral arma, string medida,
            System.Func<string, float> valorDaReferencia)
        {
            if (ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0) return null;
            // Nine slots so they are indexed by biome number; slot 0 stays unused.
            var r = new float[9];
            var quadro = new StringBuilder("Régua de " + medida + " (" + arma.Id + "):");
            for (int bioma = 1; bioma <= BiomaMaximo; bioma++)
            {
                // The first candidate with a positive value wins; later ones serve as fallbacks
                // for items the game lacks.
                foreach (string referencia in arma.Referencias[bioma])
                {
                    float valor = valorDaReferencia(referencia);
                    if (valor > 0)
                    {
                        r[bioma] = valor;
                        quadro.Append(" " + bioma + "=" + referencia + " " + valor.ToString("0"));
                        break;
                    }
                }
            }
            if (r[1] <= 0) // sem referência no bioma 1: estimativa a partir do bioma 2, ou um piso
            {
                // Example: biome 2 worth 30 gives biome 1 an estimate of 18; with no biome 2
                // either, the floor is 20.
                r[1] = r[2] > 0 ? r[2] * 0.6f : 20f;
                quadro.Append(" 1=estimado " + r[1].ToString("0"));
            }
            // Cada bioma tem de valer estritamente mais que o anterior.
            for (int bioma = 2; bioma <= BiomaMaximo; bioma++)
            {
                // Compared with the already adjusted previous biome, so fixes cascade upward.
                if (r[bioma] > r[bioma - 1]) continue;
                int depois = bioma + 1;
                while (depois <= BiomaMaximo && r[depois] <= r[bioma - 1]) depois++;
                // Spreads the gap evenly up to the next higher biome: with 20, 30, 25, 40, biome 3
                // finds biome 4 and becomes 30 + (40 − 30) / 2 = 35. With no higher biome after
                // it, it becomes 1.25 times the previous one.
                r[bioma] = depois <= BiomaMaximo ? r[bioma - 1] + (r[depois] - r[bioma - 1]) / (depois - bioma + 1)
                    : r[bioma - 1] * 1.25f;
                quadro.Append(" " + bioma + "=ajustado " + r[bioma].ToString("0"));
            }
            // One log line per ladder lists the chosen reference, estimate or adjustment for each
            // biome.
            Plugin.Log.LogInfo(quadro.ToString());
            return r;
        }

        // A referência pode ser a soma de dois itens (arco+flecha).
        private static float ForcaDaReferencia(string referencia)
        {
            float total = 0;
            foreach (string parte in referencia.Split('+'))
            {
                float valor = ForcaDoItem(parte.Trim());
                // Any missing part zeroes the whole candidate, so MontarRegua skips it instead of
                // counting a bow without its arrow.
                if (valor <= 0) return 0;
                total += valor;
            }
            return total;
        }

        // O maior dano (cortante, perfurante ou contundente) do item de referência.
        private static float ForcaDoItem(string prefab)
        {
            GameObject prefabDoItem = ObjectDB.instance.GetItemPrefab(prefab);
            ItemDrop drop = prefabDoItem != null ? prefabDoItem.GetComponent<ItemDrop>() : null;
            if (drop == null) return 0;
            HitData.DamageTypes d = drop.m_itemData.m_shared.m_damages;
            // Only the three physical types count; elemental damage on the reference is ignored.
            return Mathf.Max(d.m_slash, Mathf.Max(d.m_pierce, d.m_blunt));
        }

        // O bloqueio do item de referência; na soma de duas partes vale a primeira.
        private static float BloqueioDaReferencia(string referencia)
        {
            // For "bow+arrow" references only the bow's block power is used.
            string parte = referencia.Split('+')[0].Trim();
            GameObject prefabDoItem = ObjectDB.instance.GetItemPrefab(parte);
            ItemDrop drop = prefabDoItem != null ? prefabDoItem.GetComponent<ItemDrop>() : null;
            return drop != null ? drop.m_itemData.m_shared.m_blockPower : 0;
        }

        // O bloqueio da arma: a fração da defesa sobre a régua de bloqueio, com piso de
        // BloqueioMinimo; sem régua, o bloqueio do próprio modelo.
        internal static float Bloqueio(ArmaEspectral arma, Player player)
        {
            // Only weapons with FracaoDaDefesa use a block ladder; the bow falls back to its
            // model's block power.
            float[] regua = arma.FracaoDaDefesa != null ? ReguaDeDefesa(arma) : null;
            if (regua == null)
            {
                ItemDrop.ItemData.SharedData dados = DadosDoModelo(arma);
                return dados != null ? dados.m_blockPower : BloqueioMinimo;
            }
            // Example: ladder 40 and fraction 0.5 give 20; fraction 0.05 gives 2, raised to the
            // floor of 3.
            return Mathf.Max(BloqueioMinimo, Mathf.Round(regua[BiomaAlcancado(player)] * arma.FracaoDaDefesa()));
        }

        private static ItemDrop.ItemData.SharedData DadosDoModelo(ArmaEspectral arma)
        {
            // The essence reads its model data from its first element.
            GameObject prefab = arma.Elementos != null && arma.Elementos.Count > 0
                ? arma.Elementos[0].PrefabCriado
                : arma.PrefabCriado;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return drop != null ? drop.m_itemData.m_shared : null;
        }

        internal static string TextoDaDefesa(ArmaEspectral arma, Player player)
        {
            ItemDrop.ItemData.SharedData dados = DadosDoModelo(arma);
            string bloqueio = Idioma.Num(Bloqueio(arma, player), "0");
            // Uses a parry bonus of 1 when no model data exists.
            string aparo = Catalogo.Numero(dados != null ? dados.m_timedBlockBonus : 1f);
            if (arma.FracaoDaDefesa == null)
                return Idioma.T("arma.defesa.arco", ("bloqueio", bloqueio), ("aparo", aparo));
            return Idioma.T("arma.defesa.bioma", ("bloqueio", bloqueio), ("aparo", aparo),
                       ("fracao", Idioma.Num(arma.FracaoDaDefesa() * 100f, "0")),
                       ("bioma", NomeBioma[BiomaAlcancado(player)]),
                       ("minimo", Idioma.Num(BloqueioMinimo, "0")))
                   + " " + Idioma.T(arma.Elementos != null ? "arma.defesa.mago" : "arma.defesa.escudo");
        }

        internal static string DescricaoDoDano(ArmaEspectral arma, Player player)
        {
            return Ramos.ResumoDoDano(arma, player);
        }

        internal static HitData.DamageTypes DanoAtual(ArmaEspectral arma, Player player)
        {
            // Uses the currently chosen element, while Dano uses the element of the given item, so
            // the two differ when the held essence is not the chosen one.
            return Calcular(arma, player, arma.Elementos != null ? EssenciaDoMago.Escolhido(player) : null);
        }

        internal static HitData.DamageTypes Dano(ArmaEspectral arma, Player player, ItemDrop.ItemData item)
        {
            return Calcular(arma, player, EssenciaDoMago.DoItem(item));
        }

        internal static HitData.DamageTypes DanoDoElemento(ArmaEspectral arma, Player player,
            ElementoDaEssencia elemento) => Calcular(arma, player, elemento);

        private static HitData.DamageTypes Calcular(ArmaEspectral arma, Player player, ElementoDaEssencia elemento)
        {
            float forca = Forca(arma, player);
            if (elemento != null)
            {
                float bonus = 1f + Ramos.BonusDaEssencia(player, arma, elemento);
                // The element spreads forca × bonus × multiplier over its damage types; the same
                // amount is then added again as blunt, and fire is scaled by the burn multiplier.
                // Example: forca 50, bonus 0.2 and multiplier 1 pass 60 to the element and add 60
                // blunt.
                HitData.DamageTypes total = elemento.Dano(forca * bonus * EssenciaDoMago.MultiplicadorDoElemento(elemento));
                total.m_blunt += forca * bonus * EssenciaDoMago.MultiplicadorDoElemento(elemento);
                total.m_fire *= Ramos.MultiplicadorDaQueimadura(player, arma, elemento);
                return total;
            }
            HitData.DamageTypes d = new HitData.DamageTypes();
            switch (arma.TipoDeDano)
            {
                case HitData.DamageType.Pierce: d.m_pierce = forca; break;
                case HitData.DamageType.Blunt: d.m_blunt = forca; break;
                case HitData.DamageType.Fire: d.m_fire = forca; break;
                // Slash and any type not listed above fall here as slash.
                default: d.m_slash = forca; break;
            }
            // Branch bonuses can add elemental damage on top of the physical base.
            Ramos.SomarElementos(player, arma, forca, ref d);
            return d;
        }

        // --- invocar e guardar ------------------------------------------------

        internal static ItemDrop.ItemData Invocada(Player player)
        {
            if (player == null) return null;
            // Hidden slots count too, so a weapon the game has put away is still found; slots are
            // checked right, left, hidden right, hidden left.
            ItemDrop.ItemData[] equipados = { player.m_rightItem, player.m_leftItem, player.m_hiddenRightItem, player.m_hiddenLeftItem };
            foreach (ItemDrop.ItemData item in equipados)
                if (EhEspectral(item)) return item;
            return null;
        }

        internal static bool NaMao(Player player, ItemDrop.ItemData item)
        {
            // Only the visible hands count; hidden slots return false.
            return item != null && (item == player.m_rightItem || item == player.m_leftItem);
        }

        // Intervalo mínimo entre duas animações de equipar.
        private const float GestoTempoDeEspera = 0.8f;

        private static void Gesto(Player player)
        {
            // Skipped when disabled, in combat, or within 0.8 s of the last gesture.
            if (!Plugin.GestoDaArma.Value || Poderes.EmCombate
                || Time.time - ultimoGesto < GestoTempoDeEspera) return;
            ultimoGesto = Time.time;
            player.m_zanim.SetTrigger("equip_hip");
        }

        // A arma da classe está invocada (e não está sendo guardada).
        internal static bool InvocadaDaClasse(Player player, ArmaEspectral arma)
        {
            return arma != null && guardando == null
                && DoItem(Invocada(player)) == arma;
        }

        internal static bool Guardando => guardando != null;

        // Guarda a arma invocada, ou invoca a do poder escolhido.
        internal static void Alternar(Player player)
        {
            // Presses during a stow are ignored so the queue cannot be overwritten.
            if (guardando != null) return;
            ItemDrop.ItemData invocada = Invocada(player);
            if (invocada != null)
            {
                // Stowing also drops any summon still waiting.
                invocarAte = 0f;
                Guardar(player, invocada, null);
                return;
            }
            if (invocarAte > 0f)
            {
                // A second press while a summon is waiting cancels it instead of queuing another.
                invocarAte = 0f;
                return;
            }
            Poder poder = Poderes.Escolhido(player);
            ArmaEspectral arma = DoPoder(poder);
            if (arma == null)
            {
                player.Message(MessageHud.MessageType.Center,
                    poder == Poder.Nenhum ? Poderes.ComoEscolher
                        : Idioma.T("arma.nao_existe", ("poder", Poderes.Nome[(int)poder])));
                return;
            }
            PedirInvocacao(player, arma);
        }

        // Invoca já, ou espera o fim do ataque ou da esquiva (AtualizarFila).
        private static void PedirInvocacao(Player player, ArmaEspectral arma)
        {
            // Without a usable element the essence is not summoned or queued.
            if (arma.Elementos != null && !EssenciaDoMago.PodeDisparar(player))
            {
                player.Message(MessageHud.MessageType.Center, EssenciaDoMago.AvisoSemElemento);
                return;
            }
            if (player.InAttack() || player.InDodge())
            {
                // Waits up to EsperaMaxima; AtualizarFila summons once the action ends or drops
                // the request at the deadline.
                invocarAte = Time.time + EsperaMaxima;
                return;
            }
            Invocar(player, arma);
        }

        // Guarda a arma depois do gesto; fora da mão, guarda na hora.
        private static void Guardar(Player player, ItemDrop.ItemData item, ArmaEspectral depois)
        {
            // A weapon sitting in a hidden slot is unequipped at once, without gesture or queue.
            if (!NaMao(player, item))
            {
                player.UnequipItem(item, false);
                return;
            }
            guardando = item;
            guardarEm = Time.time + TempoDeGuardar;
            depoisDeGuardar = depois;
            // The stow is recorded when it starts, even though the unequip happens later in
            // AtualizarFila.
            InvocacaoDaArma.Gravar(player, InvocacaoDaArma.Guardar, item);
            Gesto(player);
        }

        // Ao trocar de classe, a arma da classe antiga é guardada e, se estava na mão, a
        // da nova é invocada em seguida. Devolve se a troca fica a cargo desta fila.
        internal static bool AoTrocarDeClasse(Player player)
        {
            ArmaEspectral nova = DoPoder(Poderes.Escolhido(player));
            if (guardando != null)
            {
                // Only retargets a stow that already had a follow-up, so a plain stow stays plain.
                if (depoisDeGuardar != null) depoisDeGuardar = nova;
                return true;
            }
            if (invocarAte > 0f) return true;
            ItemDrop.ItemData invocada = Invocada(player);
            // Nothing to do when no weapon is out or the summoned one already belongs to the new
            // power.
            if (invocada == null || DoItem(invocada) == nova) return false;
            bool naMao = NaMao(player, invocada);
            Guardar(player, invocada, naMao ? nova : null);
            // A weapon in a hidden slot was stowed at once, so the caller handles the rest and
            // gets false.
            return naMao;
        }

        internal static void ChamarNaMao(Player player, ArmaEspectral arma)
        {
            if (guardando != null)
            {
                depoisDeGuardar = arma;
                return;
            }
            if (invocarAte > 0f) return;
            ItemDrop.ItemData invocada = Invocada(player);
            // Unequips at once, without the stow gesture, before requesting the new weapon.
            if (invocada != null) player.UnequipItem(invocada, false);
            PedirInvocacao(player, arma);
        }

        // Conclui a arma que está sendo guardada e a invocação que esperava.
        internal static void AtualizarFila(Player player)
        {
            if (guardando != null)
            {
                bool naMao = NaMao(player, guardando);
                // Death clears the stow and its follow-up without unequipping anything.
                if (player.IsDead())
                {
                    guardando = null;
                    depoisDeGuardar = null;
                    return;
                }
                // Waits out TempoDeGuardar only while the weapon is still in hand; if it left the
                // hand, the stow finishes now.
                if (naMao && Time.time < guardarEm) return;
                ItemDrop.ItemData item = guardando;
                ArmaEspectral depois = depoisDeGuardar;
                guardando = null;
                depoisDeGuardar = null;
                // Unequips only if the item is still in some slot; the follow-up summon runs only
                // if it was in hand.
                if (naMao || item == player.m_hiddenRightItem || item == player.m_hiddenLeftItem)
                {
                    player.UnequipItem(item, false);
                    if (naMao && depois != null) PedirInvocacao(player, depois);
                }
                return;
            }
            if (invocarAte <= 0f) return;
            // Past the deadline or on death, the pending request is simply dropped.
            if (Time.time > invocarAte || player.IsDead())
            {
                invocarAte = 0f;
                return;
            }
            if (player.InAttack() || player.InDodge()) return;
            invocarAte = 0f;
            // Looks the weapon up again from the currently chosen power, not from the request that
            // started the wait.
            ArmaEspectral arma = DoPoder(Poderes.Escolhido(player));
            if (arma != null && Invocada(player) == null) Invocar(player, arma);
        }

        internal static bool Invocar(Player player, ArmaEspectral arma)
        {
            if (arma.Elementos != null && !EssenciaDoMago.PodeDisparar(player))
            {
                player.Message(MessageHud.MessageType.Center, EssenciaDoMago.AvisoSemElemento);
                return false;
            }
            GameObject prefab = PrefabPara(arma, player);
            if (prefab == null)
            {
                Plugin.Log.LogWarning(NomePara(arma, player) + ": o prefab não foi criado.");
                return false;
            }
            // Each summon is a fresh item at quality 1 and full durability, tied to its prefab so
            // DoItem recognizes it.
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_dropPrefab = prefab;
            item.m_stack = 1;
            item.m_quality = 1;
            item.m_durability = item.GetMaxDurability();
            // On a failed equip nothing is recorded and no gesture plays.
            if (!player.EquipItem(item, false))
            {
                player.Message(MessageHud.MessageType.Center, Idioma.T("arma.nao_invocou"));
                return false;
            }
            InvocacaoDaArma.Gravar(player, InvocacaoDaArma.Invocar, item);
            Gesto(player);
            EssenciaDoMago.AoInvocar(item);
            return true;
        }

        // Cria os itens uma vez, quando os prefabs do jogo estão disponíveis.
        internal static void Registrar()
        {
            // CriarItens unsubscribes itself, so the items are built only once.
            Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable += CriarItens;
            // Renames existing prefabs whenever the language changes.
            Idioma.Mudou += TraduzirItens;
        }

        // O nome e a descrição no idioma escolhido, também os de cada elemento da essência.
        private static void TraduzirItens()
        {
            foreach (ArmaEspectral arma in Todas)
            {
                if (arma.Elementos == null)
                {
                    // Plain weapons keep one prefab; the essence renames each element prefab with
                    // that element's name and the shared description.
                    Nomear(arma.PrefabCriado, arma.Nome, arma.Descricao);
                    continue;
                }
                foreach (ElementoDaEssencia el in arma.Elementos)
                    Nomear(el.PrefabCriado, el.NomeDaEssencia, arma.Descricao);
            }
        }

        private static void Nomear(GameObject prefab, string nome, string descricao)
        {
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (drop == null) return;
            // Changes the prefab's shared data, which is where the names and descriptions come
            // from.
            drop.m_itemData.m_shared.m_name = nome;
            drop.m_itemData.m_shared.m_description = descricao;
        }

        private static void CriarItens()
        {
            // Unsubscribes before building so a later event cannot run it twice.
            Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable -= CriarItens;
            foreach (ArmaEspectral arma in Todas)
                try
                {
                    if (arma.Elementos != null) EssenciaDoMago.CriarItens(arma);
                    else CriarItem(arma);
                }
                catch (System.Exception e)
                {
                    // A failure in one weapon is logged and the others are still built.
                    Plugin.Log.LogError(arma.Id + ": erro ao criar o item: " + e);
                }
        }

        private static void CriarItem(ArmaEspectral arma)
        {
            // Modelo: o primeiro dos listados que existir no jogo.
            string escolhido = arma.Modelos.FirstOrDefault(
                nome => Jotunn.Managers.PrefabManager.Instance.GetPrefab(nome) != null);
            // Without any listed model in the game, the weapon gets no prefab and Invocar later
            // logs that it was not created.
            if (escolhido == null)
            {
                Plugin.Log.LogWarning(arma.Id + ": nenhum modelo do jogo encontrado (" + string.Join(", ", arma.Modelos) + ").");
                return;
            }
            // Clones the chosen vanilla model under the weapon's Prefab name, which PorPrefab uses
            // to recognize it.
            Jotunn.Entities.CustomItem item = new Jotunn.Entities.CustomItem(arma.Prefab, escolhido);
            if (item.ItemPrefab == null || item.ItemDrop == null)
            {
                Plugin.Log.LogWarning(arma.Id + ": não deu para copiar " + escolhido + ".");
                return;
            }
            var dados = item.ItemDrop.m_itemData.m_shared;
            // Captured before m_icons is replaced below.
            Sprite iconeDoModelo = dados.m_icons != null && dados.m_icons.Length > 0 ? dados.m_icons[0] : null;
            dados.m_name = arma.Nome;
            dados.m_description = arma.Descricao;
            // A arma é invocação: sem peso, sem valor, sem qualidade e sem desgaste.
            dados.m_weight = 0;
            dados.m_value = 0;
            // Single quality and no per-level damage, since power comes from Forca and the
            // purchased level.
            dados.m_maxQuality = 1;
            dados.m_useDurability = false;
            dados.m_canBeReparied = false;
            dados.m_teleportable = true;
            dados.m_damagesPerLevel = new HitData.DamageTypes();
            // Runs after the base stats and before Ajustar, so the bow's arrow numbers are added
            // onto the copied attack.
            string numerosDeOndeCopiar = CopiarNumeros(arma, escolhido, dados); // traz os ataques do modelo de referência
            arma.Ajustar?.Invoke(dados);
            // Gilded icon first, then the model's own, then the tree icon as a last resort.
            arma.Icone = iconeDoModelo != null ? VisualEspectral.Dourar(iconeDoModelo) : null;
            if (arma.Icone == null)
                arma.Icone = iconeDoModelo != null ? iconeDoModelo : Icone.Arvore;
            dados.m_icons = new[] { arma.Icone };
            // Os detalhes só entram no primeiro modelo; se falharem, o modelo sai limpo.
            if (arma.Enfeitar != null && escolhido == arma.Modelos[0])
                try { arma.Enfeitar(item.ItemPrefab); }
                catch (System.Exception e)
                {
                    // The error is logged and the weapon is still registered without the details.
                    Plugin.Log.LogWarning(arma.Id + ": os detalhes do modelo ficaram de fora: " + e);
                }
            VisualEspectral.Aplicar(item.ItemPrefab);
            // PrefabCriado is set only after a successful build; every earlier return leaves it
            // null.
            Jotunn.Managers.ItemManager.Instance.AddItem(item);
            arma.PrefabCriado = item.ItemPrefab;
            Plugin.Log.LogInfo("Item pronto: " + arma.Id + " (modelo " + escolhido
                               + ", números de " + numerosDeOndeCopiar + ").");
        }

        // Copia os ataques e os números de combate de NumerosDe; devolve de onde vieram.
        private static string CopiarNumeros(ArmaEspectral arma, string modelo, ItemDrop.ItemData.SharedData dados)
        {
            // Nothing to copy when there is no reference or the model already is the reference.
            if (arma.NumerosDe == null || arma.NumerosDe == modelo) return modelo;
            GameObject referencia = Jotunn.Managers.PrefabManager.Instance.GetPrefab(arma.NumerosDe);
            ItemDrop drop = referencia != null ? referencia.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                Plugin.Log.LogWarning(arma.Id + ": não achei " + arma.NumerosDe + "; ficam os números de " + modelo + ".");
                return modelo;
            }
            ItemDrop.ItemData.SharedData doModeloDeReferencia = drop.m_itemData.m_shared;
            // Attacks are replaced only when the reference has them; the other fields below are
            // always copied.
            if (doModeloDeReferencia.m_attack != null) dados.m_attack = doModeloDeReferencia.m_attack.Clone();
            if (doModeloDeReferencia.m_secondaryAttack != null) dados.m_secondaryAttack = doModeloDeReferencia.m_secondaryAttack.Clone();
            dados.m_toolTier = doModeloDeReferencia.m_toolTier;
            dados.m_attackForce = doModeloDeReferencia.m_attackForce;
            dados.m_backstabBonus = doModeloDeReferencia.m_backstabBonus;
            dados.m_movementModifier = doModeloDeReferencia.m_movementModifier;
            dados.m_equipDuration = doModeloDeReferencia.m_equipDuration;
            dados.m_timedBlockBonus = doModeloDeReferencia.m_timedBlockBonus;
            dados.m_deflectionForce = doModeloDeReferencia.m_deflectionForce;
            dados.m_blockAdrenaline = doModeloDeReferencia.m_blockAdrenaline;
            dados.m_perfectBlockAdrenaline = doModeloDeReferencia.m_perfectBlockAdrenaline;
            return arma.NumerosDe;
        }

        // O arco não gasta flechas: soma ao próprio disparo os números da flecha de madeira
        // do jogo e dispara uma flecha espectral.
        private static void SemFlechas(ItemDrop.ItemData.SharedData dadosNoModelo)
        {
            dadosNoModelo.m_ammoType = "";
            GameObject flechaPrefab = Jotunn.Managers.PrefabManager.Instance.GetPrefab("ArrowWood");
            ItemDrop flecha = flechaPrefab != null ? flechaPrefab.GetComponent<ItemDrop>() : null;
            if (flecha == null)
            {
                Plugin.Log.LogWarning("Arco Espectral: não achei a flecha de madeira do jogo; o arco não vai atirar.");
                return;
            }
            Attack ataqueDaFlecha = flecha.m_itemData.m_shared.m_attack;
            Attack ataqueDoArco = dadosNoModelo.m_attack;
            // The bow keeps its own values and adds the arrow's, so the shot behaves like a bow
            // firing a wood arrow.
            ataqueDoArco.m_projectileVel += ataqueDaFlecha.m_projectileVel;
            ataqueDoArco.m_projectileVelMin += ataqueDaFlecha.m_projectileVelMin;
            ataqueDoArco.m_projectileAccuracy += ataqueDaFlecha.m_projectileAccuracy;
            ataqueDoArco.m_projectileAccuracyMin += ataqueDaFlecha.m_projectileAccuracyMin;
            ataqueDoArco.m_attackHitNoise += ataqueDaFlecha.m_attackHitNoise;
            // The arrow's draw curve replaces the bow's only when it has one.
            if (ataqueDaFlecha.m_drawVelocityCurve != null)
                ataqueDoArco.m_drawVelocityCurve = ataqueDaFlecha.m_drawVelocityCurve;
            GameObject flechaEspectral = CriarFlechaEspectral(ataqueDaFlecha.m_attackProjectile);
            // Without a spectral projectile the bow keeps whatever projectile its attack already
            // had.
            if (flechaEspectral != null) ataqueDoArco.m_attackProjectile = flechaEspectral;
        }

        // O projétil espectral: clone do projétil da flecha do jogo, com o visual e a luz.
        private static GameObject CriarFlechaEspectral(GameObject projetil)
        {
            if (projetil == null)
            {
                Plugin.Log.LogWarning("Arco Espectral: não achei o projétil da flecha do jogo; o arco não vai atirar.");
                return null;
            }
            // Clones the vanilla arrow's projectile under a fixed name, then adds the spectral
            // look and light before registering it.
            GameObject flechaEspectral = Jotunn.Managers.PrefabManager.Instance.CreateClonedPrefab(
                "evlalin_FlechaEspectral", projetil);
            VisualEspectral.Aplicar(flechaEspectral);
            VisualEspectral.AdicionarLuz(flechaEspectral.transform, 1.5f, 1f);
            // Registered with the prefab manager so the game can spawn it when the bow fires.
            Jotunn.Managers.PrefabManager.Instance.AddPrefab(flechaEspectral);
            Plugin.Log.LogInfo("Flecha espectral criada a partir de " + projetil.name + ".");
            return flechaEspectral;
        }
    }
}
