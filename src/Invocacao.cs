/*
 * Records on the player's networked ZDO the last summon or store-weapon gesture and reads it back.
 * It also maps a prefab hash to an essence colour. Gravar writes three keys: the event code, the
 * hash of the drop prefab's name, and the time from Transformacao.Agora. Ler reads them with zero
 * defaults, so a value of 0 means nothing has been recorded. OriginalDaArma is attached to a
 * weapon instance and keeps the scale and light intensities it had the first time it was asked
 * for.
 */
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// Grava no jogador o ultimo gesto de invocar ou guardar uma arma, com o item e o instante.
    /// </summary>
    internal static class InvocacaoDaArma
    {
        /// <summary>
        /// Event codes. Ler treats 0 as no event.
        /// </summary>
        internal const int Invocar = 1;
        internal const int Guardar = 2;

        /// <summary>
        /// The key hashes are computed once, when the type is initialised.
        /// </summary>
        private static readonly int ChaveEvento = "evlalin_arma_evento".GetStableHashCode();
        private static readonly int ChaveItem = "evlalin_arma_item".GetStableHashCode();
        private static readonly int ChaveInicio = "evlalin_arma_inicio".GetStableHashCode();

        /// <summary>
        /// Cores das essencias, pelo hash do prefab.
        /// </summary>
        private static System.Collections.Generic.Dictionary<int, Color> cores;

        /// <summary>
        /// Returns without writing if the view is invalid or the item has no drop prefab. The
        /// player itself is not null-checked here.
        /// </summary>
        internal static void Gravar(Player player, int evento, ItemDrop.ItemData item)
        {
            if (player.m_nview == null || !player.m_nview.IsValid() || item == null || item.m_dropPrefab == null)
            {
                return;
            }
            ZDO zdo = player.m_nview.GetZDO();
            // All three keys are overwritten together, so only the latest gesture is kept.
            zdo.Set(ChaveEvento, evento);
            zdo.Set(ChaveItem, item.m_dropPrefab.name.GetStableHashCode());
            zdo.Set(ChaveInicio, Transformacao.Agora());
        }

        /// <summary>
        /// Outputs are zeroed first. It returns false for a null player or invalid view as well as
        /// when no event is stored.
        /// </summary>
        internal static bool Ler(Player player, out int evento, out int item, out long inicio)
        {
            evento = 0;
            item = 0;
            inicio = 0L;
            if (player == null || player.m_nview == null || !player.m_nview.IsValid())
            {
                return false;
            }
            ZDO zdo = player.m_nview.GetZDO();
            evento = zdo.GetInt(ChaveEvento, 0);
            item = zdo.GetInt(ChaveItem, 0);
            inicio = zdo.GetLong(ChaveInicio, 0L);
            return evento != 0;
        }

        /// <summary>
        /// The table is built on the first call from EssenciaDoMago.Elementos, and a later element
        /// with the same hash overwrites an earlier one. The item argument must be a prefab-name
        /// hash like the one Gravar stores; unknown hashes get Dourado and ehEssencia false.
        /// </summary>
        internal static Color CorDe(int item, out bool ehEssencia)
        {
            if (cores == null)
            {
                cores = new System.Collections.Generic.Dictionary<int, Color>();
                foreach (ElementoDaEssencia elemento in EssenciaDoMago.Elementos)
                {
                    cores[elemento.Prefab.GetStableHashCode()] = elemento.Cor;
                }
            }
            ehEssencia = cores.TryGetValue(item, out Color cor);
            return ehEssencia ? cor : VisualEspectral.Dourado;
        }
    }

    /// <summary>
    /// Guarda, uma unica vez por instancia, a escala original da arma e a intensidade original das suas luzes.
    /// </summary>
    internal sealed class OriginalDaArma : MonoBehaviour
    {
        internal Vector3 Escala;
        internal Light[] Luzes;
        internal float[] Intensidades;

        internal static OriginalDaArma De(GameObject instancia)
        {
            // An existing component is returned unchanged, so the values are captured only once
            // per instance. Inactive child lights are included.
            if (instancia.TryGetComponent(out OriginalDaArma ja))
            {
                return ja;
            }
            OriginalDaArma novo = instancia.AddComponent<OriginalDaArma>();
            novo.Escala = instancia.transform.localScale;
            novo.Luzes = instancia.GetComponentsInChildren<Light>(true);
            novo.Intensidades = new float[novo.Luzes.Length];
            for (int i = 0; i < novo.Luzes.Length; i++)
            {
                novo.Intensidades[i] = novo.Luzes[i].intensity;
            }
            return novo;
        }
    }
}
