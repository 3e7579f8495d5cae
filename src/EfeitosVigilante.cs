using UnityEngine;

namespace Talentos;

// VIGILANTE — "LUZ DIVINA". O Poder tem o FEIXE vertical enorme, o CLARÃO e as penas douradas caindo do alto.
//   Quando o feixe chega ao chão, um anel dourado se expande; no fim, o feixe é recolhido.

internal sealed class EfeitosVigilante : EfeitosDoModo
{
    /// <summary>
    /// The release times in Quadro spread these 28 feathers from 0.40 s to about 1.94 s, and the
    /// divisor there is written as 28.
    /// </summary>
    private const int Penas = 28;

    private readonly Light luz;
    private readonly MeshRenderer poca;
    private readonly MeshRenderer clarao;
    private readonly Feixe feixe;
    private readonly Feixe nucleo;
    private readonly LineRenderer anel;
    private readonly ParticleSystem penas;
    private readonly ParticleSystem faiscas;

    private float acumFaiscas;
    private int penasSoltas;

    internal EfeitosVigilante(Transform dono, EstadoDoModo s) : base(Poder.Vigilante, dono, s)
    {
        luz = PecasVisuais.Luz("luz", raiz.transform, new Color(1f, 0.78f, 0.40f), 6f);
        poca = NovoQuadro("poca", PecasVisuais.Disco, ModoVisual.Dourado);
        clarao = NovoQuadro("clarao", PecasVisuais.Ponto, ModoVisual.Dourado);

        feixe = new Feixe(raiz.transform,
            Material(PecasVisuais.Feixe, PecasVisuais.Acesa(Color.white, 1.3f)));
        nucleo = new Feixe(raiz.transform,
            Material(PecasVisuais.Feixe, PecasVisuais.Acesa(Color.white, 1.7f)));

        anel = PecasVisuais.Linha("anel", raiz.transform,
            Material(null, PecasVisuais.Acesa(Color.white, 1.3f)), 0.16f, 64);
        anel.enabled = false;

        penas = PecasVisuais.Particulas("penas", raiz.transform,
            Material(PecasVisuais.Pena, PecasVisuais.Acesa(Color.white, 1.3f)), 40, gravidade: 0f, giro: 0.35f);
        faiscas = PecasVisuais.Particulas("faiscas", raiz.transform,
            Material(PecasVisuais.Ponto, PecasVisuais.Acesa(Color.white, 1.5f)), 90, gravidade: 0f);

        // Se a habilidade já começa adiantada, as penas contam como já soltas.
        penasSoltas = s.Decorrido >= 0.5f ? Penas : 0;
    }

