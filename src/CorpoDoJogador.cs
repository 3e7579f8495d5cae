using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// Onde está o corpo do jogador neste quadro, lido pelo ModoVisual depois da pose e da
    /// flutuação, para os efeitos dos modos saírem dos pés, do peito, da cabeça e dos olhos.
    /// </summary>
    internal sealed class CorpoDoJogador
    {
        internal Player Player;

        /// <summary>
        /// Positions are in world space. Pes is the character root; Frente and Direita are its
        /// forward and right directions.
        /// </summary>
        internal Vector3 Pes;
        internal Vector3 Frente;
        internal Vector3 Direita;
        internal Vector3 Peito;
        internal Vector3 Cabeca;
        internal Vector3 OlhoE;
        internal Vector3 OlhoD;

        /// <summary>Quanto o corpo flutua acima dos pés neste quadro (0 no chão).</summary>
        internal float Altura;
    }
}
