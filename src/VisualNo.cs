/*
 * Value struct of colours and flags; copies share the same Pontos array reference.
 */
using UnityEngine;

namespace Talentos
{
    internal struct VisualNo
    {
        internal Color Borda, Miolo, Icone;
        internal Color[] Pontos;
        internal bool Cadeado;
        internal bool Pode;
        internal bool Brilho;
        internal Color CorBrilho;
    }
}