    protected override void Quadro(EstadoDoModo s, CorpoDoJogador c)
    {
        float t = s.Decorrido;
        Vector3 cima = Vector3.up;

        // Falha de tela nos últimos 3 s.
        float tremulo = 1f;
        // Only in the last 3 s: the flicker fades in as Restante drops from 3 to 2.6, then swings
        // between about 0.3 and 1 with the Perlin noise.
        if (s.Restante < 3f)
        {
            float ruido = Mathf.PerlinNoise(Time.time * 9f, 0.37f);
            tremulo = Mathf.Lerp(1f, 0.3f + 0.7f * ruido,
                Anim.Suave(3f, 2.6f, s.Restante));
        }

        // Envelope.
        float acende = Anim.Suave(1.35f, 1.65f, t) * (1f - Anim.Suave(0.50f, 0f, s.Restante));

        // --- O feixe. Na entrada, o início do brilho desce do alto até o chão; no fim, sobe de volta.
        float topo = 34f;
        float intensidade = 0f;
        float largura = 1.6f;
        // These locals go to Feixe.Atualizar as width (largura), glow start height (topo) and
        // intensity (intensidade). Between the entry and the last 0.6 s intensidade stays 0, so the
        // beam is hidden.
        if (t < 1.6f)
        {
            float entrada = Anim.EntradaSuave((t - 0.12f) / 0.43f);              // 0.12 → 0.55
            topo = Mathf.Lerp(34f, 0f, entrada);                                 // cai até encostar no chão
            // Intensity rises between 0.12 s and 0.30 s, with up to 35% extra in the 1.10 to 1.50
            // s window.
            intensidade = Anim.Suave(0.12f, 0.30f, t) * (1f + 0.35f * Anim.Janela(t, 1.10f, 1.30f, 1.35f, 1.50f));
            // The width shrinks from 1.6 to nothing between 1.25 s and 1.60 s, so the beam closes
            // in as it ends.
            largura = 1.6f * (1f - Anim.EntradaSuave((t - 1.25f) / 0.35f));
        }
        else if (s.Restante < 0.6f)
        {
            float recua = Anim.EntradaSuave((0.55f - s.Restante) / 0.55f);
            topo = Mathf.Lerp(0f, 34f, recua);
            // On the way out the glow start climbs back to 34, so the beam empties from the ground
            // up.
            intensidade = 0.85f * Anim.Suave(0.6f, 0.50f, s.Restante);
            largura = 0.64f;
        }
        feixe.Atualizar(c.Pes, largura, topo, intensidade, ModoVisual.Dourado);
        // The core is 0.32 of the outer width and 1.4 times as intense; Atualizar clamps its alpha
        // at 1.
        nucleo.Atualizar(c.Pes, largura * 0.32f, topo, intensidade * 1.4f, new Color(1f, 0.92f, 0.70f));

        // O chão clareia conforme o feixe se aproxima dele.
        float chao = intensidade * Anim.Suave(18f, 2f, topo);

        // O efeito do jogo toca uma vez, quando o feixe encosta no chão.
        if (Passou(0.55f, t))
        {
            PecasVisuais.EfeitoDoJogo("fx_GP_Activation", c.Pes, ModoVisual.Dourado);
        }

        // --- O anel dourado no chão, depois que o feixe termina de cair.
        float progressoAnel = (t - 0.55f) / 0.90f;
        // The ring lives from 0.55 s to 1.45 s and is switched off outside that window.
        if (progressoAnel >= 0f && progressoAnel <= 1f)
        {
            // The radius grows from 0.5 to 3.7 while the alpha falls from 0.6 to 0.
            PecasVisuais.Circulo(anel, c.Pes + cima * 0.05f, 0.5f + Anim.SaidaSuave(progressoAnel) * 3.2f);
            CorDaLinha(anel, ModoVisual.Dourado, (1f - progressoAnel) * 0.6f);
        }
        else
        {
            anel.enabled = false;
        }

        // --- As penas caem do alto em volta do jogador, uma de cada vez, em lugares e alturas diferentes.
        while (penasSoltas < Penas && t >= 0.40f + 1.6f * penasSoltas / 28f)
        {
            // A long frame releases every feather that is due, so several can spawn at once;
            // feather n is due at 0.40 + 1.6·n/28 s.
            float a = Aleatorio(0f, Mathf.PI * 2f);
            float r = Aleatorio(0.35f, 1.85f);
            float alt = Aleatorio(3.4f, 5.8f);           // nasce bem espalhada na altura
            float dura = Aleatorio(0.55f, 0.90f);
            Vector3 de = c.Pes + new Vector3(Mathf.Cos(a) * r, alt, Mathf.Sin(a) * r);
            // Speed dura times lifetime alt/dura covers exactly alt, so each feather reaches foot
            // height as it dies. Example: alt 4.4, dura 0.8 gives 0.8 per second for 5.5 s.
            PecasVisuais.Emitir(penas, de, Vector3.down * dura, alt / dura,
                Aleatorio(0.13f, 0.19f), new Color(1f, 0.82f, 0.45f, 0.85f), Aleatorio(0f, 360f), Aleatorio(-60f, 60f));
            penasSoltas++;
        }

        // --- As faíscas que acompanham o feixe.
        for (int a = Quantos(ref acumFaiscas, 26f * acende * tremulo); a > 0; a--)
        {
            float esp = Aleatorio(0f, Mathf.PI * 2f);
            float raio = Aleatorio(0.25f, 0.70f);
            Vector3 de = c.Pes + new Vector3(Mathf.Cos(esp) * raio, Aleatorio(0f, 1.5f), Mathf.Sin(esp) * raio);
            PecasVisuais.Emitir(faiscas, de, cima * Aleatorio(0.25f, 0.55f), 2.4f,
                Aleatorio(0.03f, 0.055f), new Color(1f, 0.82f, 0.40f, 0.85f));
        }

        // --- O CLARÃO sobre o jogador.
        float pic = Anim.Janela(t, 1.28f, 1.38f, 1.42f, 1.80f) * 0.9f;
        // The flash peaks at 0.9 × 0.75 ≈ 0.68 alpha between 1.38 s and 1.42 s.
        Brilho(clarao, c.Peito, 1.7f, PecasVisuais.Acesa(ModoVisual.Dourado, 1.4f), pic * 0.75f);

        // Luz e chão.
        luz.transform.position = c.Peito + c.Frente * 0.8f + cima * 0.35f;
        luz.intensity = acende * 1.6f * tremulo + pic * 4f + chao * 1.2f;
        Poca(poca, c, 5.6f, ModoVisual.Dourado, acende * 0.30f * tremulo + chao * 0.30f);
    }

    internal override void Destruir()
    {
        // Each beam owns its own runtime mesh, so the beams are torn down here before the base
        // destroys the rest.
        feixe.Destruir();
        nucleo.Destruir();
        base.Destruir();
    }
}
