/*
 * Plays the summon and put-away animation of one player's weapon. Each frame, Quadro reads the
 * shared summon record and starts a new event when its start stamp changes and is under a second
 * old. It then finds the weapon instance equipped under that item hash, recolors or rescales it,
 * emits sparks and a flash quad, and puts the original look back when the event ends. The fields
 * evento, relogio, instancia, original and mexeu carry this state between frames. Restaurar must
 * run while instancia and original are still set, and Destruir frees the created materials, mesh
 * and root object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    // ---------- o que a espada faz quando o feitiço a invoca ou a guarda ----------
    internal sealed class VisualDaInvocacao
    {
        /// <summary>
        /// Seconds measured from relogio. A summon ends at 0.6 s. A put-away ends at 0.4 s only if
        /// the weapon instance is gone; otherwise it runs until 1.5 s.
        /// </summary>
        private const float TempoDeInvocar = 0.6f;
        private const float TempoDeGuardar = 0.4f;
        private const float EsperaDaSaida = 1.5f;

        private const string SomDeInvocar = "sfx_stafforbofahri_cast";
        private const string SomDeGuardar = "sfx_ghost_alert";

        private static readonly Color CorDaArma = new Color(1f, 0.76f, 0.28f, 0.55f);
        private static readonly Color CorDoClarao = new Color(1.5f, 1.3f, 0.95f, 0.95f);

        private readonly Player player;
        private readonly Transform corpo;
        private readonly System.Random sorteio = new System.Random();
        private readonly List<Renderer> malhas = new List<Renderer>();
        private readonly List<Renderer> particulas = new List<Renderer>();
        private readonly List<UnityEngine.Object> criados = new List<UnityEngine.Object>();

        // O instante da última invocação lida: ele muda a cada conjuração.
        private long inicioVisto;
        /// <summary>
        /// Comecar accepts only InvocacaoDaArma.Invocar and Guardar, so no other value is ever
        /// stored here.
        /// </summary>
        private int evento;       // 0 = nada, 1 = invocar, 2 = guardar
        private int item;         // a arma desta invocação, pelo hash
        private float relogio;    // quando este evento começou
        private float anterior;   // como estava o relógio no quadro anterior
        /// <summary>
        /// Only the fractional part carries over between frames; see Entrar.
        /// </summary>
        private float acumulado;  // partículas que o tempo de cada quadro ainda não deixou nascer

        private Color cor;        // a cor desta arma
        private bool ehEssencia;
        private GameObject instancia;
        private OriginalDaArma original;
        /// <summary>
        /// Set by Pintar and cleared by Restaurar, so restoring does nothing when the weapon was
        /// never touched.
        /// </summary>
        private bool mexeu;       // se a arma do jogo saiu do que era (a gente sabe voltar)
        private MaterialPropertyBlock bloco;

        // As partículas criadas para este evento: uma labareda pequena só para entrar, outra só para sair.
        private GameObject raiz;
        private ParticleSystem entrando;
        private ParticleSystem saindo;
        private MeshRenderer clarao;

        internal VisualDaInvocacao(Player dono, Transform corpo)
        {
            player = dono;
            this.corpo = corpo;
        }

        /// <summary>
        /// Meant to run once per frame. corDaEspada is a tint for the blade, used both while
        /// painting and as the color to restore to; null means the default CorDaArma while painting
        /// and no tint on restore.
        /// </summary>
        internal void Quadro(Color? corDaEspada)
        {
            int novoEvento, novoItem;
            long novoInicio;
            if (InvocacaoDaArma.Ler(player, out novoEvento, out novoItem, out novoInicio) && novoInicio != inicioVisto)
            {
                inicioVisto = novoInicio;
                // The stamp difference is divided by 10,000,000 to get seconds; for example, a
                // stamp 5,000,000 ticks old gives idade 0.5, which passes the window. Older stamps
                // are still marked as seen but never replayed.
                float idade = (float)((Transformacao.Agora() - novoInicio) / 10000000.0);
                if (idade > -1f && idade < 1f)
                {
                    Comecar(novoEvento, novoItem, corDaEspada);
                }
            }

            if (evento == 0) return;

            float tempo = Time.time - relogio;
            // Searched again every frame, so an instance that appears or changes after the event
            // began is picked up.
            Achar(corDaEspada);

            // A put-away needs tempo ≥ 0.4 and either no instance or tempo ≥ 1.5; with the weapon
            // still equipped it lingers until 1.5 s.
            bool acabou = evento == InvocacaoDaArma.Invocar
                ? tempo >= TempoDeInvocar
                : tempo >= TempoDeGuardar && (instancia == null || tempo >= EsperaDaSaida);

            if (acabou || player.IsDead())
            {
                Terminar(corDaEspada);
                return;
            }

            Bounds limites = Limites();
            float presenca, brilho;
            if (evento == InvocacaoDaArma.Invocar)
            {
                presenca = Anim.Suave(0.12f, 0.42f, tempo);
                brilho = Anim.Janela(tempo, 0.30f, 0.36f, TempoDeGuardar, TempoDeInvocar);
                // Spark inflow stops at 0.32 s, before the flash window that starts at 0.30 s has
                // finished.
                if (tempo < 0.32f) Entrar(limites);             // as fagulhas correm para dentro da arma
            }
            else
            {
                presenca = 1f - Anim.Suave(0.05f, 0.30f, tempo);
                brilho = Anim.Janela(tempo, 0f, 0.04f, 0.07f, 0.22f);
                // Fires on the frame whose time crosses 0.03 s. Because anterior starts below
                // zero, it fires even when the first frame already lands past 0.03 s.
                if (anterior < 0.03f && tempo >= 0.03f) Desfazer(limites); // a explosão, uma vez só
            }

            Pintar(tempo, presenca, brilho, corDaEspada);
            Clarear(limites.center, brilho);

            anterior = tempo;
        }

        private void Comecar(int novoEvento, int novoItem, Color? corDaEspada)
        {
            // Any other event code leaves the running event untouched.
            if (novoEvento != InvocacaoDaArma.Invocar && novoEvento != InvocacaoDaArma.Guardar) return; // nada a animar

            // A running put-away only drops its references. Any other running event is fully
            // finished, which restores the weapon and hides the flash.
            if (evento == InvocacaoDaArma.Guardar)
            {
                Esquecer();
            }
            else
            {
                Terminar(corDaEspada);
            }

            evento = novoEvento;
            item = novoItem;
            relogio = Time.time;
            // Kept slightly negative so the 0.03 s crossing check in Quadro can fire on the very
            // first frame.
            anterior = -0.001f;
            acumulado = 0f;

            // ehEssencia switches Pintar from recoloring to scaling, and it also makes Limites
            // ignore mesh bounds.
            cor = InvocacaoDaArma.CorDe(item, out ehEssencia);

            // CriarPecas returns at once after the first call, so particle systems are reused
            // across events.
            CriarPecas();
            Achar(corDaEspada);
            PecasVisuais.EfeitoDoJogo(evento == InvocacaoDaArma.Invocar ? SomDeInvocar : SomDeGuardar,
                Limites().center, null, 1f);
        }

        private void Achar(Color? corDaEspada)
        {
            VisEquipment visual = player.m_visEquipment;
            // The right hand is checked before the left; a hash matching neither hand gives null.
            GameObject achada = visual == null ? null
                : visual.m_currentRightItemHash == item ? visual.m_rightItemInstance
                : visual.m_currentLeftItemHash == item ? visual.m_leftItemInstance
                : null;

            // The same instance, or null again, keeps its snapshot and its mexeu state.
            if (achada == instancia) return;

            // Restore first: Esquecer clears instancia and original, which Restaurar needs.
            Restaurar(corDaEspada);
            Esquecer();

            instancia = achada;
            if (instancia == null) return;

            // The snapshot of scale, lights and light intensities that Pintar animates from and
            // Restaurar returns to.
            original = OriginalDaArma.De(instancia);

            // Inactive children are included; particle renderers go to particulas, and every other
            // renderer goes to malhas.
            foreach (Renderer r in instancia.GetComponentsInChildren<Renderer>(true))
            {
                (r is ParticleSystemRenderer ? particulas : malhas).Add(r);
            }
        }

        private void Esquecer()
        {
            instancia = null;
            original = null;
            mexeu = false;
            malhas.Clear();
            particulas.Clear();
        }

        // A caixa da arma, para as explosões não nascerem longe dela.
        private Bounds Limites()
        {
            Bounds limites = new Bounds();
            bool achou = false;
            // Essence weapons skip mesh bounds, because their scale is being animated.
            if (instancia != null && !ehEssencia)
            {
                foreach (Renderer r in malhas)
                {
                    if (r == null) continue;
                    if (!achou) { limites = r.bounds; achou = true; }
                    else limites.Encapsulate(r.bounds);
                }
            }

            if (!achou)
            {
                Transform mao = instancia != null ? instancia.transform : MaoDaArma();
                // Fallback is a 0.25-unit box at the weapon, at the hand, or 1.2 units above the
                // player.
                limites = new Bounds(mao != null ? mao.position : player.transform.position + Vector3.up * 1.2f,
                    Vector3.one * 0.25f);
            }
            return limites;
        }

        private Transform MaoDaArma()
        {
            VisEquipment visual = player.m_visEquipment;
            if (visual == null) return null;
            // The left hand is used only when the item hash matches the left slot; otherwise the
            // right.
            return visual.m_currentLeftItemHash == item ? visual.m_leftHand : visual.m_rightHand;
        }

        // ---------- a arma por dentro do evento ----------

        // presenca: 0 = sumida, 1 = inteira. brilho: 0 a 1, o pico do clarão.
        private void Pintar(float tempo, float presenca, float brilho, Color? corDaEspada)
        {
            if (instancia == null || original == null) return;
            // Marks that something now needs undoing.
            mexeu = true;

            if (ehEssencia)
            {
                // A essência cresce e encolhe em vez de mudar de cor.
                float escala = evento == InvocacaoDaArma.Invocar
                    ? (tempo < 0.30f ? 0f : tempo < 0.42f ? 1.15f * Anim.SaidaSuave((tempo - 0.30f) / 0.12f)
                      : Mathf.Lerp(1.15f, 1f, Anim.Suave(0.42f, 0.55f, tempo)))
                    : presenca;
                // The floor of 0.001 keeps the scale from reaching zero.
                instancia.transform.localScale = original.Escala * Mathf.Max(0.001f, escala);
                // The essence's own particles are hidden while its scale is at or below 0.05.
                foreach (Renderer r in particulas) if (r != null) r.enabled = escala > 0.05f;
            }
            else
            {
                Color basico = corDaEspada ?? CorDaArma;
                Color cheio = Color.Lerp(basico, CorDoClarao, brilho);
                // Alpha is the blended alpha times the larger of presence and glow. For example,
                // with brilho 0, presenca 0.5 and CorDaArma it is 0.55 × 0.5 = 0.275; at brilho 1
                // it is 0.95.
                cheio.a = Mathf.Clamp01(Mathf.Lerp(basico.a, CorDoClarao.a, brilho) * Mathf.Max(presenca, brilho));
                PintarMalhas(cheio);
                PintarEstrelas(presenca);
            }

            for (int i = 0; i < original.Luzes.Length; i++)
            {
                if (original.Luzes[i] != null)
                    original.Luzes[i].intensity = original.Intensidades[i] * presenca + brilho * 3f;
            }
        }

        private void PintarMalhas(Color cor)
        {
            // One block is shared. Reading the renderer's block first keeps any other properties
            // already set on it.
            if (bloco == null) bloco = new MaterialPropertyBlock();
            foreach (Renderer r in malhas)
            {
                if (r == null) continue;
                r.GetPropertyBlock(bloco);
                bloco.SetColor("_Color", cor);
                r.SetPropertyBlock(bloco);
            }
        }

        private void PintarEstrelas(Nullable<float> alfa)
        {
            if (bloco == null) bloco = new MaterialPropertyBlock();
            foreach (Renderer r in particulas)
            {
                if (r == null || !EstrelasDoArco.EhEstrela(r)) continue;
                // A null alpha clears the block, so the star falls back to its shared material.
                if (!alfa.HasValue || r.sharedMaterial == null) { r.SetPropertyBlock(null); continue; }
                Color c = r.sharedMaterial.color;
                c.a *= alfa.Value;
                r.GetPropertyBlock(bloco);
                bloco.SetColor("_Color", c);
                r.SetPropertyBlock(bloco);
            }
        }

        private void Restaurar(Color? corDaEspada)
        {
            // Nothing was painted, so there is nothing to undo; mexeu is still cleared.
            if (!mexeu || instancia == null || original == null) { mexeu = false; return; }
            mexeu = false;

            if (ehEssencia)
            {
                instancia.transform.localScale = original.Escala;
                foreach (Renderer r in particulas) if (r != null) r.enabled = true;
            }
            else if (corDaEspada != null)
            {
                PintarMalhas(corDaEspada.Value);
            }
            else
            {
                foreach (Renderer r in malhas) if (r != null) r.SetPropertyBlock(null);
            }
            if (!ehEssencia) PintarEstrelas(null);
            for (int i = 0; i < original.Luzes.Length; i++)
            {
                if (original.Luzes[i] != null) original.Luzes[i].intensity = original.Intensidades[i];
            }
        }

        private void Terminar(Color? corDaEspada)
        {
            Restaurar(corDaEspada);
            Esquecer();
            evento = 0;
            if (clarao != null) clarao.enabled = false;
        }

        // ---------- as partículas ----------

        // Tudo fica sob o corpo do personagem, para seguir a arma na corrida e no ataque.
        private void CriarPecas()
        {
            // Built once; only Destruir sets raiz back to null.
            if (raiz != null) return;
            criados.Clear();

            PecasVisuais.Preparar();
            raiz = PecasVisuais.Objeto("invocacao", corpo);

            Material fagulha = PecasVisuais.Material(PecasVisuais.Ponto, PecasVisuais.Acesa(Color.white, 1.6f));
            criados.Add(fagulha);

            // A entrada simula no espaço do corpo, para as fagulhas acompanharem o personagem.
            entrando = PecasVisuais.Particulas("entrando", raiz.transform, fagulha, 60, 0f, 0f, false);
            var principalEntrando = entrando.main;
            // Custom space tied to corpo, matching the local positions Entrar hands to Emitir.
            principalEntrando.simulationSpace = ParticleSystemSimulationSpace.Custom;
            principalEntrando.customSimulationSpace = corpo;

            saindo = PecasVisuais.Particulas("saindo", raiz.transform, fagulha, 40, -0.12f, 0f, false);

            Material m = PecasVisuais.Material(PecasVisuais.Ponto, Color.white);
            criados.Add(m);
            clarao = PecasVisuais.Quadro("clarao", raiz.transform, m);
            // The quad's mesh goes into criados so Destruir frees it.
            criados.Add(clarao.GetComponent<MeshFilter>().sharedMesh);
            clarao.enabled = false;
        }

        // Contínua na entrada, porém com teto por quadro: uma parada de GC no meio da invocação não
        // deve entregar uma rajada inteira. O tempo que sobra continua valendo no próximo quadro.
        private void Entrar(Bounds limites)
        {
            // 80 sparks per second. A 16 ms frame adds 1.28, emits 1 and keeps 0.28. A 0.5 s stall
            // adds 40 and emits only 12; the whole part is then subtracted, so the 28 above the
            // cap are dropped.
            acumulado += 80f * Time.deltaTime;
            int emitir = Mathf.Min(Mathf.FloorToInt(acumulado), 12);
            acumulado -= Mathf.FloorToInt(acumulado);

            for (int i = 0; i < emitir; i++)
            {
                Vector3 alvo = PontoNaArma(limites);
                Vector3 direcao = Direcao();
                direcao.y *= 0.6f; // menos espalhadas na vertical
                // Start 0.45–0.75 units out from a point on the weapon; the velocity is chosen so
                // each spark reaches that point exactly as its life ends.
                Vector3 partida = alvo + direcao.normalized * Aleatorio(0.45f, 0.75f);
                float vida = Aleatorio(0.20f, 0.30f);
                Vector3 velocidade = (alvo - partida) / vida;
                // Converted into corpo's local space because entrando simulates in that space.
                PecasVisuais.Emitir(entrando, corpo.InverseTransformPoint(partida),
                    corpo.InverseTransformDirection(velocidade), vida, Aleatorio(0.03f, 0.055f),
                    new Color(cor.r, cor.g, cor.b, 0.9f), 0f, 0f);
            }
        }

        // A rajada de quando a arma é guardada: as fagulhas saem de onde ela estava.
        private void Desfazer(Bounds limites)
        {
            // 18 sparks thrown outward and always somewhat upward.
            for (int i = 0; i < 18; i++)
            {
                Vector3 velocidade = Direcao() * Aleatorio(0.6f, 1.6f) + Vector3.up * Aleatorio(0.4f, 1f);
                PecasVisuais.Emitir(saindo, PontoNaArma(limites), velocidade, Aleatorio(0.5f, 0.9f),
                    Aleatorio(0.03f, 0.05f), new Color(cor.r, cor.g, cor.b, 0.9f), 0f, 0f);
            }
        }

        private void Clarear(Vector3 centro, float brilho)
        {
            if (clarao == null) return;
            // Hidden at or below 0.005 glow, so no faint flash lingers.
            clarao.enabled = brilho > 0.005f;
            if (!clarao.enabled) return;

            clarao.transform.position = centro;
            // Size goes from 0.5 at zero glow to 1 at full glow.
            clarao.transform.localScale = Vector3.one * (0.5f + 0.5f * brilho);
            PecasVisuais.Virar(clarao.transform, false);
            Color c = PecasVisuais.Acesa(cor, 1.4f);
            // Writes to this quad's own material, created in CriarPecas.
            clarao.sharedMaterial.color = new Color(c.r, c.g, c.b, brilho * 0.85f);
        }

        private Vector3 PontoNaArma(Bounds limites)
        {
            // Points fall within 80% of each half-extent, so sparks stay inside the weapon's box.
            return limites.center + Vector3.Scale(limites.extents,
                new Vector3(Aleatorio(-0.8f, 0.8f), Aleatorio(-0.8f, 0.8f), Aleatorio(-0.8f, 0.8f)));
        }

        private float Aleatorio(float a, float b) { return a + (float)sorteio.NextDouble() * (b - a); }

        private Vector3 Direcao()
        {
            Vector3 d = new Vector3(Aleatorio(-1f, 1f), Aleatorio(-1f, 1f), Aleatorio(-1f, 1f));
            // A near-zero random vector is replaced by up instead of being normalized.
            return d.sqrMagnitude < 0.001f ? Vector3.up : d.normalized;
        }

        internal void Destruir()
        {
            // Finishing with a null tint clears the mesh property blocks rather than repainting
            // them.
            Terminar(null);
            foreach (UnityEngine.Object o in criados) if (o != null) UnityEngine.Object.Destroy(o);
            criados.Clear();
            if (raiz != null) UnityEngine.Object.Destroy(raiz);
            raiz = null;
            entrando = null;
            saindo = null;
            clarao = null;
        }
    }
}
