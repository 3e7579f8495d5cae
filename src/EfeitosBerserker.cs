/*
 * Animates the Berserker mode on a player from the mode state's elapsed and remaining time. It
 * fires one-shot bursts at fixed timeline marks, draws six short lightning bolts and an expanding
 * shock ring, streams steam and embers, and pulses a light, a ground glow and eye glows. It also
 * tints the spectral sword held in the right hand. The constructor builds every piece under the
 * base's root with materials the base destroys later. Quadro, called through the base's Atualizar,
 * places and colors them from the player's body each frame, and the base's Passou and Faltam fire
 * each mark only in the frame it is crossed. Destruir removes the sword tint before the base tears
 * down the rest.
 */
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// Efeito do modo Berserker: partículas reunidas no peito, grito, raios
    /// vermelhos, onda de choque no chão, vapor e brasas, olhos acesos e a
    /// espada espectral pintada em brasa.
    /// </summary>
    internal sealed class EfeitosBerserker : EfeitosDoModo
    {
        /// <summary>
        /// Each bolt lives 0.17 s of elapsed mode time.
        /// </summary>
        private const float VidaDoRaio = 0.17f;

        /// <summary>
        /// Compared with VisEquipment.m_currentRightItemHash to tell whether the right-hand item is
        /// the spectral sword.
        /// </summary>
        private static readonly int HashEspada = "evlalin_EspadaEspectral".GetStableHashCode();
        /// <summary>
        /// Parallel arrays indexed by bolt: start time in seconds, angle around the vertical from
        /// facing, and ground reach. Index 0 is the sky bolt, so its angle and reach are unused.
        /// </summary>
        private static readonly float[] InicioDoRaio = { 0.25f, 0.33f, 0.41f, 0.52f, 0.67f, 0.87f };
        private static readonly float[] AnguloDoRaio = { 0f, 200f, 320f, 120f, 40f, 260f };
        private static readonly float[] AlcanceDoRaio = { 0f, 2.6f, 2.8f, 2.4f, 2.5f, 2.9f };

        private readonly Light luz;
        private readonly MeshRenderer poca;
        private readonly ParticleSystem vapor;
        private readonly ParticleSystem brasas;
        private readonly ParticleSystem reuniao;
        private readonly ParticleSystem poeira;
        private readonly ParticleSystem bafo;
        private readonly LineRenderer choque;
        private readonly MeshRenderer[] olhos = new MeshRenderer[2];
        private readonly LineRenderer[] nucleo = new LineRenderer[6];
        private readonly LineRenderer[] brilho = new LineRenderer[6];

        /// <summary>
        /// Fractional particles carried between frames by Quantos, one store per stream.
        /// </summary>
        private float acumVapor;
        private float acumBrasas;
        /// <summary>
        /// Created on the first tint and reused after that.
        /// </summary>
        private MaterialPropertyBlock bloco;
        private Renderer[] espada;
        /// <summary>
        /// The sword instance whose renderers are cached in espada, used to notice a swap or
        /// re-equip.
        /// </summary>
        private GameObject espadaDe;

        /// <summary>A cor com que a espada está pintada agora (nula se não estiver).</summary>
        internal Color? CorDaEspada { get; private set; }

        internal EfeitosBerserker(Transform dono, EstadoDoModo s) : base(Poder.Berserker, dono, s)
        {
            Color vermelho = ModoVisual.Vermelho;
            luz = PecasVisuais.Luz("luz", raiz.transform, new Color(1f, 0.22f, 0.12f), 6f);
            poca = NovoQuadro("poca", PecasVisuais.Disco, vermelho);
            for (int i = 0; i < 2; i++)
            {
                olhos[i] = NovoQuadro("olho", PecasVisuais.Ponto, vermelho);
            }
            vapor = PecasVisuais.Particulas("vapor", raiz.transform, Material(PecasVisuais.Fumaca, Color.white), 90, 0f, 0.15f, true);
            brasas = PecasVisuais.Particulas("brasas", raiz.transform, Material(PecasVisuais.Ponto, PecasVisuais.Acesa(Color.white, 1.6f)), 70, 0f, 0f, false);
            reuniao = PecasVisuais.Particulas("reuniao", raiz.transform, Material(PecasVisuais.Ponto, PecasVisuais.Acesa(Color.white, 1.6f)), 50, 0f, 0f, false);
            poeira = PecasVisuais.Particulas("poeira", raiz.transform, Material(PecasVisuais.Fumaca, Color.white), 50, 0f, 0f, true);
            bafo = PecasVisuais.Particulas("bafo", raiz.transform, Material(PecasVisuais.Fumaca, Color.white), 24, 0f, 0f, true);
            Material materialDoNucleo = Material(null, PecasVisuais.Acesa(Color.white, 1.8f));
            Material materialDoBrilho = Material(PecasVisuais.Ponto, Color.white);
            // Each bolt is a thin core line over a wide glow line. Both start hidden, and
            // CorDaLinha shows them only while the bolt's life runs and its alpha is above 0.005.
            for (int i = 0; i < 6; i++)
            {
                brilho[i] = PecasVisuais.Linha("raio_brilho", raiz.transform, materialDoBrilho, 0.24f, 16, false);
                nucleo[i] = PecasVisuais.Linha("raio", raiz.transform, materialDoNucleo, 0.035f, 16, false);
                brilho[i].enabled = nucleo[i].enabled = false;
            }
            choque = PecasVisuais.Linha("choque", raiz.transform, Material(null, PecasVisuais.Acesa(Color.white, 1.4f)), 0.14f, 64, true);
            choque.enabled = false;
        }

        protected override void Quadro(EstadoDoModo s, CorpoDoJogador c)
        {
            float agora = s.Decorrido;
            // Goes from 0 to 1 over the last 3 s: 3 s left gives 0, 1.5 s gives 0.5, 0 s gives 1.
            float saida = 1f - Mathf.Clamp01(s.Restante / 3f);
            float forca = Anim.Suave(0.25f, 0.7f, agora) * (1f - Anim.Suave(0f, 1f, saida));
            // For the local player the pulse is the shared TelaDoModo.Coracao value. Other players
            // compute their own heartbeat at 92 beats per minute, starting 0.3 s in.
            float pulso = c.Player == Player.m_localPlayer
                ? TelaDoModo.Coracao
                : Anim.Coracao(Mathf.Max(0f, agora - 0.3f) * 92f / 60f, 60f / 92f);
            Vector3 cima = Vector3.up;

            // Timeline: gather at 0.02 s, shout at 0.05 s, lightning burst with optional camera
            // shake at 0.25 s, dust at 0.33 s (when the shock ring starts), and breath when 0.45 s
            // remain.
            if (Passou(0.02f, agora))
            {
                Reunir(c);
            }
            if (Passou(0.05f, agora))
            {
                PecasVisuais.EfeitoDoJogo("sfx_lox_shout", c.Cabeca, null, 1f);
            }
            if (Passou(0.25f, agora))
            {
                PecasVisuais.EfeitoDoJogo("fx_redlightning_burst", c.Pes, null, 1f);
                if (Plugin.TremorDaCamera.Value && GameCamera.instance != null)
                {
                    GameCamera.instance.AddShake(c.Pes, 14f, 1.4f, false);
                }
            }
            if (Passou(0.33f, agora))
            {
                Poeira(c);
            }
            if (Faltam(0.45f, s.Restante))
            {
                Bafo(c);
            }

            // raios: o primeiro cai do céu na cabeça, os outros correm pelo chão
            float clarao = 0f;
            for (int i = 0; i < 6; i++)
            {
                // Example: bolt 2 starts at 0.41, so at 0.495 s its life is 0.085 / 0.17 = 0.5.
                float vida = (agora - InicioDoRaio[i]) / VidaDoRaio;
                if (vida < 0f || vida > 1f)
                {
                    nucleo[i].enabled = brilho[i].enabled = false;
                }
                else
                {
                    // Fades as 1 − life² and flickers between 0.55 and 1 through a fast sine; the
                    // + i offsets each bolt's flicker.
                    float alfa = (1f - vida * vida) * (0.55f + 0.45f * Mathf.Abs(Mathf.Sin(Time.time * 83f + i)));
                    // The brightest bolt this frame also brightens the light and the ground glow.
                    clarao = Mathf.Max(clarao, alfa);
                    Vector3 de, ate;
                    if (i == 0)
                    {
                        // The sky bolt starts 9 m above the head, set back and to the right, and
                        // ends just above the head.
                        de = c.Cabeca + cima * 9f - c.Frente * 1.5f + c.Direita * 0.6f;
                        ate = c.Cabeca + cima * 0.15f;
                    }
                    else
                    {
                        de = c.Pes + cima * 0.12f;
                        ate = c.Pes + Quaternion.AngleAxis(AnguloDoRaio[i], cima) * c.Frente * AlcanceDoRaio[i] + cima * 0.05f;
                    }
                    // The seed steps 30 times per second of the bolt's life and is kept apart per
                    // bolt by 1000 × i. Core and glow get the same seed.
                    int semente = 1000 * i + Mathf.FloorToInt((agora - InicioDoRaio[i]) * 30f);
                    PecasVisuais.Raio(nucleo[i], de, ate, semente, 0.32f);
                    PecasVisuais.Raio(brilho[i], de, ate, semente, 0.32f);
                    CorDaLinha(nucleo[i], new Color(1f, 0.55f, 0.45f), alfa);
                    CorDaLinha(brilho[i], new Color(1f, 0.1f, 0.06f), alfa * 0.35f);
                }
            }

            // Runs from 0.33 s to 1.13 s of elapsed time. The radius grows from 0.4 by up to 4.8
            // and the alpha falls from 0.75 to 0.
            float onda = (agora - 0.33f) / 0.8f;
            if (onda >= 0f && onda <= 1f)
            {
                PecasVisuais.Circulo(choque, c.Pes + cima * 0.06f, 0.4f + Anim.SaidaSuave(onda) * 4.8f);
                CorDaLinha(choque, new Color(1f, 0.22f, 0.13f), (1f - onda) * 0.75f);
            }
            else
            {
                choque.enabled = false;
            }

            // Up to 14 steam particles per second at full force, with the base capping each frame
            // at 20.
            for (int n = Quantos(ref acumVapor, 14f * forca); n > 0; n--)
            {
                float angulo = Aleatorio(0f, Mathf.PI * 2f);
                float raio = Aleatorio(0.1f, 0.32f);
                // Origin is a ring 0.1–0.32 m around the chest, raised and slightly behind it.
                Vector3 origem = c.Peito + new Vector3(Mathf.Cos(angulo) * raio, Aleatorio(0.12f, 0.37f), Mathf.Sin(angulo) * raio) - c.Frente * 0.06f;
                PecasVisuais.Emitir(vapor, origem, cima * Aleatorio(0.42f, 0.77f) + Direcao() * 0.08f, 1.7f, Aleatorio(0.32f, 0.42f),
                    new Color(1f, 0.1f, 0.06f, 0.18f * (0.75f + 0.5f * pulso)), Aleatorio(0f, 360f), 0f);
            }
            for (int n = Quantos(ref acumBrasas, 18f * forca); n > 0; n--)
            {
                Vector3 origem = c.Peito + Direcao() * Aleatorio(0.15f, 0.5f) + cima * Aleatorio(-0.5f, 0.4f);
                PecasVisuais.Emitir(brasas, origem, cima * Aleatorio(0.8f, 1.8f) + Direcao() * 0.3f, 1f, Aleatorio(0.03f, 0.05f),
                    new Color(1f, 0.42f, 0.12f, 0.9f), 0f, 0f);
            }

            luz.transform.position = c.Peito + c.Frente * 0.6f + cima * 0.25f;
            // Example: forca 1, pulso 0.5 and no bolt give 1 × (1 + 0.7) = 1.7.
            luz.intensity = forca * (1f + 1.4f * pulso) + clarao * 4f;
            Poca(poca, c, 5.2f, ModoVisual.Vermelho, forca * (0.16f + 0.2f * pulso) + clarao * 0.12f);

            // The rise follows elapsed time and the fade follows remaining time, so the eyes stay
            // lit in between.
            float olhar = Anim.Suave(1.35f, 1.6f, agora) * (1f - Anim.Suave(2.2f, 0.6f, s.Restante));
            Brilho(olhos[0], c.OlhoE + c.Frente * 0.02f, 0.09f, PecasVisuais.Acesa(ModoVisual.Vermelho, 1.6f), olhar);
            Brilho(olhos[1], c.OlhoD + c.Frente * 0.02f, 0.09f, PecasVisuais.Acesa(ModoVisual.Vermelho, 1.6f), olhar);

            // The sword heat uses the same rise-and-fade scheme. Near zero, PintarEspada clears
            // the tint.
            PintarEspada(c.Player, Anim.Suave(1.4f, 1.8f, agora) * (1f - Anim.Suave(2f, 0.3f, s.Restante)));
        }

        /// <summary>Partículas que vêm de longe e se juntam no peito.</summary>
        private void Reunir(CorpoDoJogador c)
        {
            for (int i = 0; i < 40; i++)
            {
                Vector3 direcao = Direcao();
                direcao.y *= 0.6f;
                // Directions are flattened vertically, and particles start 1.6–2.8 m from the
                // chest.
                Vector3 origem = c.Peito + direcao * Aleatorio(1.6f, 2.8f);
                // A velocity of (Peito − origem) / 0.3 carries each particle to the chest in 0.3
                // s.
                PecasVisuais.Emitir(reuniao, origem, (c.Peito - origem) / 0.3f, 0.3f, Aleatorio(0.05f, 0.09f),
                    new Color(1f, 0.25f, 0.15f, 0.85f), 0f, 0f);
            }
        }

        /// <summary>Poeira levantada em anel em volta dos pés.</summary>
        private void Poeira(CorpoDoJogador c)
        {
            for (int i = 0; i < 40; i++)
            {
                float angulo = Aleatorio(0f, Mathf.PI * 2f);
                Vector3 direcao = new Vector3(Mathf.Cos(angulo), 0f, Mathf.Sin(angulo));
                // Each dust particle starts 0.6 m out from the feet and moves horizontally
                // outward.
                PecasVisuais.Emitir(poeira, c.Pes + direcao * 0.6f + Vector3.up * 0.15f, direcao * Aleatorio(1.6f, 3.2f) + Vector3.up * 0.15f,
                    1.4f, Aleatorio(0.45f, 0.6f), new Color(0.36f, 0.29f, 0.23f, 0.32f), Aleatorio(0f, 360f), 0f);
            }
        }

        /// <summary>O último bafo quente, saindo da boca pouco antes do fim.</summary>
        private void Bafo(CorpoDoJogador c)
        {
            for (int i = 0; i < 16; i++)
            {
                Vector3 velocidade = c.Frente * Aleatorio(0.5f, 1.1f) + Direcao() * 0.25f + Vector3.up * 0.25f;
                PecasVisuais.Emitir(bafo, c.Cabeca + c.Frente * 0.15f + Vector3.up * 0.02f, velocidade, 1.3f, Aleatorio(0.12f, 0.2f),
                    new Color(0.8f, 0.32f, 0.28f, 0.16f), Aleatorio(0f, 360f), 0f);
            }
        }

        /// <summary>Pinta a espada espectral na mão direita, de dourado a vermelho em brasa.</summary>
        private void PintarEspada(Player player, float quente)
        {
            VisEquipment visual = player.m_visEquipment;
            // Anything other than the spectral sword in the right hand counts as no sword.
            GameObject arma = visual != null && visual.m_currentRightItemHash == HashEspada ? visual.m_rightItemInstance : null;
            if (arma == null || quente < 0.01f)
            {
                LimparEspada();
                return;
            }
            // On a new sword instance the old tint is removed first, then renderers are cached,
            // inactive ones included.
            if (espadaDe != arma)
            {
                LimparEspada();
                espadaDe = arma;
                espada = arma.GetComponentsInChildren<Renderer>(true);
            }
            if (bloco == null)
            {
                bloco = new MaterialPropertyBlock();
            }
            // Color.Lerp clamps quente to 0..1. Example: 0.5 gives (1.3, 0.49, 0.18, 0.7), and the
            // red end's 1.6 goes past 1.
            Color cor = Color.Lerp(new Color(1f, 0.76f, 0.28f, 0.55f), new Color(1.6f, 0.22f, 0.08f, 0.85f), quente);
            CorDaEspada = cor;
            foreach (Renderer renderer in espada)
            {
                // Particle renderers on the sword keep their own color.
                if (renderer != null && !(renderer is ParticleSystemRenderer))
                {
                    // The current block is read first so other overrides on the renderer survive;
                    // only _Color is replaced.
                    renderer.GetPropertyBlock(bloco);
                    bloco.SetColor("_Color", cor);
                    renderer.SetPropertyBlock(bloco);
                }
            }
        }

        private void LimparEspada()
        {
            // Null tells readers of CorDaEspada that no tint is applied.
            CorDaEspada = null;
            if (espada != null)
            {
                foreach (Renderer renderer in espada)
                {
                    if (renderer != null)
                    {
                        // A null block drops the override, so the renderer goes back to its
                        // material's own color.
                        renderer.SetPropertyBlock(null);
                    }
                }
            }
            espada = null;
            espadaDe = null;
        }

        internal override void Destruir()
        {
            // The tint sits on the sword's renderers, so it is removed here before the base
            // destroys the effect's own objects.
            LimparEspada();
            base.Destruir();
        }
    }
}
