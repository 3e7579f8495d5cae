using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// O formato comum dos modos: cada efeito (Berserker, Vigilante, Iluminado)
    /// é uma classe filha com o que lhe é próprio; esta base guarda o que os
    /// três usam (a raiz no dono, os objetos a destruir e o sorteio), além das
    /// fronteiras da linha do tempo atravessadas a cada quadro.
    /// </summary>
    internal abstract class EfeitosDoModo
    {
        /// <summary>
        /// Poder and Inicio identify which activation this effect belongs to.
        /// </summary>
        internal readonly Poder Poder;
        internal readonly long Inicio;

        protected readonly GameObject raiz;
        /// <summary>
        /// Each effect draws from its own System.Random, leaving UnityEngine.Random's shared state
        /// untouched.
        /// </summary>
        protected readonly System.Random sorteio = new System.Random();
        /// <summary>
        /// Materials and meshes are not freed when raiz is destroyed, so they are tracked here and
        /// destroyed separately.
        /// </summary>
        private readonly System.Collections.Generic.List<Object> criados = new System.Collections.Generic.List<Object>();

        /// <summary>Cria o efeito do modo pedido.</summary>
        internal static EfeitosDoModo Criar(Poder poder, Transform dono, EstadoDoModo s)
        {
            switch (poder)
            {
                case Poder.Berserker: return new EfeitosBerserker(dono, s);
                case Poder.Vigilante: return new EfeitosVigilante(dono, s);
                // Any Poder other than the first two gets the Iluminado effect.
                default: return new EfeitosIluminado(dono, s);
            }
        }

        private float anterior;
        private float restanteAnterior;

        protected EfeitosDoModo(Poder poder, Transform dono, EstadoDoModo s)
        {
            Poder = poder;
            Inicio = s.Inicio;
            raiz = new GameObject("evlalin_modo_" + poder);
            // The false argument keeps a zero local offset, so the root sits exactly on the owner.
            raiz.transform.SetParent(dono, false);
            // antes de 0,5 s o modo conta como recém-aceso: todas as fronteiras desde 0
            anterior = s.Decorrido < 0.5f ? -0.001f : s.Decorrido;
            // An effect created mid-mode starts from the current times and skips the bursts and
            // countdown cuts already passed.
            restanteAnterior = s.Restante;
        }

        internal void Atualizar(EstadoDoModo s, CorpoDoJogador c)
        {
            // Quadro runs before the update, so Passou and Faltam compare against the previous
            // frame. Max and Min keep both values monotonic, so a time jumping back never refires
            // a boundary.
            Quadro(s, c);
            anterior = Mathf.Max(anterior, s.Decorrido);
            restanteAnterior = Mathf.Min(restanteAnterior, s.Restante);
        }

        internal virtual void Destruir()
        {
            foreach (Object atual in criados)
            {
                // Objects already destroyed compare equal to null in Unity and are skipped.
                if (atual != null)
                {
                    Object.Destroy(atual);
                }
            }
            if (raiz != null)
            {
                Object.Destroy(raiz);
            }
        }

        protected abstract void Quadro(EstadoDoModo s, CorpoDoJogador c);

        /// <summary>Uma fronteira da linha do tempo, atravessada só no quadro em que passa.</summary>
        protected bool Passou(float momento, float agora)
        {
            // Fires exactly once per boundary, even when one frame crosses several.
            return anterior < momento && agora >= momento;
        }

        /// <summary>Um corte do contador regressivo, atravessado só no quadro em que passa.</summary>
        protected bool Faltam(float segundos, float restante)
        {
            return restanteAnterior > segundos && restante <= segundos;
        }

        protected float Aleatorio(float a, float b)
        {
            // Returns a value in [a, b), since NextDouble is below 1.
            return a + (float)sorteio.NextDouble() * (b - a);
        }

        /// <summary>Uma direção aleatória em todos os eixos.</summary>
        protected Vector3 Direcao()
        {
            Vector3 sorteado = new Vector3(Aleatorio(-1f, 1f), Aleatorio(-1f, 1f), Aleatorio(-1f, 1f));
            // A near-zero vector cannot be normalized reliably, so it falls back to up.
            return sorteado.sqrMagnitude < 0.001f ? Vector3.up : sorteado.normalized;
        }

        /// <summary>Material criado por este efeito, destruído junto com ele.</summary>
        protected Material Material(Texture2D textura, Color cor)
        {
            Material material = PecasVisuais.Material(textura, cor);
            criados.Add(material);
            return material;
        }

        /// <summary>Um quadro que vira para a câmera, destruído junto com o efeito.</summary>
        protected MeshRenderer NovoQuadro(string nome, Texture2D textura, Color cor)
        {
            MeshRenderer quadro = PecasVisuais.Quadro(nome, raiz.transform, Material(textura, cor));
            // The generated mesh is tracked so it is destroyed with the effect.
            criados.Add(quadro.GetComponent<MeshFilter>().sharedMesh);
            return quadro;
        }

        protected static void Cor(Renderer renderer, Color cor, float alfa)
        {
            renderer.sharedMaterial.color = new Color(cor.r, cor.g, cor.b, Mathf.Clamp01(alfa));
            // Alpha is clamped, and a nearly transparent renderer is hidden.
            renderer.enabled = alfa > 0.005f;
        }

        protected static void CorDaLinha(LineRenderer linha, Color cor, float alfa)
        {
            Color pintado = new Color(cor.r, cor.g, cor.b, Mathf.Clamp01(alfa));
            linha.startColor = pintado;
            linha.endColor = pintado;
            linha.enabled = alfa > 0.005f;
        }

        /// <summary>A mancha de brilho no chão, sob os pés.</summary>
        protected static void Poca(MeshRenderer poca, CorpoDoJogador c, float tamanho, Color cor, float alfa)
        {
            // Lifted 0.04 so the glow sits just above the ground under the feet.
            poca.transform.position = c.Pes + Vector3.up * 0.04f;
            poca.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            poca.transform.localScale = Vector3.one * tamanho;
            Cor(poca, cor, alfa);
        }

        /// <summary>Um brilho de aura, virado para a câmera.</summary>
        protected static void Brilho(MeshRenderer quadro, Vector3 posicao, float tamanho, Color cor, float alfa)
        {
            quadro.transform.position = posicao;
            quadro.transform.localScale = Vector3.one * tamanho;
            PecasVisuais.Virar(quadro.transform, false);
            Cor(quadro, cor, alfa);
        }

        /// <summary>Quantas partículas juntar neste quadro (a parte inteira do que se acumulou).</summary>
        protected static int Quantos(ref float acumulado, float porSegundo)
        {
            // The fraction carries over: 14 per second at 60 fps adds about 0.23 per frame, so one
            // particle every 4 to 5 frames.
            acumulado += porSegundo * Time.deltaTime;
            int inteiro = Mathf.FloorToInt(acumulado);
            acumulado -= inteiro;
            // Anything above 20 is dropped, not carried to the next frame.
            return Mathf.Min(inteiro, 20); // um hitch não pode despejar o buffer
        }
    }
}
