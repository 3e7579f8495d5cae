/*
 * Holds the data for one node and one branch of the effects tree. Display names are looked up
 * through Idioma.T on each read and are not stored.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace Talentos
{
    // Um nó da árvore de efeitos, com textos traduzidos.
    internal sealed class NoDoRamo
    {
        internal string Chave;
        internal string Icone;
        internal string Nome { get { return Idioma.T(Chave); } }
        /// <summary>
        /// Builds a new two-element array on each read, level 1 first, from the keys Chave +
        /// ".nivel1" and Chave + ".nivel2".
        /// </summary>
        internal string[] Efeito { get { return new[] { Idioma.T(Chave + ".nivel1"), Idioma.T(Chave + ".nivel2") }; } }
    }

    internal sealed class Ramo
    {
        internal string Id;
        internal Color Cor;
        internal float PorNivel;
        internal float Angulo;
        internal NoDoRamo[] Nos;
        internal string Nome { get { return Idioma.T("dano." + Id); } }
    }
}
