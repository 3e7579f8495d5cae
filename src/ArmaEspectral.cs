/*
 * Holds the settings of one weapon as plain fields, with its texts looked up through Idioma.T from
 * keys built on Id rather than stored.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Talentos
{
    internal sealed class ArmaEspectral
    {
        /// <summary>
        /// Id goes into every key below: an Id of x gives arma.x.nome for Nome and
        /// evlalin.talentos.arma.x for Chave, so changing it changes all of them.
        /// </summary>
        internal string Id;
        internal Poder Poder;
        internal string Prefab;
        internal HitData.DamageType TipoDeDano;
        internal string TipoNoResumo;
        internal string[] Modelos;
        internal string NumerosDe;
        internal Action<GameObject> Enfeitar;
        internal string[][] Referencias;
        internal Action<ItemDrop.ItemData.SharedData> Ajustar;

        internal List<ElementoDaEssencia> Elementos;
        /// <summary>
        /// Kept as a function, so the fraction is worked out on each call rather than fixed when
        /// assigned.
        /// </summary>
        internal Func<float> FracaoDaDefesa;

        // os seus nomes, traduzidos
        internal string Nome => Idioma.T("arma." + Id + ".nome");
        internal string Descricao => Idioma.T("arma." + Id + ".descricao");
        internal string Potencia => Idioma.T("arma." + Id + ".potencia");
        /// <summary>
        /// Follows the same key pattern with the suffix potencia_nivel, passing the level to
        /// Idioma.T as the named value nivel, boxed to object.
        /// </summary>
        internal string PotenciaNoNivel(int nivel) => Idioma.T("arma." + Id + ".potencia_nivel", ("nivel", (object)nivel));

        // o que a identifica no jogo
        internal string Chave => "evlalin.talentos.arma." + Id;

        internal GameObject PrefabCriado;
        internal Sprite Icone;

        internal float[] Regua;
        internal float[] ReguaDeDefesa;

    }

}
