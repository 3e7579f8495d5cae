using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Talentos;

/// <summary>
/// Instancia um efeito de feitiço já existente no jogo (da lista do ZNetScene).
/// </summary>
internal static class Visual
{
    private static readonly Dictionary<string, GameObject> Escolhidos = new Dictionary<string, GameObject>();

    internal static void Mostrar(string termo, Vector3 ponto)
    {
        // A null result is cached too, so a term that matched nothing is not searched again.
        if (!Escolhidos.TryGetValue(termo, out GameObject efeito))
        {
            efeito = Procurar(termo);
            Escolhidos[termo] = efeito;
        }

        if (efeito != null)
        {
            Object.Instantiate(efeito, ponto, Quaternion.identity);
        }
    }

    private static GameObject Procurar(string termo)
    {
        if (ZNetScene.instance == null)
        {
            return null;
        }

        // Só efeitos (nomes que começam com fx_ ou vfx_); prefere os de impacto.
        List<GameObject> candidatos = ZNetScene.instance.m_prefabs
            .Where(p => p != null && p.name.ToLowerInvariant().Contains(termo) &&
                        (p.name.StartsWith("fx_") || p.name.StartsWith("vfx_")))
            .ToList();
        GameObject escolhido = candidatos.FirstOrDefault(p => p.name.ToLowerInvariant().Contains("hit")) ??
                               candidatos.FirstOrDefault();
        Plugin.Log.LogInfo($"Efeito '{termo}': disponíveis = {string.Join(", ", candidatos.Select(p => p.name))}; usando {(escolhido != null ? escolhido.name : "nenhum")}");

        return escolhido;
    }
}
