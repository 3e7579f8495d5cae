/*
 * Gives hover and click feedback to UI elements and draws one tree node out of layered images.
 * Interacao moves its transform's scale toward a target every frame, using unscaled time. While
 * the pointer is over the element it lightens an optional graphic, and it forwards enter, exit and
 * left-click to optional callbacks. NoUI builds all its images through Kit in the constructor and
 * attaches an Interacao to its root. It switches between VisualNo states either at once or through
 * a timed blend. The first Definir always applies at once, and the blend and the pulse only
 * advance when the owner calls Atualizar with the current unscaled time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>
    /// Reage ao mouse: amplia e clareia ao passar por cima.
    /// </summary>
    internal sealed class Interacao : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        /// <summary>
        /// OnPointerEnter copies this into alvo, so a change takes effect on the next enter. Update
        /// reads only the x scale.
        /// </summary>
        internal float EscalaNoHover = 1.07f;
        internal System.Action AoEntrar;
        internal System.Action AoSair;
        internal System.Action AoClicar;
        /// <summary>
        /// The colour of this graphic is captured on each enter and restored on exit, so any colour
        /// set elsewhere while the pointer is over it is overwritten on exit.
        /// </summary>
        internal Graphic Clarear;

        /// <summary>
        /// Guards Sair so the colour is restored and the scale target reset only once, whether the
        /// exit comes from the pointer or from OnDisable.
        /// </summary>
        private bool dentro;
        private float alvo = 1f;
        private Color corOriginal;

        public void OnPointerEnter(PointerEventData dados)
        {
            dentro = true;
            alvo = EscalaNoHover;
            if (Clarear != null)
            {
                // Captured here so that Sair can put it back.
                corOriginal = Clarear.color;
                // Moves 18% of the way to white, alpha included. For example, a red channel of 0.5
                // becomes 0.5 + 0.18 × 0.5 = 0.59.
                Clarear.color = Color.Lerp(corOriginal, Color.white, 0.18f);
            }
            AoEntrar?.Invoke();
        }

        public void OnPointerExit(PointerEventData dados)
        {
            Sair();
            AoSair?.Invoke();
        }

        public void OnPointerClick(PointerEventData dados)
        {
            // Only the left button fires AoClicar.
            if (dados.button == PointerEventData.InputButton.Left)
            {
                AoClicar?.Invoke();
            }
        }

        private void Sair()
        {
            if (!dentro)
            {
                return;
            }
            dentro = false;
            alvo = 1f;
            if (Clarear != null)
            {
                Clarear.color = corOriginal;
            }
        }

        private void OnDisable()
        {
            // A disabled object gets no exit event, so hover state and colour are reset here.
            // Update does not run while disabled, so the scale is snapped to one instead of
            // animated.
            Sair();
            transform.localScale = Vector3.one;
        }

        private void Update()
        {
            // Only x is read, y follows it and z is forced to 1, so any non-uniform scale set
            // elsewhere is replaced while moving.
            float atual = transform.localScale.x;
            if (!Mathf.Approximately(atual, alvo))
            {
                // Moves at 1.2 units per second of unscaled time, so it keeps animating when
                // Time.timeScale is zero. Going from 1 to 1.07 takes about 0.07 / 1.2 ≈ 0.06 s.
                float proximo = Mathf.MoveTowards(atual, alvo, Time.unscaledDeltaTime * 1.2f);
                transform.localScale = new Vector3(proximo, proximo, 1f);
            }
        }
    }

    /// <summary>
    /// Um no desenhado: aura, anel selecionado, borda colorida, miolo escuro com o icone, cadeado e pontos.
    /// </summary>
    internal sealed class NoUI
    {
        /// <summary>
        /// Length in seconds of the colour blend, shared by Atual and Atualizar.
        /// </summary>
        private const float Transicao = 0.3f;

        internal RectTransform Raiz;
        internal Interacao Interacao;

        private Image brilho;
        private Image pulso;
        private Image selecao;
        private Image borda;
        private Image miolo;
        private Image icone;
        private RectTransform pips;
        private Image cadeado;
        private Image cadeadoAro;
        private Image cadeadoIcone;

        /// <summary>
        /// Node diameter; the pulse growth is divided by it.
        /// </summary>
        private readonly float tamanho;
        private readonly float tamanhoPonto;
        private readonly System.Collections.Generic.List<Image> pontos = new System.Collections.Generic.List<Image>();

        /// <summary>
        /// Start and target of the current blend. mudarEm is the unscaled time when the blend
        /// begins, and temVisual stays false until the first Definir.
        /// </summary>
        private VisualNo de;
        private VisualNo para;
        private float mudarEm;
        private bool mudando;
        private bool temVisual;

        /// <summary>
        /// cx and cy are the node centre, measured from the parent's top-left. Creation order sets
        /// draw order: the glow and pulse are created before Raiz so they sit behind it, and the
        /// pips and lock are created after it so they sit above it.
        /// </summary>
        internal NoUI(Transform pai, float cx, float cy, float tamanhoNo, int espessura, float tamanhoIcone, string nomeIcone,
                      int quantidadePontos, float tamanhoDoPonto, bool fundoNosPontos, float distanciaDosPontos)
        {
            tamanho = tamanhoNo;
            tamanhoPonto = tamanhoDoPonto;

            // o brilho e o pulso ficam atras do no
            brilho = Kit.Disco(pai, Color.clear, cx, cy, tamanhoNo * 1.9f, "Brilho");
            // The glow disc is 1.9 times the node diameter.
            brilho.sprite = Desenho.Brilho;
            pulso = Kit.Disco(pai, Color.clear, cx, cy, tamanhoNo, "Pulso");
            pulso.sprite = Desenho.Anel(0.09f);

            Raiz = Kit.Centro("No", pai, cx, cy, tamanhoNo, tamanhoNo);

            // The ring is 12 larger than the node, so 6 out on each side. Its thickness argument
            // is 3 divided by the ring's own diameter.
            selecao = Kit.Pintar(Kit.Centro("Selecao", Raiz, tamanhoNo / 2f, tamanhoNo / 2f, tamanhoNo + 12f, tamanhoNo + 12f),
                                 Desenho.Anel(3f / (tamanhoNo + 12f)), Desenho.Cor("#ffa13c"));
            selecao.enabled = false;

            // This is the only image in the node created as a raycast target, so it is what lets
            // the Interacao on Raiz receive pointer events.
            borda = Kit.Pintar(Kit.Cheio("Borda", Raiz), Desenho.Circulo, Color.white, false, true);
            // Inset by espessura on every side, so the white border shows as a ring of that width.
            miolo = Kit.Pintar(Kit.Cheio("Miolo", Raiz, espessura), Desenho.Circulo, Color.white);
            icone = Kit.Pintar(Kit.Centro("Icone", Raiz, tamanhoNo / 2f, tamanhoNo / 2f, tamanhoIcone, tamanhoIcone),
                               IconesVetor.Pegar(nomeIcone, 1.8f), Color.white);

            Interacao = Raiz.gameObject.AddComponent<Interacao>();

            // pontos, embaixo do no
            if (quantidadePontos > 0)
            {
                // n dots with 4 px gaps between them. For example, 3 dots of 8 give 3 × 8 + 2 × 4
                // = 32.
                float larguraTotal = quantidadePontos * tamanhoDoPonto + (quantidadePontos - 1) * 4f;
                // With a background, 5 px of padding is added left and right, and 3 px top and
                // bottom (6 px extra height).
                float folga = fundoNosPontos ? 5f : 0f;
                pips = Kit.Retangulo("Pontos", pai,
                                     cx - larguraTotal / 2f - folga, cy + tamanhoNo / 2f + distanciaDosPontos,
                                     larguraTotal + folga * 2f, tamanhoDoPonto + (fundoNosPontos ? 6f : 0f));
                if (fundoNosPontos)
                {
                    Kit.Pintar(pips, Desenho.Arredondado(7), new Color(0.078431375f, 0.05490196f, 0.03529412f, 0.9f), true);
                }
                for (int i = 0; i < quantidadePontos; i++)
                {
                    // Dot i starts at folga + i × (size + 4). For example, i = 2 with size 8 and
                    // folga 5 gives 29.
                    var ponto = Kit.Pintar(Kit.Retangulo("Ponto", pips, folga + i * (tamanhoDoPonto + 4f),
                                           fundoNosPontos ? 3f : 0f, tamanhoDoPonto, tamanhoDoPonto), Desenho.Circulo, Color.white);
                    pontos.Add(ponto);
                }
            }

            // cadeado no canto do no
            var rectCadeado = Kit.Centro("Cadeado", pai, cx + tamanhoNo * 0.39f, cy + tamanhoNo * 0.36f, 22f, 22f);
            // The 22 px lock badge is offset right and down from the centre, since y grows
            // downward here. It starts hidden, and Aplicar shows and fades it.
            cadeado = Kit.Pintar(rectCadeado, Desenho.Circulo, Desenho.Cor("#120c07"));
            cadeadoAro = Kit.Pintar(Kit.Cheio("Aro", rectCadeado), Desenho.Anel(0.05f), Desenho.Cor("#4a3725"));
            cadeadoIcone = Kit.Pintar(Kit.Centro("Icone", rectCadeado, 11f, 11f, 12f, 12f), IconesVetor.Pegar("cadeado", 2.2f), Desenho.Cor("#9f8a66"));
            cadeado.gameObject.SetActive(false);
        }

        /// <summary>
        /// Independent of VisualNo; a blend never touches the selection ring.
        /// </summary>
        internal void Selecionado(bool sim)
        {
            selecao.enabled = sim;
        }

        /// <summary>
        /// Swaps only the sprite; the icon colour stays whatever Aplicar last set.
        /// </summary>
        internal void TrocarIcone(string nome)
        {
            icone.sprite = IconesVetor.Pegar(nome, 1.8f);
        }

        /// <summary>
        /// Troca o visual do no. Com atraso, faz a fusao ate o estado novo aparecer.
        /// </summary>
        internal void Definir(VisualNo novo, float atraso = -1f)
        {
            // Applies at once on the first call or when atraso is negative, which is the default.
            if (!temVisual || atraso < 0f)
            {
                de = novo;
                para = novo;
                mudando = false;
                temVisual = true;
                Aplicar(novo, novo, 1f);
                return;
            }
            // Starts from what is on screen now, so a Definir during a blend continues from the
            // blended colours instead of jumping.
            de = Atual();
            para = novo;
            // Until this time passes, t clamps to 0 and Atualizar keeps showing de.
            mudarEm = Time.unscaledTime + atraso;
            mudando = true;
        }

        private VisualNo Atual()
        {
            if (!mudando)
            {
                return para;
            }
            float t = Mathf.Clamp01((Time.unscaledTime - mudarEm) / Transicao);
            if (t <= 0f)
            {
                return de;
            }
            // Only the three colours are blended; every other field is taken from para.
            var meio = para;
            meio.Borda = Color.Lerp(de.Borda, para.Borda, t);
            meio.Miolo = Color.Lerp(de.Miolo, para.Miolo, t);
            meio.Icone = Color.Lerp(de.Icone, para.Icone, t);
            return meio;
        }

        /// <summary>
        /// agora must be on the same unscaled clock as mudarEm.
        /// </summary>
        internal void Atualizar(float agora)
        {
            if (!temVisual)
            {
                return;
            }
            if (mudando)
            {
                // For example, with mudarEm = 10 and agora = 10.15, t = 0.15 / 0.3 = 0.5.
                float t = Mathf.Clamp01((agora - mudarEm) / Transicao);
                Aplicar(de, para, t);
                // At this point Aplicar has already drawn the final state at t = 1.
                if (t >= 1f)
                {
                    mudando = false;
                }
            }
            // The pulse runs only when the target can be acted on and no blend is in progress.
            if (para.Pode && !mudando)
            {
                // The cycle repeats every 1.8 s. ciclo rises from 0 to 1 over the first 70% of
                // each cycle and then holds at 1, which means invisible. For example, agora % 1.8
                // = 0.63 gives 0.35 / 0.7 = 0.5.
                float ciclo = Mathf.Clamp01((agora % 1.8f) / 1.8f / 0.7f);
                // At full cycle the ring's diameter grows by 24 px. With tamanho 60 and ciclo 0.5,
                // the scale is 1.2.
                float escala = 1f + ciclo * (24f / tamanho);
                pulso.rectTransform.localScale = new Vector3(escala, escala, 1f);
                pulso.color = new Color(0.24705882f, 0.8156863f, 0.7529412f, 0.65f * (1f - ciclo));
            }
            else if (pulso.color.a > 0f)
            {
                // The pulse is cleared only when it is still visible.
                pulso.color = Color.clear;
            }
        }

        private void Aplicar(VisualNo a, VisualNo b, float t)
        {
            borda.color = Color.Lerp(a.Borda, b.Borda, t);
            miolo.color = Color.Lerp(a.Miolo, b.Miolo, t);
            icone.color = Color.Lerp(a.Icone, b.Icone, t);

            // The dots do not blend; they switch to the target's colours only when t reaches 1.
            var visivel = t >= 1f ? b : a;
            for (int i = 0; i < pontos.Count; i++)
            {
                // Missing entries, or a null array, leave those dots fully transparent.
                Color cor = visivel.Pontos != null && i < visivel.Pontos.Length ? visivel.Pontos[i] : Color.clear;
                pontos[i].color = cor;
            }

            // The lock shows while fading out of a locked state, or whenever the target is locked.
            bool comCadeado = a.Cadeado && (t < 1f || b.Cadeado);
            cadeado.gameObject.SetActive(comCadeado || b.Cadeado);
            if (cadeado.gameObject.activeSelf)
            {
                // A locked target is at full alpha right away. Unlocking fades out as 1 − t, so t
                // = 0.25 gives 0.75.
                float alfa = b.Cadeado ? 1f : 1f - t;
                cadeado.color = Desenho.ComAlfa(Desenho.Cor("#120c07"), alfa);
                cadeadoIcone.color = Desenho.ComAlfa(Desenho.Cor("#9f8a66"), alfa);
                cadeadoAro.color = Desenho.ComAlfa(Desenho.Cor("#4a3725"), alfa);
            }

            // When only one side glows, both ends use that side's colour and only the alpha moves
            // between 0 and 0.45, so the hue does not shift.
            var corInicial = a.Brilho ? a.CorBrilho : b.CorBrilho;
            var corFinal = b.Brilho ? b.CorBrilho : a.CorBrilho;
            brilho.color = Color.Lerp(Desenho.ComAlfa(corInicial, a.Brilho ? 0.45f : 0f),
                                      Desenho.ComAlfa(corFinal, b.Brilho ? 0.45f : 0f), t);
        }

        internal float Tamanho => tamanho;
        internal float TamanhoPonto => tamanhoPonto;
    }
}
