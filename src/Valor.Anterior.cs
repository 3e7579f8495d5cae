/*
 * Estimates what any item is worth in Essence from the game's own data. Preparar, once per
 * ObjectDB instance, records every way to produce each prefab (enabled recipes, smelter, cooking
 * station and fermenter conversions), the first recipe of each item, and the inputs of
 * coal-fuelled smelters as ores. DoPrefab then resolves a prefab's value recursively: it takes the
 * cheapest source, divides by the yield and memoizes the result. DoItem adds upgrade materials for
 * quality above 1 and multiplies by quantity. All state is static and is rebuilt whenever
 * ObjectDB.instance changes.
 */
using System;
using System.Collections.Generic;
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
    /// O valor de cada item em Essência, deduzido do próprio jogo: uma receita, forja, panela ou
    /// tonel vale a soma dos insumos dividida pelo rendimento, pelo caminho mais barato — 2 de
    /// Essência para o que não se fabrica, 50 para o minério (o que a forja a carvão funde) e o ouro.
    /// </summary>
    internal static class Valor
    {
        /// <summary>
        /// One way to produce something: input prefab names with amounts, plus how many units it
        /// yields. Its unit cost is the input total divided by Rendimento.
        /// </summary>
        private sealed class Fonte
        {
            internal readonly List<KeyValuePair<string, float>> Insumos = new List<KeyValuePair<string, float>>();
            internal float Rendimento = 1f;
        }

        private const float Comum = 2f;
        private const float Minerio = 50f;

        /// <summary>
        /// The ObjectDB the caches were built from, compared by reference in Preparar.
        /// </summary>
        private static ObjectDB banco;
        /// <summary>
        /// Keyed by product prefab name; a product can have several sources.
        /// </summary>
        private static readonly Dictionary<string, List<Fonte>> Fontes = new Dictionary<string, List<Fonte>>();
        /// <summary>
        /// Only the first enabled recipe per item, used to price quality upgrades.
        /// </summary>
        private static readonly Dictionary<string, Recipe> ReceitaDoItem = new Dictionary<string, Recipe>();
        private static readonly HashSet<string> Minerios = new HashSet<string>();
        /// <summary>
        /// Memoized value per prefab, including the fallback values for raw materials and cycles.
        /// </summary>
        private static readonly Dictionary<string, float> Memoria = new Dictionary<string, float>();

        internal static long DoItem(ItemDrop.ItemData item, int quantidade)
        {
            Preparar();
            string nome = item.m_dropPrefab == null ? null : item.m_dropPrefab.name;
            // With no drop prefab the value is 2 per unit, e.g. quantity 3 gives 6.
            if (nome == null)
                return Mathf.RoundToInt(Comum * quantidade);
            // Each top-level lookup starts a new path set, used only to detect cycles.
            float porItem = DoPrefab(nome, new HashSet<string>());
            // Acima da qualidade 1, cada nível soma os materiais da melhoria na receita do item.
            if (item.m_quality > 1 && ReceitaDoItem.TryGetValue(nome, out Recipe receita))
            {
                // Quality 3 adds GetAmount(2) and GetAmount(3) of every requirement, each unit
                // priced through DoPrefab.
                for (int q = 2; q <= item.m_quality; q++)
                {
                    foreach (Piece.Requirement req in receita.m_resources)
                    {
                        if (req.m_resItem != null)
                            porItem += req.GetAmount(q) * DoPrefab(req.m_resItem.name, new HashSet<string>());
                    }
                }
            }
            return (long)Mathf.Round(porItem * quantidade);
        }

        private static void Preparar()
        {
            // Nothing is rebuilt while ObjectDB.instance is the same object.
            if (banco != null && banco == ObjectDB.instance)
                return;
            banco = ObjectDB.instance;
            Fontes.Clear();
            ReceitaDoItem.Clear();
            Minerios.Clear();
            Memoria.Clear();

            foreach (Recipe receita in banco.m_recipes)
            {
                if (receita == null || receita.m_item == null || !receita.m_enabled)
                    continue;
                // Yield is at least 1, so the division in DoPrefab never divides by zero. A recipe
                // making 5 units from inputs worth 10 values each unit at 2.
                Fonte fonte = new Fonte { Rendimento = Mathf.Max(1, receita.m_amount) };
                foreach (Piece.Requirement req in receita.m_resources)
                {
                    // Requirements with no item or no amount do not count toward the cost.
                    if (req.m_resItem != null && req.m_amount > 0)
                        fonte.Insumos.Add(new KeyValuePair<string, float>(req.m_resItem.name, req.m_amount));
                }
                Adicionar(receita.m_item.name, fonte);
                // Every enabled recipe becomes a source, but only the first one is kept for
                // upgrades.
                if (!ReceitaDoItem.ContainsKey(receita.m_item.name))
                    ReceitaDoItem[receita.m_item.name] = receita;
            }

            // Without ZNetScene only recipe sources are known. The caches stay marked as built for
            // this ObjectDB, so station sources are not added later.
            if (ZNetScene.instance == null)
                return;
            foreach (GameObject prefab in ZNetScene.instance.m_prefabs)
            {
                if (prefab == null)
                    continue;
                Smelter forja = prefab.GetComponent<Smelter>();
                if (forja != null)
                {
                    // Inputs of a smelter fuelled by "Coal" become ores, worth 50 when nothing
                    // produces them.
                    bool carvao = forja.m_fuelItem != null && forja.m_fuelItem.name == "Coal";
                    foreach (Smelter.ItemConversion conversao in forja.m_conversion)
                    {
                        if (conversao.m_from == null || conversao.m_to == null)
                            continue;
                        Fonte fonte = new Fonte();
                        fonte.Insumos.Add(new KeyValuePair<string, float>(conversao.m_from.name, 1f));
                        // Each product also pays its share of fuel: fuel per product times the
                        // fuel's own value.
                        if (forja.m_fuelItem != null && forja.m_fuelPerProduct > 0)
                            fonte.Insumos.Add(new KeyValuePair<string, float>(forja.m_fuelItem.name, forja.m_fuelPerProduct));
                        Adicionar(conversao.m_to.name, fonte);
                        if (carvao)
                            Minerios.Add(conversao.m_from.name);
                    }
                }
                CookingStation panela = prefab.GetComponent<CookingStation>();
                if (panela != null)
                {
                    foreach (CookingStation.ItemConversion conversao in panela.m_conversion)
                    {
                        if (conversao.m_from == null || conversao.m_to == null)
                            continue;
                        Fonte fonte = new Fonte();
                        fonte.Insumos.Add(new KeyValuePair<string, float>(conversao.m_from.name, 1f));
                        Adicionar(conversao.m_to.name, fonte);
                    }
                }
                Fermenter tonel = prefab.GetComponent<Fermenter>();
                if (tonel != null)
                {
                    foreach (Fermenter.ItemConversion conversao in tonel.m_conversion)
                    {
                        if (conversao.m_from == null || conversao.m_to == null)
                            continue;
                        // A fermenter turns one input into m_producedItems units, at least 1.
                        Fonte fonte = new Fonte { Rendimento = Mathf.Max(1, conversao.m_producedItems) };
                        fonte.Insumos.Add(new KeyValuePair<string, float>(conversao.m_from.name, 1f));
                        Adicionar(conversao.m_to.name, fonte);
                    }
                }
            }
        }

        private static void Adicionar(string produto, Fonte fonte)
        {
            if (!Fontes.TryGetValue(produto, out List<Fonte> lista))
                Fontes[produto] = lista = new List<Fonte>();
            lista.Add(fonte);
        }

        /// <summary>
        /// Checks the memo first. A prefab with no source, or one already on the current path (a
        /// cycle), gets the raw value: 50 for ore or gold, 2 otherwise, and that value is memoized.
        /// Otherwise the cheapest source wins: inputs 2×2 plus 1×50 with yield 1 cost 54, so a
        /// second source costing 30 would be used instead.
        /// </summary>
        private static float DoPrefab(string nome, HashSet<string> visitando)
        {
            if (Memoria.TryGetValue(nome, out float cache))
                return cache;
            if (!Fontes.TryGetValue(nome, out List<Fonte> fontes) || !visitando.Add(nome))
            {
                float cru = EhMinerio(nome) ? Minerio : Comum;
                Memoria[nome] = cru;
                return cru;
            }
            float melhor = float.MaxValue;
            foreach (Fonte fonte in fontes)
            {
                float custo = 0f;
                foreach (KeyValuePair<string, float> insumo in fonte.Insumos)
                    custo += insumo.Value * DoPrefab(insumo.Key, visitando);
                melhor = Mathf.Min(melhor, custo / fonte.Rendimento);
            }
            // Leaving the path lets other branches of the same lookup reach this prefab without it
            // being treated as a cycle.
            visitando.Remove(nome);
            // If no source produced a minimum below float.MaxValue, the value falls back to 2.
            if (melhor == float.MaxValue)
                melhor = Comum;
            Memoria[nome] = melhor;
            return melhor;
        }

        /// <summary>
        /// An item counts as ore if a coal-fuelled smelter takes it as input, or if its shared name
        /// is "$item_gold".
        /// </summary>
        private static bool EhMinerio(string nome)
        {
            if (Minerios.Contains(nome))
                return true;
            GameObject prefab = banco != null ? banco.GetItemPrefab(nome) : null;
            ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            return drop != null && drop.m_itemData.m_shared.m_name == "$item_gold";
        }
    }
}
