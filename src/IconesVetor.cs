using System.Collections.Generic;
using UnityEngine;

namespace Talentos
{
    // Os ícones da interface, um por nome. Os desenhos ainda não vieram: cada nome ganha um
    // quadro vazio e transparente, guardado para não criar outro a cada pedido.
    internal static class IconesVetor
    {
        private const int Tamanho = 64;

        private static readonly Dictionary<string, Sprite> Cache = [];

        /// <summary>
        /// The stroke width would only change how the drawing is traced, so the blank sprite is
        /// cached by name alone.
        /// </summary>
        internal static Sprite Pegar(string nome, float traco)
        {
            // Sem nome, sem ícone: quem chama já trata o nulo.
            if (nome == null)
            {
                return null;
            }
            // The Unity null check also treats a destroyed sprite as absent, so it is built again.
            if (Cache.TryGetValue(nome, out Sprite pronto) && pronto != null)
            {
                return pronto;
            }
            Texture2D textura = new(Tamanho, Tamanho, TextureFormat.RGBA32, false)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp,
                name = "evlalin_icone_" + nome
            };
            // White with zero alpha, so a tinted Image shows nothing until the art exists.
            Color32[] pixels = new Color32[Tamanho * Tamanho];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color32(255, 255, 255, 0);
            }
            textura.SetPixels32(pixels);
            textura.Apply(false, true);
            Sprite sprite = Sprite.Create(
                textura,
                new Rect(0f, 0f, Tamanho, Tamanho),
                new Vector2(0.5f, 0.5f));
            Cache[nome] = sprite;
            return sprite;
        }
    }
}
