using System;
using System.Globalization;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos;

// Os poderes de classe: Berserker, Vigilante e Iluminado. Só um fica escolhido por vez;
// a escolha e os níveis vão no customData do personagem, o modo ativo é um efeito de
// status no jogador local, e a recarga conta desde a ativação, no relógio do ZNet.
internal static class Poderes
{
    private const string ChaveEscolhido = "evlalin.talentos.poder";
    /// <summary>
    /// Network ticks (Transformacao.Agora) of the last activation. Missing means no cooldown.
    /// </summary>
    private const string ChaveAtivacao = "evlalin.talentos.poder.ativacao";
    /// <summary>
    /// Its mere presence turns the cooldowns off (test-recarga); the stored value is never read.
    /// </summary>
    private const string ChaveSemRecarga = "evlalin.talentos.semrecarga";

    // Quanto tempo depois do último golpe dado o personagem ainda conta como em combate.
    private const float TempoDeCombate = 10f;

    // A ordem do Shift+U.
    private static readonly Poder[] Classes = { Poder.Berserker, Poder.Vigilante, Poder.Iluminado };

    /// <summary>
    /// Indexed by (int)Poder, so slot 0 (Nenhum) is empty.
    /// </summary>
    private static readonly string[] ChavesDoNome = { "", "poder.berserker.nome", "poder.vigilante.nome", "poder.iluminado.nome" };

    internal static string[] Nome => Idioma.Lista(ChavesDoNome);

    /// <summary>
    /// The -999 start keeps a fresh session out of combat.
    /// </summary>
    internal static float UltimoCombate = -999f;

    internal static bool EmCombate => Time.time - UltimoCombate < TempoDeCombate;

    // Os efeitos dos modos, por (int)Poder; ficam vazios até o RegistrarEfeitos.
    private static readonly StatusEffect[] Modelos = new StatusEffect[4];
    private static readonly int[] Hashes = new int[4];

    private static string Id(Poder poder) => poder.ToString().ToLowerInvariant();

    private static string ChaveDoNivel(Poder poder) => "evlalin.talentos.poder." + Id(poder);

    // ---- escolha --------------------------------------------------------

    internal static Poder Escolhido(Player player)
        => player != null && player.m_customData.TryGetValue(ChaveEscolhido, out string nome)
            && Enum.TryParse(nome, out Poder poder) ? poder : Poder.Nenhum;

    internal static Poder DaArvore(Arvore arvore) => arvore switch
    {
        Arvore.Guerreiro => Poder.Berserker,
        Arvore.Arqueiro => Poder.Vigilante,
        Arvore.Mago => Poder.Iluminado,
        _ => Poder.Nenhum,
    };

    internal static Arvore ArvoreDe(Poder poder) => poder switch
    {
        Poder.Vigilante => Arvore.Arqueiro,
        Poder.Iluminado => Arvore.Mago,
        _ => Arvore.Guerreiro,
    };

    internal static string TeclaDaClasse => Teclas.Nome(Plugin.TeclaClasse);

    internal static string ComoEscolher => Idioma.T("poder.como_escolher", ("tecla", TeclaDaClasse));

    // Por que a classe não pode trocar agora; null quando pode. Curto é o texto que cabe
    // no botão da janela.
    internal static string BloqueioDaTroca(Player player, bool curto)
    {
        Poder atual = Escolhido(player);
        if (Efeito(player, atual) != null)
            return Idioma.T(curto ? "poder.bloqueio.modo_curto" : "poder.bloqueio.modo", ("poder", Nome[(int)atual]));
        if (EmCombate)
            return Idioma.T(curto ? "poder.bloqueio.combate_curto" : "poder.bloqueio.combate");
        return null;
    }

    // Troca a classe; a arma espectral na mão troca junto.
    internal static string Escolher(Player player, Poder poder, out bool trocou)
    {
        trocou = false;
        string bloqueio = BloqueioDaTroca(player, false);
        if (bloqueio != null) return bloqueio;
        trocou = Escolhido(player) != poder;
        player.m_customData[ChaveEscolhido] = poder.ToString();
        ArmasEspectrais.AoTrocarDeClasse(player);
        return Idioma.T("poder.escolhido", ("poder", Nome[(int)poder]), ("tecla", Teclas.Nome(Plugin.TeclaPoder)));
    }

