/*
 * Defines three enums: the four trees, the powers with Nenhum as value zero and default, and
 * target kinds.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Talentos
{
    internal enum Arvore
    {
        Guerreiro,
        Arqueiro,
        Mago,
        Utilidades
    }

    internal enum Poder
    {
        Nenhum,
        Berserker,
        Vigilante,
        Iluminado
    }

    internal enum TipoAlvo { Talento, Portao, Poder, Arma, Chefe, Potencia, NoRamo }
}
