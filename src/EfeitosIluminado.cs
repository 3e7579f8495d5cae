using UnityEngine;

namespace Talentos;

// ILUMINADO — "SALVAÇÃO CELESTIAL". O anel de runas laranja que gira e sobe pelo corpo, a espiral de pontos
// que sobe do chão, o efeito real do jogo com a explosão e os raios no peito, a poeira e a onda de choque no
// pouso, os pontos subindo dos pés e os olhos acesos.

internal sealed class EfeitosIluminado : EfeitosDoModo
{
    private readonly Light luz;
    private readonly MeshRenderer poca;
    private readonly MeshRenderer raios;
    private readonly MeshRenderer clarao;
    private readonly LineRenderer faixa;
    private readonly LineRenderer pouso;
    private readonly ParticleSystem explosao;
    private readonly ParticleSystem espiral;
    private readonly ParticleSystem subindo;
    private readonly ParticleSystem poeira;
    private readonly MeshRenderer[] runas = new MeshRenderer[12];
    private readonly MeshRenderer[] olhos = new MeshRenderer[2];

    private float acumEspiral, acumSubindo;

    internal EfeitosIluminado(Transform dono, EstadoDoModo s) : base(Poder.Iluminado, dono, s)
    {
        Color laranja = ModoVisual.Laranja;
        luz = PecasVisuais.Luz("luz", raiz.transform, new Color(1f, 0.55f, 0.18f), 6f);
        poca = NovoQuadro("poca", PecasVisuais.Disco, laranja);
        raios = NovoQuadro("raios", PecasVisuais.Raios, laranja);
        clarao = NovoQuadro("clarao", PecasVisuais.Ponto, laranja);
        for (int a = 0; a < runas.Length; a++)
        {
            // The modulo cycles through however many rune textures exist.
            runas[a] = NovoQuadro("runa", PecasVisuais.Runas[a % PecasVisuais.Runas.Length], laranja);
        }
        for (int a = 0; a < 2; a++)
        {
            olhos[a] = NovoQuadro("olho", PecasVisuais.Ponto, laranja);
        }

        faixa = PecasVisuais.Linha("faixa", raiz.transform,
            Material(null, PecasVisuais.Acesa(Color.white, 1.3f)), 0.05f, 48);
        pouso = PecasVisuais.Linha("pouso", raiz.transform,
            Material(null, PecasVisuais.Acesa(Color.white, 1.3f)), 0.14f, 64);
        faixa.enabled = pouso.enabled = false;

        Material pontos = Material(PecasVisuais.Ponto, PecasVisuais.Acesa(Color.white, 1.6f));
        explosao = PecasVisuais.Particulas("explosao", raiz.transform, pontos, 90, gravidade: 0f);
        espiral = PecasVisuais.Particulas("espiral", raiz.transform, pontos, 120, gravidade: 0f);
        subindo = PecasVisuais.Particulas("subindo", raiz.transform, pontos, 80, gravidade: 0f);
        poeira = PecasVisuais.Particulas("poeira", raiz.transform,
            Material(PecasVisuais.Fumaca, Color.white), 50, 0f, 0f, true);
    }

