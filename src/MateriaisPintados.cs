using System.Collections.Generic;
using UnityEngine;

namespace Talentos;

// Guarda os materiais pintados de um objeto e os destrói quando este componente se vai.
internal sealed class MateriaisPintados : MonoBehaviour
{
    private readonly List<Material> materiais = new();

    // Guarda os materiais de todos os MeshRenderers sob a raiz, também os inativos.
    internal void Guardar(GameObject raiz)
    {
        // Only MeshRenderer materials are stored; other renderer types are left out.
        foreach (MeshRenderer corpo in raiz.GetComponentsInChildren<MeshRenderer>(true))
            materiais.AddRange(corpo.sharedMaterials);
    }

    /// <summary>
    /// Destroys every stored material; entries already destroyed are skipped.
    /// </summary>
    private void OnDestroy()
    {
        foreach (Material feito in materiais)
            if (feito != null)
                Destroy(feito);
    }
}
