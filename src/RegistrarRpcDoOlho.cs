using HarmonyLib;
using UnityEngine;
namespace Talentos;

// O RPC do Olho do Abismo é registrado quando o jogo começa, em `Game.Start`.
[HarmonyPatch(typeof(Game), "Start")]
internal static class RegistrarRpcDoOlho
{
    /// <summary>
    /// Runs after each Game.Start; senders must use this exact name.
    /// </summary>
    private static void Postfix()
    {
        ZRoutedRpc.instance.Register(OlhoDoAbismo.Rpc, new System.Action<long, Vector3, string>(OlhoDoAbismo.RPC_Olho));
    }
}
