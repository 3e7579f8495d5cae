using UnityEngine;

namespace Talentos
{
    // Marca do projétil que saiu como raio da Essência; só ele passa pelo ChoqueDoRaio e pela
    // área do acerto.
    internal sealed class ProjetilDoRaio : MonoBehaviour { }
}