    protected override void Quadro(EstadoDoModo s, CorpoDoJogador c)
    {
        float t = s.Decorrido;
        Vector3 cima = Vector3.up;
        // Quanto o Poder já se apagou: cresce de 0 a 1 nos últimos 3 s.
        float saida = 1f - Mathf.Clamp01(s.Restante / 3f);

        // Envelope geral: entra em meio segundo e apaga até o fim.
        float envelope = Anim.Suave(0.5f, 1f, t) * (1f - Anim.Suave(0f, 1f, saida));
        Color cor = ModoVisual.Laranja;

        // --- O ESTALO: a janela em que as runas e o anel aparecem.
        float estalo = Anim.Janela(t, 0.05f, 0.30f, 1.2f, 1.7f);

        // --- A altura das runas: sobem do chão até acima da cabeça.
        float rel = Mathf.Lerp(0.12f, 1.15f + c.Altura, Anim.SaidaSuave((t - 0.05f) / 1.1f));

        // --- As 12 runas giram em volta do corpo, com o brilho do estalo.
        for (int a = 0; a < runas.Length; a++)
        {
            // The 12 runes sit 30° apart on a radius of 0.95 and turn at 1.4 rad/s, bobbing ±0.03.
            float ang = t * 1.4f + a * Mathf.PI * 2f / runas.Length;
            Vector3 onde = c.Pes + new Vector3(Mathf.Cos(ang) * 0.95f, rel + Mathf.Sin(ang * 3f + t * 2f) * 0.03f,
                Mathf.Sin(ang) * 0.95f);
            // Per-rune shimmer between 0.5 and 1 of the snap value.
            Brilho(runas[a], onde, 0.24f, PecasVisuais.Acesa(cor, 1.5f), estalo * (0.75f + 0.25f * Mathf.Sin(t * 6f + a)));
        }

        if (estalo > 0.005f)
        {
            // Follows the runes' height at their own radius, so the ring frames them.
            PecasVisuais.Circulo(faixa, c.Pes + cima * rel, 1.15f);
            CorDaLinha(faixa, cor, estalo * 0.55f);
        }
        else
        {
            faixa.enabled = false;
        }

        // --- A espiral: pontos saem de um círculo no chão e sobem girando até acima do peito.
        float espiralando = Anim.Janela(t, 0f, 0.15f, 1f, 1.4f);
        for (int a = EfeitosDoModo.Quantos(ref acumEspiral, 55f * espiralando); a > 0; a--)
        {
            float ang = Aleatorio(0f, Mathf.PI * 2f);
            Vector3 dePlano = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            Vector3 de = c.Pes + dePlano * 1.1f + cima * 0.05f;
            // Over the 1.4 s lifetime the straight part alone would carry the point from the
            // ground circle to 0.4 above the chest; the tangent of 1.2 adds the swirl.
            Vector3 v = (c.Peito + cima * 0.4f - de) / 1.4f + Vector3.Cross(cima, dePlano) * 1.2f;
            PecasVisuais.Emitir(espiral, de, v, 1.4f,
                Aleatorio(0.045f, 0.075f), new Color(1f, 0.60f, 0.20f, 0.9f));
        }

        // --- O efeito real do jogo no peito e, logo depois, a explosão de 70 pontos.
        if (Passou(0.6f, t))
        {
            PecasVisuais.EfeitoDoJogo("fx_GP_Activation", c.Peito, cor);
        }
        if (Passou(0.62f, t))
        {
            for (int a = 0; a < 70; a++)
            {
                Vector3 dir = Direcao();
                // Flattening before normalising keeps the speed at 2.5 to 5.5 but makes the burst
                // wider than tall.
                dir.y *= 0.7f;
                PecasVisuais.Emitir(explosao, c.Peito, dir.normalized * Aleatorio(2.5f, 5.5f),
                    1.1f, Aleatorio(0.05f, 0.09f), new Color(1f, 0.62f, 0.25f, 1f));
            }
        }

        // --- Os raios de luz abrem e giram no peito.
        float abrindo = (t - 0.6f) / 1.0f;
        // Runs from 0.6 s to 1.6 s while the size grows from 0.6 to 4.0.
        if (abrindo >= 0f && abrindo <= 1f)
        {
            // The alpha peaks at abrindo 0.3125 (0.9 × 0.875 ≈ 0.79) and is 0 from 0.625 on, so
            // the rays show only until about 1.23 s.
            Brilho(raios, c.Peito + cima * 0.10f, 0.6f + Anim.SaidaSuave(abrindo) * 3.4f, PecasVisuais.Acesa(cor, 1.4f),
                Mathf.Sin(Mathf.PI * Mathf.Min(1f, abrindo * 1.6f)) * (1f - abrindo * 0.4f) * 0.9f);
            raios.transform.Rotate(0f, 0f, abrindo * 35f, Space.Self);
        }
        else
        {
            raios.enabled = false;
        }

        // --- O clarão no peito.
        float explode = Anim.Janela(t, 0.6f, 0.68f, 0.75f, 1.15f);
        Brilho(clarao, c.Peito, 1.8f, PecasVisuais.Acesa(cor, 1.4f), explode * 0.75f);

        // --- A poeira no chão, no pouso.
        float momentoDoPouso = Transformacao.Pouso(s);
        if (Passou(momentoDoPouso, t))
        {
            for (int a = 0; a < 36; a++)
            {
                float ang = Aleatorio(0f, Mathf.PI * 2f);
                Vector3 plano = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                PecasVisuais.Emitir(poeira, c.Pes + plano * 0.25f + cima * 0.08f, plano * Aleatorio(0.9f, 2f) + cima * 0.12f,
                    1.4f, Aleatorio(0.35f, 0.5f), new Color(0.90f, 0.58f, 0.32f, 0.40f), Aleatorio(0f, 360f));
            }
        }
        // A onda de choque do pouso — cresce rápido e morre.
        float onda = (t - momentoDoPouso) / 0.9f;
        // The shock ring lasts 0.9 s after landing, growing from 0.3 to 2.7 while fading from 0.9
        // to 0.
        if (onda >= 0f && onda <= 1f)
        {
            PecasVisuais.Circulo(pouso, c.Pes + cima * 0.04f, 0.3f + Anim.SaidaSuave(onda) * 2.4f);
            CorDaLinha(pouso, cor, (1f - onda) * 0.9f);
        }
        else
        {
            pouso.enabled = false;
        }

        // --- Pontos sobem dos pés girando, e somem quando o Poder se apaga.
        float subir = Anim.Suave(1.6f, 2f, t) * (1f - Anim.Suave(0f, 1f, saida));
        for (int a = EfeitosDoModo.Quantos(ref acumSubindo, 24f * subir); a > 0; a--)
        {
            float esp = Aleatorio(0f, Mathf.PI * 2f);
            float raio = Aleatorio(0.25f, 0.85f);
            Vector3 dePlano = new Vector3(Mathf.Cos(esp), 0f, Mathf.Sin(esp));
            Vector3 de = c.Pes + dePlano * raio + cima * 0.05f;
            PecasVisuais.Emitir(subindo, de, cima * Aleatorio(0.45f, 0.95f) + Vector3.Cross(cima, dePlano) * 0.25f,
                1.9f, Aleatorio(0.03f, 0.06f), new Color(1f, 0.60f, 0.20f, 0.8f));
        }

        // Luz e chão.
        luz.transform.position = c.Peito + c.Frente * 0.8f + cima * 0.3f;
        // Peaks at about 1.65 + 4 = 5.65 during the burst.
        luz.intensity = envelope * (1.4f + 0.25f * Mathf.Sin(Time.time * 5.3f)) + explode * 4f;
        Poca(poca, c, 4.6f, cor, envelope * 0.28f + explode * 0.30f);

        // Os olhos acendem logo depois do estalo e apagam perto do fim.
        float olhar = Anim.Suave(0.6f, 0.9f, t) * (1f - Anim.Suave(2.2f, 0.6f, s.Restante));
        Brilho(olhos[0], c.OlhoE + c.Frente * 0.02f, 0.09f, PecasVisuais.Acesa(cor, 1.6f), olhar);
        Brilho(olhos[1], c.OlhoD + c.Frente * 0.02f, 0.09f, PecasVisuais.Acesa(cor, 1.6f), olhar);
    }
}