    // Shift+U: Berserker → Vigilante → Iluminado → Berserker. Sem classe, começa no Berserker.
    internal static void ProximaClasse(Player player)
    {
        int atual = Array.IndexOf(Classes, Escolhido(player));
        Poder proxima = Classes[(atual + 1) % Classes.Length];
        player.Message(MessageHud.MessageType.Center, Escolher(player, proxima, out _));
    }

    // ---- níveis ---------------------------------------------------------

    /// <summary>
    /// Level 1 is free, so a missing, unparsable or below-1 value reads as 1.
    /// </summary>
    internal static int Nivel(Player player, Poder poder)
        => player != null && player.m_customData.TryGetValue(ChaveDoNivel(poder), out string valor)
            && int.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out int nivel)
            ? Mathf.Max(1, nivel) : 1;

    // Preço de chegar a um nível: o 2 custa CustoDoNivel2Poder e cada um a seguir multiplica
    // por MultiplicadorDoPoder (5.000, 10.000, 20.000...).
    internal static long CustoDoNivel(int nivelDesejado)
        => nivelDesejado <= 1 ? 0L
            : (long)Math.Round(Plugin.CustoDoNivel2Poder.Value * Math.Pow(Plugin.MultiplicadorDoPoder.Value, nivelDesejado - 2));

    internal static string ComprarNivel(Player player, Poder poder)
    {
        int desejado = Nivel(player, poder) + 1;
        long preco = CustoDoNivel(desejado);
        // The level is written only after the payment succeeds.
        if (!Essencia.Gastar(player, preco))
            return Idioma.T("poder.falta", ("poder", Nome[(int)poder]), ("nivel", desejado), ("custo", Essencia.Formatar(preco)));
        player.m_customData[ChaveDoNivel(poder)] = desejado.ToString(CultureInfo.InvariantCulture);
        return Idioma.T("poder.subiu", ("poder", Nome[(int)poder]), ("nivel", desejado), ("duracao", Formatar(Duracao(desejado))));
    }

    internal static float Duracao(int nivel) => Plugin.DuracaoPorNivel.Value * nivel;

    // ---- modo ativo e recarga -------------------------------------------

    private static StatusEffect Efeito(Player player, Poder poder)
        => player != null && poder != Poder.Nenhum ? player.GetSEMan().GetStatusEffect(Hashes[(int)poder]) : null;

    // O modo está ligado no jogador local.
    internal static bool Ativo(Poder poder) => Efeito(Player.m_localPlayer, poder) != null;

    internal static float AtivoRestante
    {
        get
        {
            Player player = Player.m_localPlayer;
            StatusEffect efeito = Efeito(player, Escolhido(player));
            return efeito != null ? Mathf.Max(0f, efeito.m_ttl - efeito.m_time) : 0f;
        }
    }

    // O passivo vale enquanto o poder é o escolhido do jogador local.
    internal static bool PassivoAtivo(Poder poder) => poder != Poder.Nenhum && Escolhido(Player.m_localPlayer) == poder;

    internal static double RecargaRestante(Player player)
    {
        if (player == null || SemRecarga(player) || !player.m_customData.TryGetValue(ChaveAtivacao, out string valor)
            || !long.TryParse(valor, NumberStyles.Integer, CultureInfo.InvariantCulture, out long ativacao))
            return 0d;
        double recarga = Plugin.RecargaPoder.Value;
        double passou = (Transformacao.Agora() - ativacao) / 1e7;
        // The ZNet clock belongs to the world: in a world whose clock is behind, the activation
        // lies in the future, and the wait is capped at one full cooldown.
        return Math.Max(0d, Math.Min(recarga, recarga - passou));
    }

    internal static bool SemRecarga(Player player) => player != null && player.m_customData.ContainsKey(ChaveSemRecarga);

    // Devolve o estado novo: true é sem recarga.
    internal static bool AlternarSemRecarga(Player player)
    {
        if (player.m_customData.Remove(ChaveSemRecarga)) return false;
        player.m_customData[ChaveSemRecarga] = "1";
        return true;
    }

    internal static void ZerarRecarga(Player player) => player.m_customData.Remove(ChaveAtivacao);

    // G: liga o modo da classe escolhida, pela duração do nível, e começa a recarga.
    internal static void Ativar(Player player)
    {
        Poder poder = Escolhido(player);
        if (poder == Poder.Nenhum)
        {
            player.Message(MessageHud.MessageType.Center, ComoEscolher);
            return;
        }
        double recarga = RecargaRestante(player);
        if (recarga > 0d)
        {
            player.Message(MessageHud.MessageType.Center,
                Idioma.T("poder.em_recarga", ("poder", Nome[(int)poder]), ("tempo", Formatar((float)recarga))));
            return;
        }
        float duracao = Duracao(Nivel(player, poder));
        player.m_customData[ChaveAtivacao] = Transformacao.Agora().ToString(CultureInfo.InvariantCulture);
        // The effect goes on before AoAtivar: Transformacao ends the animation on the first frame
        // that Ativo reads false. A mode already on (no cooldown) only has its time reset, so the
        // effect is looked up instead of taken from AddStatusEffect.
        player.GetSEMan().AddStatusEffect(Hashes[(int)poder], true);
        StatusEffect efeito = Efeito(player, poder);
        if (efeito != null)
        {
            efeito.m_ttl = duracao;
            efeito.m_icon = IconeDe(poder);
        }
        Transformacao.AoAtivar(player, poder, duracao);
    }

    // ---- textos e ícones ------------------------------------------------

    internal static Sprite IconeDe(Poder poder) => IconesVetor.Pegar(Janela.IconeDoPoder(poder), 1.8f) ?? Icone.Arvore;

    // O que o modo faz, com os números da configuração.
    internal static string TextoAtivo(Poder poder) => Idioma.T("poder." + Id(poder) + ".ativo",
        ("velocidade", Idioma.Numero(Plugin.VelocidadeBerserker.Value)),
        ("flechas", DisparoEmEspiral.Flechas),
        ("dano", Idioma.Numero(Plugin.DanoPorFlechaVigilante.Value)),
        ("recebido", Idioma.Numero(Plugin.DanoRecebidoIluminado.Value)),
        ("raio", Idioma.Numero(Plugin.RaioDoCirculo.Value)),
        ("circulo", Idioma.Numero(Plugin.DanoDoCirculo.Value)),
        ("cura", Idioma.Numero(Plugin.CuraDoCirculo.Value)));

    internal static string EfeitoPassivo(Poder poder) => Idioma.T("poder." + Id(poder) + ".passivo",
        ("eitr", Idioma.Numero(Plugin.EitrDoMago.Value)));

    // Segundos em "45 s", "10 min" ou "9 min 12 s", arredondados para cima.
    internal static string Formatar(float segundos)
    {
        int total = Mathf.CeilToInt(segundos);
        int minutos = total / 60;
        int resto = total % 60;
        if (minutos == 0) return Idioma.T("tempo.segundos", ("n", resto));
        string texto = Idioma.T("tempo.minutos", ("n", minutos));
        return resto == 0 ? texto : texto + " " + Idioma.T("tempo.segundos", ("n", resto));
    }

    // ---- efeitos de status ----------------------------------------------

    /// <summary>
    /// Call only once, from Plugin.Awake: a second call would register the effects again.
    /// </summary>
    internal static void RegistrarEfeitos()
    {
        foreach (Poder poder in Classes)
        {
            // The icon is set on the instance at activation; the vector icons aren't drawn yet at
            // Awake.
            StatusEffect efeito = ScriptableObject.CreateInstance<StatusEffect>();
            efeito.name = "evlalin_Modo" + poder;
            efeito.m_icon = Icone.Arvore;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(efeito, false));
            Modelos[(int)poder] = efeito;
            Hashes[(int)poder] = efeito.NameHash();
        }
        Nomear();
        Idioma.Mudou += Nomear;
    }

    private static void Nomear()
    {
        foreach (Poder poder in Classes)
            Idioma.NomearEfeito(Modelos[(int)poder], Hashes[(int)poder], Nome[(int)poder], TextoAtivo(poder));
    }
}

// As teclas do poder (G) e da troca de classe (Shift+U), a roda dos elementos e a troca
// pendente da Essência, quadro a quadro no jogador local.
[HarmonyPatch(typeof(Player), "Update")]
internal static class TeclasDoPoder
{
    private static void Postfix(Player __instance)
    {
        if (__instance != Player.m_localPlayer) return;
        EssenciaDoMago.Atualizar(__instance);
        // TakeInput is false with the chat, the console, the inventory or a menu open.
        if (!__instance.TakeInput() || __instance.IsDead()) return;
        if (Teclas.Apertou(Plugin.TeclaPoder)) Poderes.Ativar(__instance);
        else if (Teclas.Apertou(Plugin.TeclaClasse)) Poderes.ProximaClasse(__instance);
    }
}
