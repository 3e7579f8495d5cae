/*
 * Factory helpers that build uGUI objects in a top-left coordinate system, so callers pass x and y
 * measured down from the parent's top-left corner. Retangulo is the base, and Centro, Imagem,
 * Disco and Texto build on it. Pintar adds an Image to a rect, and Caixa lays a border image over
 * a rounded fill. Fonts and buttons come from Jotunn's GUIManager instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>
    /// Construcao da interface: tudo nasce por aqui.
    /// </summary>
    internal static class Kit
    {
        // ---------- fontes ----------
        internal static Font Fonte(bool negrito)
        {
            return negrito ? Jotunn.Managers.GUIManager.Instance.AveriaSerifBold : Jotunn.Managers.GUIManager.Instance.AveriaSerif;
        }

        // ---------- retangulos ----------
        /// <summary>
        /// Retangulo ancorado no canto superior-esquerdo, como as coordenadas do design.
        /// </summary>
        internal static RectTransform Retangulo(string nome, Transform pai, float x, float y, float largura, float altura)
        {
            // Anchor and pivot are both top-left, and y is negated because UI y grows upward. For
            // example, y = 40 becomes anchoredPosition.y = −40.
            var rect = new GameObject(nome, typeof(RectTransform)).transform as RectTransform;
            rect.SetParent(pai, false);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(largura, altura);
            return rect;
        }

        /// <summary>
        /// Retangulo ancorado pelo centro (cx, cy medidos do canto superior-esquerdo).
        /// </summary>
        internal static RectTransform Centro(string nome, Transform pai, float cx, float cy, float largura, float altura)
        {
            var rect = Retangulo(nome, pai, cx, cy, largura, altura);
            // anchoredPosition is measured to the pivot, so moving the pivot afterwards makes the
            // given point the centre. For example, cx = 50 and width 20 span 40 to 60.
            rect.pivot = new Vector2(0.5f, 0.5f);
            return rect;
        }

        /// <summary>
        /// Retangulo que preenche o pai por inteiro.
        /// </summary>
        internal static RectTransform Cheio(string nome, Transform pai, float margem = 0f)
        {
            var rect = new GameObject(nome, typeof(RectTransform)).transform as RectTransform;
            rect.SetParent(pai, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            // The margin is inset equally on all four sides.
            rect.offsetMin = new Vector2(margem, margem);
            rect.offsetMax = new Vector2(-margem, -margem);
            return rect;
        }

        // ---------- imagens ----------
        internal static Image Pintar(RectTransform rect, Sprite sprite, Color cor, bool fatiado = false, bool clicavel = false)
        {
            var imagem = rect.gameObject.AddComponent<Image>();
            imagem.sprite = sprite;
            imagem.color = cor;
            imagem.type = fatiado ? Image.Type.Sliced : Image.Type.Simple;
            // Defaults to false, so only images asked to be clickable block the pointer.
            imagem.raycastTarget = clicavel;
            return imagem;
        }

        internal static Image Imagem(Transform pai, Sprite sprite, Color cor, float x, float y, float largura, float altura, bool clicavel = false)
        {
            var img = Pintar(Retangulo("Imagem", pai, x, y, largura, altura), sprite, cor, false, clicavel);
            img.preserveAspect = true;
            return img;
        }

        internal static Image Disco(Transform pai, Color cor, float cx, float cy, float diametro, string nome = "Disco")
        {
            return Pintar(Centro(nome, pai, cx, cy, diametro, diametro), Desenho.Circulo, cor);
        }

        internal static Image Caixa(RectTransform alvo, Color fundo, Color borda, int raio, int espessura, bool clicavel = false)
        {
            // Sliced, so the corners keep their radius at any size. The border is a child that
            // fills the box and is drawn over the fill.
            var caixa = Pintar(alvo, Desenho.Arredondado(raio), fundo, true, clicavel);
            if (espessura > 0)
            {
                Pintar(Cheio("Borda", alvo), Desenho.Moldura(raio, espessura), borda, true);
            }
            return caixa;
        }

        // ---------- textos ----------
        internal static Text Texto(Transform pai, string conteudo, float x, float y, float largura, float altura, int tamanho, Color cor, bool negrito = false, TextAnchor alinhamento = TextAnchor.UpperLeft)
        {
            var texto = Retangulo("Texto", pai, x, y, largura, altura).gameObject.AddComponent<Text>();
            texto.font = Fonte(negrito);
            texto.fontSize = tamanho;
            texto.color = cor;
            texto.alignment = alinhamento;
            texto.text = conteudo;
            // Wraps horizontally but grows past the box vertically. Rich text is off, so markup
            // shows literally.
            texto.horizontalOverflow = HorizontalWrapMode.Wrap;
            texto.verticalOverflow = VerticalWrapMode.Overflow;
            texto.supportRichText = false;
            texto.raycastTarget = false;
            return texto;
        }

        internal static float Altura(Text texto)
        {
            // Rounded up to whole pixels. preferredHeight depends on the current width and text.
            return Mathf.Ceil(texto.preferredHeight);
        }

        /// <summary>
        /// Diminui o texto para que caiba na caixa, em vez de passar por cima da cena.
        /// </summary>
        internal static Text Encolher(Text texto, int minimo)
        {
            // Best fit scales the text between minimo and the current size, and vertical
            // truncation replaces the overflow that Texto sets.
            texto.resizeTextForBestFit = true;
            texto.resizeTextMinSize = minimo;
            texto.resizeTextMaxSize = texto.fontSize;
            texto.verticalOverflow = VerticalWrapMode.Truncate;
            return texto;
        }

        internal static void Sombra(Text texto, float alfa = 0.85f)
        {
            var sombra = texto.gameObject.AddComponent<Shadow>();
            sombra.effectColor = new Color(0f, 0f, 0f, alfa);
            // A shadow 2 px straight down.
            sombra.effectDistance = new Vector2(0f, -2f);
        }

        // ---------- botao do Jotunn com o texto na posicao certa ----------
        internal static Button Botao(Transform pai, string texto, float x, float y, float largura, float altura, System.Action acao, bool ativo = true, int tamanho = 16)
        {
            var objeto = Jotunn.Managers.GUIManager.Instance.CreateButton(texto, pai, new Vector2(0f, 1f), new Vector2(0f, 1f), Vector2.zero, largura, altura);
            var rect = objeto.transform as RectTransform;
            // Jotunn anchors the button top-left. Moving the pivot there too makes x and y behave
            // as in Retangulo.
            rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(x, -y);

            var botao = objeto.GetComponent<Button>();
            if (acao != null)
            {
                botao.onClick.AddListener(() => acao());
            }
            botao.interactable = ativo;

            // The label shrinks as needed, from tamanho down to 10.
            var textoFilho = objeto.GetComponentInChildren<Text>();
            if (textoFilho != null)
            {
                textoFilho.fontSize = tamanho;
                textoFilho.resizeTextForBestFit = true;
                textoFilho.resizeTextMinSize = 10;
                textoFilho.resizeTextMaxSize = tamanho;
            }
            return botao;
        }

        // ---------- util ----------
        internal static void Limpar(Transform pai)
        {
            // Walks backward through the children. Each is deactivated first because Destroy only
            // takes effect at the end of the frame, so without it the child would stay visible
            // until then.
            for (int i = pai.childCount - 1; i >= 0; i--)
            {
                var filho = pai.GetChild(i).gameObject;
                filho.SetActive(false);
                Object.Destroy(filho);
            }
        }

        internal static float Suave(float t)
        {
            // Ease-out curve 1 − (1 − t)^2.4, with t clamped to 0..1. For example, t = 0.5 gives 1
            // − 0.19 ≈ 0.81.
            return 1f - Mathf.Pow(1f - Mathf.Clamp01(t), 2.4f);
        }
    }
}
