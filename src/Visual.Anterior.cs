/*
 * Spawns a game effect prefab at a point, with the prefab chosen by a search term. The first call
 * for a term scans the scene's prefab list, and the result is kept for all later calls with that
 * term.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos;

// Efeitos do jogo escolhidos por termo; a escolha fica guardada após a primeira busca.
internal static class Visual
{
    private static readonly Dictionary<string, GameObject> Escolhidos =
        new Dictionary<string, GameObject>();

    internal static void Mostrar(string termo, Vector3 ponto)
    {
        if (!Escolhidos.TryGetValue(termo, out GameObject prefab))
        {
            prefab = Procurar(termo);
            // The result is stored even when it is null, so a term that found nothing is never
            // searched again.
            Escolhidos[termo] = prefab;
        }
        if (prefab != null)
            UnityEngine.Object.Instantiate(prefab, ponto, Quaternion.identity);
    }

    private static GameObject Procurar(string termo)
    {
        if (ZNetScene.instance == null)
            return null;
        // The term is compared with the lowercased name, so callers pass it in lowercase. The
        // fx_/vfx_ prefix test is case-sensitive.
        List<GameObject> prefabs = ZNetScene.instance.m_prefabs.Where(p => p != null &&
            p.name.ToLowerInvariant().Contains(termo) &&
            (p.name.StartsWith("fx_") || p.name.StartsWith("vfx_"))).ToList();
        // A match containing "hit" wins, otherwise the first match is used, and null comes back
        // when nothing matched. E.g. fx_fire_start and fx_fire_hit yield fx_fire_hit.
        GameObject escolhido = prefabs.FirstOrDefault(
            p => p.name.ToLowerInvariant().Contains("hit")) ?? prefabs.FirstOrDefault();
        Plugin.Log.LogInfo($"Efeito '{termo}': disponíveis = " +
            $"{string.Join(", ", prefabs.Select(p => p.name))}; usando " +
            $"{(escolhido != null ? escolhido.name : "nenhum")}");
        return escolhido;
    }
}
