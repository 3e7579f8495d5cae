/*
 * Turns PNG images embedded as manifest resources into sprites, keeping one per resource name in a
 * dictionary. When a resource is missing, a warning is logged and null is returned. Nothing is
 * cached in that case, so every later call looks the resource up again and warns again.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Talentos
{
    // Os desenhos da interface vêm embutidos na DLL. Usar esta classe em vez de
    // Sprite.Create em cada construção evita criar cópias do mesmo desenho.
    internal static class Icone
    {
        internal static Sprite Essencia => Carregar("Talentos.essencia.png");
        internal static Sprite Arvore => Carregar("Talentos.arvore.png");

        private static readonly Dictionary<string, Sprite> Cache = [];

        private static Sprite Carregar(string recursoNome)
        {
            // The null check lets a sprite that Unity has destroyed be loaded again instead of
            // being returned dead.
            if (Cache.TryGetValue(recursoNome, out Sprite pronto) && pronto != null)
            {
                return pronto;
            }
            using Stream entrada = typeof(Icone).Assembly.GetManifestResourceStream(recursoNome);
            if (entrada == null)
            {
                Plugin.Log.LogWarning("Ícone não encontrado na DLL: " + recursoNome);
                return null;
            }
            using MemoryStream bytes = new();
            entrada.CopyTo(bytes);

            Texture2D textura = new(2, 2, TextureFormat.RGBA32, false);
            // LoadImage replaces the 2x2 placeholder with the decoded image's real size.
            textura.LoadImage(bytes.ToArray());
            textura.filterMode = FilterMode.Bilinear;
            Sprite sprite = Sprite.Create(
                textura,
                new Rect(0f, 0f, textura.width, textura.height),
                new Vector2(0.5f, 0.5f));
            Cache[recursoNome] = sprite;
            return sprite;
        }
    }
}
