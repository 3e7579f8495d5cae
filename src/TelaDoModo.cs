using UnityEngine;
using UnityEngine.UI;

namespace Talentos;

internal static class TelaDoModo
{
    private static Image borda;          // borda vermelha
    private static Image claraoCheio;    // os efeitos de clarão: uma tela usada para cada vez
    private static Image claraoBorda;
    private static AudioSource audio;
    private static AudioClip batida;
    private static float anterior = float.MaxValue;   // segundo da animação no quadro anterior
    private static float faseDoCoracao;   // fase do pulso do coração, em batidas
    private static int ultimaBatida;      // número da última batida: uma por inteiro de faseDoCoracao
    private static Poder poderAnterior;
    private static long inicioAnterior;
    internal static float Coracao;

    // O clarão: cada evento traz a sua cor, acende forte e some ao longo da sua duração.
    // Acontece na tela cheia ou só na borda
    private static float claraoTempo = -1f;   // segundos desde que o clarão começou; negativo: nada
    private static float claraoDuracao;
    private static float claraoForca;
    private static bool claraoNaBorda;
    private static Color claraoCor;

    internal static void Atualizar(Player player, EstadoDoModo s)
    {
        // Nothing is drawn until the HUD and its native damage screen exist.
        if (Hud.instance == null || Hud.instance.m_damageScreen == null) return;
        // The images are rebuilt whenever the border is gone, for example after a new HUD is
        // created.
        if (borda == null) Criar();
        float t = s.Decorrido;
        // Cada marco acontece uma vez por modo, e quem vê o modo já em curso
        // os dá como passados
        if (s.Poder != poderAnterior || s.Inicio != inicioAnterior)
        {
            // When the mode changes, milestones are re-armed. With no mode, MaxValue blocks them
            // all. A mode seen within its first 0.1 s starts at -0.01, so every milestone fires. A
            // mode joined later starts at its current second, so milestones already past stay
            // silent.
            anterior = !s.Ativo ? float.MaxValue : t < 0.1f ? -0.01f : t;
            poderAnterior = s.Poder;
            inicioAnterior = s.Inicio;
        }
        if (s.Poder == Poder.Berserker && Passou(0.25f, t))
            Clarao(new Color(0.8f, 0.05f, 0.03f), 0.30f, 0.45f, false);
        else if (s.Poder == Poder.Vigilante && Passou(0.55f, t))
            Clarao(new Color(1f, 0.80f, 0.40f), 0.28f, 0.5f, false);
        else if (s.Poder == Poder.Iluminado && Passou(0.60f, t))
            Clarao(new Color(1f, 0.50f, 0.12f), 0.55f, 0.8f, true);
        // Anterior only moves forward, so a clock step backwards cannot fire a milestone twice.
        anterior = Mathf.Max(anterior, t);
        AtualizarClarao();

        // Envelope do Berserker: entra suave e some nos três segundos finais
        float envBerserker = 0f;
        if (s.Poder == Poder.Berserker)
        {
            // Example: 1.5 s left gives 0.5.
            float noFim = 1f - Mathf.Clamp01(s.Restante / 3f); // 0 no início, 1 no fim
            float entrada = Anim.Suave(0.25f, 0.70f, t);
            // Rises between 0.25 and 0.70 s and falls to 0 as the last 3 s run out.
            envBerserker = entrada * (1f - Anim.Suave(0f, 1f, noFim));
        }
        // O coração acelera com a vida baixa e desacelera nos três segundos finais
        bool vidaBaixa = player.GetHealthPercentage() < 0.30f; // abaixo de 30% da vida
        float ritmoAtual = vidaBaixa ? 150f : 92f;
        if (s.Restante < 3f)
            ritmoAtual = Mathf.Lerp(48f, ritmoAtual, Mathf.Clamp01(s.Restante / 3f));
        // The phase counts beats. At 92 bpm it grows by about 1.53 per second.
        faseDoCoracao += ritmoAtual / 60f * Time.deltaTime;
        // The period is in seconds: 60/92 ≈ 0.652 s.
        float coracao = Anim.Coracao(faseDoCoracao, 60f / ritmoAtual);
        Coracao = coracao;
        int batida = Mathf.FloorToInt(faseDoCoracao);
        // This fires once each time the phase crosses a whole number, whatever the frame rate.
        if (batida != ultimaBatida)
        {
            ultimaBatida = batida;
            // O som toca uma vez por batida
            if (envBerserker > 0.05f && Plugin.SomDoCoracao.Value)
                Tocar(envBerserker, vidaBaixa);
        }

        // Example: with full envelope, full pulse and low health the value is 1.03, and the alpha
        // is clamped to 1.
        float valor = Plugin.BordaDeSangue.Value
            ? envBerserker * (0.38f + 0.5f * coracao
                + (vidaBaixa ? 0.15f : 0f))
            : 0f;
        // A borda pulsa em escala junto com o coração
        const float EscalaDoPulso = 0.035f;
        borda.gameObject.SetActive(valor > 0.01f);
        if (valor > 0.01f)
        {
            borda.color = new Color(0.75f, 0.02f, 0.02f, Mathf.Clamp01(valor));
            // At the pulse peak the scale is 1.035.
            float escala = 1f + EscalaDoPulso * coracao;
            borda.rectTransform.localScale = new Vector3(escala, escala, 1f);
        }
    }

    /// <summary>
    /// True only on the frame in which the time first reaches the moment.
    /// </summary>
    private static bool Passou(float momento, float agora)
        => anterior < momento && agora >= momento;

