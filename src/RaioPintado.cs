using UnityEngine;

namespace Talentos
{
    // Marca de que o projétil do raio já foi pintado de roxo e ganhou o rastro.
    internal sealed class RaioPintado : MonoBehaviour { }
}
