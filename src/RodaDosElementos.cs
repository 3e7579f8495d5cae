/*
 * Runs a radial wheel that picks the element of the Iluminado mage's weapon, driven each frame by
 * Atualizar with the local player. A key press either opens the wheel at once or, when the wheel
 * and weapon share a shortcut, first sits in a holding state where a short tap swaps the weapon
 * instead. While open, mouse angle or scroll sets the aimed sector, everything is redrawn each
 * frame, and a left click or key release makes the choice. Closing records the frame and any held
 * mouse button so SeguraOJogo, read by a Harmony postfix on Hud.InRadial, keeps that click from
 * reaching the game. Teclas matches shortcuts, letting a registered shortcut with the same key and
 * more held modifiers win.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    /// <summary>
    /// A roda que escolhe o elemento da arma do mago Iluminado. Segure a tecla e ela abre;
    /// mire com o mouse (ou a rodinha) e solte a tecla ou clique para escolher.
    /// Esc ou o clique-direito fecham sem escolher.
    /// </summary>
    internal static class RodaDosElementos
    {
        /// <summary>
        /// Side of the square wheel rect; the 210 used as the wheel center in Construir and Fatia
        /// is half of this value.
        /// </summary>
        private const float Tamanho = 420f;
        /// <summary>
        /// Radii are in wheel units and are multiplied by Textura / Tamanho (512 / 420, about 1.22)
        /// before being drawn into the sprite texture.
        /// </summary>
        private const float RaioInterno = 86f; // de onde a fatia começa.
        private const float RaioExterno = 200f; // até onde ela vai.
        /// <summary>
        /// The ring is drawn from RaioExterno + 2 to RaioExterno + Aro, so it spans 202 to 207
        /// wheel units.
        /// </summary>
        private const float Aro = 7f;
        private const float Vao = 4f; // a folga entre uma fatia e outra.
        private const float RaioDosIcones = 143f;
        private const float Miolo = 172f; // o disco do centro.
        /// <summary>
        /// Mouse positions are in screen pixels, so LerMouse multiplies this by the canvas scale
        /// factor; at scale 1.5 the dead zone is 60 pixels.
        /// </summary>
        private const float ZonaMorta = 40f; // no centro não aponta nada.
        private const int Textura = 512;
        /// <summary>
        /// Seconds of unscaled time for the fade and scale-in, so a paused or slowed game still
        /// animates.
        /// </summary>
        private const float TempoDeAbrir = 0.12f;

        /// <summary>
        /// All UI references below are null until Construir runs; raiz being non-null means the
        /// whole set exists.
        /// </summary>
        private static GameObject raiz;
        private static RectTransform roda;
        private static CanvasGroup grupo;
        private static Setor[] setores;
        private static RectTransform seta;
        private static Text centroNome, centroLinha1, centroLinha2, centroLinha3, dica;

        /// <summary>
        /// True from the key press until Fechar, including while the wheel is open.
        /// </summary>
        private static bool segurando;
        /// <summary>
        /// Angle in degrees, clockwise from the top, kept from the last aim and used to rotate the
        /// arrow.
        /// </summary>
        private static float apertouEm, abriuEm, angulo;
        /// <summary>O último setor que o mouse teve (-1 = nenhum).</summary>
        private static int apontado = -1;
        /// <summary>
        /// Last mouse position that was accepted; smaller movements from it are ignored.
        /// </summary>
        private static Vector2 mouseAnterior;

        /// <summary>
        /// Earliest unscaled time at which the next scroll step may move the aim.
        /// </summary>
        private static float proximoPassoDaRodinha;
        /// <summary>
        /// Depois de fechar com um botão do mouse apertado, o jogo segue preso até esse botão soltar:
        /// senão o ataque do jogador dispararia com o mesmo clique que foi da roda.
        /// </summary>
        private static bool esperandoSoltarOMouse;
        /// <summary>O frame do último Fechar: nesse frame o jogo ainda fica preso (SeguraOJogo).</summary>
        private static int fechouNoQuadro = -1;
        /// <summary>
        /// Last player seen by Atualizar; a different one resets all transient state.
        /// </summary>
        private static Player jogador;
        /// <summary>Desligada por um erro (Desligar): não abre mais.</summary>
        private static bool desligada;

        internal static bool Aberta => raiz != null && raiz.activeSelf;

        /// <summary>Se o clique do mouse ainda é da roda e não do jogo.</summary>
        internal static bool SeguraOJogo
        {
            get
            {
                // While the wheel is open, and for the rest of the frame in which it closed, game
                // clicks are always held back.
                if (Aberta || Time.frameCount == fechouNoQuadro) return true;
                // This getter has a side effect: once every mouse and attack button is released it
                // clears the flag, and it never sets it back to true here.
                if (esperandoSoltarOMouse) esperandoSoltarOMouse = AlgumBotaoDoMouse();
                return esperandoSoltarOMouse;
            }
        }

        /// <summary>
        /// Checks both the raw mouse buttons and the game's bound attack and block buttons, since
        /// those can be remapped.
        /// </summary>
        private static bool AlgumBotaoDoMouse() =>
            Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2) ||
            ZInput.GetButton("Attack") || ZInput.GetButton("SecondaryAttack") || ZInput.GetButton("Block");

        /// <summary>
        /// Conditions that do not depend on the moment: no key bound, another power, no essence to
        /// fire, or no Iluminado weapon all keep the wheel from ever opening.
        /// </summary>
        private static bool Disponivel(Player player) =>
            !desligada
            && Plugin.TeclaRoda.Value.MainKey != KeyCode.None
            && Poderes.Escolhido(player) == Poder.Iluminado
            && EssenciaDoMago.PodeDisparar(player)
            && ArmasEspectrais.DoPoder(Poder.Iluminado) != null;

        /// <summary>
        /// After this Atualizar returns false at once and the wheel is hidden for good; the error
        /// is only logged.
        /// </summary>
        internal static void Desligar(Exception erro)
        {
            desligada = true;
            segurando = false;
            apontado = -1;
            if (raiz != null) raiz.SetActive(false);
            Plugin.Log.LogError($"Roda dos elementos desligada por um erro (o U continua chamando a arma): {erro}");
        }

        /// <summary>
        /// Adds the per-moment checks to Disponivel; while holding or open, a failure here ends
        /// holding or closes the wheel.
        /// </summary>
        private static bool PodeUsar(Player player) =>
            Disponivel(player)
            && player.TakeInput()
            && !player.InPlaceMode()
            && !player.IsSleeping()
            && !Janela.Aberta
            && GUIManager.CustomGUIFront != null
            && Hud.instance != null
            && (Hud.instance.m_radialMenu == null || !Hud.instance.m_radialMenu.gameObject.activeSelf);

        /// <summary>A roda e a arma usam o mesmo atalho.</summary>
        private static bool NaTeclaDaArma
        {
            get
            {
                // Both shortcuts must have the same main key and the same modifier list for them
                // to count as shared.
                KeyboardShortcut daRoda = Plugin.TeclaRoda.Value;
                KeyboardShortcut daArma = Plugin.TeclaArma.Value;
                return daRoda.MainKey == daArma.MainKey && daRoda.Modifiers.SequenceEqual(daArma.Modifiers);
            }
        }

        /// <summary>Chamada a cada frame com o jogador local. Devolve true se a tecla é da roda (segurando ou aberta).</summary>
        internal static bool Atualizar(Player player)
        {
            // A new or null player reference hides the wheel and clears holding, aim and click
            // blocking so nothing carries over.
            if (player != jogador)
            {
                jogador = player;
                segurando = false;
                apontado = -1;
                esperandoSoltarOMouse = false;
                if (raiz != null) raiz.SetActive(false);
            }
            if (desligada) return false;

            // Builds the UI ahead of time only while idle and out of combat; if that never
            // happens, Abrir builds it on demand.
            if (raiz == null && !segurando && !Poderes.EmCombate && GUIManager.CustomGUIFront != null && Disponivel(player))
                Construir();

            // Captured before updating so the frame that closes or chooses still returns true and
            // the caller treats that key as the wheel's.
            bool antes = segurando || Aberta;
            if (Aberta) AtualizarAberta(player);
            else if (segurando) AtualizarSegurando(player);
            else if (PodeUsar(player) && Teclas.Apertou(Plugin.TeclaRoda))
            {
                // With different keys for wheel and weapon, Abrir runs right away and segurando
                // stays true alongside Aberta.
                segurando = true;
                apertouEm = Time.unscaledTime;
                // Com as MESMAS teclas pra roda e pra arma, a roda só abre depois de segurada;
                // um toque rápido troca a arma.
                if (!NaTeclaDaArma) Abrir();
            }

            return antes || segurando || Aberta;
        }

        /// <summary>
        /// Only reached with the shared key, while waiting for the hold time to pass.
        /// </summary>
        private static void AtualizarSegurando(Player player)
        {
            if (!PodeUsar(player))
            {
                segurando = false;
                return;
            }
            // Only the main key is watched for release; letting go of a modifier does not count.
            if (!Input.GetKey(Plugin.TeclaRoda.Value.MainKey))
            {
                // Soltou antes de abrir: se a tecla é a mesma da arma, vale como troca de arma.
                segurando = false;
                // A release before the hold time is a tap, so with the shared key it alternates
                // the weapon.
                if (NaTeclaDaArma) ArmasEspectrais.Alternar(player);
                return;
            }
            // Example: pressed at 10.0 s with TempoDaRoda 0.3, the wheel opens on the first frame
            // at or after 10.3 s.
            if (Time.unscaledTime - apertouEm >= Plugin.TempoDaRoda.Value) Abrir();
        }

        private static void AtualizarAberta(Player player)
        {
            // Losing PodeUsar, Esc or a right click closes without choosing.
            if (!PodeUsar(player) || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(1))
            {
                Fechar();
                return;
            }
            // Mouse is read before scroll, so a scroll step in the same frame overrides the mouse
            // aim.
            LerMouse();
            LerRodinha(player);

            // A left click or release of the main key chooses whatever is aimed, which may be
            // nothing.
            if (Input.GetMouseButtonDown(0) || !Input.GetKey(Plugin.TeclaRoda.Value.MainKey))
            {
                Escolher(player);
                return;
            }

            Desenhar(player);
        }

        /// <summary>
        /// Opening always starts with nothing aimed and every icon at normal scale.
        /// </summary>
        private static void Abrir()
        {
            if (raiz == null) Construir();
            raiz.SetActive(value: true);
            // Na frente do jogo, do fichário e do que mais houver.
            raiz.transform.SetAsLastSibling();
            abriuEm = Time.unscaledTime;
            apontado = -1;
            // Taking the current position as the baseline means the aim stays at the center until
            // the mouse moves at least 2 pixels, even if the cursor is already off center.
            mouseAnterior = Input.mousePosition;
            proximoPassoDaRodinha = 0f;
            dica.text = Idioma.T("roda.dica", ("tecla", Teclas.Nome(Plugin.TeclaRoda)));
            foreach (Setor s in setores) s.Escala = 1f;
            // Draws once right away so the first visible frame is not stale.
            Desenhar(Player.m_localPlayer);
        }

        private static void Fechar()
        {
            segurando = false;
            apontado = -1;
            // Lets SeguraOJogo keep blocking for the rest of this frame even though the wheel is
            // already hidden.
            fechouNoQuadro = Time.frameCount;
            // If a button is still down, game clicks stay blocked until SeguraOJogo sees all of
            // them released.
            esperandoSoltarOMouse = AlgumBotaoDoMouse();
            if (raiz != null) raiz.SetActive(value: false);
        }

        private static void Escolher(Player player)
        {
            // Copied first because Fechar resets apontado to -1.
            int onde = apontado;
            Fechar();
            if (onde < 0) return; // No centro não escolhe nada.

            // Locked elements are passed on too; UsarPelaRoda decides the outcome and any
            // non-empty text it returns is shown at screen center.
            string resultado = EssenciaDoMago.UsarPelaRoda(player, setores[onde].Elemento);
            if (!string.IsNullOrEmpty(resultado)) player.Message(MessageHud.MessageType.Center, resultado);
        }

        /// <summary>O setor para onde o mouse aponta, medido do centro da tela.</summary>
        private static void LerMouse()
        {
            Vector2 agora = Input.mousePosition;
            // A squared distance under 4 means less than 2 pixels of movement.
            if ((agora - mouseAnterior).sqrMagnitude < 4f) return; // Tremeliques não trocam a escolha.
            mouseAnterior = agora;

            // Measured from the screen center, where the wheel's centered anchors place it.
            Vector2 doCentro = agora - new Vector2(Screen.width / 2f, Screen.height / 2f);
            // Inside the scaled dead zone nothing is aimed.
            if (doCentro.magnitude < ZonaMorta * EscalaDaTela()) { apontado = -1; return; }

            // Atan2 with x first gives degrees clockwise from up: right is 90, down 180, left -90
            // which becomes 270.
            angulo = Mathf.Atan2(doCentro.x, doCentro.y) * Mathf.Rad2Deg;
            if (angulo < 0f) angulo += 360f;

            // Rounding centers each sector on a multiple of the step. With five sectors the step
            // is 72: angle 100 gives 1.39, sector 1; angle 350 gives 4.86, rounded to 5, wrapped
            // to sector 0.
            apontado = Mathf.RoundToInt(angulo / (360f / setores.Length)) % setores.Length;
        }

        /// <summary>A rodinha anda de setor em setor, pulando os que o jogador ainda não tem.</summary>
        private static void LerRodinha(Player player)
        {
            float giro = Input.mouseScrollDelta.y;
            // Steps are throttled to one per 0.08 s, so fast scrolling moves at most about 12
            // sectors a second.
            if (Mathf.Approximately(giro, 0f) || Time.unscaledTime < proximoPassoDaRodinha) return;
            proximoPassoDaRodinha = Time.unscaledTime + 0.08f;

            int total = setores.Length;
            // Scrolling down moves forward through the sectors, scrolling up moves back.
            int passo = giro < 0f ? 1 : -1;
            // Starts from the aimed sector, or from the element currently in use when nothing is
            // aimed.
            int onde = apontado >= 0 ? apontado : Array.FindIndex(setores, s => s.Elemento == EssenciaDoMago.Escolhido(player));
            // Skips elements the player does not own, trying at most one full turn.
            for (int i = 0; i < total; i++)
            {
                onde = (onde + passo + total) % total;
                if (EssenciaDoMago.Possui(player, setores[onde].Elemento)) break;
            }
            apontado = onde;
            // Points the arrow at the sector's center; the mouse only takes over again after it
            // moves at least 2 pixels.
            angulo = onde * 360f / total;
        }

        private static float EscalaDaTela()
        {
            Canvas canvas = raiz != null ? raiz.GetComponentInParent<Canvas>() : null;
            return canvas != null ? canvas.rootCanvas.scaleFactor : 1f;
        }

        private static void Desenhar(Player player)
        {
            if (player == null) return;

            // Opening progress from 0 to 1; 0.06 s after opening it is 0.5, which is also the
            // alpha.
            float abertura = Mathf.Clamp01((Time.unscaledTime - abriuEm) / TempoDeAbrir);
            grupo.alpha = abertura;
            // Scale grows from 0.9 to 1, eased by Kit.Suave.
            float escala = Mathf.Lerp(0.9f, 1f, Kit.Suave(abertura));
            roda.localScale = new Vector3(escala, escala, 1f);

            ElementoDaEssencia atual = EssenciaDoMago.Escolhido(player);
            for (int i = 0; i < setores.Length; i++)
            {
                Setor setor = setores[i];
                bool livre = EssenciaDoMago.Possui(player, setor.Elemento);
                bool mirado = apontado == i;
                bool emUso = setor.Elemento == atual;
                Color cor = setor.Ramo.Cor;
                Color fundo = livre ? FundoLivre : FundoFechado;

                // Only the aimed slice is tinted toward its branch color, 30% when owned and 10%
                // when locked.
                setor.Corpo.color = mirado ? Tingir(fundo, cor, livre ? 0.3f : 0.1f) : fundo;
                // Outline priority: in-use gold first, then the aimed branch color, then the plain
                // border.
                setor.Contorno.color = emUso ? Ouro : mirado ? cor : Borda;
                // The ring shows the branch color on an aimed owned slice, else 75% gold for the
                // one in use, else nothing.
                setor.Aro.color = mirado && livre ? cor : emUso ? Desenho.ComAlfa(Ouro, 0.75f) : Color.clear;
                setor.Icone.color = livre ? cor : IconeApagado;
                setor.Cadeado.enabled = !livre;
                setor.Nome.text = setor.Elemento.Nome;
                setor.Nome.color = livre ? (mirado ? Realce : Claro) : Apagado;
                setor.Sub.text = !livre ? Idioma.T("roda.bloqueado")
                    : emUso ? Idioma.T("roda.em_uso")
                    : Idioma.T("roda.nivel", ("nivel", EssenciaDoMago.NivelDoElemento(player, setor.Elemento)));
                setor.Sub.color = !livre ? Apagado : emUso ? Ouro : Rotulo;
                // Moves at 2.5 per second, so growing from 1 to 1.17 takes about 0.07 s and
                // shrinking back the same.
                setor.Escala = Mathf.MoveTowards(setor.Escala, mirado ? 1.17f : 1f, Time.unscaledDeltaTime * 2.5f);
                setor.Icone.rectTransform.localScale = new Vector3(setor.Escala, setor.Escala, 1f);
            }

            // The arrow is hidden when nothing is aimed, though angulo keeps its last value.
            seta.gameObject.SetActive(apontado >= 0);
            seta.localEulerAngles = new Vector3(0f, 0f, -angulo);
            DesenharCentro(player, atual);
        }

        /// <summary>
        /// Blends the background toward the color and raises alpha to at least 0.9, so FundoLivre's
        /// 0.88 becomes 0.9.
        /// </summary>
        private static Color Tingir(Color fundo, Color cor, float quanto)
        {
            Color tinta = Color.Lerp(fundo, cor, quanto);
            tinta.a = Mathf.Max(fundo.a, 0.9f);
            return tinta;
        }

        /// <summary>
        /// Three layouts: nothing aimed shows the current element and usage hints; a locked element
        /// shows how to unlock it; an owned one shows level, eitr and damage.
        /// </summary>
        private static void DesenharCentro(Player player, ElementoDaEssencia atual)
        {
            if (apontado < 0)
            {
                Centro(Idioma.T("arma.essencia.nome"), Claro,
                    Idioma.T("roda.centro.em_uso", ("elemento", atual.Nome)), Idioma.T("roda.centro.mire"),
                    Idioma.T("roda.centro.cancela"), Rotulo);
                return;
            }

            Setor setor = setores[apontado];
            if (!EssenciaDoMago.Possui(player, setor.Elemento))
            {
                Centro(setor.Elemento.Nome, Apagado, Idioma.T("roda.bloqueado"), Idioma.T("roda.centro.nivel1_do_ramo"),
                    Idioma.T("roda.centro.na_arvore", ("custo", Essencia.Formatar(Ramos.Custo(0, 1)))), Apagado);
                return;
            }

            HitData.DamageTypes dano = ArmasEspectrais.DanoDoElemento(ArmasEspectrais.DoPoder(Poder.Iluminado), player, setor.Elemento);
            int nivel = EssenciaDoMago.NivelDoElemento(player, setor.Elemento);
            string linha1 = Idioma.T("roda.centro.nivel_eter",
                ("nivel", nivel), ("eter", Idioma.Num(EssenciaDoMago.EitrDoNivel(nivel), "0")));
            Centro(setor.Elemento.Nome, setor.Ramo.Cor, linha1,
                Ramos.ParteDoDano(dano.m_blunt, "esmagador"),
                "+ " + Ramos.ParteDoDano(ParteDoElemento(dano, setor.Elemento.Id), setor.Elemento.Id),
                setor.Ramo.Cor);
        }

        /// <summary>O nome e as três linhas do disco do centro.</summary>
        private static void Centro(string nome, Color corDoNome, string linha1,
                                   string linha2, string linha3, Color corDaLinha3)
        {
            centroNome.text = nome;
            centroNome.color = corDoNome;
            centroLinha1.text = linha1;
            centroLinha2.text = linha2;
            centroLinha3.text = linha3;
            centroLinha3.color = corDaLinha3;
        }

        /// <summary>
        /// Any id other than the four listed falls through to spirit damage.
        /// </summary>
        private static float ParteDoElemento(HitData.DamageTypes dano, string id)
        {
            switch (id)
            {
                case "fogo": return dano.m_fire;
                case "gelo": return dano.m_frost;
                case "relampago": return dano.m_lightning;
                case "veneno": return dano.m_poison;
                default: return dano.m_spirit;
            }
        }

        private static void Construir()
        {
            // Created inactive and stretched to fill its parent under CustomGUIFront.
            raiz = new GameObject("TalentosEvlalin_Roda", typeof(RectTransform));
            raiz.SetActive(false);
            RectTransform tela = (RectTransform)raiz.transform;
            tela.SetParent(GUIManager.CustomGUIFront.transform, false);
            tela.anchorMin = Vector2.zero;
            tela.anchorMax = Vector2.one;
            tela.offsetMin = Vector2.zero;
            tela.offsetMax = Vector2.zero;

            grupo = raiz.AddComponent<CanvasGroup>();
            // The wheel takes no UI events; all input is read through Input in the update methods.
            grupo.blocksRaycasts = false;
            grupo.interactable = false;

            roda = Kit.Centro("Roda", tela, 0f, 0f, Tamanho, Tamanho);
            roda.anchorMin = new Vector2(0.5f, 0.5f);
            roda.anchorMax = new Vector2(0.5f, 0.5f);
            roda.anchoredPosition = Vector2.zero;

            // As fatias são desenhadas na textura, que tem mais pixels que a roda.
            float escala = Textura / Tamanho;
            // The sector count is fixed here from EssenciaDoMago.Elementos at build time.
            int total = EssenciaDoMago.Elementos.Count;
            float passo = 360f / total;
            // One sprite per part is drawn for a single slice; Fatia rotates copies of it into
            // every sector. The last argument is 0 for the filled body and 1.6 wheel units,
            // scaled, for the outline.
            Sprite corpo = Desenho.Fatia(Textura, RaioInterno * escala, RaioExterno * escala, passo, Vao * escala, 0f);
            Sprite contorno = Desenho.Fatia(Textura, RaioInterno * escala, RaioExterno * escala, passo, Vao * escala, 1.6f * escala);
            Sprite aro = Desenho.Fatia(Textura, (RaioExterno + 2f) * escala, (RaioExterno + Aro) * escala, passo, Vao * escala, 0f);

            setores = new Setor[total];
            for (int k = 0; k < total; k++)
            {
                ElementoDaEssencia elemento = EssenciaDoMago.Elementos[k];
                Ramo ramo = Ramos.PorId(elemento.Id);
                // Sector k sits at k times the step; for k = 0 the icon center is x = 210, y = 210
                // - 143 = 67.
                float graus = k * passo;
                float radianos = graus * Mathf.Deg2Rad;
                float x = 210f + RaioDosIcones * Mathf.Sin(radianos);
                float y = 210f - RaioDosIcones * Mathf.Cos(radianos);

                Setor setor = new Setor
                {
                    Elemento = elemento,
                    Ramo = ramo,
                    Corpo = Fatia(corpo, graus),
                    Contorno = Fatia(contorno, graus),
                    Aro = Fatia(aro, graus)
                };
                // The icon comes from the first node of the element's branch.
                setor.Icone = Kit.Pintar(Kit.Centro("Icone", roda, x, y - 18f, 36f, 36f),
                    IconesVetor.Pegar(ramo.Nos[0].Icone, 1.8f), Color.white, false, false);
                setor.Cadeado = Kit.Pintar(Kit.Centro("Cadeado", roda, x + 17f, y - 34f, 17f, 17f),
                    IconesVetor.Pegar("cadeado", 2.2f), Apagado, false, false);
                setor.Nome = Kit.Encolher(Kit.Texto(roda, elemento.Nome, x - 60f, y + 1f, 120f, 20f, 16, Claro, true, TextAnchor.MiddleCenter), 11);
                setor.Sub = Kit.Encolher(Kit.Texto(roda, "", x - 60f, y + 20f, 120f, 16f, 12, Rotulo, false, TextAnchor.MiddleCenter), 9);
                Kit.Sombra(setor.Nome, 0.6f);
                setores[k] = setor;
            }

            Kit.Disco(roda, new Color(0.047058824f, 0.03529412f, 0.023529412f, 0.94f), 210f, 210f, Miolo, "Miolo");
            Kit.Pintar(Kit.Centro("AroDoMiolo", roda, 210f, 210f, Miolo, Miolo), Desenho.Anel(0.012f), Desenho.Cor("#5b4630"), false, false);

            // 135 is 210 minus half of the 150-wide text boxes, so the center lines are centered
            // on the wheel.
            float esquerda = 135f;
            centroNome = Kit.Encolher(Kit.Texto(roda, "", esquerda, 162f, 150f, 28f, 23, Claro, true, TextAnchor.MiddleCenter), 14);
            centroLinha1 = Kit.Encolher(Kit.Texto(roda, "", esquerda, 195f, 150f, 18f, 13, Linha, false, TextAnchor.MiddleCenter), 9);
            centroLinha2 = Kit.Encolher(Kit.Texto(roda, "", esquerda, 214f, 150f, 18f, 13, Claro, false, TextAnchor.MiddleCenter), 9);
            centroLinha3 = Kit.Encolher(Kit.Texto(roda, "", esquerda, 233f, 150f, 18f, 13, Rotulo, false, TextAnchor.MiddleCenter), 9);

            // A zero-size pivot at the wheel center; Desenhar rotates it, carrying the tip placed
            // 96 units away.
            seta = Kit.Centro("Seta", roda, 210f, 210f, 0f, 0f);
            Kit.Pintar(Kit.Centro("Ponta", seta, 0f, -96f, 18f, 14f), Desenho.Triangulo, Ouro, false, false);

            // Starting at -240 with width 900, the hint is centered at x = 210 like the wheel.
            dica = Kit.Texto(roda, "", -240f, 432f, 900f, 22f, 15, Linha, false, TextAnchor.MiddleCenter);
            Kit.Sombra(dica, 0.85f);
        }

        /// <summary>
        /// Each slice is a full-size image rotated by -graus around the wheel center, matching the
        /// clockwise angles used by LerMouse.
        /// </summary>
        private static Image Fatia(Sprite sprite, float graus)
        {
            RectTransform fatia = Kit.Centro("Fatia", roda, 210f, 210f, Tamanho, Tamanho);
            fatia.localEulerAngles = new Vector3(0f, 0f, -graus);
            return Kit.Pintar(fatia, sprite, Color.white, false, false);
        }

        /// <summary>
        /// FundoLivre backs owned elements and FundoFechado locked ones; Tingir raises their alpha
        /// when aimed.
        /// </summary>
        private static readonly Color FundoLivre = new Color(0.09411765f, 0.07058824f, 0.047058824f, 0.88f);
        private static readonly Color FundoFechado = new Color(0.05490196f, 0.043137256f, 0.03137255f, 0.82f);
        private static readonly Color Borda = Desenho.Cor("#4a3826");
        private static readonly Color Ouro = Desenho.Cor("#ffe39a");
        private static readonly Color Claro = Desenho.Cor("#e9d5ac");
        private static readonly Color Realce = Desenho.Cor("#fff4dc");
        private static readonly Color Rotulo = Desenho.Cor("#a58f6a");
        private static readonly Color Apagado = Desenho.Cor("#8d7e69");
        private static readonly Color IconeApagado = Desenho.Cor("#5e5245");
        private static readonly Color Linha = Desenho.Cor("#c9b48d");

        /// <summary>Uma fatia da roda: o elemento, o ramo dele e as peças que a desenham.</summary>
        private sealed class Setor
        {
            internal ElementoDaEssencia Elemento;
            internal Ramo Ramo;
            internal Image Corpo;
            internal Image Contorno;
            internal Image Aro;
            internal Image Icone;
            internal Image Cadeado;
            internal Text Nome;
            internal Text Sub;
            /// <summary>
            /// Animated icon scale for this sector, kept between frames so MoveTowards can ease it.
            /// </summary>
            internal float Escala = 1f;
        }
    }

    /// <summary>
    /// Enquanto a roda segura o jogo, o Hud se diz num menu radial: assim o clique que foi da
    /// roda não vira ataque nem bloqueio.
    /// </summary>
    [HarmonyPatch(typeof(Hud), "InRadial")]
    internal static class RodaComoMenuRadial
    {
        /// <summary>
        /// Only turns false into true; a true result from the game is never changed.
        /// </summary>
        private static void Postfix(ref bool __result)
        {
            if (!__result && RodaDosElementos.SeguraOJogo) __result = true;
        }
    }

    /// <summary>
    /// Atalhos de teclado com uma ressalva: se outro atalho registrado com a mesma tecla e mais
    /// modificadores está sendo segurado, vale o outro. Sem isso, Shift+C contaria também como C.
    /// </summary>
    internal static class Teclas
    {
        /// <summary>Registra os atalhos que podem disputar a mesma tecla.</summary>
        internal static void Registrar(params ConfigEntry<KeyboardShortcut>[] atalhos) => Todas.AddRange(atalhos);

        /// <summary>Liga ao atalho uma condição pra ele valer.</summary>
        internal static void SoQuando(ConfigEntry<KeyboardShortcut> atalho, Func<bool> condicao) =>
            Condicoes[atalho] = condicao;

        /// <summary>A tecla do atalho foi apertada neste frame, com os modificadores dele segurados.</summary>
        internal static bool Apertou(ConfigEntry<KeyboardShortcut> atalho)
        {
            // The key must go down this frame, every modifier must be held on either side, and any
            // condition set with SoQuando must pass.
            KeyboardShortcut tecla = atalho.Value;
            if (tecla.MainKey == KeyCode.None || !Input.GetKeyDown(tecla.MainKey) || !Segurando(tecla) || !Vale(atalho))
                return false;

            // Example with C and Shift+C registered: pressing C with Shift held makes C yield,
            // since Shift+C has more modifiers, is held and is valid; Shift+C itself fires. Extra
            // held keys that no registered shortcut uses do not block.
            int modificadores = tecla.Modifiers.Count();
            foreach (ConfigEntry<KeyboardShortcut> outro in Todas)
            {
                KeyboardShortcut b = outro.Value;
                if (outro == atalho || b.MainKey != tecla.MainKey) continue;
                if (b.Modifiers.Count() > modificadores && Segurando(b) && Vale(outro))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Shortcuts without a condition always count.
        /// </summary>
        private static bool Vale(ConfigEntry<KeyboardShortcut> atalho) =>
            !Condicoes.TryGetValue(atalho, out Func<bool> condicao) || condicao();

        /// <summary>Alguma das teclas modificadoras do atalho é o Shift.</summary>
        internal static bool UsaShift(ConfigEntry<KeyboardShortcut> atalho) =>
            atalho.Value.Modifiers.Any(tecla => tecla == KeyCode.LeftShift || tecla == KeyCode.RightShift);

        /// <summary>Todos os modificadores do atalho estão segurados (o esquerdo ou o direito).</summary>
        private static bool Segurando(KeyboardShortcut tecla)
        {
            foreach (KeyCode modificador in tecla.Modifiers)
            {
                if (!Input.GetKey(modificador) && !Input.GetKey(Par(modificador))) return false;
            }
            return true;
        }

        /// <summary>
        /// Keys without a left or right partner map to themselves, so they are simply checked
        /// twice.
        /// </summary>
        private static KeyCode Par(KeyCode tecla) => tecla switch
        {
            KeyCode.LeftShift => KeyCode.RightShift,
            KeyCode.RightShift => KeyCode.LeftShift,
            KeyCode.LeftControl => KeyCode.RightControl,
            KeyCode.RightControl => KeyCode.LeftControl,
            KeyCode.LeftAlt => KeyCode.RightAlt,
            KeyCode.RightAlt => KeyCode.LeftAlt,
            _ => tecla
        };

        /// <summary>O nome do atalho pra mostrar ao jogador (Shift+C, e não C sozinho).</summary>
        internal static string Nome(ConfigEntry<KeyboardShortcut> atalho)
        {
            KeyboardShortcut tecla = atalho.Value;
            if (tecla.MainKey == KeyCode.None) return Idioma.T("teclas.sem_tecla");

            // Modifiers come first and the main key last, so LeftShift with C shows as "Shift+C".
            IEnumerable<string> tudo = tecla.Modifiers.Select(NomeDaTecla).Concat(new[] { NomeDaTecla(tecla.MainKey) });
            return string.Join("+", tudo);
        }

        private static string NomeDaTecla(KeyCode tecla) => tecla switch
        {
            KeyCode.LeftShift or KeyCode.RightShift => "Shift",
            KeyCode.LeftControl or KeyCode.RightControl => "Ctrl",
            KeyCode.LeftAlt or KeyCode.RightAlt => "Alt",
            _ => tecla.ToString() switch
            {
                // "Alpha1" é o dígito 1 da fileira de cima do teclado.
                var s when s.StartsWith("Alpha") && s.Length == 6 => s.Substring(5),
                var s => s,
            }
        };

        /// <summary>
        /// Only shortcuts listed here are considered as competitors in Apertou.
        /// </summary>
        private static readonly List<ConfigEntry<KeyboardShortcut>> Todas = new List<ConfigEntry<KeyboardShortcut>>();
        /// <summary>
        /// Keyed by the config entry; a second SoQuando on the same entry replaces its condition.
        /// </summary>
        private static readonly Dictionary<ConfigEntry<KeyboardShortcut>, Func<bool>> Condicoes = new Dictionary<ConfigEntry<KeyboardShortcut>, Func<bool>>();
    }
}
