/*
 * Draws, for show only, the mage's essences as spheres circling the hand, and the comet-like
 * dressing of a thrown projectile. EsferasDoJuizo runs when its owner calls Quadro each frame.
 * Quadro reads the mark and start time from MaoDoJuizo and builds its objects on first need. A
 * changed start time counts as a new pull (Carregou) and a mark dropping to zero as a release
 * (Soltou). Orbita, Selo and Clarao then run in that order, because Selo reuses the centre and
 * plane axes Orbita has just computed. CometaDoJuizo is added to a projectile through Vestir and
 * redraws a helix of coloured spheres, a particle braid and sparks in LateUpdate, based on how far
 * the projectile actually moved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    // As essências que o mago carrega, girando em torno da mão enquanto o juízo durar: uma esfera por
    // elemento aprendido, do tamanho do nível, que se abre em roda ao nascer e se fecha sobre a mão
    // quando o mago ataca com a essência empunhada.
    // Só pinta: não mexe em nada que o combate lê.
    internal sealed class EsferasDoJuizo
    {
        /// <summary>
        /// Orbit radius in metres in normal mode; RaioDiscreto replaces it when the discreet option
        /// is on.
        /// </summary>
        const float Raio = 0.24f;
        const float RaioDiscreto = 0.2f;
        /// <summary>
        /// Seconds per revolution while open. Orbita multiplies the speed by up to 4 when fully
        /// closed, so a lap then takes 0.35 s.
        /// </summary>
        const float Volta = 1.4f;
        /// <summary>
        /// Seconds for the tilted orbit axis to precess once around the vertical.
        /// </summary>
        const float Precessao = 6.5f;
        /// <summary>
        /// Tilt of the orbit axis from the vertical, in radians.
        /// </summary>
        const float Inclinacao = 0.44f;
        /// <summary>
        /// How far the orbit centre sits outward from the anchor while open; it shrinks to zero as
        /// fechar reaches 1.
        /// </summary>
        const float ParaFora = 0.07f;
        /// <summary>
        /// Seconds a sphere takes to grow in (vivo goes from 0 to 1).
        /// </summary>
        const float Nascer = 0.35f;
        /// <summary>
        /// Delay between successive spheres in a live pull: with three elements, slots 0, 1 and 2
        /// start at Nasc 0, -0.07 and -0.14.
        /// </summary>
        const float Escada = 0.07f;
        /// <summary>
        /// Seconds to close fully while attacking; reopening in Orbita takes 0.3 s instead.
        /// </summary>
        const float TempoDeFechar = 0.42f;
        const float DuracaoDoSelo = 0.6f;
        const float DuracaoDoClarao = 0.2f;

        readonly Player player;
        readonly Transform corpo;
        readonly System.Random sorteio = new System.Random();
        GameObject raiz;
        Esfera[] esferas;
        ParticleSystem faiscas;
        ParticleSystem nevoa;
        LineRenderer estalo;
        LineRenderer anelDoSelo;
        MeshRenderer[] runas;
        MeshRenderer pulsoNaMao;
        MeshRenderer clarao;
        Light luz;
        /// <summary>
        /// Start time of the last pull handled; a different value from MaoDoJuizo means a new pull.
        /// </summary>
        long inicioVisto;
        /// <summary>
        /// Mark from the previous frame, kept only to catch the change from non-zero to zero.
        /// </summary>
        int marcaAnterior;
        /// <summary>
        /// Accumulated orbit angle in radians, never wrapped; volta holds floor(angulo / 2π) to
        /// detect each completed lap.
        /// </summary>
        float angulo;
        /// <summary>
        /// Closing amount, 0 open to 1 collapsed on the hand; it scales radius, speed, brightness
        /// and the outward offset.
        /// </summary>
        float fechar;
        /// <summary>
        /// Brightness kick set to 1 on each lap and fading at 3.2 per second, so it lasts about
        /// 0.31 s.
        /// </summary>
        float pulso;
        /// <summary>
        /// Elapsed time of the seal animation, or -1 when idle; claraoT works the same way for the
        /// release flash.
        /// </summary>
        float selo = -1f;
        float claraoT = -1f;
        /// <summary>
        /// Time until which the root stays active after nothing is showing, so the fade-outs can
        /// finish.
        /// </summary>
        float ativoAte;
        int volta;
        Vector3 ancora;
        Vector3 centro;
        /// <summary>
        /// Basis of the orbit plane, rebuilt by Orbita each frame and reused by Selo for the runes
        /// and ring.
        /// </summary>
        Vector3 eixoU = Vector3.forward;
        Vector3 eixoV = Vector3.right;

        internal EsferasDoJuizo(Player dono, Transform corpo)
        {
            player = dono;
            this.corpo = corpo;
        }

        // Cada quadro de pintura do modelo. Cria o conjunto na primeira marca com o visual ligado e
        // acompanha a mão do mago.
        internal void Quadro()
        {
            // A mark of 0 means no essence is being held; inicio identifies the current pull.
            int marca = MaoDoJuizo.LerMarca(player, out long inicio);
            bool ligado = Plugin.VisualDoJuizo.Value;
            if (raiz == null)
            {
                // While nothing is built, the start and mark are still recorded. A pull already
                // running when the visual turns on is then not replayed as a fresh one, and no
                // release fires for it.
                if (marca == 0 || !ligado) { inicioVisto = inicio; marcaAnterior = marca; return; }
                Criar();
            }

            float dt = Time.deltaTime;
            Ancora(out bool essenciaNaMao);
            // The spheres show only if the option is on, there is a mark, the player is alive and
            // not swimming, and the body is active.
            bool visivel = ligado && marca != 0 && !player.IsDead() && !player.IsSwimming() && corpo.gameObject.activeInHierarchy;
            if (visivel && !raiz.activeSelf) Ativar();

            // Puxou agora? Estouro na mão e as essências nascem em escada ao redor dela.
            // Se o puxão já vinha de antes (idade fora de um segundo), surgem direto no lugar.
            if (marca != 0 && inicio != inicioVisto)
            {
                inicioVisto = inicio;
                // Age of the pull in seconds, from a time difference divided by 10,000,000.
                // Carregou treats only ages within ±1 s as live.
                Carregou(marca, (float)((Transformacao.Agora() - inicio) / 10000000.0), visivel);
            }
            // Visivel is read before Soltou zeroes presences, so the flash fires only if some
            // sphere was still on screen.
            if (marca == 0 && marcaAnterior != 0) Soltou(ligado && Visivel());
            marcaAnterior = marca;

            // Anything still showing or animating pushes the shutdown 0.5 s ahead. Once that
            // lapses, everything is reset, the root is disabled and the frame's drawing is
            // skipped.
            if (visivel || Visivel() || selo >= 0f || claraoT >= 0f) ativoAte = Time.time + 0.5f;
            else if (Time.time > ativoAte)
            {
                if (raiz.activeSelf) { Apagar(); raiz.SetActive(false); }
                return;
            }
            if (!raiz.activeSelf) Ativar();
            // Must run before Selo, which uses the centro, eixoU and eixoV set here.
            Orbita(dt, visivel, marca, essenciaNaMao);
            Selo(dt);
            Clarao(dt);
        }

        /// <summary>
        /// Turns the root back on and restarts both particle systems, which Apagar cleared.
        /// </summary>
        void Ativar()
        {
            raiz.SetActive(true);
            faiscas.Play();
            nevoa.Play();
        }

        void Ancora(out bool essenciaNaMao)
        {
            // The anchor is the held item when CorDe flags it as an essence, otherwise the
            // right-hand bone, otherwise a point one metre above the player. Only the out flag of
            // CorDe is used.
            essenciaNaMao = false;
            VisEquipment visual = player.m_visEquipment;
            if (visual != null && visual.m_rightItemInstance != null)
            {
                InvocacaoDaArma.CorDe(visual.m_currentRightItemHash, out essenciaNaMao);
                if (essenciaNaMao) { ancora = visual.m_rightItemInstance.transform.position; return; }
            }
            ancora = visual != null && visual.m_rightHand != null ? visual.m_rightHand.position : player.transform.position + Vector3.up;
        }

        bool Visivel()
        {
            // True while any sphere's presence is above 0.02.
            for (int i = 0; i < esferas.Length; i++) if (esferas[i].Presenca > 0.02f) return true;
            return false;
        }

        static int Quantos(int marca)
        {
            // Counts the elements with a level above zero in the mark; callers clamp it to at
            // least 1 before dividing by it.
            int quantos = 0;
            for (int i = 0; i < EssenciaDoMago.Elementos.Count; i++) if (MaoDoJuizo.NivelNaMarca(marca, i) > 0) quantos++;
            return quantos;
        }

        void Carregou(int marca, float idade, bool aparece)
        {
            // A live pull starts the stair-step growth, the seal and the hand burst. An older one
            // puts the spheres straight in place with Nasc 5 (past Nascer) and Nasceu true, so no
            // birth burst fires.
            bool aoVivo = idade > -1f && idade < 1f;
            int quantos = Mathf.Max(1, Quantos(marca));
            int slot = 0;
            for (int i = 0; i < esferas.Length; i++)
            {
                Esfera e = esferas[i];
                bool tem = MaoDoJuizo.NivelNaMarca(marca, i) > 0;
                if (!tem) { e.Presenca = 0f; Esconder(e); continue; }
                e.Presenca = aparece ? 1f : 0f;
                // Ao vivo, cada uma espera a sua vez na escada; senão já nasce crescida.
                e.Nasc = aoVivo ? -slot * Escada : 5f;
                e.Nasceu = !aoVivo;
                // Slots are spread evenly over the active elements only: with 3 active they get 0,
                // 2π/3 and 4π/3 radians, whatever their element indices.
                e.Slot = slot * Mathf.PI * 2f / quantos;
                Esconder(e);
                slot++;
            }
            // Each pull starts open, even if the last one ended closed.
            fechar = 0f;
            if (aoVivo && aparece) { selo = 0f; Estouro(ancora, Color.white, 16, 1.1f); }
        }

        // O puxão acabou: as esferas somem, com um clarão na mão se ainda estavam à vista.
        void Soltou(bool clarear)
        {
            // The release burst is white with 14 particles at speed 1.6; the shared lightning line
            // is turned off too.
            if (clarear) { claraoT = 0f; Estouro(ancora, Color.white, 14, 1.6f); }
            for (int i = 0; i < esferas.Length; i++) { esferas[i].Presenca = 0f; Esconder(esferas[i]); }
            estalo.enabled = false;
            fechar = 0f;
        }

        // Enquanto o mago ataca com a essência na mão, as esferas se fecham sobre ela e giram mais depressa.
        void Orbita(float dt, bool aparece, int marca, bool essenciaNaMao)
        {
            // The spheres close only when visible, holding an essence, and in an attack. Otherwise
            // fechar relaxes back toward 0.
            bool discreto = Plugin.VisualDoJuizoDiscreto.Value;
            bool armado = aparece && essenciaNaMao && player.InAttack();
            fechar = Mathf.MoveTowards(fechar, armado ? 1f : 0f, dt / (armado ? TempoDeFechar : 0.3f));
            angulo += Mathf.PI * 2f / Volta * (1f + 3f * fechar) * dt;
            int v = Mathf.FloorToInt(angulo / (Mathf.PI * 2f));
            // The lap pulse fires only while mostly open (fechar below 0.1), so it stays quiet
            // during fast closed spins.
            if (v != volta) { volta = v; if (aparece && fechar < 0.1f) pulso = 1f; }
            pulso = Mathf.Max(0f, pulso - dt * 3.2f);

            // O plano da órbita, inclinado, precessa devagar em torno da vertical.
            float phi = Time.time * (Mathf.PI * 2f / Precessao);
            // The axis keeps a vertical component of cos(Inclinacao), so it is never parallel to
            // Vector3.right. The cross product for eixoU therefore never degenerates, and eixoV
            // comes out unit length as the cross of two perpendicular unit vectors.
            Vector3 eixo = new Vector3(Mathf.Sin(Inclinacao) * Mathf.Cos(phi), Mathf.Cos(Inclinacao), Mathf.Sin(Inclinacao) * Mathf.Sin(phi));
            eixoU = Vector3.Cross(eixo, Vector3.right).normalized;
            eixoV = Vector3.Cross(eixo, eixoU);

            // Outward is the horizontal direction from the player to the anchor. If the anchor is
            // nearly straight above, the player's right is used instead.
            Vector3 frente = ancora - player.transform.position;
            frente.y = 0f;
            frente = frente.sqrMagnitude > 1e-4f ? frente.normalized : player.transform.right;
            centro = ancora + frente * (ParaFora * (1f - fechar));

            int quantos = Mathf.Max(1, Quantos(marca));
            float raioMax = discreto ? RaioDiscreto : Raio;
            // The shared lightning line is switched off every frame, so it shows only on frames
            // where Jeito draws a bolt.
            estalo.enabled = false;
            int ativo = 0;

            for (int i = 0; i < esferas.Length; i++)
            {
                Esfera e = esferas[i];
                int nivel = MaoDoJuizo.NivelNaMarca(marca, i);
                // lugar is the sphere's rank among active elements, or -1 when its element has no
                // level.
                int lugar = nivel > 0 ? ativo++ : -1;
                bool fica = aparece && nivel > 0;
                if (fica && e.Presenca <= 0f)
                {
                    // Nova neste puxão: nasce na mão e abre o espaço com o resto.
                    e.Nasc = 0f;
                    e.Nasceu = false;
                    // The slot is set directly to its final place, so this sphere needs no easing;
                    // the others ease toward the new spacing.
                    e.Slot = lugar * Mathf.PI * 2f / quantos;
                }
                // Presence rises fully in 1/8 s and falls in 1/6 s; at zero the sphere is hidden
                // and skipped.
                e.Presenca = Mathf.MoveTowards(e.Presenca, fica ? 1f : 0f, dt * (fica ? 8f : 6f));
                if (e.Presenca <= 0f) { Esconder(e); continue; }

                e.Nasc += dt;
                // Cada esfera gira aos poucos para o seu lugar na roda.
                if (lugar >= 0)
                {
                    float destino = lugar * 360f / quantos;
                    // DeltaAngle takes the shorter way round. The step fraction 1 - e^(-6·dt)
                    // keeps the easing independent of frame rate (about 0.095 per frame at 60
                    // fps).
                    float gira = Mathf.DeltaAngle(e.Slot * Mathf.Rad2Deg, destino) * Mathf.Deg2Rad;
                    e.Slot += gira * (1f - Mathf.Exp(-dt * 6f));
                }
                float vivo = Mathf.Clamp01(e.Nasc / Nascer);
                // A negative Nasc means the sphere is still waiting its turn on the stair, so it
                // stays hidden.
                if (vivo <= 0f) { Esconder(e); continue; }

                ElementoDaEssencia elemento = EssenciaDoMago.Elementos[i];
                if (!e.Nasceu)
                {
                    e.Nasceu = true;
                    // One burst in the element's colour, only on the first drawn frame of each
                    // birth.
                    Estouro(centro, elemento.Cor, 8, 0.7f);
                }
                float peso = PecasDoJuizo.SaidaComVolta(vivo);
                // The radius follows the growth curve and shrinks with fechar^1.4. For example, at
                // fechar 0.5 the factor is about 0.62, and at 1 the sphere sits on the centre.
                float raio = raioMax * peso * (1f - Mathf.Pow(fechar, 1.4f));
                // While growing, the sphere lags up to 2.4 rad behind its slot and spirals into
                // place as vivo reaches 1.
                float alvo = angulo + e.Slot + (1f - vivo) * 2.4f;
                e.Posicao = centro + (eixoU * Mathf.Cos(alvo) + eixoV * Mathf.Sin(alvo)) * raio;

                // Size grows 0.008 per level from 0.05 at level 1 to 0.09 at level 6. Higher
                // levels are clamped, and discreet mode scales by 0.8.
                float tamanho = (0.05f + 0.008f * (Mathf.Clamp(nivel, 1, 6) - 1)) * (discreto ? 0.8f : 1f);
                float presenca = e.Presenca * Anim.Suave(0f, 0.6f, vivo);
                float foco = 1f + 0.6f * fechar;
                PecasDoJuizo.Brilho(e.Brilho, e.Posicao, tamanho * 3.4f, PecasVisuais.Acesa(elemento.Cor, 1.4f * foco), 0.85f * presenca);
                PecasDoJuizo.Brilho(e.Nucleo, e.Posicao, tamanho * 1.5f, PecasVisuais.Acesa(Color.Lerp(elemento.Cor, Color.white, 0.7f), 1.8f * foco), presenca);
                e.Rastro.transform.position = e.Posicao;
                e.Rastro.widthMultiplier = tamanho * 2.3f;
                e.Rastro.emitting = !discreto && presenca > 0.05f;
                // Element effects run only in full mode and while the spheres are less than half
                // closed.
                if (!discreto && fechar < 0.5f) Jeito(e, elemento, tamanho, presenca, dt);
            }

            float forca = aparece ? 1f : 0f;
            // Hand glow and light follow the lap pulse; both fall to zero when the spheres are not
            // meant to show.
            PecasDoJuizo.Brilho(pulsoNaMao, ancora, 0.15f + 0.1f * pulso, PecasVisuais.Acesa(Color.white, 1.5f), forca * (0.25f + 0.6f * pulso));
            luz.transform.position = ancora;
            luz.intensity = forca * (0.4f + 1.4f * pulso);
        }

        // O Jeito de cada elemento enquanto gira: o Relâmpago estala até a mão, o Fogo solta brasas,
        // o Gelo deixa cair cristais, o Veneno pinga gotas verdes e os demais exalam uma névoa.
        void Jeito(Esfera e, ElementoDaEssencia elemento, float tamanho, float alfa, float dt)
        {
            Color c = elemento.Cor;
            // Only the ids below get their own effect; every other element takes the default mist.
            switch (elemento.Id)
            {
                case "relampago":
                    e.ProximoEstalo -= dt;
                    // A bolt fires every 0.3–0.8 s at random and lasts 0.09 s. It is redrawn each
                    // frame with a new seed so it flickers.
                    if (e.ProximoEstalo <= 0f) { e.ProximoEstalo = Aleatorio(0.3f, 0.8f); e.Estalo = 0.09f; }
                    if (e.Estalo > 0f)
                    {
                        e.Estalo -= dt;
                        PecasVisuais.Raio(estalo, e.Posicao, ancora, sorteio.Next(), 0.3f);
                        PecasDoJuizo.CorDaLinha(estalo, Color.Lerp(c, Color.white, 0.45f), 0.95f * alfa);
                    }
                    break;
                case "fogo":
                    // Quantas turns a rate per second into a whole count for this frame, carrying
                    // the remainder in Acumulado. Embers come at 9 per second, drifting up.
                    int brasas = PecasDoJuizo.Quantas(ref e.Acumulado, 9f, dt);
                    for (int k = 0; k < brasas; k++)
                        PecasVisuais.Emitir(faiscas, e.Posicao + Ruido(0.02f),
                            new Vector3(Aleatorio(-0.12f, 0.12f), Aleatorio(0.35f, 0.7f), Aleatorio(-0.12f, 0.12f)), Aleatorio(0.5f, 0.85f), 0.032f,
                            PecasDoJuizo.ComAlfa(Color.Lerp(c, new Color(1f, 0.85f, 0.35f), Aleatorio(0f, 1f)), 0.95f * alfa), 0f, 0f);
                    break;
                case "gelo":
                    // Queda, fria e azul.
                    int crista = PecasDoJuizo.Quantas(ref e.Acumulado, 6f, dt);
                    for (int k = 0; k < crista; k++)
                        PecasVisuais.Emitir(faiscas, e.Posicao + Ruido(0.03f),
                            new Vector3(Aleatorio(-0.05f, 0.05f), -0.12f, Aleatorio(-0.05f, 0.05f)), 0.6f, 0.045f,
                            new Color(0.82f, 0.96f, 1f, alfa), 0f, 0f);
                    break;
                case "veneno":
                    // Gotinha verde que cai.
                    int gotas = PecasDoJuizo.Quantas(ref e.Acumulado, 4f, dt);
                    for (int k = 0; k < gotas; k++)
                        PecasVisuais.Emitir(faiscas, e.Posicao + Ruido(0.02f),
                            new Vector3(Aleatorio(-0.04f, 0.04f), Aleatorio(-0.6f, -0.4f), Aleatorio(-0.04f, 0.04f)), 0.55f, 0.035f,
                            new Color(0.36f, 0.86f, 0.2f, 0.95f * alfa), 0f, 0f);
                    break;
                default:
                    // Os demais: uma névoa da cor do elemento que sobe devagar.
                    int sombras = PecasDoJuizo.Quantas(ref e.Acumulado, 11f, dt);
                    for (int k = 0; k < sombras; k++)
                        PecasVisuais.Emitir(nevoa, e.Posicao + Ruido(0.03f),
                            new Vector3(Aleatorio(-0.06f, 0.06f), Aleatorio(0.06f, 0.14f), Aleatorio(-0.06f, 0.06f)), 0.9f, tamanho * 1.6f,
                            PecasDoJuizo.ComAlfa(c, 0.25f * alfa), 0f, 0f);
                    break;
            }
        }

        // O selo do puxão: as runas giram em volta do centro e crescem junto com o anel, depois somem.
        // Recomeça a cada puxão.
        void Selo(float dt)
        {
            // The seal grows its height from 0.3 to 1 within 0.18 s. Alpha fades in over 0.06 s,
            // holds until 0.18 s, then falls linearly to 0 at 0.6 s; at 0.39 s it is 0.5.
            if (selo < 0f) return;
            selo += dt;
            if (selo >= DuracaoDoSelo)
            {
                selo = -1f;
                // Hides every rune and the ring when the seal ends, and marks it idle.
                for (int i = 0; i < runas.Length; i++) runas[i].enabled = false;
                anelDoSelo.enabled = false;
                return;
            }
            float altura = 0.3f + 0.7f * Anim.SaidaSuave(selo / 0.18f);
            float alfa = selo < 0.06f ? selo / 0.06f : 1f - Mathf.Clamp01((selo - 0.18f) / (DuracaoDoSelo - 0.18f));
            Color branco = PecasVisuais.Acesa(Color.white, 1.6f);
            for (int i = 0; i < runas.Length; i++)
            {
                // The runes spin at 2.5 rad/s, spaced evenly around the orbit plane at 0.2·altura
                // from the centre.
                float volta = selo * 2.5f + i * Mathf.PI * 2f / runas.Length;
                PecasDoJuizo.Brilho(runas[i], centro + (eixoU * Mathf.Cos(volta) + eixoV * Mathf.Sin(volta)) * (0.2f * altura), 0.08f * altura, branco, alfa);
            }
            for (int ponto = 0; ponto < anelDoSelo.positionCount; ponto++)
            {
                // The ring is rebuilt each frame from its points on the current plane, at radius
                // 0.26·altura.
                float volta = ponto * Mathf.PI * 2f / anelDoSelo.positionCount;
                anelDoSelo.SetPosition(ponto, centro + (eixoU * Mathf.Cos(volta) + eixoV * Mathf.Sin(volta)) * (0.26f * altura));
            }
            PecasDoJuizo.CorDaLinha(anelDoSelo, Color.white, 0.6f * alfa);
        }

        // O clarão que cresce e apaga na mão depois do soltar.
        void Clarao(float dt)
        {
            // Over 0.2 s the flash grows from 0.5 to 1.1 while its alpha falls from 1 to 0.
            if (claraoT < 0f) return;
            claraoT += dt;
            float n = claraoT / DuracaoDoClarao;
            if (n >= 1f)
            {
                claraoT = -1f;
                clarao.enabled = false;
                return;
            }
            PecasDoJuizo.Brilho(clarao, ancora, 0.5f + 0.6f * n, PecasVisuais.Acesa(Color.white, 1.8f), 1f - n);
        }

        /// <summary>
        /// Sends particles from one point in random directions, each at 60–100% of the given speed.
        /// </summary>
        void Estouro(Vector3 ponto, Color cor, int quantas, float velocidade)
        {
            for (int k = 0; k < quantas; k++)
                PecasVisuais.Emitir(faiscas, ponto, Direcao() * velocidade * Aleatorio(0.6f, 1f), 0.3f, 0.05f, PecasDoJuizo.ComAlfa(cor, 0.9f), 0f, 0f);
        }

        /// <summary>
        /// The trail is cleared only when it has something to clear, so hiding every frame costs
        /// little.
        /// </summary>
        static void Esconder(Esfera e)
        {
            e.Brilho.enabled = false;
            e.Nucleo.enabled = false;
            if (e.Rastro.emitting || e.Rastro.positionCount > 0) { e.Rastro.emitting = false; e.Rastro.Clear(); }
        }

        /// <summary>
        /// Full reset before the root is disabled: hides every piece, stops the seal and flash, and
        /// empties both particle systems.
        /// </summary>
        void Apagar()
        {
            for (int i = 0; i < esferas.Length; i++) { esferas[i].Presenca = 0f; Esconder(esferas[i]); }
            estalo.enabled = false;
            anelDoSelo.enabled = false;
            for (int i = 0; i < runas.Length; i++) runas[i].enabled = false;
            pulsoNaMao.enabled = false;
            clarao.enabled = false;
            luz.intensity = 0f;
            selo = -1f;
            claraoT = -1f;
            faiscas.Clear();
            nevoa.Clear();
        }

        /// <summary>
        /// One sphere per element in Elementos, so sphere index and element index match. Each
        /// sphere has its own coloured trail and a random first bolt delay of 0.2–0.6 s. The eight
        /// runes each get their own material.
        /// </summary>
        void Criar()
        {
            PecasVisuais.Preparar();
            raiz = PecasVisuais.Objeto("juizo_esferas", corpo);
            esferas = new Esfera[EssenciaDoMago.Elementos.Count];
            for (int i = 0; i < esferas.Length; i++)
            {
                esferas[i] = new Esfera
                {
                    Brilho = PecasDoJuizo.Quadro("juizo_esfera", raiz.transform, PecasDoJuizo.Ponto),
                    Nucleo = PecasDoJuizo.Quadro("juizo_nucleo", raiz.transform, PecasDoJuizo.Ponto),
                    Rastro = PecasDoJuizo.Rastro(raiz.transform, EssenciaDoMago.Elementos[i].Cor, 0.2f, 0.55f),
                    ProximoEstalo = Aleatorio(0.2f, 0.6f)
                };
            }
            faiscas = PecasVisuais.Particulas("juizo_faiscas", raiz.transform, PecasDoJuizo.Particula, 160, 0f, 0f, false);
            nevoa = PecasVisuais.Particulas("juizo_nevoa", raiz.transform, PecasDoJuizo.Particula, 60, 0f, 0f, true);
            estalo = PecasVisuais.Linha("juizo_estalo", raiz.transform, PecasDoJuizo.Linha, 0.018f, 8, false);
            estalo.enabled = false;
            anelDoSelo = PecasVisuais.Linha("juizo_selo", raiz.transform, PecasDoJuizo.Linha, 0.012f, 24, true);
            anelDoSelo.enabled = false;
            runas = new MeshRenderer[8];
            for (int i = 0; i < runas.Length; i++) runas[i] = PecasDoJuizo.Quadro("juizo_runa", raiz.transform, PecasDoJuizo.Runa(i));
            pulsoNaMao = PecasDoJuizo.Quadro("juizo_pulso", raiz.transform, PecasDoJuizo.Ponto);
            clarao = PecasDoJuizo.Quadro("juizo_clarao", raiz.transform, PecasDoJuizo.Ponto);
            luz = PecasVisuais.Luz("juizo_luz", raiz.transform, Color.white, 2.5f);
        }

        /// <summary>
        /// With raiz null, the next Quadro rebuilds everything through Criar. inicioVisto is kept,
        /// so the same pull is not replayed as new.
        /// </summary>
        internal void Destruir()
        {
            if (raiz != null) UnityEngine.Object.Destroy(raiz);
            raiz = null;
            esferas = null;
            selo = -1f;
            claraoT = -1f;
            fechar = 0f;
        }

        /// <summary>
        /// Uniform float in [a, b) from the instance's own random generator.
        /// </summary>
        float Aleatorio(float a, float b) => a + (float)sorteio.NextDouble() * (b - a);

        Vector3 Ruido(float raio) => new Vector3(Aleatorio(-raio, raio), Aleatorio(-raio, raio), Aleatorio(-raio, raio));

        /// <summary>
        /// Random direction from a point in the cube, normalised; a near-zero vector falls back to
        /// up.
        /// </summary>
        Vector3 Direcao()
        {
            Vector3 a = new Vector3(Aleatorio(-1f, 1f), Aleatorio(-1f, 1f), Aleatorio(-1f, 1f));
            return a.sqrMagnitude < 0.001f ? Vector3.up : a.normalized;
        }

        /// <summary>
        /// Per-sphere state. Presenca is the 0–1 fade; Slot is its angular offset in radians.
        /// ProximoEstalo counts down to the next bolt, and Estalo is what remains of the current
        /// one.
        /// </summary>
        sealed class Esfera
        {
            internal MeshRenderer Brilho, Nucleo;
            internal TrailRenderer Rastro;
            internal float Presenca, Slot, ProximoEstalo, Estalo;
            // A fração de partícula do Jeito que sobra de um quadro para o outro.
            internal float Acumulado;
            // Tempo desde que nasceu neste puxão; negativo espera a vez na escada (ver Carregou).
            internal float Nasc = 99f;
            /// <summary>
            /// Set once the birth burst has fired, so it fires once per birth.
            /// </summary>
            internal bool Nasceu;
            /// <summary>
            /// Position computed this frame, read by Jeito for emitters and the bolt start.
            /// </summary>
            internal Vector3 Posicao;
        }
    }

    // O que acompanha o projétil enquanto voa: um núcleo aceso, uma hélice com uma esfera por cor e,
    // fora do modo discreto, um rastro. Tudo vive no próprio projétil e termina junto com ele.
    internal sealed class CometaDoJuizo : MonoBehaviour
    {
        /// <summary>
        /// Helix radius in normal mode; RaioDiscreto is used in discreet mode.
        /// </summary>
        const float RaioDaHelice = 0.35f;
        const float RaioDiscreto = 0.22f;
        /// <summary>
        /// Metres travelled per full helix turn; the phase follows distance, not time.
        /// </summary>
        const float PassoDaHelice = 2.5f;
        /// <summary>
        /// Distance between braid samples, in metres.
        /// </summary>
        const float EspacoDoRastro = 0.06f;
        /// <summary>
        /// Cap on braid samples per colour per frame.
        /// </summary>
        const int MaximoDeAmostras = 16;

        Color[] cores;
        bool discreto;
        MeshRenderer nevoa;
        MeshRenderer halo;
        MeshRenderer nucleo;
        MeshRenderer quente;
        MeshRenderer[] brilhos;
        MeshRenderer[] miolos;
        ParticleSystem rastro;
        ParticleSystem faiscas;
        Light[] luzes;
        /// <summary>
        /// Position at the previous LateUpdate, used for the distance moved and to interpolate
        /// braid samples.
        /// </summary>
        Vector3 anterior;
        Vector3 direcao = Vector3.forward;
        float distancia;
        float idade;
        /// <summary>
        /// Spark remainder carried between frames by Quantas.
        /// </summary>
        float acumulado;
        /// <summary>
        /// Random starting phase, so projectiles fired together do not twist alike.
        /// </summary>
        float fase;

        /// <summary>
        /// An empty colour list still yields one white sphere.
        /// </summary>
        internal static void Vestir(GameObject projetil, List<Color> cores, bool discreto)
        {
            projetil.AddComponent<CometaDoJuizo>().Iniciar(cores, discreto);
        }

        void Iniciar(List<Color> lista, bool eDiscreto)
        {
            // Colours are copied into an array; the list is not kept.
            Color[] visiveis = lista.Count > 0 ? lista.ToArray() : new[] { Color.white };
            discreto = eDiscreto;
            fase = UnityEngine.Random.value * Mathf.PI * 2f;
            anterior = transform.position;

            // Apaga as partículas e os renderizadores que o projétil já traz; as luzes ficam, com
            // alcance e força mínimos.
            foreach (ParticleSystem parado in GetComponentsInChildren<ParticleSystem>(true)) parado.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // All renderers already under the projectile are hidden before the new quads are made,
            // so the new ones stay visible.
            foreach (Renderer escondido in GetComponentsInChildren<Renderer>(true)) escondido.enabled = false;

            luzes = GetComponentsInChildren<Light>(true);
            foreach (Light luz in luzes)
            {
                // Raises range to at least 7 and intensity to at least 2.5, keeping any larger
                // values.
                luz.range = Mathf.Max(luz.range, 7f);
                luz.intensity = Mathf.Max(luz.intensity, 2.5f);
            }

            Material ponto = PecasDoJuizo.Ponto;
            nevoa = PecasDoJuizo.Quadro("juizo_cometa", transform, ponto);
            halo = PecasDoJuizo.Quadro("juizo_cometa", transform, ponto);
            nucleo = PecasDoJuizo.Quadro("juizo_cometa", transform, ponto);
            quente = PecasDoJuizo.Quadro("juizo_cometa", transform, ponto);
            brilhos = new MeshRenderer[visiveis.Length];
            miolos = new MeshRenderer[visiveis.Length];
            for (int i = 0; i < visiveis.Length; i++)
            {
                brilhos[i] = PecasDoJuizo.Quadro("juizo_helice", transform, ponto);
                miolos[i] = PecasDoJuizo.Quadro("juizo_helice", transform, ponto);
            }

            // O rastro é uma trança de partículas, uma fita por elemento, que afunila com a idade.
            if (!discreto)
            {
                rastro = PecasVisuais.Particulas("juizo_tranca", transform, PecasDoJuizo.Particula, 1500, 0f, 0f, false);
                ParticleSystem.SizeOverLifetimeModule afunila = rastro.sizeOverLifetime;
                afunila.enabled = true;
                // Each braid particle shrinks from full size to 15% over its life.
                afunila.size = new ParticleSystem.MinMaxCurve(1f, new AnimationCurve(
                    new Keyframe(0f, 1f), new Keyframe(1f, 0.15f)));
            }
            faiscas = PecasVisuais.Particulas("juizo_cometa_faiscas", transform, PecasDoJuizo.Particula, 60, 0f, 0f, false);
            // Set last, because LateUpdate draws nothing while cores is null.
            cores = visiveis;
        }

        void LateUpdate()
        {
            if (cores == null) return;
            float dt = Time.deltaTime;
            idade += dt;

            // Quanto o projétil andou de fato desde o quadro anterior, e para onde.
            Vector3 agora = transform.position;
            Vector3 deslocamento = agora - anterior;
            float antes = distancia;
            // Distance and direction update only after moving more than a millimetre; a stalled
            // projectile keeps its last direction.
            if (deslocamento.sqrMagnitude > 1e-6f) { distancia += deslocamento.magnitude; direcao = deslocamento.normalized; }
            Vector3 c = Vector3.Cross(direcao, Vector3.up);
            // When flying straight up or down the cross with up vanishes, so right is used. p then
            // completes a basis around the flight direction.
            if (c.sqrMagnitude < 1e-4f) c = Vector3.right;
            c.Normalize();
            Vector3 p = Vector3.Cross(c, direcao);

            // The halo and lights cycle through the colours over time.
            Color corAtual = PecasDoJuizo.Ciclo(idade * 1.6f, cores);
            PecasDoJuizo.Brilho(nevoa, agora, 1.7f, PecasVisuais.Acesa(Color.white, 1.2f), 0.16f);
            PecasDoJuizo.Brilho(halo, agora, 1.0f, PecasVisuais.Acesa(corAtual, 1.5f), 0.55f);
            PecasDoJuizo.Brilho(nucleo, agora, 0.42f, PecasVisuais.Acesa(Color.white, 1.8f), 1f);
            PecasDoJuizo.Brilho(quente, agora, 0.2f, PecasVisuais.Acesa(Color.white, 2.4f), 1f);

            float raio = discreto ? RaioDiscreto : RaioDaHelice;
            for (int i = 0; i < cores.Length; i++)
            {
                Vector3 na = Helice(agora, distancia, idade, c, p, i, raio);
                PecasDoJuizo.Brilho(brilhos[i], na, 0.24f, PecasVisuais.Acesa(cores[i], 1.4f), 0.9f);
                PecasDoJuizo.Brilho(miolos[i], na, 0.1f, PecasVisuais.Acesa(Color.Lerp(cores[i], Color.white, 0.7f), 1.8f), 1f);

                if (rastro == null) continue;
                // One sample per 0.06 m moved, capped at 16. For example, 0.3 m gives 5 samples, 2
                // m gives 16, and no movement gives none.
                int passos = Mathf.Min(Mathf.CeilToInt((distancia - antes) / EspacoDoRastro), MaximoDeAmostras);
                for (int passo = 1; passo <= passos; passo++)
                {
                    float t = (float)passo / passos;
                    // Each sample re-evaluates the helix at the interpolated position, distance
                    // and time, so the braid keeps the same spiral at any frame rate.
                    Vector3 posicao = Helice(Vector3.Lerp(anterior, agora, t), Mathf.Lerp(antes, distancia, t), idade - dt * (1f - t), c, p, i, raio);
                    PecasVisuais.Emitir(rastro, posicao, Vector3.zero, 0.3f, 0.12f, PecasDoJuizo.ComAlfa(cores[i], 0.7f), 0f, 0f);
                }
            }
            // Updated only after the braid loop, which interpolates from the old value.
            anterior = agora;

            // As luzes tomam a cor do momento, clareada.
            Color luzCor = Color.Lerp(corAtual, Color.white, 0.6f);
            // Lights are checked for null because they can be destroyed during flight.
            foreach (Light luz in luzes) if (luz != null) luz.color = luzCor;

            // Faíscas brancas soltas para trás do projétil.
            for (int prontas = PecasDoJuizo.Quantas(ref acumulado, discreto ? 15f : 45f, dt); prontas > 0; prontas--)
            {
                PecasVisuais.Emitir(faiscas, agora + UnityEngine.Random.insideUnitSphere * 0.12f,
                    -direcao * 2f + UnityEngine.Random.insideUnitSphere * 0.5f, 0.35f, 0.06f, new Color(1f, 1f, 1f, 0.9f), 0f, 0f);
            }
        }

        // A posição da esfera `i` da hélice após `percorrido` metros e `tempo` segundos de voo, para o
        // rastro refazer no passado a mesma hélice.
        Vector3 Helice(Vector3 centro, float percorrido, float tempo, Vector3 c, Vector3 p, int i, float raioMax)
        {
            // The radius grows from 0 to full within about 0.12 s of flight. The phase advances
            // one turn per 2.5 m, and colours sit evenly apart (three colours are 120° apart).
            float cresce = raioMax * Anim.SaidaSuave(tempo / 0.12f);
            float fase = percorrido * (Mathf.PI * 2f / PassoDaHelice) + this.fase + i * Mathf.PI * 2f / cores.Length;
            return centro + (c * Mathf.Cos(fase) + p * Mathf.Sin(fase)) * cresce;
        }
    }
}
