/*
 * Adds two frames beside the game's guardian power on the HUD, as a Harmony postfix that runs
 * after Hud.UpdateGuardianPower: one for the player's class power and one for its spectral weapon.
 * Both are clones of the game's guardian power root with its scripts stripped, and they are
 * rebuilt when their root is gone. Each update sets their visibility, icons and texts, and places
 * them after the game's box, shifted by the configured offset. They then move right past other
 * visible HUD graphics in their vertical band. That obstacle search looks at siblings and Jotunn
 * GUI layers, and its result is cached for 0.25 s of unscaled time while the position and block
 * width stay the same.
 */
using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    [HarmonyPatch(typeof(Hud), "UpdateGuardianPower")]
    internal static class HudDoPoder
    {
        /// <summary>
        /// The gap in HUD units between the frames and between the frames and any obstacle.
        /// </summary>
        private const float Espaco = 8f;

        private const float IntervaloDaBusca = 0.25f;

        private const string NomeDoPoder = "evlalin_PoderDeClasse";

        private const string NomeDaArma = "evlalin_ArmaEspectral";

        // Elementos do próprio HUD do jogo e os nossos quadros ficam fora da busca: os nossos seriam contados
        // para sempre, e os dois empurrariam um ao outro.
        private static readonly HashSet<string> DoJogo = new HashSet<string>
        {
            "Inventory tip", "HotKeyBar", "staminapanel", "adrenalinepanel", "eitrpanel", "healthpanel", "staggerpanel",
            "crosshair", "GuardianPower", "BuildHud", "ShipHud", "BuildUIV2", "MountHud", "StatusEffects",
            "KeyHints", "MiniMap", "Damaged", "LavaWarning", "EventBar", "action_progress", "ValheimRadial",
            "SaveIcon", "BadConnectionIcon",
            NomeDoPoder, NomeDaArma,
        };

        /// <summary>
        /// The class power frame. Unity null on its Raiz means the clone was destroyed, and both
        /// frames are then recreated.
        /// </summary>
        private static Quadro poder;

        private static Quadro arma;

        // Quanto os quadros precisaram andar para a direita para não sobrepor outros elementos do HUD.
        private static float desvio;

        /// <summary>
        /// The cache key for Desvio: when the last search ran, at which position and for which
        /// block width.
        /// </summary>
        private static float proximaBusca;

        private static Vector2 buscadoEm;

        private static float buscadaLargura;

        /// <summary>
        /// Horizontal (xMin, xMax) intervals of obstacles in the frames' vertical band, filled by
        /// Coletar.
        /// </summary>
        private static readonly List<Vector2> Ocupados = new List<Vector2>();

        /// <summary>
        /// These buffers are reused on each search to avoid allocating every frame.
        /// </summary>
        private static readonly List<Graphic> Graficos = new List<Graphic>();

        private static readonly Vector3[] Cantos = new Vector3[4];

        // Depois do jogo: o quadro é uma cópia do Icon/Name/Cooldown do poder do jogo.
        private static void Postfix(Hud __instance, Player player)
        {
            // If the clone cannot be made this frame, nothing is shown, and it is tried again next
            // update.
            if (poder == null || poder.Raiz == null)
            {
                poder = Copiar(__instance, NomeDoPoder);
                arma = Copiar(__instance, NomeDaArma);
                if (poder == null || arma == null)
                {
                    return;
                }
            }
            Poder escolhido = Poderes.Escolhido(player);
            // The power frame needs a chosen power at level 1 or more. The weapon frame also needs
            // that, plus the power's weapon at level 1 or more.
            bool mostrar = escolhido != Poder.Nenhum && Poderes.Nivel(player, escolhido) >= 1;
            ArmaEspectral armaDoPoder = mostrar ? ArmasEspectrais.DoPoder(escolhido) : null;
            bool mostrarArma = armaDoPoder != null && ArmasEspectrais.Nivel(player, armaDoPoder) >= 1;
            poder.Mostrar(mostrar);
            arma.Mostrar(mostrarArma);
            if (!mostrar)
            {
                return;
            }
            RectTransform raizDoJogo = __instance.m_gpRoot;

            Bounds limites = RectTransformUtility.CalculateRelativeRectTransformBounds(poder.Raiz);
            float escala = poder.Raiz.localScale.x;
            float largura = limites.size.x * escala;
            float passo = largura + Espaco;
            // Starts at the game's box and moves one step right only while that box is active,
            // then adds the config offsets. QuadrosY is subtracted, so positive values move down.
            Vector2 posicao = raizDoJogo.anchoredPosition
                + new Vector2(raizDoJogo.gameObject.activeSelf ? passo : 0f, 0f)
                + new Vector2(Plugin.QuadrosX.Value, -Plugin.QuadrosY.Value);
            // With both frames the block is 2w + 8 wide, for example 208 when w is 100, so the
            // search clears room for both at once.
            int quadros = mostrarArma ? 2 : 1;
            posicao.x += Desvio(raizDoJogo, posicao, limites, escala, quadros * largura + (quadros - 1) * Espaco);
            poder.Raiz.anchoredPosition = posicao;

            bool ativo = Poderes.Ativo(escolhido);
            double recarga = Poderes.RecargaRestante(player);
            poder.Icone.sprite = Poderes.IconeDe(escolhido);
            // Shows full colour while the power is active or ready, and the game's cooldown tint
            // while it recharges.
            poder.Icone.color = ativo || recarga <= 0d ? Color.white : Hud.s_colorRedBlueZeroAlpha;
            poder.Nome.text = Poderes.Nome[(int)escolhido];
            // The time text is the remaining active time, the remaining cooldown, or the game's
            // localized "ready" text, in that order of priority.
            poder.Tempo.text = ativo
                ? Idioma.T("hud.ativo", ("tempo", StatusEffect.GetTimeString(Poderes.AtivoRestante)))
                : recarga > 0d ? StatusEffect.GetTimeString((float)recarga) : Localization.instance.Localize("$hud_ready");

            if (!mostrarArma)
            {
                return;
            }
            // O quadro da arma: a mesma cópia, na mesma linha e logo à direita do outro.
            arma.Raiz.anchoredPosition = posicao + new Vector2(passo, 0f);
            bool invocada = ArmasEspectrais.InvocadaDaClasse(player, armaDoPoder);
            arma.Icone.sprite = ArmasEspectrais.IconePara(armaDoPoder, player);
            arma.Icone.color = invocada ? Color.white : Hud.s_colorRedBlueZeroAlpha;
            arma.Nome.text = ArmasEspectrais.NomePara(armaDoPoder, player);
            // Before the weapon is summoned the text shows its key. After that it says "forming"
            // only for weapons with Elementos while the essence is forming or a swap is pending.
            arma.Tempo.text = !invocada
                ? Idioma.T("hud.tecla", ("tecla", Teclas.Nome(Plugin.TeclaArma)))
                : Idioma.T(armaDoPoder.Elementos != null
                    && (EssenciaDoMago.SeFormando || EssenciaDoMago.TrocaPendente(player))
                    ? "hud.se_formando" : "hud.invocada");
        }

        /// <summary>
        /// Returns how far right the block must move. Between searches it returns the cached desvio
        /// unchanged.
        /// </summary>
        private static float Desvio(RectTransform chefe, Vector2 posicao, Bounds limites, float escala,
            float larguraDoBloco)
        {
            if (Time.unscaledTime < proximaBusca && posicao == buscadoEm
                && Mathf.Approximately(larguraDoBloco, buscadaLargura))
            {
                return desvio;
            }
            proximaBusca = Time.unscaledTime + IntervaloDaBusca;
            buscadoEm = posicao;
            buscadaLargura = larguraDoBloco;

            // The block's left edge and vertical band are worked out from the frame's bounds,
            // scaled like the frame.
            float esquerda = posicao.x + limites.min.x * escala;
            float baixo = posicao.y + limites.min.y * escala;
            float cima = posicao.y + limites.max.y * escala;
            // Graphics that end before the game box's left edge are ignored.
            float comecoDoChefe = chefe.anchoredPosition.x + limites.min.x * escala;
            Coletar(chefe, baixo, cima, comecoDoChefe);

            float inicio = esquerda;
            // Each pass pushes the start past any interval that would touch the block, with Espaco
            // on both sides. For example, start 100, width 208 and obstacle (250, 300) give a
            // start of 308. Passes repeat until none moves, up to 32.
            for (int volta = 0; volta < 32; volta++)
            {
                bool mexeu = false;
                foreach (Vector2 faixa in Ocupados)
                {
                    if (faixa.x < inicio + larguraDoBloco + Espaco && faixa.y + Espaco > inicio)
                    {
                        inicio = faixa.y + Espaco;
                        mexeu = true;
                    }
                }
                if (!mexeu)
                {
                    break;
                }
            }
            // Stores the shift in desvio so that cached calls return it.
            return desvio = inicio - esquerda;
        }

        /// <summary>
        /// Collects obstacles among the active siblings of the game box not named in DoJogo, then
        /// among the Jotunn layers. With no RectTransform parent the list stays empty.
        /// </summary>
        private static void Coletar(RectTransform chefe, float baixo, float cima, float comecoDoChefe)
        {
            Ocupados.Clear();
            RectTransform pai = chefe.parent as RectTransform;
            if (pai == null)
            {
                return;
            }
            Camera cameraDoHud = CameraDe(chefe.GetComponentInParent<Canvas>());
            foreach (Transform filho in pai)
            {
                if (filho.gameObject.activeInHierarchy && !DoJogo.Contains(filho.name))
                {
                    Medir(filho, pai, cameraDoHud, baixo, cima, comecoDoChefe);
                }
            }
            // Jotunn's custom GUI layers also count, except this mod's own "TalentosEvlalin"
            // objects.
            foreach (GameObject camada in new[] { GUIManager.CustomGUIFront, GUIManager.CustomGUIBack })
            {
                if (camada == null)
                {
                    continue;
                }
                foreach (Transform filho in camada.transform)
                {
                    if (filho.gameObject.activeInHierarchy && !filho.name.StartsWith("TalentosEvlalin"))
                    {
                        Medir(filho, pai, cameraDoHud, baixo, cima, comecoDoChefe);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one interval for each graphic under raiz that is visible and in the band. Graphics
        /// are skipped if disabled or culled, if their alpha is under 0.02, or if they cannot be
        /// measured. They are also skipped if smaller than 2 units, or larger than 40% of the
        /// parent on either axis, as with full-screen backgrounds.
        /// </summary>
        private static void Medir(Transform raiz, RectTransform pai, Camera cameraDoHud, float baixo, float cima,
            float comecoDoChefe)
        {
            raiz.GetComponentsInChildren(false, Graficos);
            Rect area = pai.rect;
            foreach (Graphic grafico in Graficos)
            {
                if (!grafico.enabled || grafico.canvasRenderer.cull)
                {
                    continue;
                }
                if (grafico.color.a < 0.02f || grafico.canvasRenderer.GetInheritedAlpha() < 0.02f)
                {
                    continue;
                }
                if (!Retangulo(grafico, pai, cameraDoHud, out Rect r))
                {
                    continue;
                }
                if (r.width < 2f || r.height < 2f || r.width > area.width * 0.4f || r.height > area.height * 0.4f)
                {
                    continue;
                }
                if (r.yMax <= baixo || r.yMin >= cima || r.xMax <= comecoDoChefe)
                {
                    continue;
                }
                Ocupados.Add(new Vector2(r.xMin, r.xMax));
            }
        }

        /// <summary>
        /// Measures a graphic in the parent's space, with the parent's lower-left corner as origin.
        /// TextMeshPro uses the bounds of the drawn glyphs rather than its box. Empty texts are
        /// rejected. Each corner goes to the screen through the graphic's own canvas camera and
        /// then back through the HUD camera, so graphics on other canvases line up. If any corner
        /// fails to convert, false is returned.
        /// </summary>
        private static bool Retangulo(Graphic grafico, RectTransform pai, Camera cameraDoHud, out Rect r)
        {
            r = default;
            RectTransform rect = grafico.rectTransform;
            if (grafico is TMP_Text texto)
            {
                if (string.IsNullOrWhiteSpace(texto.text))
                {
                    return false;
                }
                Bounds caixa = texto.textBounds;
                if (caixa.size.x <= 0f || caixa.size.y <= 0f)
                {
                    return false;
                }
                Cantos[0] = rect.TransformPoint(new Vector3(caixa.min.x, caixa.min.y, 0f));
                Cantos[1] = rect.TransformPoint(new Vector3(caixa.min.x, caixa.max.y, 0f));
                Cantos[2] = rect.TransformPoint(new Vector3(caixa.max.x, caixa.max.y, 0f));
                Cantos[3] = rect.TransformPoint(new Vector3(caixa.max.x, caixa.min.y, 0f));
            }
            else
            {
                if (grafico is Text legado && string.IsNullOrWhiteSpace(legado.text))
                {
                    return false;
                }
                rect.GetWorldCorners(Cantos);
            }

            Canvas canvas = grafico.canvas;
            if (canvas == null)
            {
                return false;
            }
            Camera cameraDoGrafico = CameraDe(canvas);
            Vector2 origem = pai.rect.min;
            float xMin = float.MaxValue;
            float xMax = float.MinValue;
            float yMin = float.MaxValue;
            float yMax = float.MinValue;
            for (int i = 0; i < 4; i++)
            {
                Vector2 tela = RectTransformUtility.WorldToScreenPoint(cameraDoGrafico, Cantos[i]);
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(pai, tela, cameraDoHud, out Vector2 local))
                {
                    return false;
                }
                local -= origem;
                xMin = Mathf.Min(xMin, local.x);
                xMax = Mathf.Max(xMax, local.x);
                yMin = Mathf.Min(yMin, local.y);
                yMax = Mathf.Max(yMax, local.y);
            }
            r = Rect.MinMaxRect(xMin, yMin, xMax, yMax);
            return true;
        }

        /// <summary>
        /// Overlay canvases take a null camera in the RectTransformUtility conversions. Other
        /// render modes use the root canvas's camera.
        /// </summary>
        private static Camera CameraDe(Canvas canvas)
        {
            Canvas raiz = canvas != null ? canvas.rootCanvas : null;
            if (raiz != null && raiz.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                return raiz.worldCamera;
            }
            return null;
        }

        /// <summary>
        /// Returns null if any of the game's guardian power fields is missing. The child paths are
        /// read from the original before cloning, so the same nodes can be found in the copy.
        /// </summary>
        private static Quadro Copiar(Hud hud, string nomeDoObjeto)
        {
            RectTransform raizDoJogo = hud.m_gpRoot;
            if (raizDoJogo == null || hud.m_gpIcon == null || hud.m_gpName == null || hud.m_gpCooldown == null)
            {
                return null;
            }
            string caminhoDoIcone = Caminho(raizDoJogo, hud.m_gpIcon.transform);
            string caminhoDoNome = Caminho(raizDoJogo, hud.m_gpName.transform);
            string caminhoDoTempo = Caminho(raizDoJogo, hud.m_gpCooldown.transform);

            GameObject copia = UnityEngine.Object.Instantiate(raizDoJogo.gameObject, raizDoJogo.parent);
            copia.name = nomeDoObjeto;
            var quadro = new Quadro { Raiz = (RectTransform)copia.transform };
            if (poder == null || poder.Raiz == null)
            {
                // Logs the cloned hierarchy only for the first copy of each rebuild, the power
                // frame.
                Plugin.Log.LogInfo("Quadros do mod no HUD, copiados de: " + Hierarquia(quadro.Raiz));
            }
            quadro.Icone = Achar(quadro.Raiz, caminhoDoIcone).GetComponent<Image>();
            quadro.Nome = Achar(quadro.Raiz, caminhoDoNome).GetComponent<TMP_Text>();
            quadro.Nome.fontSizeMax = quadro.Nome.fontSize;
            // Long names shrink to fit, down to 60% of the original size but not below 8: 18 gives
            // a minimum of 10.8.
            quadro.Nome.fontSizeMin = Mathf.Max(8f, quadro.Nome.fontSize * 0.6f);
            quadro.Nome.enableAutoSizing = true;
            quadro.Tempo = Achar(quadro.Raiz, caminhoDoTempo).GetComponent<TMP_Text>();

            // Removes every script except graphics, layout and masks, so game logic in the clone
            // doesn't drive it.
            foreach (MonoBehaviour componente in copia.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!(componente is Graphic) && !(componente is LayoutGroup) && !(componente is LayoutElement)
                    && !(componente is ContentSizeFitter) && !(componente is Mask) && !(componente is RectMask2D))
                {
                    UnityEngine.Object.Destroy(componente);
                }
            }
            foreach (TMP_Text texto in copia.GetComponentsInChildren<TMP_Text>(true))
            {
                if (texto != quadro.Nome && texto != quadro.Tempo)
                {
                    texto.enabled = false;
                }
            }
            LayoutElement layout = copia.GetComponent<LayoutElement>();
            if (layout == null)
            {
                layout = copia.AddComponent<LayoutElement>();
            }
            // Tells any layout group in the parent to leave this frame out, so that the
            // anchoredPosition set here takes effect.
            layout.ignoreLayout = true;
            return quadro;
        }

        /// <summary>
        /// Builds a slash-separated path from below raizDoCaminho down to alvo. The result is empty
        /// when alvo is the root itself.
        /// </summary>
        private static string Caminho(Transform raizDoCaminho, Transform alvo)
        {
            string caminho = "";
            for (Transform atual = alvo; atual != null && atual != raizDoCaminho; atual = atual.parent)
            {
                caminho = caminho.Length == 0 ? atual.name : atual.name + "/" + caminho;
            }
            return caminho;
        }

        /// <summary>
        /// An empty path means the node is the root itself.
        /// </summary>
        private static Transform Achar(Transform raizDoCaminho, string caminho)
        {
            if (caminho.Length != 0)
            {
                return raizDoCaminho.Find(caminho);
            }
            return raizDoCaminho;
        }

        /// <summary>
        /// Recursively writes names, component types and nested children in braces, for the log.
        /// </summary>
        private static string Hierarquia(Transform t)
        {
            var texto = new StringBuilder(t.name);
            texto.Append(" [");
            foreach (Component componente in t.GetComponents<Component>())
            {
                texto.Append(componente.GetType().Name).Append(' ');
            }
            texto.Append(']');
            foreach (Transform filho in t)
            {
                texto.Append(" { ").Append(Hierarquia(filho)).Append(" }");
            }
            return texto.ToString();
        }

        private sealed class Quadro
        {
            internal RectTransform Raiz;
            internal Image Icone;
            internal TMP_Text Nome;
            internal TMP_Text Tempo;

            /// <summary>
            /// Calls SetActive only when the state actually changes.
            /// </summary>
            internal void Mostrar(bool mostrar)
            {
                if (Raiz.gameObject.activeSelf != mostrar)
                {
                    Raiz.gameObject.SetActive(mostrar);
                }
            }
        }
    }
}
