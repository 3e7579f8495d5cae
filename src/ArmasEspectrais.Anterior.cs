/*
 * Defines the weapons a chosen power can summon, and handles their level, damage, creation and
 * summoning. Registrar hooks CriarItens to Jotunn's vanilla-prefabs event. CriarItens clones a
 * game model for each weapon, or hands the element variants to EssenciaDoMago, and stores the
 * resulting prefab on the ArmaEspectral. Damage starts from a per-weapon ruler that Regua builds
 * lazily from reference items, one value per biome. Forca scales the value for the biome reached
 * by a config fraction and a level bonus, and Calcular splits it into damage types. Alternar
 * toggles the weapon from the hotkey and queues the summon in invocarAte while the player attacks
 * or dodges; AtualizarFila must run every frame to serve that queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection.Emit;
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos
{
    // As armas invocadas pelo poder: clones das armas do jogo, com o dano dado pela régua do
    // bioma alcançado. A aparência espectral vem do VisualEspectral.
    internal sealed class ArmaEspectral
    {
        /// <summary>
        /// Forms the m_customData key through Chave, so two weapons sharing an Id would share one
        /// level.
        /// </summary>
        internal string Id;                         // parte da chave do nível
        internal string Nome;                       // nome no jogo
        internal string Descricao;
        internal Poder Poder;                       // de qual poder é a arma
        /// <summary>
        /// CriarItem creates the item under this name and PorPrefab maps the name back to the
        /// weapon; the essence weapon leaves it null and is found through its element prefabs
        /// instead.
        /// </summary>
        internal string Prefab;
        internal HitData.DamageType TipoDeDano;     // tipo do dano sem elemento
        internal string NomeDoDano;                 // texto do tipo de dano
        /// <summary>
        /// CriarItem tries these names in order and copies the first one the game has.
        /// </summary>
        internal string[] Modelos;                  // o primeiro modelo do jogo que existir é copiado
        /// <summary>
        /// Indexed by biome 1..8, with index 0 unused; every entry from 1 to 8 must be non-null,
        /// though an empty array is allowed and Regua then fills that biome in.
        /// </summary>
        internal string[][] Referencias;            // armas de referência por bioma (1..8)
        /// <summary>
        /// Optional hook that CriarItem runs on the cloned shared data after the generic settings,
        /// so it can override them.
        /// </summary>
        internal Action<ItemDrop.ItemData.SharedData> Ajustar;
        internal List<ElementoDaEssencia> Elementos; // não nulo: dano e aparência pelo elemento escolhido
        /// <summary>
        /// Set only at the end of a successful CriarItem; while it is null, Invocar refuses to
        /// summon the weapon.
        /// </summary>
        internal GameObject PrefabCriado;
        internal Sprite Icone;
        /// <summary>
        /// Cached ruler indexed by biome, built on the first Forca call after ObjectDB has items.
        /// </summary>
        internal float[] Regua;
        internal string Chave => "evlalin.talentos.arma." + Id;
        /// <summary>
        /// Preposition used in the messages; the bow overrides it with "do".
        /// </summary>
        internal string De = "da";
    }

    internal static class ArmasEspectrais
    {
        /// <summary>
        /// Sizes each ruler (BiomaMaximo + 1 slots) and caps BiomaAlcancado, so biome values index
        /// NomeBioma and the rulers directly.
        /// </summary>
        internal const int BiomaMaximo = 8;

        /// <summary>
        /// Index 0 is empty so that a biome number from 1 to 8 can be used directly as the index.
        /// </summary>
        internal static readonly string[] NomeBioma = {
            "", "Prado", "Floresta negra", "Pântano", "Montanha",
            "Planície", "Terras nevoadas", "Terras Cinzentas", "Norte profundo" };

        /// <summary>
        /// Shared by the sword and the essence weapon; biome 8 has no reference, so Regua
        /// extrapolates it as 1.25 × biome 7.
        /// </summary>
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
            new string[0]
        };

        /// <summary>
        /// DoPoder returns the first entry with a given power, so only one weapon per power is ever
        /// reached.
        /// </summary>
        internal static readonly List<ArmaEspectral> Todas = new List<ArmaEspectral>
        {
            new ArmaEspectral {
                Id = "espada", Nome = "Espada Espectral", Descricao = "Espada de uma mão invocada pela Essência de Valheim. O escudo continua valendo.",
                Poder = Poder.Berserker, Prefab = "evlalin_EspadaEspectral",
                TipoDeDano = HitData.DamageType.Slash, NomeDoDano = "cortante",
                Modelos = new[] { "SwordBlackmetal", "SwordIron" },
                Referencias = ReguaDeUmaMao
            },
            new ArmaEspectral {
                Id = "arco", Nome = "Arco Espectral", De = "do",
                Descricao = "Arco invocado pela Essência de Valheim. Não usa flechas: atira flechas espectrais.",
                Poder = Poder.Vigilante, Prefab = "evlalin_ArcoEspectral",
                TipoDeDano = HitData.DamageType.Pierce, NomeDoDano = "perfurante",
                Modelos = new[] { "BowHuntsman", "BowFineWood", "Bow" },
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
                    new string[0]
                },
                Ajustar = SemFlechas
            },
            new ArmaEspectral {
                Id = "essencia", Nome = "Essência", Descricao = "Essência de Valheim atirada da mão: esmagador mais o elemento escolhido. Gasta 30 de eitr por disparo.",
                Poder = Poder.Iluminado, Referencias = ReguaDeUmaMao, Elementos = EssenciaDoMago.Elementos
            },
        };

        /// <summary>
        /// Static initializers run in textual order, so Todas is already filled when this runs.
        /// </summary>
        private static readonly Dictionary<string, ArmaEspectral> PorPrefab = MontarPorPrefab();

        private const float EsperaMaxima = 1.5f;

        private static Dictionary<string, ArmaEspectral> MontarPorPrefab()
        {
            var porPrefab = new Dictionary<string, ArmaEspectral>();
            // Maps each weapon's own prefab and each of its element prefabs to the weapon; a
            // repeated name keeps the last weapon written.
            foreach (ArmaEspectral arma in Todas)
            {
                if (arma.Prefab != null) porPrefab[arma.Prefab] = arma;
                if (arma.Elementos != null) foreach (ElementoDaEssencia e in arma.Elementos) porPrefab[e.Prefab] = arma;
            }

            return porPrefab;
        }

        internal static string NomePara(ArmaEspectral arma, Player player)
        {
            // The essence weapon takes its name from the element the player has selected at the
            // moment of the call.
            return arma.Elementos != null ? "Essência de " + EssenciaDoMago.Escolhido(player).Nome : arma.Nome;
        }

        internal static Sprite IconePara(ArmaEspectral arma, Player player)
        {
            // Falls back to the weapon's own icon when the weapon has no elements or the element
            // has no icon.
            Sprite tingido = arma.Elementos != null ? EssenciaDoMago.Escolhido(player).Icone : null;
            return tingido != null ? tingido : arma.Icone;
        }

        private static GameObject PrefabPara(ArmaEspectral arma, Player player)
        {
            return arma.Elementos != null ? EssenciaDoMago.Escolhido(player).PrefabCriado : arma.PrefabCriado;
        }

        internal static ArmaEspectral DoPoder(Poder poder)
        {
            // Returns null for Poder.None and for powers without a weapon; Alternar turns that
            // into a message.
            return Todas.FirstOrDefault(a => a.Poder == poder);
        }

        internal static ArmaEspectral DoItem(ItemDrop.ItemData item)
        {
            // Matches on the drop prefab's name, which is why Invocar sets m_dropPrefab on the
            // clone; an item without a drop prefab is never spectral.
            return item != null && item.m_dropPrefab != null &&
                PorPrefab.TryGetValue(item.m_dropPrefab.name, out ArmaEspectral arma) ? arma : null;
        }

        internal static bool EhEspectral(ItemDrop.ItemData item)
        {
            return DoItem(item) != null;
        }

        internal static int Nivel(Player player, ArmaEspectral arma)
        {
            // A null player, a missing key or unparsable text gives level 1; stored values below 1
            // are raised to 1.
            return player != null && player.m_customData.TryGetValue(arma.Chave, out string texto) &&
                int.TryParse(texto, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)
                    ? Math.Max(1, n)
                    : 1;
        }

        internal static long CustoDoNivel(int nivelDesejado)
        {
            // Doubles per level: with a base of 100, level 2 costs 200 and level 3 costs 400;
            // level 1 and below cost nothing.
            return nivelDesejado > 1
                ? (long)Math.Round(Plugin.CustoBaseArma.Value * Math.Pow(2, nivelDesejado - 1))
                : 0;
        }

        internal static int LimiteDaPotencia(Player player)
        {
            return BiomaAlcancado(player);
        }

        internal static string ComprarNivel(Player player, ArmaEspectral arma)
        {
            int atual = Nivel(player, arma);
            int limite = LimiteDaPotencia(player);
            // At the cap nothing is spent; limite is 1..8 here, so NomeBioma[limite] is always a
            // real biome name.
            if (atual >= limite)
                return string.Format("A Potência {0} {1} está no limite do bioma ({2} = {3}). Derrote o próximo chefe para subir mais.",
                    arma.De, arma.Nome, NomeBioma[limite], limite);
            int proximo = atual + 1;
            long custo = CustoDoNivel(proximo);
            // The new level is written only after Gastar succeeds, so a failed payment leaves the
            // level unchanged.
            if (!Essencia.Gastar(player, custo))
                return string.Format("Falta Essência: a Potência {0} {1} {2} custa {3}.",
                    proximo, arma.De, arma.Nome, Essencia.Formatar(custo));

            // Uses the invariant culture to match the parse in Nivel.
            player.m_customData[arma.Chave] = proximo.ToString(CultureInfo.InvariantCulture);
            return string.Format("Potência {0} {1} subiu para o nível {2}.", arma.De, arma.Nome, proximo);
        }

        internal static int BiomaAlcancado(Player player)
        {
            // Starts at 1, so a player with no bosses defeated still has biome 1.
            int maximo = 1;
            // Takes the highest defeated index rather than a count. Defeating only the third boss
            // (i = 2) unlocks biome 4 even if earlier bosses live; more than seven bosses would
            // still be capped at 8.
            for (int i = 0; i < Chefes.Todos.Count; i++)
                if (Chefes.Derrotado(player, Chefes.Todos[i]))
                    maximo = Mathf.Max(maximo, i + 2); // derrotou o chefe do bioma i+1: libera o bioma i+2

            return Mathf.Min(maximo, BiomaMaximo);
        }

        // Regua do mundo: o pico da primeira referência que existir no bioma; falta preenche a
        // partir da vizinha (1 do 2 × 0.6, buracos no meio da escada).
        internal static float Forca(ArmaEspectral arma, Player player)
        {
            // Before ObjectDB is loaded there is no ruler, and the damage is 0.
            var regua = Regua(arma);
            if (regua == null) return 0f;
            int nivel = Mathf.Max(1, Nivel(player, arma));
            // For example, a ruler value of 100, a fraction of 0.8, a 10% bonus per level and
            // level 3 give 100 × 0.8 × 1.2 = 96.
            return regua[BiomaAlcancado(player)] * Plugin.FracaoDoBioma.Value *
                   (1f + Plugin.BonusPorNivelArma.Value / 100f * (nivel - 1));
        }

        private static float[] Regua(ArmaEspectral arma)
        {
            if (arma.Regua != null) return arma.Regua;
            // Returns without caching, so the next call tries again once the game's items exist.
            if (ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0) return null; // prefabs do jogo ainda não vieram
            var regua = new float[BiomaMaximo + 1];
            var log = new StringBuilder("Régua de dano " + arma.De + " " + arma.Nome + ":");
            for (int bioma = 1; bioma <= BiomaMaximo; bioma++)
            {
                // The first reference with positive strength sets the biome, and later references
                // in that biome are ignored.
                foreach (string referencia in arma.Referencias[bioma])
                {
                    float forca = ForcaDaReferencia(referencia);
                    if (forca > 0f)
                    {
                        regua[bioma] = forca;
                        log.Append(string.Format(" {0}={1} {2:0}", bioma, referencia, forca));
                        break;
                    }
                }
            }

            // For example, regua[2] = 50 estimates biome 1 at 30.
            if (regua[1] <= 0f)
            {
                // Sem referência no bioma 1: 60% do bioma 2, ou 20 quando não há nenhuma.
                regua[1] = regua[2] > 0f ? regua[2] * 0.6f : 20f;
                log.Append(string.Format(" 1=estimado {0:0}", regua[1]));
            }

            // Forces the ruler to rise strictly. A value not above the previous one is
            // interpolated toward the next higher biome; if none exists, it becomes 25% over the
            // previous. For example, [1] = 20, [2] = 0, [3] = 50 gives [2] = 20 + 30 / 2 = 35, and
            // an empty biome 8 after [7] = 80 becomes 100.
            for (int bioma = 2; bioma <= BiomaMaximo; bioma++)
            {
                if (regua[bioma] > regua[bioma - 1]) continue;
                int proximo = bioma + 1;
                while (proximo <= BiomaMaximo && regua[proximo] <= regua[bioma - 1]) proximo++;
                regua[bioma] = proximo <= BiomaMaximo
                    ? regua[bioma - 1] + (regua[proximo] - regua[bioma - 1]) / (proximo - bioma + 1)
                    : regua[bioma - 1] * 1.25f;
                log.Append(string.Format(" {0}=ajustado {1:0}", bioma, regua[bioma]));
            }

            Plugin.Log.LogInfo(log.ToString());
            // The assignment caches the ruler, and the ruler is returned.
            return arma.Regua = regua;
        }

        // "A+B" soma as peças (arco + flecha).
        private static float ForcaDaReferencia(string referencia)
        {
            float soma = 0f;
            // Every part must resolve to positive damage, and the reference is the sum of the
            // parts, e.g. a bow plus its arrow.
            foreach (string parte in referencia.Split('+'))
            {
                float forca = ForcaDoItem(parte.Trim());
                if (forca <= 0f) return 0f; // sem algum dos pedaços a referência não vale
                soma += forca;
            }

            return soma;
        }

        private static float ForcaDoItem(string prefab)
        {
            // ObjectDB.instance is non-null here because Regua checks it before any reference is
            // read.
            GameObject gameObject = ObjectDB.instance.GetItemPrefab(prefab);
            ItemDrop item = gameObject != null ? gameObject.GetComponent<ItemDrop>() : null;
            if (item == null) return 0f;
            HitData.DamageTypes dano = item.m_itemData.m_shared.m_damages;
            // Uses only the largest of slash, pierce and blunt; elemental damage does not count.
            return Mathf.Max(dano.m_slash, Mathf.Max(dano.m_pierce, dano.m_blunt));
        }

        internal static string DescricaoDoDano(ArmaEspectral arma, Player player)
        {
            return Ramos.ResumoDoDano(arma, player);
        }

        // Dano com o elemento escolhido agora.
        internal static HitData.DamageTypes DanoAtual(ArmaEspectral arma, Player player)
        {
            // Only the essence weapon uses an element, and it uses the one selected now.
            return Calcular(arma, player, arma.Elementos != null ? EssenciaDoMago.Escolhido(player) : null);
        }

        internal static HitData.DamageTypes Dano(ArmaEspectral arma, Player player, ItemDrop.ItemData item)
        {
            // Uses the element that EssenciaDoMago.DoItem gives for this item, not the current
            // selection.
            return Calcular(arma, player, EssenciaDoMago.DoItem(item));
        }

        // Com elemento: o elemento mais esmagador igual, com os bônus dos ramos; sem elemento:
        // o tipo da arma mais os elementos dos ramos.
        private static HitData.DamageTypes Calcular(ArmaEspectral arma, Player player, ElementoDaEssencia elemento)
        {
            float forca = Forca(arma, player);
            if (elemento != null)
            {
                // With an element, the boosted strength goes through the element's own split; the
                // same amount is then added as blunt, and fire is scaled last.
                float essencia = forca * (1f + Ramos.BonusDaEssencia(player, arma, elemento));
                HitData.DamageTypes dano = elemento.Dano(essencia);
                dano.m_blunt += essencia; // esmagador junto com o elemento
                dano.m_fire *= Ramos.MultiplicadorDaQueimadura(player, arma);
                return dano;
            }

            var simples = new HitData.DamageTypes();
            // Only Pierce, Blunt and Fire have their own case; Slash and any other type go to
            // slash.
            switch (arma.TipoDeDano)
            {
                case HitData.DamageType.Pierce: simples.m_pierce = forca; break;
                case HitData.DamageType.Blunt: simples.m_blunt = forca; break;
                case HitData.DamageType.Fire: simples.m_fire = forca; break;
                default: simples.m_slash = forca; break;
            }

            Ramos.SomarElementos(player, arma, forca, ref simples);
            return simples;
        }

        internal static ItemDrop.ItemData Invocada(Player player)
        {
            if (player == null) return null;
            // Includes the hidden (sheathed) slots, so a holstered spectral weapon still counts as
            // summoned; the first match is returned.
            ItemDrop.ItemData[] maos = {
                player.m_rightItem, player.m_leftItem, player.m_hiddenRightItem, player.m_hiddenLeftItem
            };
            foreach (ItemDrop.ItemData item in maos)
                if (EhEspectral(item)) return item;

            return null;
        }

        /// <summary>
        /// Game-time deadline of a queued summon; 0 means no queue. It is a single static shared by
        /// whatever player calls in.
        /// </summary>
        private static float invocarAte;

        internal static void Alternar(Player player)
        {
            ItemDrop.ItemData invocada = Invocada(player);
            if (invocada != null)
            {
                // Dismissing the weapon also drops any pending summon.
                invocarAte = 0f;
                player.UnequipItem(invocada);
                return;
            }

            if (invocarAte > 0f)
            {
                invocarAte = 0f; // segundo toque antes do vão: cancela a fila
                return;
            }

            Poder poder = Poderes.Escolhido(player);
            ArmaEspectral arma = DoPoder(poder);
            if (arma == null)
            {
                player.Message(MessageHud.MessageType.Center, poder == Poder.None
                    ? "Escolha um modo de classe na árvore de talentos."
                    : "A arma espectral do " + Poderes.Nome[(int)poder] + " ainda não existe.");
                return;
            }

            // Mid-attack or mid-dodge the summon is queued for up to EsperaMaxima seconds instead
            // of being equipped.
            if (player.InAttack() || player.InDodge()) { invocarAte = Time.time + EsperaMaxima; return; }
            Invocar(player, arma);
        }

        // Pedido durante ataque ou esquiva: invoca no primeiro vão, por até EsperaMaxima segundos.
        internal static void AtualizarFila(Player player)
        {
            if (invocarAte <= 0f) return;
            // The queue is dropped when its deadline passes or when the player dies.
            if (Time.time > invocarAte || player.IsDead()) { invocarAte = 0f; return; }
            if (player.InAttack() || player.InDodge()) return; // espera o vão
            invocarAte = 0f;
            ArmaEspectral arma = DoPoder(Poderes.Escolhido(player));
            // Looks the power up again and checks for an existing weapon, since either may have
            // changed while the summon waited.
            if (arma != null && Invocada(player) == null) Invocar(player, arma);
        }

        internal static bool Invocar(Player player, ArmaEspectral arma)
        {
            // For the essence weapon, the prefab depends on the element selected right now.
            GameObject prefab = PrefabPara(arma, player);
            if (prefab == null)
            {
                Plugin.Log.LogWarning(NomePara(arma, player) + ": o prefab não foi criado.");
                return false;
            }

            // Each summon is a fresh clone that lives in no inventory; EquiparArmaEspectral makes
            // EquipItem accept it anyway.
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            // DoItem recognizes the weapon by this field, so without it the clone would not count
            // as spectral.
            item.m_dropPrefab = prefab;
            item.m_stack = 1;
            item.m_quality = 1;
            item.m_durability = item.GetMaxDurability();
            bool ok = player.EquipItem(item, triggerEquipEffects: true);
            if (!ok) player.Message(MessageHud.MessageType.Center, "Agora não dá para invocar a arma.");
            return ok;
        }

        internal static void Registrar()
        {
            // Creation has to wait for Jotunn's vanilla prefabs, because the weapons are copies of
            // game items.
            PrefabManager.OnVanillaPrefabsAvailable += CriarItens;
        }

        private static void CriarItens()
        {
            // Unsubscribes so that the items are created only once, even if the event fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= CriarItens;
            foreach (ArmaEspectral arma in Todas)
            {
                // Each weapon has its own try, so an error in one is logged and the others are
                // still created.
                try
                {
                    if (arma.Elementos != null) EssenciaDoMago.CriarItens(arma);
                    else CriarItem(arma);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogError(string.Format("{0}: erro ao criar o item: {1}", arma.Nome, e));
                }
            }
        }

        private static void CriarItem(ArmaEspectral arma)
        {
            // The first name in Modelos that the game has is used as the base.
            string baseArma = arma.Modelos.FirstOrDefault(nome => PrefabManager.Instance.GetPrefab(nome) != null);
            if (baseArma == null)
            {
                Plugin.Log.LogWarning(arma.Nome + ": nenhum modelo do jogo encontrado (" + string.Join(", ", arma.Modelos) + ").");
                return;
            }

            // Jotunn's CustomItem clones the base item under the weapon's own prefab name.
            var customItem = new CustomItem(arma.Prefab, baseArma);
            if (customItem.ItemPrefab == null || customItem.ItemDrop == null)
            {
                Plugin.Log.LogWarning(arma.Nome + ": não deu para copiar " + baseArma + ".");
                return;
            }

            ItemDrop.ItemData.SharedData dados = customItem.ItemDrop.m_itemData.m_shared;
            Sprite iconeOriginal = dados.m_icons != null && dados.m_icons.Length > 0 ? dados.m_icons[0] : null;
            dados.m_name = arma.Nome;
            dados.m_description = arma.Descricao;
            dados.m_weight = 0f;                      // não atrapalha o peso de ninguém
            dados.m_value = 0;
            dados.m_maxQuality = 1;                   // sem upgrade
            dados.m_useDurability = false;            // não desgasta, não quebra
            dados.m_canBeReparied = false;
            dados.m_teleportable = true;              // vai e volta no portal sem cair no chão
            dados.m_damagesPerLevel = default;        // upgrades comuns do jogo não mexem por cima
            // The per-weapon hook runs after the generic settings and before the icon is chosen.
            arma.Ajustar?.Invoke(dados);
            // Uses a gilded copy of the original icon; failing that the original icon, and failing
            // both Icone.Arvore.
            arma.Icone = iconeOriginal != null ? VisualEspectral.Dourar(iconeOriginal) : null;
            if (arma.Icone == null) arma.Icone = iconeOriginal != null ? iconeOriginal : Icone.Arvore;
            dados.m_icons = new[] { arma.Icone };
            VisualEspectral.Aplicar(customItem.ItemPrefab);
            ItemManager.Instance.AddItem(customItem);
            // Set last, so any early return above leaves PrefabCriado null.
            arma.PrefabCriado = customItem.ItemPrefab;
            Plugin.Log.LogInfo("Item pronto: " + arma.Nome + " (modelo " + baseArma + ").");
        }

        private static void SemFlechas(ItemDrop.ItemData.SharedData dados)
        {
            dados.m_ammoType = ""; // sem checagem de flecha no item: o projétil é dele e não bebe do inventário
            GameObject flechaDoJogo = PrefabManager.Instance.GetPrefab("ArrowWood"); // a flecha de madeira dá o projétil
            ItemDrop origem = flechaDoJogo != null ? flechaDoJogo.GetComponent<ItemDrop>() : null;
            if (origem == null)
            {
                Plugin.Log.LogWarning("Arco Espectral: não achei a flecha de madeira do jogo; o arco não vai atirar.");
                return;
            }

            Attack ataque = origem.m_itemData.m_shared.m_attack;
            Attack nosso = dados.m_attack;
            // The wooden arrow's velocity, accuracy and noise are added to the bow's own values;
            // its draw velocity curve replaces the bow's only when the arrow has one.
            nosso.m_projectileVel += ataque.m_projectileVel;
            nosso.m_projectileVelMin += ataque.m_projectileVelMin;
            nosso.m_projectileAccuracy += ataque.m_projectileAccuracy;
            nosso.m_projectileAccuracyMin += ataque.m_projectileAccuracyMin;
            nosso.m_attackHitNoise += ataque.m_attackHitNoise;
            if (ataque.m_drawVelocityCurve != null) nosso.m_drawVelocityCurve = ataque.m_drawVelocityCurve;

            // If the clone fails, the bow keeps the projectile it already had.
            GameObject projetil = CriarFlechaEspectral(ataque.m_attackProjectile);
            if (projetil != null) nosso.m_attackProjectile = projetil;
        }

        private static GameObject CriarFlechaEspectral(GameObject projetil)
        {
            if (projetil == null)
            {
                Plugin.Log.LogWarning("Arco Espectral: não achei o projétil da flecha do jogo; o arco não vai atirar.");
                return null;
            }

            // Clones the arrow's projectile under a fixed name, gives it the spectral look and a
            // light, then registers it with Jotunn.
            GameObject flecha = PrefabManager.Instance.CreateClonedPrefab("evlalin_FlechaEspectral", projetil);
            VisualEspectral.Aplicar(flecha);
            VisualEspectral.AdicionarLuz(flecha.transform, EsperaMaxima, 1f);
            PrefabManager.Instance.AddPrefab(flecha);
            Plugin.Log.LogInfo("Flecha espectral criada a partir de " + projetil.name + ".");
            return flecha;
        }
    }
}
