using System;
using UnityEngine;
using HarmonyLib;
using Jotunn.Managers;
using BepInEx.Configuration;

namespace Talentos;

// O elemento que uma essência acrescenta ao golpe: nomes, cor, dano e o
// prefab e o ícone da essência.
internal sealed class ElementoDaEssencia
{
    internal string Id, Fonte;
    internal Color Cor;
    internal bool Pintar, Basico;
    /// <summary>
    /// Receives a float and returns the damage the element adds.
    /// </summary>
    internal Func<float, HitData.DamageTypes> Dano;
    internal Action<GameObject> AjustarOrbe;

    internal string Nome => Idioma.T("dano." + Id);
    internal string NomeDaEssencia => Idioma.T("mago.essencia." + Id);
    /// <summary>
    /// The prefab name and the saved key both come from Id, so changing an Id renames both.
    /// </summary>
    internal string Prefab => "evlalin_Essencia_" + Id;
    internal string Chave => "evlalin.talentos.elemento." + Id;
    internal GameObject PrefabCriado;
    internal Sprite Icone;
}
