using System;
using HarmonyLib;
using UnityEngine;

namespace Talentos;

/// <summary>
/// Rastro dourado atrás das flechas marcadas: um rastro de luz que fica para trás.
/// </summary>
internal sealed class RastroDourado : MonoBehaviour
{
    /// <summary>
    /// A stable hash, so every client derives the same ZDO key from this name.
    /// </summary>
    internal static readonly int Chave = "evlalin_rastro".GetStableHashCode();
    private static Material material;

    /// <summary>
    /// Only the owner, whose network view is valid, can set the shared flag. The local trail is
    /// added even when the flag can't be set.
    /// </summary>
    internal static void Marcar(Projectile flecha)
    {
        try
        {
            // Marca a flecha para que os outros também desenhem o rastro dela.
            if (flecha.m_nview != null && flecha.m_nview.IsValid())
            {
                flecha.m_nview.GetZDO().Set(Chave, true);
            }

            Colocar(flecha.gameObject);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("Rastro dourado: " + e.Message);
        }
    }

    /// <summary>
    /// The component doubles as a marker, so repeated calls on the same arrow add only one trail.
    /// </summary>
    internal static void Colocar(GameObject flecha)
    {
        if (Transformacao.SemTela || flecha.GetComponent<RastroDourado>() != null)
        {
            return;
        }

        flecha.AddComponent<RastroDourado>();

        GameObject rastro = new GameObject("evlalin_rastro");
        rastro.transform.SetParent(flecha.transform, false);
        TrailRenderer t = rastro.AddComponent<TrailRenderer>();
        if (material == null)
        {
            // One material is built on first use and shared by every arrow trail.
            material = PecasVisuais.Material(null, PecasVisuais.Acesa(Color.white, 1.5f));
        }

        t.sharedMaterial = material;
        t.time = 0.35f;
        t.minVertexDistance = 0.1f;
        // The width is 0.06 at the head and tapers to 0 at the tail. The trail covers the last
        // 0.35 s of flight.
        t.widthMultiplier = 0.06f;
        t.widthCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        Gradient g = new Gradient();
        g.SetKeys(
            new[] { new GradientColorKey(new Color(1f, 0.85f, 0.45f), 0f), new GradientColorKey(new Color(1f, 0.7f, 0.25f), 1f) },
            new[] { new GradientAlphaKey(0.9f, 0f), new GradientAlphaKey(0f, 1f) });
        t.colorGradient = g;
        t.numCapVertices = 2;
        t.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        t.receiveShadows = false;
    }
}

/// <summary>
/// As flechas dos outros: se forem marcadas, também ganham o rastro.
/// </summary>
[HarmonyPatch(typeof(Projectile), nameof(Projectile.FixedUpdate))]
internal static class RastroDouradoNosOutros
{
    private static bool desligado;

    private static void Postfix(Projectile __instance)
    {
        // Only non-owners read the flag here. On the owner's side, Marcar adds the trail directly.
        if (desligado || Transformacao.SemTela || __instance.m_nview == null || !__instance.m_nview.IsValid() || __instance.m_nview.IsOwner())
        {
            return;
        }

        try
        {
            if (__instance.m_nview.GetZDO().GetBool(RastroDourado.Chave) &&
                __instance.GetComponent<RastroDourado>() == null)
            {
                RastroDourado.Colocar(__instance.gameObject);
            }
        }
        catch (Exception e)
        {
            // After the first failure this patch stays off for the rest of the session, so a
            // broken trail does not throw on every physics step.
            desligado = true;
            Plugin.Log.LogError($"Rastro dourado das flechas desligado nesta sessão: {e}");
        }
    }
}

/// <summary>
/// Move as flechas marcadas em espiral em vez do voo em linha reta.
/// </summary>
[HarmonyPatch(typeof(Projectile), nameof(Projectile.FixedUpdate))]
internal static class MoverFlechaDaEspiral
{
    /// <summary>
    /// This runs before the game's FixedUpdate, and only on the owner. It stops once the arrow has
    /// hit.
    /// </summary>
    private static void Prefix(Projectile __instance)
    {
        if (__instance.m_didHit)
        {
            return;
        }

        if (!__instance.TryGetComponent(out FlechaEmEspiral espiral))
        {
            return;
        }

        if (__instance.m_nview == null || !__instance.m_nview.IsValid() || !__instance.m_nview.IsOwner())
        {
            return;
        }

        espiral.Avancar(__instance, Time.fixedDeltaTime);
    }
}
