/*
 * Computes an Essência value for each item prefab and wires up a six-arrow spiral shot. Preparar
 * rebuilds every cache whenever ObjectDB.instance changes. It reads recipes, smelters, cooking
 * stations and fermenters as production sources, then reads vendor prices, summoning items and
 * creature drops. DoPrefab prices an item recursively from its cheapest source, raises it to the
 * highest special floor, caps it at the vendor buy price and memoizes it, while configured fixed
 * values override everything. For the shot, the FireProjectileBurst prefix raises the projectile
 * count, each Projectile.Setup call passes the arrow to DisparoEmEspiral.Preparar, and every arrow
 * after the first gets a FlechaEmEspiral that steers its velocity around the first arrow's path.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Talentos
{
    /// Valores para a lista da Oferenda: receita ÷ rendimento, pelo insumo mais barato;
    /// o que é vendido ou comprado por moeda, o que cai das criaturas e dos chefes e o
    /// que invoca um chefe sobe o valor, e o preço de compra é o teto. A Essência por
    /// moeda vem da configuração e vale para tudo que custa moeda.
    internal static class Valor
    {
        /// <summary>
        /// Comum is the base value of an item that has no production source. Minerio is the base
        /// value of an ore, meaning a smelter input fuelled by Coal or an item whose shared name is
        /// $item_gold.
        /// </summary>
        private const float Comum = 2f, Minerio = 50f;
        /// <summary>
        /// Prefab name of the coin item. Subir never gives it a special value, creature drops skip
        /// it, and PrepararEspeciais fixes its value to the configured Essência per coin.
        /// </summary>
        private const string Moeda = "Coins";
        /// <summary>
        /// ObjectDB the caches were built from. Null makes the next Preparar rebuild everything.
        /// </summary>
        private static ObjectDB banco;
        /// <summary>
        /// Product prefab name mapped to every known way of making it. DoPrefab picks the cheapest
        /// of these.
        /// </summary>
        private static readonly Dictionary<string, List<Fonte>> Fontes = new Dictionary<string, List<Fonte>>();
        /// <summary>
        /// First enabled recipe for each item, kept so DoItem can add the upgrade materials for
        /// higher quality levels.
        /// </summary>
        private static readonly Dictionary<string, Recipe> ReceitaDoItem = new Dictionary<string, Recipe>();
        private static readonly HashSet<string> Minerios = new HashSet<string>();
        /// <summary>
        /// Memoized final value per prefab name. Preparar clears it, so values are only reused
        /// within one build.
        /// </summary>
        private static readonly Dictionary<string, float> Memoria = new Dictionary<string, float>();
        /// <summary>
        /// Lower bounds from sale price, buy price, drops and summons. Subir keeps the highest one,
        /// and Motivos holds the reason text for that same entry.
        /// </summary>
        private static readonly Dictionary<string, float> Especiais = new Dictionary<string, float>();
        private static readonly Dictionary<string, string> Motivos = new Dictionary<string, string>();
        /// <summary>
        /// Values from configuration plus Coins. They bypass the recipe, the floor and the cap.
        /// </summary>
        private static readonly Dictionary<string, float> Fixos = new Dictionary<string, float>();
        /// <summary>
        /// Vendor buy price in Essência, applied as an upper bound after the floor.
        /// </summary>
        private static readonly Dictionary<string, float> Teto = new Dictionary<string, float>();
        /// <summary>
        /// Preparar never resets this flag, so vendor prices and summons are read again only until
        /// the first pass that finds a ZoneSystem.
        /// </summary>
        private static bool locaisLidos;
        /// <summary>
        /// Lowest price per single unit, in coins, across every vendor read.
        /// </summary>
        private static readonly Dictionary<string, float> PrecoDeCompra = new Dictionary<string, float>();
        private static readonly List<Invocacao> Invocacoes = new List<Invocacao>();
        /// <summary>
        /// Location prefab names always scanned for vendors and offering bowls. Interessa also
        /// accepts names matching a few patterns.
        /// </summary>
        private static readonly HashSet<string> LocaisConhecidos = new HashSet<string>
        {
            "Eikthyrnir", "GDKing", "Bonemass", "Dragonqueen", "GoblinKing",
            "Mistlands_DvergrBossEntrance1", "FaderLocation", "DN_Bossroom",
            "Vendor_BlackForest", "Hildir_camp", "BogWitch_Camp"
        };
        /// Chefe protegido por uma porta sem oferenda no local: o id do chefe em cada local.
        private static readonly Dictionary<string, string> ChefeDaPorta = new Dictionary<string, string>
        {
            ["Mistlands_DvergrBossEntrance1"] = "rainha"
        };

        /// Quanto uma pilha desse item vale.
        internal static long DoItem(ItemDrop.ItemData item, int quantidade)
        {
            // Builds the caches when they are missing or belong to another ObjectDB.
            Preparar();
            // An item without a drop prefab is valued at Comum per unit. For example, a stack of 3
            // gives 6.
            string nome = item.m_dropPrefab != null ? item.m_dropPrefab.name : null;
            if (nome == null)
            {
                return Mathf.RoundToInt(Comum * quantidade);
            }
            // Each top-level call gets a fresh set so cycle detection starts from this item only.
            float preco = DoPrefab(nome, new HashSet<string>());
            // Cada grau de qualidade acima do primeiro soma os materiais da receita nesse grau.
            if (item.m_quality > 1 && !Fixos.ContainsKey(nome) && ReceitaDoItem.TryGetValue(nome, out Recipe receita))
            {
                // For quality 3 this adds GetAmount(2) and GetAmount(3) of each material, each
                // multiplied by that material's value. Fixed-value items skip this so their
                // configured price stays as given.
                for (int grau = 2; grau <= item.m_quality; grau++)
                {
                    foreach (Piece.Requirement insumo in receita.m_resources)
                    {
                        if (insumo.m_resItem != null)
                        {
                            preco += insumo.GetAmount(grau) * DoPrefab(insumo.m_resItem.name, new HashSet<string>());
                        }
                    }
                }
            }
            // The per-unit value, including upgrades, is multiplied by the stack size and only
            // then rounded.
            return (long)Mathf.Round(preco * quantidade);
        }

        /// <summary>
        /// Forces a full rebuild on the next Preparar, even if ObjectDB.instance has not changed.
        /// </summary>
        internal static void Invalidar() => banco = null;

        internal static void Preparar()
        {
            // Unity's == also treats a destroyed ObjectDB as null. The cache is therefore reused
            // only for the same live instance.
            if (banco != null && banco == ObjectDB.instance)
            {
                return;
            }
            banco = ObjectDB.instance;
            // All derived caches are emptied together so no value from a previous ObjectDB
            // survives. PrecoDeCompra and Invocacoes are handled by LerLocais instead.
            Fontes.Clear();
            ReceitaDoItem.Clear();
            Minerios.Clear();
            Memoria.Clear();
            Especiais.Clear();
            Motivos.Clear();
            Fixos.Clear();
            Teto.Clear();
            // banco stays null here, so every later call tries again until an ObjectDB exists.
            if (banco == null)
            {
                return;
            }
            try
            {
                // A failure while reading recipes is logged, and whatever sources were added
                // before it are still used.
                LerReceitasEEstacoes();
            }
            catch (Exception erro)
            {
                Plugin.Log.LogError($"Oferenda: erro ao ler as receitas: {erro}");
            }
            // Without a scene the special values and the table are skipped. Because banco is
            // already set, they are not retried until ObjectDB.instance changes or Invalidar is
            // called.
            if (ZNetScene.instance == null)
            {
                return;
            }
            try
            {
                // The floors, caps and fixed values must all be in place before EscreverTabela,
                // because DoPrefab memoizes whatever it computes.
                PrepararEspeciais();
                EscreverTabela();
            }
            catch (Exception erro)
            {
                Plugin.Log.LogError($"Oferenda: erro ao calcular os valores especiais: {erro}");
            }
        }

        /// <summary>
        /// Turns crafting recipes and scene prefabs with Smelter, CookingStation or Fermenter
        /// components into Fonte entries.
        /// </summary>
        private static void LerReceitasEEstacoes()
        {
            foreach (Recipe receita in banco.m_recipes)
            {
                // Disabled recipes and recipes without a result add no source.
                if (receita == null || receita.m_item == null || !receita.m_enabled)
                {
                    continue;
                }
                // Yield is at least 1, so the division in DoPrefab never divides by zero.
                var fonte = new Fonte { Rendimento = Mathf.Max(1, receita.m_amount) };
                foreach (Piece.Requirement insumo in receita.m_resources)
                {
                    if (insumo.m_resItem != null && insumo.m_amount > 0)
                    {
                        fonte.Insumos.Add(new KeyValuePair<string, float>(insumo.m_resItem.name, insumo.m_amount));
                    }
                }
                Adicionar(receita.m_item.name, fonte);
                // Only the first recipe per item is kept for quality upgrades, although every
                // recipe becomes a source.
                if (!ReceitaDoItem.ContainsKey(receita.m_item.name))
                {
                    ReceitaDoItem[receita.m_item.name] = receita;
                }
            }
            if (ZNetScene.instance == null)
            {
                return;
            }
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null)
                {
                    continue;
                }
                var forno = prefab.GetComponent<Smelter>();
                if (forno != null)
                {
                    // Inputs of a smelter that burns Coal are recorded as ores and get Minerio as
                    // their base value.
                    bool carvao = forno.m_fuelItem != null && forno.m_fuelItem.name == "Coal";
                    foreach (Smelter.ItemConversion conversao in forno.m_conversion)
                    {
                        if (conversao.m_from == null || conversao.m_to == null)
                        {
                            continue;
                        }
                        var fonte = new Fonte();
                        // One input makes one output, plus the fuel per product. For example, with
                        // m_fuelPerProduct 2 the output costs the input plus twice the fuel's
                        // value.
                        fonte.Insumos.Add(new KeyValuePair<string, float>(conversao.m_from.name, 1f));
                        if (forno.m_fuelItem != null && forno.m_fuelPerProduct > 0)
                        {
                            fonte.Insumos.Add(new KeyValuePair<string, float>(forno.m_fuelItem.name, forno.m_fuelPerProduct));
                        }
                        Adicionar(conversao.m_to.name, fonte);
                        if (carvao)
                        {
                            Minerios.Add(conversao.m_from.name);
                        }
                    }
                }
                var estacao = prefab.GetComponent<CookingStation>();
                if (estacao != null)
                {
                    foreach (CookingStation.ItemConversion conversao in estacao.m_conversion)
                    {
                        if (conversao.m_from != null && conversao.m_to != null)
                        {
                            var fonte = new Fonte();
                            // Cooking converts one input into one output, with no fuel counted.
                            fonte.Insumos.Add(new KeyValuePair<string, float>(conversao.m_from.name, 1f));
                            Adicionar(conversao.m_to.name, fonte);
                        }
                    }
                }
                var barril = prefab.GetComponent<Fermenter>();
                if (barril != null)
                {
                    foreach (Fermenter.ItemConversion conversao in barril.m_conversion)
                    {
                        if (conversao.m_from != null && conversao.m_to != null)
                        {
                            // One fermenter input yields m_producedItems outputs, with a minimum
                            // of 1. With 6 outputs, each costs a sixth of the input.
                            var fonte = new Fonte { Rendimento = Mathf.Max(1, conversao.m_producedItems) };
                            fonte.Insumos.Add(new KeyValuePair<string, float>(conversao.m_from.name, 1f));
                            Adicionar(conversao.m_to.name, fonte);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One way of producing an item: the inputs consumed per batch, with their amounts, and the
        /// number of units the batch yields.
        /// </summary>
        private sealed class Fonte
        {
            internal readonly List<KeyValuePair<string, float>> Insumos = new List<KeyValuePair<string, float>>();
            internal float Rendimento = 1f;
        }

        /// <summary>
        /// An item that helps summon a boss. Quantidade is how many items share the boss's value,
        /// so each item gets that fraction.
        /// </summary>
        private sealed class Invocacao
        {
            internal string Item;
            internal int Quantidade;
            internal Chefe Chefe;
        }

        /// <summary>
        /// Appends rather than replaces, so an item made by several stations or recipes keeps every
        /// option.
        /// </summary>
        private static void Adicionar(string produto, Fonte fonte)
        {
            if (!Fontes.TryGetValue(produto, out List<Fonte> lista))
            {
                lista = new List<Fonte>();
                Fontes[produto] = lista;
            }
            lista.Add(fonte);
        }

        /// <summary>
        /// Recursive value of one prefab, where visitando holds the names on the current path.
        /// Fixed values come first; otherwise the base or cheapest-source value is raised to the
        /// Especiais floor, lowered to the Teto cap and memoized.
        /// </summary>
        private static float DoPrefab(string nome, HashSet<string> visitando)
        {
            if (Memoria.TryGetValue(nome, out float lembrado))
            {
                return lembrado;
            }
            if (Fixos.TryGetValue(nome, out float fixo))
            {
                Memoria[nome] = fixo;
                return fixo;
            }
            float preco;
            // A name with no source, or one already on the path (a cycle such as A made from B
            // made from A), gets its base value instead of recursing. The short-circuit means
            // names without sources are never added to visitando.
            if (!Fontes.TryGetValue(nome, out List<Fonte> lista) || !visitando.Add(nome))
            {
                preco = EhMinerio(nome) ? Minerio : Comum;
            }
            else
            {
                preco = float.MaxValue;
                // Pela fonte mais barata; sem nenhuma fonte calculada fica o valor comum.
                foreach (Fonte fonte in lista)
                {
                    float custa = 0f;
                    foreach (KeyValuePair<string, float> insumo in fonte.Insumos)
                    {
                        custa += insumo.Value * DoPrefab(insumo.Key, visitando);
                    }
                    // Cost per unit is the batch cost divided by the yield. For example, 2 Wood at
                    // 2 each plus one ore at 50 gives 54, and with a yield of 2 that becomes 27.
                    preco = Mathf.Min(preco, custa / fonte.Rendimento);
                }
                // Leaving the path lets sibling branches value this item again.
                visitando.Remove(nome);
                if (preco == float.MaxValue)
                {
                    preco = Comum;
                }
            }
            // Floor first, then cap. For example, a recipe value of 30 with a floor of 40 and a
            // cap of 35 ends at 35.
            if (Especiais.TryGetValue(nome, out float extra) && extra > preco)
            {
                preco = extra;
            }
            if (Teto.TryGetValue(nome, out float limite) && limite < preco)
            {
                preco = limite;
            }
            Memoria[nome] = preco;
            return preco;
        }

        private static bool EhMinerio(string nome)
        {
            if (Minerios.Contains(nome))
            {
                return true;
            }
            GameObject prefab = banco != null ? banco.GetItemPrefab(nome) : null;
            var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            // Besides recorded smelter inputs, an item whose shared name token is $item_gold also
            // counts as ore.
            return drop != null && drop.m_itemData.m_shared.m_name == "$item_gold";
        }

        /// <summary>
        /// Records a candidate floor and keeps only the highest per item, together with its reason.
        /// Coins, zero, negative, infinite and NaN values are ignored.
        /// </summary>
        private static void Subir(string item, float valor, string motivo)
        {
            if (item == Moeda || valor <= 0f || float.IsInfinity(valor) || float.IsNaN(valor))
            {
                return;
            }
            if (!Especiais.TryGetValue(item, out float atual) || valor > atual)
            {
                Especiais[item] = valor;
                Motivos[item] = motivo;
            }
        }

        private static void PrepararEspeciais()
        {
            float essenciaPorMoeda = Plugin.EssenciaPorMoeda.Value;
            // Coins are fixed to the configured rate. A Coins entry in ValoresFixos, parsed next,
            // would replace it.
            Fixos[Moeda] = essenciaPorMoeda;
            // Configuration is a comma-separated list of Prefab=value pairs, parsed with the
            // invariant culture, such as "Wood=3, Stone=1.5". Negative values are rejected, later
            // duplicates overwrite earlier ones, and empty pieces are skipped without a warning.
            foreach (string pedaco in (Plugin.ValoresFixos.Value ?? "").Split(','))
            {
                string[] par = pedaco.Split('=');
                if (par.Length == 2 && float.TryParse(par[1].Trim(), NumberStyles.Float,
                        CultureInfo.InvariantCulture, out float valor) && valor >= 0f)
                {
                    Fixos[par[0].Trim()] = valor;
                }
                else if (pedaco.Trim().Length > 0)
                {
                    Plugin.Log.LogWarning($"Oferenda: valor fixo inválido '{pedaco.Trim()}' (use Prefab=valor).");
                }
            }
            // Vendor and location data is read only until one pass succeeds, then reused in later
            // rebuilds.
            if (!locaisLidos)
            {
                LerLocais();
            }
            // O que o item vende, em moedas.
            foreach (GameObject prefab in banco.m_items)
            {
                var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                int venda = drop != null ? drop.m_itemData.m_shared.m_value : 0;
                if (venda > 0)
                {
                    // The sale value in coins times the rate. For example, 10 coins at 2 Essência
                    // per coin gives a floor of 20.
                    Subir(prefab.name, venda * essenciaPorMoeda, $"vende por {venda} moedas");
                }
            }
            foreach (KeyValuePair<string, float> compra in PrecoDeCompra)
            {
                Subir(compra.Key, compra.Value * essenciaPorMoeda, "custa " + Catalogo.Numero(compra.Value) + " moedas");
                // The buy price is both floor and cap. With a positive rate, a bought item that is
                // not fixed ends exactly at its buy price, whatever else raised its floor.
                Teto[compra.Key] = compra.Value * essenciaPorMoeda;
            }
            DropsDasCriaturas();
            // Invocação de chefe: cada item vale a sua parte do total do chefe.
            foreach (Invocacao inv in Invocacoes)
            {
                // For example, a boss total of 1000 with ParteDaInvocacao 50 and Quantidade 5
                // gives each item 100. Quantidade is at least 1 for every entry LerLocal adds.
                float parte = Chefes.Total(inv.Chefe) * Plugin.ParteDaInvocacao.Value / 100f / inv.Quantidade;
                Subir(inv.Item, parte, $"invoca {inv.Chefe.Nome} ({inv.Quantidade})");
            }
        }

        /// O que cai de cada criatura normal vale pela vida dela, dividido pela chance e
        /// pela quantidade do drop; fica o menor valor por item. Os chefes vão à parte.
        private static void DropsDasCriaturas()
        {
            // Only the zero-star entry of the table is used as the base value of a creature.
            int[] porEstrela = Essencia.TabelaPorEstrela();
            float percentual = Plugin.FatorDosDrops.Value / 100f;
            var melhor = new Dictionary<string, float>();
            var quem = new Dictionary<string, string>();
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                var character = prefab != null ? prefab.GetComponent<Character>() : null;
                var drop = character != null ? prefab.GetComponent<CharacterDrop>() : null;
                // Players and characters without a drop list are skipped.
                if (drop == null || character is Player || drop.m_drops == null)
                {
                    continue;
                }
                // Drops with no chance, a non-positive average amount, or coins are dropped here,
                // so the later divisions never divide by zero.
                List<CharacterDrop.Drop> linhas = drop.m_drops
                    .Where(d => d != null && d.m_prefab != null && d.m_chance > 0f && d.m_prefab.name != Moeda && Media(d) > 0f)
                    .ToList();
                // Only bosses known to Chefes are handled separately. A boss-flagged creature it
                // does not know is valued like a normal creature.
                var chefe = character.m_boss ? Chefes.PorNomeInterno(character.m_name) : null;
                if (chefe != null)
                {
                    DropsDoChefe(chefe, linhas);
                    continue;
                }
                // For example, a base of 10, health 200 and DivisorVidaBase 20 give a creature
                // value of 100.
                float valorDaCriatura = porEstrela[0] * character.m_health / Plugin.DivisorVidaBase.Value;
                foreach (CharacterDrop.Drop drp in linhas)
                {
                    // The chance is capped at 1. For example, valorDaCriatura 100 with FatorDosDrops 50
                    // gives 50; with chance 0.5 and an average of 2, the drop is worth 50 / (0.5 ×
                    // 2) = 50.
                    float valor = valorDaCriatura * percentual / (Mathf.Min(1f, drp.m_chance) * Media(drp));
                    string item = drp.m_prefab.name;
                    if (valor <= 0f)
                    {
                        continue;
                    }
                    // The cheapest creature source wins, so an item dropped by a weak creature is
                    // not inflated by a stronger one. quem keeps that creature's localized name
                    // for the reason text.
                    if (!melhor.TryGetValue(item, out float antes) || valor < antes)
                    {
                        melhor[item] = valor;
                        quem[item] = Localizar(character.m_name);
                    }
                }
            }
            foreach (KeyValuePair<string, float> par in melhor)
            {
                Subir(par.Key, par.Value, "cai de " + quem[par.Key]);
            }
        }

        /// Os troféus do chefe dividem o valor do troféu dele; os outros materiais dividem
        /// a parte MateriaisDoChefe desse valor.
        private static void DropsDoChefe(Chefe chefe, List<CharacterDrop.Drop> linhas)
        {
            // Trophies split the full trophy value, and the other drops split MateriaisDoChefe
            // percent of it. An empty group runs no loop, so nothing is divided by a zero count.
            var trofeus = linhas.Where(EhTrofeu).ToList();
            var materiais = linhas.Where(d => !EhTrofeu(d)).ToList();
            float valorDoTrofeu = Chefes.Trofeu(chefe);
            foreach (CharacterDrop.Drop trofeu in trofeus)
            {
                // For example, a trophy value of 300 with one trophy at chance 1 and amount 1
                // gives 300. With MateriaisDoChefe 20 and three materials, each starts from 20
                // before being divided by chance × average.
                Subir(trofeu.m_prefab.name, valorDoTrofeu / trofeus.Count / (Mathf.Min(1f, trofeu.m_chance) * Media(trofeu)),
                    "troféu de " + chefe.Nome);
            }
            float deMateriais = valorDoTrofeu * Plugin.MateriaisDoChefe.Value / 100f;
            foreach (CharacterDrop.Drop material in materiais)
            {
                Subir(material.m_prefab.name,
                    deMateriais / materiais.Count / (Mathf.Min(1f, material.m_chance) * Media(material)),
                    $"cai de {chefe.Nome}");
            }
        }

        /// <summary>
        /// Average drop amount. When the maximum does not exceed the minimum it is the minimum;
        /// otherwise min 1 and max 3 give (1 + 3 - 1) / 2 = 1.5.
        /// </summary>
        private static float Media(CharacterDrop.Drop drop) =>
            drop.m_amountMax <= drop.m_amountMin
                ? drop.m_amountMin
                : (drop.m_amountMin + drop.m_amountMax - 1) / 2f;

        private static bool EhTrofeu(CharacterDrop.Drop drop)
        {
            ItemDrop item = drop.m_prefab.GetComponent<ItemDrop>();
            return item != null && item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy;
        }

        /// <summary>
        /// A location is read if it is in the known list, starts with Vendor_, or contains Boss or
        /// BogWitch in any case.
        /// </summary>
        private static bool Interessa(string nome) =>
            LocaisConhecidos.Contains(nome) || nome.StartsWith("Vendor_", StringComparison.Ordinal)
            || nome.IndexOf("Boss", StringComparison.OrdinalIgnoreCase) >= 0
            || nome.IndexOf("BogWitch", StringComparison.OrdinalIgnoreCase) >= 0;

        /// Os preços dos vendedores e os itens que invocam os chefes: primeiro dos prefabs
        /// da cena, depois dos locais do mundo que interessam, cada um carregado só
        /// enquanto é lido.
        private static void LerLocais()
        {
            // Both lists are rebuilt from scratch on each attempt, so a retry after a missing
            // ZoneSystem does not duplicate vendor prices.
            PrecoDeCompra.Clear();
            Invocacoes.Clear();
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                var vendedor = prefab != null ? prefab.GetComponent<Trader>() : null;
                if (vendedor != null)
                {
                    LerVendedor(vendedor);
                }
            }
            // The flag stays false here, so the next PrepararEspeciais reads the locations again.
            if (ZoneSystem.instance == null)
                return;
            locaisLidos = true;
            // Each location name is read only once, even when several zone entries share the
            // prefab.
            var vistos = new HashSet<string>();
            var lidos = new List<string>();
            foreach (ZoneSystem.ZoneLocation zona in ZoneSystem.instance.m_locations)
            {
                if (zona == null || !zona.m_enable || !zona.m_prefab.IsValid)
                {
                    continue;
                }
                // The configured prefab name is preferred, and the soft reference's name is the
                // fallback.
                string nome = !string.IsNullOrEmpty(zona.m_prefabName) ? zona.m_prefabName : zona.m_prefab.Name;
                if (string.IsNullOrEmpty(nome) || !Interessa(nome) || !vistos.Add(nome))
                {
                    continue;
                }
                try
                {
                    // The asset is loaded only for reading. The finally block releases it even if
                    // LerLocal throws, and a failure on one location is logged and that location
                    // is skipped.
                    SoftReferenceableAssets.LoadResult resultado = zona.m_prefab.Load();
                    try
                    {
                        if (resultado == SoftReferenceableAssets.LoadResult.Succeeded && zona.m_prefab.Asset != null)
                        {
                            LerLocal(nome, zona.m_prefab.Asset);
                            lidos.Add(nome);
                        }
                    }
                    finally
                    {
                        zona.m_prefab.Release();
                    }
                }
                catch (Exception erro)
                {
                    Plugin.Log.LogWarning($"Oferenda: não deu para ler o local {nome}: {erro.Message}");
                }
            }
            Plugin.Log.LogInfo("Oferenda: locais lidos: " + string.Join(", ", lidos));
        }

        private static void LerVendedor(Trader vendedor)
        {
            foreach (Trader.TradeItem venda in vendedor.m_items)
            {
                if (venda == null || venda.m_prefab == null || venda.m_price <= 0)
                {
                    continue;
                }
                string item = venda.m_prefab.name;
                // Price per single unit. For example, 100 coins for a stack of 5 gives 20, and a
                // stack of 0 or less counts as 1.
                float preco = (float)venda.m_price / Mathf.Max(1, venda.m_stack);
                // Across all vendors, the lowest unit price is kept.
                if (!PrecoDeCompra.TryGetValue(item, out float antes) || preco < antes)
                {
                    PrecoDeCompra[item] = preco;
                }
            }
        }

        /// Vendedores e oferendas de um local, lidos no prefab sem instanciar nada.
        private static void LerLocal(string nome, GameObject raiz)
        {
            // Passing true includes inactive children, since the prefab is read without being
            // placed in the world.
            foreach (Trader vendedor in raiz.GetComponentsInChildren<Trader>(true))
            {
                LerVendedor(vendedor);
            }
            foreach (OfferingBowl oferenda in raiz.GetComponentsInChildren<OfferingBowl>(true))
            {
                // Bowls whose boss is not known to Chefes are ignored.
                var chefeEmQuestao = oferenda.m_bossPrefab != null ? oferenda.m_bossPrefab.GetComponent<Character>() : null;
                var chefe = chefeEmQuestao != null ? Chefes.PorNomeInterno(chefeEmQuestao.m_name) : null;
                if (chefe == null)
                {
                    continue;
                }
                if (oferenda.m_useItemStands)
                {
                    // Suportes da própria oferenda: cada item aceito divide o chefe pelo número de suportes.
                    var encaixes = new List<string>();
                    // A stand counts if its name starts with the bowl's prefix and it lies within
                    // the bowl's range. Only its first supported item is counted.
                    foreach (ItemStand suporte in raiz.GetComponentsInChildren<ItemStand>(true))
                    {
                        ItemDrop aceito = suporte.m_supportedItems.FirstOrDefault(i => i != null);
                        if (aceito != null && suporte.gameObject.name.StartsWith(oferenda.m_itemStandPrefix, StringComparison.Ordinal) &&
                            Vector3.Distance(oferenda.transform.position, suporte.transform.position) <= oferenda.m_itemstandMaxRange)
                        {
                            encaixes.Add(aceito.name);
                        }
                    }
                    // Quantidade is the number of stands, duplicates included. For example, three
                    // stands that all accept the same item give one entry with Quantidade 3, so
                    // each copy is worth a third.
                    foreach (string item in encaixes.Distinct())
                    {
                        Invocacoes.Add(new Invocacao { Item = item, Quantidade = encaixes.Count, Chefe = chefe });
                    }
                    continue;
                }
                // Without stands, the bowl needs m_bossItems copies of one item, and each copy
                // gets that share.
                if (oferenda.m_bossItem != null && oferenda.m_bossItems > 0)
                {
                    Invocacoes.Add(new Invocacao { Item = oferenda.m_bossItem.name, Quantidade = oferenda.m_bossItems, Chefe = chefe });
                }
            }
            // O chefe por trás de uma porta: cada chave dela vale a parte do chefe.
            if (ChefeDaPorta.TryGetValue(nome, out string idDoChefe))
            {
                Chefe chefeAtras = Chefes.ComId(idDoChefe);
                if (chefeAtras != null)
                {
                    foreach (string item in raiz.GetComponentsInChildren<Door>(true)
                        .Where(p => p.m_keyItem != null).Select(p => p.m_keyItem.name).Distinct())
                    {
                        // Each distinct door key gets the whole summoning share of the boss behind
                        // the door.
                        Invocacoes.Add(new Invocacao { Item = item, Quantidade = 1, Chefe = chefeAtras });
                    }
                }
            }
        }

        private static string Localizar(string token)
        {
            // Without a localization instance the raw token is returned.
            return Localization.instance == null ? token : Localization.instance.Localize(token);
        }

        /// <summary>
        /// Logs every item with a special or fixed value, highest value first, with the reason that
        /// decided it.
        /// </summary>
        private static void EscreverTabela()
        {
            // With nothing special or fixed there is nothing to log.
            if (Especiais.Count == 0 && Fixos.Count == 0)
            {
                return;
            }
            var linhas = new List<string>();
            foreach (string item in Especiais.Keys.Union(Fixos.Keys)
                .OrderByDescending(i => DoPrefab(i, new HashSet<string>())))
            {
                GameObject prefab = banco.GetItemPrefab(item);
                var drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                string nome = drop != null ? Localizar(drop.m_itemData.m_shared.m_name) : item;
                float valor = DoPrefab(item, new HashSet<string>());
                string por;
                // Every key not in Fixos comes from Especiais, so the Especiais and Motivos
                // lookups below always find the item.
                if (Fixos.ContainsKey(item))
                {
                    por = "valor fixo";
                }
                else if (Teto.TryGetValue(item, out float compra) && valor >= compra && Especiais[item] > compra)
                {
                    por = "preço do vendedor (" + Motivos[item] + ")";
                }
                else
                {
                    // The value exceeds the floor only when the recipe cost won. Otherwise the
                    // floor's recorded reason is shown.
                    por = valor > Especiais[item] ? "receita" : Motivos[item];
                }
                linhas.Add($"  {nome} ({item}) = {Catalogo.Numero(valor)} · {por}");
            }
            Plugin.Log.LogInfo($"Oferenda: {linhas.Count} itens com valor especial:\n{string.Join("\n", linhas)}");
        }
    }

    /// Prepara os valores quando o jogador local entra no mundo.
    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    internal static class TabelaDaOferenda
    {
        /// <summary>
        /// Runs only for the local player's spawn. Errors are logged so the spawn itself goes on.
        /// </summary>
        private static void Postfix(Player __instance)
        {
            try
            {
                if (__instance == Player.m_localPlayer)
                {
                    Valor.Preparar();
                }
            }
            catch (Exception erro)
            {
                Plugin.Log.LogError($"Oferenda: erro ao preparar os valores: {erro}");
            }
        }
    }

    /// A flecha do centro segue a mira e as outras cinco giram em hélice à volta dela:
    /// todas saem com a mesma velocidade, e a hélice acompanha a trajetória do centro.
    [HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
    internal static class DisparoEmEspiral
    {
        /// <summary>
        /// One centre arrow plus five arrows on the helix.
        /// </summary>
        internal const int Flechas = 6;
        /// <summary>
        /// contador increases on each boosted burst, and disparo holds the number of the current
        /// burst for the FlechaDoVigilante tag.
        /// </summary>
        private static int contador;
        private static int disparo;
        /// <summary>
        /// The centre arrow's velocity and position, shared with the five arrows that follow it in
        /// the same burst.
        /// </summary>
        private static Vector3 velocidadeDoCentro;
        private static Vector3 origem;

        /// <summary>
        /// __state keeps the weapon's own projectile count for the Postfix. indice -1 means
        /// Preparar ignores every arrow outside a boosted burst.
        /// </summary>
        private static void Prefix(Attack __instance, out int __state)
        {
            __state = __instance.m_projectiles;
            indice = -1;
            if (Efeitos.EhLocal(__instance.m_character)
                && Poderes.Ativo(Poder.Vigilante)
                && __instance.m_weapon != null
                && Combate.Disparo(__instance.m_weapon.m_shared.m_skillType))
            {
                // The count is forced to six only for a local character with the Vigilante power
                // and a ranged skill accepted by Combate.Disparo.
                __instance.m_projectiles = Flechas;
                indice = 0;
                disparo = ++contador;
            }
        }

        private static void Postfix(Attack __instance, int __state)
        {
            // Restores the weapon's count and closes the burst, so arrows set up later are left
            // alone.
            __instance.m_projectiles = __state;
            indice = -1;
        }

        /// A primeira flecha do disparo é a do centro; as outras cinco saem da mesma
        /// origem, repartidas em ângulos iguais à volta dela.
        internal static void Preparar(Projectile flecha)
        {
            // Only the first six Setup calls during a boosted burst are handled.
            if (indice < 0 || indice >= Flechas)
            {
                return;
            }
            flecha.gameObject.AddComponent<FlechaDoVigilante>().Disparo = disparo;
            RastroDourado.Marcar(flecha);
            // The first arrow is left to fly normally, and only its velocity and start point are
            // recorded for the others.
            if (indice == 0)
            {
                velocidadeDoCentro = flecha.m_vel;
                origem = flecha.transform.position;
            }
            else
            {
                // The five side arrows start at phases of 0, 72, 144, 216 and 288 degrees around
                // the centre's path.
                flecha.gameObject.AddComponent<FlechaEmEspiral>()
                    .Iniciar(flecha, origem, velocidadeDoCentro, (indice - 1) * (360f / (Flechas - 1)));
            }
            indice++;
        }

        private static int indice = -1;
    }

    /// <summary>
    /// Steers one side arrow around a virtual centre that moves as the centre arrow would, with
    /// gravity and drag. The radius and angle grow with the distance flown.
    /// </summary>
    internal sealed class FlechaEmEspiral : MonoBehaviour
    {
        /// <summary>
        /// At 1 m the radius is 0.25 × 0.5 + 0.012 = 0.137. At 6 m it is 0.25 + 0.072 = 0.322, and
        /// the arrow has made one full turn.
        /// </summary>
        private const float RaioInicial = 0.25f;
        private const float AberturaPorMetro = 0.012f;
        private const float MetrosPorVolta = 6f;
        private const float MetrosParaAbrir = 2f;

        private Vector3 centro;
        private Vector3 velocidade;
        private float gravidade;
        private float arrasto;
        private float distancia;
        private float fase;

        /// <summary>
        /// Gravity and drag are read from the arrow before they are cleared.
        /// </summary>
        internal void Iniciar(Projectile flecha, Vector3 origem, Vector3 velocidadeDoCentro, float faseEmGraus)
        {
            centro = origem;
            velocidade = velocidadeDoCentro;
            gravidade = flecha.m_gravity;
            arrasto = flecha.m_drag;
            fase = faseEmGraus * Mathf.Deg2Rad;
            // A queda e o arrasto ficam com o centro da hélice; a flecha só segue a velocidade dada.
            flecha.m_gravity = 0f;
            flecha.m_drag = 0f;
            flecha.m_vel = velocidadeDoCentro;
        }

        /// <summary>
        /// Advances the virtual centre by dt, with gravity and drag proportional to the square of
        /// the speed. It then sets m_vel so that travelling at m_vel for dt reaches the helix
        /// point. dt must be positive.
        /// </summary>
        internal void Avancar(Projectile flecha, float dt)
        {
            velocidade += Vector3.down * (gravidade * dt);
            velocidade -= velocidade.normalized * (velocidade.sqrMagnitude * arrasto * dt);
            centro += velocidade * dt;
            distancia += velocidade.magnitude * dt;
            // Um eixo perpendicular à trajetória, para a hélice passar em volta dela.
            Vector3 frente = velocidade.normalized;
            Vector3 dir = Vector3.Cross(frente, Vector3.up);
            // When the flight is nearly vertical, the cross product with up vanishes, so forward
            // is used to build the perpendicular axis.
            if (dir.sqrMagnitude < 0.0001f)
            {
                dir = Vector3.Cross(frente, Vector3.forward);
            }
            dir.Normalize();
            Vector3 cima = Vector3.Cross(dir, frente);
            // The first term ramps from 0 to RaioInicial over the first MetrosParaAbrir metres,
            // and the second widens the helix steadily with distance.
            float raio = RaioInicial * Mathf.Clamp01(distancia / MetrosParaAbrir) + AberturaPorMetro * distancia;
            float angulo = fase + distancia / MetrosPorVolta * 2f * Mathf.PI;
            Vector3 posicao = centro + (dir * Mathf.Cos(angulo) + cima * Mathf.Sin(angulo)) * raio;
            flecha.m_vel = (posicao - flecha.transform.position) / dt;
        }
    }

    /// Marca uma flecha que saiu do Vigilante, com o número do disparo dela.
    internal sealed class FlechaDoVigilante : MonoBehaviour
    {
        /// <summary>
        /// Number of the burst the arrow belongs to, taken from DisparoEmEspiral.
        /// </summary>
        internal int Disparo;
    }

    /// Durante o acerto, passa ao golpe dos ramos o disparo da flecha do Vigilante.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    internal static class AcertoDaFlechaDoVigilante
    {
        private static void Prefix(Projectile __instance)
        {
            // Arrows without the tag set 0, so a hit from any other projectile carries no burst
            // number.
            GolpeDosRamos.DisparoAtual = __instance.TryGetComponent<FlechaDoVigilante>(out var flecha) ? flecha.Disparo : 0;
        }

        private static void Finalizer()
        {
            // A finalizer runs even when OnHit throws, so the burst number never carries over to a
            // later hit.
            GolpeDosRamos.DisparoAtual = 0;
        }
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    internal static class PrepararFlechaDaEspiral
    {
        /// <summary>
        /// Only projectiles owned by the local character go to DisparoEmEspiral.Preparar. Preparar
        /// itself acts only while a boosted burst is open.
        /// </summary>
        private static void Postfix(Projectile __instance, Character owner)
        {
            if (Efeitos.EhLocal(owner))
            {
                DisparoEmEspiral.Preparar(__instance);
            }
        }
    }
}
