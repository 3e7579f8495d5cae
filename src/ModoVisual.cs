/*
 * Poses the player's humanoid bones, lifts the visual body and drives mode effects each frame from
 * the state that Transformacao.Ler returns. QuadroSeguro initialises once, collecting the bones,
 * eyes, summon visual and spheres, and then runs Quadro. Quadro undoes the previous frame's bone
 * writes, applies the pose for the current Poder, floats the body and records its writes. It then
 * recreates EfeitosDoModo when a new cast begins and advances the spectral weapon and the spheres.
 * The pose, the weapon and the spheres each have their own failure flag, so an exception is logged
 * and disables only that part. Desligar tears effects down and returns the body and foot IK to the
 * game.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Talentos
{
    /// <summary>Os ossos mexidos pela animação, lidos de novo a cada quadro, para
    /// nenhuma pose ser feita em cima da outra.</summary>
    internal sealed class ModoVisual : MonoBehaviour
    {
        internal static readonly Color Vermelho = new Color(1f, 0.16f, 0.10f, 1f);
        internal static readonly Color Dourado = new Color(1f, 0.76f, 0.30f, 1f);
        internal static readonly Color Laranja = new Color(1f, 0.52f, 0.14f, 1f);

        private Player player;
        private CharacterAnimEvent animEvent;
        private Transform corpo;
        /// <summary>
        /// Local position of the visual body at initialisation. Flutuar always offsets from this
        /// value, so height never accumulates across frames.
        /// </summary>
        private Vector3 posicaoDoCorpo;
        private Transform coluna;
        private Transform peito;
        private Transform pescoco;
        private Transform cabeca;
        private Transform claviculaE;
        private Transform claviculaD;
        private Transform bracoE;
        private Transform bracoD;
        private Transform antebracoE;
        private Transform antebracoD;
        private Transform maoE;
        private Transform maoD;
        private Transform[] olhos;
        /// <summary>
        /// Foot IK setting found at initialisation, restored when floating ends.
        /// </summary>
        private bool peDoJogo;

        /// <summary>
        /// True while the body is raised and foot IK is off. It makes Flutuar switch IK only on
        /// transitions, not every frame.
        /// </summary>
        private bool flutuando;
        private bool iniciado;
        /// <summary>
        /// Set on any exception during initialisation or a frame. From then on, QuadroSeguro and
        /// LateUpdate do nothing.
        /// </summary>
        private bool quebrado;

        private EfeitosDoModo efeitos;

        /// <summary>
        /// Separate failure flags below let a fault in the spectral weapon or in the spheres
        /// disable only that visual, not the whole pose.
        /// </summary>
        private VisualDaInvocacao invocacao;
        private bool invocacaoQuebrada;

        private EsferasDoJuizo esferas;
        private bool esferasQuebradas;

        /// <summary>Chamado no LateUpdate, depois do motor de animação do jogo.
        /// Se algo der errado, a animação passa a ficar desligada em vez de
        /// repetir o erro a cada quadro.</summary>
        internal void QuadroSeguro(Player dono, CharacterAnimEvent evento)
        {
            if (quebrado)
            {
                return;
            }
            try
            {
                // Iniciar runs on the first call only. If it throws, iniciado stays false but
                // quebrado is set, so it is never retried.
                if (!iniciado)
                {
                    Iniciar(dono, evento);
                    iniciado = true;
                }
                Quadro();
            }
            catch (Exception erro)
            {
                quebrado = true;
                Plugin.Log.LogError("Animação dos modos desligada para " +
                                    (dono != null ? dono.GetPlayerName() : "?") + ": " + erro);
                Desligar();
            }
        }

        private void Iniciar(Player dono, CharacterAnimEvent evento)
        {
            player = dono;
            animEvent = evento;
            // The player's visual object is the body that gets offset. Without it, the animation
            // event's own transform is used.
            corpo = dono.m_visual != null ? dono.m_visual.transform : evento.transform;
            posicaoDoCorpo = corpo.localPosition;
            peDoJogo = evento.m_footIK;
            Animator animador = evento.m_animator;
            // Bones are looked up only on a humanoid rig. Otherwise every bone field stays null,
            // ossos stays empty, and each pose helper skips its null bones.
            if (animador != null && animador.isHuman)
            {
                coluna = animador.GetBoneTransform(HumanBodyBones.Spine);
                peito = animador.GetBoneTransform(HumanBodyBones.Chest);
                pescoco = animador.GetBoneTransform(HumanBodyBones.Neck);
                cabeca = animador.GetBoneTransform(HumanBodyBones.Head);
                claviculaE = animador.GetBoneTransform(HumanBodyBones.LeftShoulder);
                claviculaD = animador.GetBoneTransform(HumanBodyBones.RightShoulder);
                bracoE = animador.GetBoneTransform(HumanBodyBones.LeftUpperArm);
                bracoD = animador.GetBoneTransform(HumanBodyBones.RightUpperArm);
                antebracoE = animador.GetBoneTransform(HumanBodyBones.LeftLowerArm);
                antebracoD = animador.GetBoneTransform(HumanBodyBones.RightLowerArm);
                maoE = animador.GetBoneTransform(HumanBodyBones.LeftHand);
                maoD = animador.GetBoneTransform(HumanBodyBones.RightHand);
                // The hands are left out because AbrirBraco only reads their positions and never
                // rotates them, so they need no restoring.
                Transform[] todos = { coluna, peito, pescoco, cabeca,
                    claviculaE, claviculaD, bracoE, bracoD, antebracoE, antebracoD };
                ossos = new Osso[todos.Length];
                for (int i = 0; i < todos.Length; i++)
                {
                    ossos[i] = new Osso { T = todos[i] };
                }
            }
            olhos = evento.m_eyes;
            PecasVisuais.Preparar();
            invocacao = new VisualDaInvocacao(dono, corpo);
            esferas = new EsferasDoJuizo(dono, corpo);
        }

        private void Quadro()
        {
            if (player == null)
            {
                return;
            }
            // The height returned by the pose is passed to LerCorpo, so the effects follow the
            // body while it floats.
            EstadoDoModo estado = Transformacao.Ler(player);
            float altura = AplicarPose(estado);

            // A change of power or start time means a new cast, so the old effects are destroyed
            // and recreated rather than reused. They are also destroyed when the mode ends.
            if (efeitos != null && (!estado.Ativo || efeitos.Poder != estado.Poder ||
                                    efeitos.Inicio != estado.Inicio))
            {
                efeitos.Destruir();
                efeitos = null;
            }
            if (estado.Ativo)
            {
                if (efeitos == null)
                {
                    efeitos = EfeitosDoModo.Criar(estado.Poder, corpo, estado);
                }
                efeitos.Atualizar(estado, LerCorpo(altura));
            }

            QuadroDaInvocacao();
            QuadroDoJuizo();
        }

        private void QuadroDaInvocacao()
        {
            if (invocacaoQuebrada || invocacao == null)
            {
                return;
            }
            try
            {
                // The sword colour comes from Berserker effects when those are active. For any
                // other mode, or none, it is null.
                invocacao.Quadro((efeitos as EfeitosBerserker)?.CorDaEspada);
            }
            catch (Exception erro)
            {
                invocacaoQuebrada = true;
                Plugin.Log.LogError("Animação da arma espectral desligada para " +
                                    (player != null ? player.GetPlayerName() : "?") + ": " + erro);
                // Cleanup after a failure is best effort: a second exception from Destruir is
                // swallowed so the frame continues.
                try
                {
                    invocacao.Destruir();
                }
                catch (Exception)
                {
                }
            }
        }

        private void QuadroDoJuizo()
        {
            if (esferasQuebradas || esferas == null)
            {
                return;
            }
            try
            {
                esferas.Quadro();
            }
            catch (Exception erro)
            {
                esferasQuebradas = true;
                Plugin.Log.LogError("Esferas da Mão do Juízo Final desligadas para " +
                                    (player != null ? player.GetPlayerName() : "?") + ": " + erro);
                try
                {
                    esferas.Destruir();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>Sem o evento de animação ativo, ou com o jogador morto, os
        /// efeitos são desfeitos.</summary>
        private void LateUpdate()
        {
            if (iniciado && !quebrado)
            {
                // Desligar here does not set quebrado. A later QuadroSeguro still runs Quadro,
                // which recreates the effects if the mode is active.
                if (animEvent == null || !animEvent.isActiveAndEnabled ||
                    (player != null && player.IsDead()))
                {
                    Desligar();
                }
            }
        }

        private void OnDestroy()
        {
            Desligar();
        }

        private void Desligar()
        {
            // The whole body is inside a try because Desligar also runs from OnDestroy and from
            // the error path, where a second exception must not escape.
            try
            {
                if (efeitos != null)
                {
                    efeitos.Destruir();
                    efeitos = null;
                }
                if (invocacao != null)
                {
                    invocacao.Destruir();
                }
                if (esferas != null)
                {
                    esferas.Destruir();
                }
                // Flutuar(0) puts the body back at its saved local position and restores foot IK,
                // but only if it was floating.
                Flutuar(0f);
            }
            catch (Exception)
            {
            }
        }

        private CorpoDoJogador LerCorpo(float altura)
        {
            Transform raiz = player.transform;
            // Bone positions are preferred. Without them, fixed offsets along the root's up axis
            // are used, with altura added so these points rise with a floating body; at altura 0.8
            // the chest falls back to 2.15 above the feet. The spine fallback adds no altura
            // because the bone already moves with the body.
            CorpoDoJogador corpo = new CorpoDoJogador
            {
                Player = player,
                Pes = raiz.position,
                Frente = raiz.forward,
                Direita = raiz.right,
                Peito = peito != null ? peito.position
                    : (coluna != null ? coluna.position + raiz.up * 0.25f
                    : raiz.position + raiz.up * (1.35f + altura)),
                Cabeca = cabeca != null ? cabeca.position
                    : raiz.position + raiz.up * (1.70f + altura),
                Altura = altura
            };
            if (olhos != null && olhos.Length >= 2 && olhos[0] != null && olhos[1] != null)
            {
                corpo.OlhoE = olhos[0].position;
                corpo.OlhoD = olhos[1].position;
            }
            else
            {
                // Without two eye transforms, the eyes are placed from the head point: 0.09 up,
                // 0.11 forward, then 0.035 to each side, so they sit 0.07 apart.
                Vector3 rosto = corpo.Cabeca + raiz.up * 0.09f + raiz.forward * 0.11f;
                corpo.OlhoE = rosto - raiz.right * 0.035f;
                corpo.OlhoD = rosto + raiz.right * 0.035f;
            }
            return corpo;
        }

        private float AplicarPose(EstadoDoModo s)
        {
            // This must come first. Girar composes onto the current rotation, so the previous
            // frame's offsets must be removed before this frame's are added.
            RestaurarOssos();
            Transform pe = player.transform;
            float t = s.Decorrido;
            float altura = 0f;
            if (s.Poder == Poder.Berserker)
            {
                float entrada = Anim.Suave(0.25f, 0.7f, t);
                // Fraction of the last three seconds that has passed: Restante of 3 or more gives
                // 0, 1.5 gives 0.5, and 0 gives 1. It fades the steady tremor toward the end.
                float aquietacao = 1f - Mathf.Clamp01(s.Restante / 3f);
                // The tremor has two parts: a strong burst inside the Anim.Janela window, ended
                // early by Cortado, and a low tremor of 0.9 that grows with entrada and fades with
                // aquietacao.
                float tremor = 4.2f * Anim.Janela(t, 0.24f, 0.34f, 1.15f, 1.50f) * Cortado(s) +
                               0.9f * entrada * (1f - aquietacao);
                float ergue = Anim.Suave(1.2f, 1.8f, t) * (1f - Anim.Suave(0.9f, 0.2f, s.Restante));
                // Negligible factors are skipped. The bones then stay exactly as the animator
                // wrote them, and GuardarOssos records nothing for them.
                if (ergue > 0.001f)
                {
                    // Spine and chest bend forward about the body's right axis while neck and head
                    // partly counter-rotate, and both shoulders rise.
                    Girar(coluna, pe.right, 9f * ergue);
                    Girar(peito, pe.right, 9f * ergue);
                    Girar(pescoco, pe.right, -6f * ergue);
                    Girar(cabeca, pe.right, -7f * ergue);
                    Levantar(claviculaE, bracoE, pe.up, 7f * ergue);
                    Levantar(claviculaD, bracoD, pe.up, 7f * ergue);
                }
                if (tremor > 0.01f)
                {
                    Tremer(pe, tremor);
                }
            }
            else if (s.Poder == Poder.Vigilante)
            {
                float ergue = Anim.Janela(t, 0.7f, 1.0f, 1.35f, 1.70f) * Cortado(s);
                if (ergue > 0.001f)
                {
                    Girar(cabeca, pe.right, -22f * ergue);
                }
            }
            else if (s.Poder == Poder.Iluminado)
            {
                // Only the Iluminado lifts the body. Every other mode leaves altura at 0, which
                // also lowers a floating body back into place.
                altura = AlturaDoIluminado(s);
                // The weight rises with Anim.Suave(0.05, 0.65) and is scaled down by
                // Anim.Suave(1.25, 1.80), so the chest, head and arms move in and out within that
                // span, and Cortado ends it early.
                float brilho = Anim.Suave(0.05f, 0.65f, t) *
                               (1f - Anim.Suave(1.25f, 1.80f, t)) * Cortado(s);
                if (brilho > 0.001f)
                {
                    Girar(peito, pe.right, -8f * brilho);
                    Girar(cabeca, pe.right, -24f * brilho);
                    // Each arm is pointed along its own side: -right for the left arm and right
                    // for the right arm.
                    AbrirBraco(bracoE, antebracoE, maoE, -pe.right, pe, brilho);
                    AbrirBraco(bracoD, antebracoD, maoD, pe.right, pe, brilho);
                }
            }
            Flutuar(altura);
            // Recording after all rotations lets the next RestaurarOssos undo exactly this frame's
            // changes.
            GuardarOssos();
            return altura;
        }

        /// <summary>A pose do animador volta aos ossos antes de cada aplicação.
        /// Se o animador tiver escrito um osso neste quadro, assume-se a escrita
        /// dele e a pose nova se apoia nela.</summary>
        private void RestaurarOssos()
        {
            foreach (Osso osso in ossos)
            {
                if (osso.T == null)
                {
                    continue;
                }
                // The rotation still equals the stored write only if the animator did not touch
                // the bone, so its earlier pose is put back. If the rotation differs, the animator
                // wrote a fresh pose and that is kept.
                if (osso.Mexido && osso.T.localRotation == osso.Escrita)
                {
                    osso.T.localRotation = osso.DoAnimador;
                }
                // Whatever the bone holds now becomes the base that this frame's pose builds on
                // and that the next restore returns to.
                osso.DoAnimador = osso.T.localRotation;
                osso.Mexido = false;
            }
        }

        private void GuardarOssos()
        {
            foreach (Osso osso in ossos)
            {
                // Only bones that actually changed are marked. An unchanged bone keeps Mexido
                // false and is left alone on the next restore.
                if (osso.T != null && osso.T.localRotation != osso.DoAnimador)
                {
                    osso.Escrita = osso.T.localRotation;
                    osso.Mexido = true;
                }
            }
        }

        /// <summary>Fator 1 enquanto a magia segue; a partir do corte, cai a 0 em
        /// dois décimos de segundo.</summary>
        private static float Cortado(EstadoDoModo s)
        {
            // With Corte 1.0, the factor starts falling at Decorrido 1.0, and the Anim.Suave term
            // spans 1.0 to 1.2.
            return s.Cortado ? 1f - Anim.Suave(s.Corte, s.Corte + 0.2f, s.Decorrido) : 1f;
        }

        /// <summary>Altura do Iluminado, com o corte da magia no começo da
        /// descida.</summary>
        private static float AlturaDoIluminado(EstadoDoModo s)
        {
            float t = s.Decorrido;
            if (t <= 0f)
            {
                return 0f;
            }
            // After a cut, the height is frozen at its value at the moment of the cut and eased
            // down over 0.25 s. A cut at 1.0 starts from AlturaSemCorte(1.0) = 0.8.
            if (s.Cortado && t > s.Corte)
            {
                return AlturaSemCorte(s.Corte) *
                       (1f - Anim.Suave(s.Corte, s.Corte + 0.25f, t));
            }
            return AlturaSemCorte(t);
        }

        private static float AlturaSemCorte(float e)
        {
            // The curve rises to 0.8 over 0.9 s, holds until 1.2 s, descends until 1.8 s, and is 0
            // after that. For example, e = 1.5 gives 0.8 × (1 − EntradaSuave(0.5)).
            if (e < 0.9f)
            {
                return 0.8f * Anim.SaidaSuave(e / 0.9f);
            }
            if (e < 1.2f)
            {
                return 0.8f;
            }
            if (e < 1.8f)
            {
                return 0.8f * (1f - Anim.EntradaSuave((e - 1.2f) / 0.6f));
            }
            return 0f;
        }

        /// <summary>Desloca o corpo visual no vertical enquanto há subida, com o
        /// IK dos pés desligado até o corpo voltar ao lugar.</summary>
        private void Flutuar(float altura)
        {
            if (corpo == null || animEvent == null)
            {
                return;
            }
            // Above 0.005 the body is offset. At or below that it counts as landed, so a tiny
            // leftover height does not keep foot IK off.
            if (altura > 0.005f)
            {
                corpo.localPosition = posicaoDoCorpo + Vector3.up * altura;
                if (!flutuando)
                {
                    flutuando = true;
                    animEvent.m_footIK = false;
                }
            }
            else if (flutuando)
            {
                corpo.localPosition = posicaoDoCorpo;
                animEvent.m_footIK = peDoJogo;
                flutuando = false;
            }
        }

        private static void Girar(Transform osso, Vector3 eixo, float graus)
        {
            if (osso != null)
            {
                // Pre-multiplying by the world-space AngleAxis turns the bone about a world axis,
                // on top of whatever the animator set. Null bones are ignored.
                osso.rotation = Quaternion.AngleAxis(graus, eixo) * osso.rotation;
            }
        }

        /// <summary>Gira a clavícula inteira para o ombro subir e o braço vir junto,
        /// sem alongar o osso.</summary>
        private static void Levantar(Transform clavicula, Transform braco, Vector3 cima,
                                     float graus)
        {
            if (clavicula == null || braco == null)
            {
                return;
            }
            // The target is the clavicle-to-arm direction tilted upward by 0.6 of cima.
            // RotateTowards caps the turn at graus, so with ergue 1 the clavicle turns at most 7
            // degrees.
            Vector3 direcao = (braco.position - clavicula.position).normalized;
            Vector3 alvo = (direcao + cima * 0.6f).normalized;
            Quaternion giro = Quaternion.RotateTowards(Quaternion.identity,
                Quaternion.FromToRotation(direcao, alvo), graus);
            clavicula.rotation = giro * clavicula.rotation;
        }

        /// <summary>CCD de dois ossos: o braço gira para apontar o antebraço para
        /// fora, e o antebraço acompanha para o punho vir junto, sem alongar nada.
        /// O peso faz a mudança de pose entrar e sair sem emendar uma animação na
        /// outra.</summary>
        private static void AbrirBraco(Transform braco, Transform antebraco, Transform mao,
                                       Vector3 lado, Transform raiz, float peso)
        {
            if (braco == null || antebraco == null || mao == null)
            {
                return;
            }
            // The target points mostly sideways, 0.30 up and slightly back, then is normalized.
            Vector3 alvo = (lado * 0.94f + raiz.up * 0.30f - raiz.forward * 0.05f).normalized;

            Vector3 atual = (antebraco.position - braco.position).normalized;
            // Slerp from identity scales the needed rotation by peso, so peso 0.5 turns the upper
            // arm half way toward the target.
            braco.rotation = Quaternion.Slerp(Quaternion.identity,
                Quaternion.FromToRotation(atual, alvo), peso) * braco.rotation;

            Vector3 alvoPunho = (alvo + raiz.up * 0.12f).normalized;
            // Read after the upper arm has moved, since that rotation carries the forearm and hand
            // with it. The wrist aims a little higher than the arm.
            Vector3 atualPunho = (mao.position - antebraco.position).normalized;
            antebraco.rotation = Quaternion.Slerp(Quaternion.identity,
                Quaternion.FromToRotation(atualPunho, alvoPunho), peso) * antebraco.rotation;
        }

        private void Tremer(Transform raiz, float amplitude)
        {
            // Driven by Time.time with a different frequency and phase per bone, so the shake
            // follows time rather than frame count, and the bones do not move in step.
            float relogio = Time.time;
            Girar(coluna, raiz.right, amplitude * 0.6f * Mathf.Sin(relogio * 61f));
            Girar(coluna, raiz.forward, amplitude * 0.5f * Mathf.Sin(relogio * 47f + 1f));
            Girar(pescoco, raiz.right, amplitude * 0.8f * Mathf.Sin(relogio * 67f + 3f));
            Girar(cabeca, raiz.right, amplitude * 0.9f * Mathf.Sin(relogio * 71f + 2f));
            Girar(cabeca, raiz.forward, amplitude * Mathf.Sin(relogio * 53f + 5f));
            Girar(claviculaE, raiz.forward, amplitude * 1.2f * Mathf.Sin(relogio * 63f + 8f));
            Girar(claviculaD, raiz.forward, amplitude * 1.2f * Mathf.Sin(relogio * 69f + 10f));
        }

        /// <summary>
        /// Per-bone memory: T is the bone, DoAnimador the rotation before this frame's pose,
        /// Escrita the rotation the pose wrote, and Mexido whether Escrita is current.
        /// </summary>
        private sealed class Osso
        {
            internal Transform T;
            internal Quaternion DoAnimador;
            internal Quaternion Escrita;
            internal bool Mexido;
        }

        /// <summary>
        /// Empty by default, so the restore and record loops do nothing on non-humanoid rigs.
        /// </summary>
        private Osso[] ossos = new Osso[0];
    }
}
