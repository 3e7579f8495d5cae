using HarmonyLib;
using UnityEngine;

namespace Talentos;

// A flecha gira numa hélice em volta de um centro que segue a trajetória original
// (gravidade e arrasto); o cálculo corre a cada FixedUpdate do projétil.
internal sealed class FlechaEmEspiral : MonoBehaviour
{
    /// <summary>
    /// Radius grows from 0 to RaioInicial over the first MetrosParaAbrir metres, then widens by
    /// AberturaPorMetro per metre; at 2 m it is 0.25 + 0.024 = 0.274 m.
    /// </summary>
    private const float RaioInicial = 0.25f;
    private const float AberturaPorMetro = 0.012f;
    private const float MetrosPorVolta = 6f;
    private const float MetrosParaAbrir = 2f;

    private Vector3 centro;
    private Vector3 velocidade;
    private float gravidade;
    private float arrasto;
    private float distancia;
    private float fase;

    internal void Iniciar(Projectile flecha, Vector3 origem, Vector3 velocidadeDoCentro,
        float faseEmGraus)
    {
        // Gravity and drag are copied here and zeroed on the projectile so that only the helix
        // centre falls and slows; otherwise the engine would apply them a second time on top of
        // the velocity set in Avancar.
        centro = origem;
        velocidade = velocidadeDoCentro;
        gravidade = flecha.m_gravity;
        arrasto = flecha.m_drag;
        fase = faseEmGraus * Mathf.Deg2Rad;
        flecha.m_gravity = 0f;
        flecha.m_drag = 0f;
        flecha.m_vel = velocidadeDoCentro;
    }

    internal void Avancar(Projectile flecha, float dt)
    {
        velocidade += Vector3.down * (gravidade * dt);
        // Quadratic drag: the loss is speed squared times arrasto times dt, along the direction of
        // motion.
        velocidade -= velocidade.normalized * (velocidade.sqrMagnitude * arrasto * dt);
        centro += velocidade * dt;
        // Distance along the centre path drives both the radius and the angle, so the spiral is
        // tied to metres flown, not to time.
        distancia += velocidade.magnitude * dt;

        Vector3 eixo = velocidade.normalized;
        // When flying straight up or down the cross product with up vanishes, so forward is used
        // as the reference to keep a valid lateral axis.
        Vector3 lateral = Vector3.Cross(eixo, Vector3.up);
        if (lateral.sqrMagnitude < 0.0001f)
            lateral = Vector3.Cross(eixo, Vector3.forward);
        lateral.Normalize();
        Vector3 vertical = Vector3.Cross(lateral, eixo);

        float raio = RaioInicial * Mathf.Clamp01(distancia / MetrosParaAbrir)
            + AberturaPorMetro * distancia;
        // One full turn every MetrosPorVolta metres: at 9 m with zero phase the angle is 1.5
        // turns, 3π.
        float angulo = fase + (distancia / MetrosPorVolta) * Mathf.PI * 2f;
        Vector3 ponto = centro + (lateral * Mathf.Cos(angulo) + vertical * Mathf.Sin(angulo)) * raio;
        // Velocity is chosen so the projectile lands exactly on the helix point after this step;
        // dt must be above zero.
        flecha.m_vel = (ponto - flecha.transform.position) / dt;
    }
}

// Marca a flecha com o disparo do Vigilante que a lançou.
internal sealed class FlechaDoVigilante : MonoBehaviour
{
    internal int Disparo;
}

// Durante o acerto, o disparo em curso é o da flecha marcada (0 sem marca).
[HarmonyPatch(typeof(Projectile), "OnHit")]
internal static class AcertoDaFlechaDoVigilante
{
    private static void Prefix(Projectile __instance)
    {
        // Read during the hit so the damage code can tell which shot it came from.
        GolpeDosRamos.DisparoAtual = __instance.TryGetComponent(out FlechaDoVigilante marca)
            ? marca.Disparo : 0;
    }

    /// <summary>
    /// A finalizer runs even if OnHit throws, so a stale shot number never leaks into later hits.
    /// </summary>
    private static void Finalizer()
    {
        GolpeDosRamos.DisparoAtual = 0;
    }
}

[HarmonyPatch(typeof(Projectile), "Setup")]
internal static class PrepararFlechaDaEspiral
{
    private static void Postfix(Projectile __instance, Character owner)
    {
        // Only the local owner's arrows are set up for the spiral.
        if (Efeitos.EhLocal(owner))
            DisparoEmEspiral.Preparar(__instance);
    }
}

// Só o dono da flecha move a hélice, e só até o acerto.
[HarmonyPatch(typeof(Projectile), "FixedUpdate")]
internal static class MoverFlechaDaEspiral
{
    private static void Prefix(Projectile __instance)
    {
        // Stops after the hit, and on non-owners, so the network-synced position from the owner is
        // not overwritten.
        if (__instance.m_didHit || !__instance.TryGetComponent(out FlechaEmEspiral giro) ||
            __instance.m_nview == null || !__instance.m_nview.IsValid() ||
            !__instance.m_nview.IsOwner())
            return;
        giro.Avancar(__instance, Time.fixedDeltaTime);
    }
}
