using UnityEngine;

namespace Talentos;

// As curvas da animação, em função do segundo
internal static class Anim
{
    // Passagem suave de 0 a 1 entre a e b
    internal static float Suave(float a, float b, float x)
    {
        // b must differ from a.
        float t = Mathf.Clamp01((x - a) / (b - a));
        // Halfway between a and b gives 0.5.
        return t * t * (3f - 2f * t);
    }

    // Sobe entre a e b e desce entre c e d
    internal static float Janela(float x, float a, float b, float c, float d)
        => Suave(a, b, x) * (1f - Suave(c, d, x));

    internal static float SaidaSuave(float t)
        => 1f - Mathf.Pow(1f - Mathf.Clamp01(t), 3f);

    internal static float EntradaSuave(float t)
        => Mathf.Pow(Mathf.Clamp01(t), 3f);

    // O pulso do coração: uma batida no início de cada período e outra, mais fraca,
    // a 17% dele
    internal static float Coracao(float fase, float periodo)
    {
        // Seconds into the current beat. The second beat comes 0.17 × period later, about 0.11 s
        // at 92 bpm.
        float d = (fase - Mathf.Floor(fase)) * periodo;
        float primeira = Mathf.Exp(-d / 0.085f);
        float segunda = d - periodo * 0.17f;
        float segundaBatida = segunda >= 0f ? 0.6f * Mathf.Exp(-segunda / 0.1f) : 0f;
        // The two beats can overlap above 1.
        return Mathf.Clamp01(primeira + segundaBatida);
    }
}