    /// <summary>
    /// A new flash replaces one still running and restarts its timer.
    /// </summary>
    private static void Clarao(Color cor, float forca, float duracao, bool naBorda)
    {
        claraoTempo = 0f;
        claraoCor = cor;
        claraoForca = forca;
        claraoDuracao = duracao;
        claraoNaBorda = naBorda;
    }

    private static void AtualizarClarao()
    {
        if (claraoTempo < 0f)
        {
            claraoCheio.gameObject.SetActive(false);
            claraoBorda.gameObject.SetActive(false);
            return;
        }
        claraoTempo += Time.deltaTime;
        float t = claraoTempo / claraoDuracao;
        // Once finished, the images are hidden by the branch above on the next call.
        if (t >= 1f) { claraoTempo = -1f; return; }
        // Halfway through, the strength is a quarter of the starting strength.
        float forca = claraoForca * (1f - t) * (1f - t); // some em curva quadrática
        var ativa = claraoNaBorda ? claraoBorda : claraoCheio;
        (claraoNaBorda ? claraoCheio : claraoBorda).gameObject.SetActive(false);
        ativa.gameObject.SetActive(true);
        ativa.color = new Color(claraoCor.r, claraoCor.g, claraoCor.b, forca);
    }

    // A borda de sangue e o clarão na borda copiam a tela nativa de dano; o clarão
    // cheio é uma imagem nova que cobre a tela toda
    private static void Criar()
    {
        var nativa = Hud.instance.m_damageScreen;
        borda = Copiar(nativa, "evlalin_BordaDeSangue");
        claraoBorda = Copiar(nativa, "evlalin_ClaraoNaBorda");
        var clarao = new GameObject("evlalin_Clarao", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        clarao.transform.SetParent(nativa.transform.parent, false);
        clarao.transform.SetSiblingIndex(borda.transform.GetSiblingIndex()); // abaixo da borda: as bordas mandam
        var rect = (RectTransform)clarao.transform;
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
        rect.offsetMin = Vector2.zero; rect.offsetMax = Vector2.zero;
        claraoCheio = clarao.GetComponent<UnityEngine.UI.Image>();
        claraoCheio.raycastTarget = false;
        clarao.SetActive(false);

        // The audio object survives scene loads, so it is created only once while the images are
        // rebuilt.
        if (audio == null)
        {
            // Sai pelo canal de efeitos do jogo
            var go = new GameObject("evlalin_Coracao");
            Object.DontDestroyOnLoad(go);
            audio = go.AddComponent<AudioSource>();
            audio.playOnAwake = false;
            audio.spatialBlend = 0f;
            audio.outputAudioMixerGroup = GrupoDeEfeitos();
            batida = CriarBatida();
        }
    }

    private static Image Copiar(Image original, string nome)
    {
        var clone = Object.Instantiate(original.gameObject, original.transform.parent);
        clone.name = nome;
        // Taking the original's index puts the clone just before it, so the native damage screen
        // draws on top.
        clone.transform.SetSiblingIndex(original.transform.GetSiblingIndex());
        var copia = clone.GetComponent<UnityEngine.UI.Image>();
        // The overlay does not catch clicks meant for the UI beneath.
        copia.raycastTarget = false;
        clone.SetActive(false);
        return copia;
    }

    private static void Tocar(float furia, bool vidaBaixa)
    {
        if (audio == null || batida == null) return;
        audio.pitch = vidaBaixa ? 1.08f : 1f; // com vida baixa o coração soa mais agudo
        // Example: with low health and fury 0.5 the volume is 0.8 × 0.5 = 0.4.
        audio.PlayOneShot(batida, Mathf.Clamp01((0.55f + (vidaBaixa ? 0.25f : 0f)) * furia));
    }

    // O grupo de efeitos do mixer do jogo, emprestado de um som nativo: segue os volumes
    // do menu de opções. Sem ele, fica a saída padrão
    private static UnityEngine.Audio.AudioMixerGroup GrupoDeEfeitos()
    {
        foreach (var nome in new[] { "sfx_Potion_health_Start", "sfx_Potion_stamina_Start", "sfx_metal_shield_blocked" })
        {
            // Before the net scene exists, no group is found and the default output is used.
            var fonte = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(nome) : null;
            var som = fonte != null ? fonte.GetComponentInChildren<AudioSource>(true) : null;
            if (som != null && som.outputAudioMixerGroup != null) return som.outputAudioMixerGroup;
        }
        return null;
    }

    // Duas batidas graves sintetizadas: a primeira no tempo 0, a segunda, mais fraca,
    // 0,17 s depois. 0,45 s a 44,1 kHz
    private static AudioClip CriarBatida()
    {
        const int taxa = 44100;
        int n = 19845;
        var dados = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)taxa;
            // Tom multiplies seconds inside Sin, so it is in radians per second. 364.42 is about
            // 58 Hz and 439.82 about 70 Hz.
            dados[i] = 0.9f * Golpe(t, 0.07f, 364.42474f, 0.35f)
                + 0.65f * Golpe(t - 0.17f, 0.06f, 439.823f, 0.3f);
        }
        var clip = AudioClip.Create("evlalin_coracao", n, 1, taxa, false);
        clip.SetData(dados, 0);
        return clip;
    }

    /// <summary>
    /// Zero before the hit starts. The first factor ramps the start in over a few milliseconds; the
    /// second decays with time constant corpo. The harmonic adds double the pitch.
    /// </summary>
    private static float Golpe(float d, float corpo, float tom, float harmonico)
        => d <= 0f
            ? 0f
            : (1f - Mathf.Exp(-d / 0.004f)) * Mathf.Exp(-d / corpo)
                * (Mathf.Sin(tom * d) + harmonico * Mathf.Sin(2f * tom * d));
}
