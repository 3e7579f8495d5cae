using System;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Talentos;

// Os modos de transformação: o estado vai no ZDO do jogador, para que todos vejam
// a mesma animação no mesmo tempo
internal static class Transformacao
{
    /// <summary>
    /// Stable hashes give every client the same ZDO keys.
    /// </summary>
    private static readonly int ChaveModo = "evlalin_modo".GetStableHashCode();
    private static readonly int ChaveInicio = "evlalin_modo_inicio".GetStableHashCode();
    private static readonly int ChaveFim = "evlalin_modo_fim".GetStableHashCode();
    private static readonly int ChaveCorte = "evlalin_modo_corte".GetStableHashCode();

    private static Poder modoLocal = Poder.Nenhum;
    private static long inicioLocal;
    private static long fimLocal;
    private static long corteLocal;

    internal static readonly bool SemTela = GUIManager.IsHeadless();

    internal static float Duracao(Poder poder) => poder switch
    {
        Poder.Vigilante => 2f,
        Poder.Berserker => 1.5f,
        Poder.Iluminado => 2f,
        _ => 0f,
    };

    /// <summary>
    /// Network time keeps all clients on the same clock. Without ZNet, UTC ticks are used.
    /// </summary>
    internal static long Agora()
        => ZNet.instance != null ? ZNet.instance.GetTime().Ticks : DateTime.UtcNow.Ticks;

    /// <summary>
    /// 1e7 ticks per second: 1.5 s is 15,000,000 ticks.
    /// </summary>
    private static long Ticks(float segundos) => (long)(segundos * 1e7f);
    private static float Segundos(long ticks) => (float)(ticks / 1e7);

    // Ao acender: marca início e fim no ZDO e abre a animação do corpo com o emote do modo.
    // Preso ou agachado, a animação já nasce cortada
    internal static void AoAtivar(Player player, Poder poder, float duracaoTotal)
    {
        long agora = Agora();
        modoLocal = poder;
        inicioLocal = agora;
        fimLocal = agora + Ticks(duracaoTotal);
        // A new mode starts uncut.
        corteLocal = 0L;
        if (Preso(player) || player.IsCrouching())
            corteLocal = agora; // decisão congelada para toda a gente
        else if (poder == Poder.Berserker)
            player.StartEmote("roar", true);
        else if (poder == Poder.Vigilante)
            player.StartEmote("kneel", true);
        Gravar(player);
    }

    private static bool Preso(Player player)
        => player.IsAttached() || player.IsSitting() || player.IsRiding();

    private static void Gravar(Player player)
    {
        if (player.m_nview == null || !player.m_nview.IsValid()) return;
        var zdo = player.m_nview.GetZDO();
        zdo.Set(ChaveModo, (int)modoLocal);
        zdo.Set(ChaveInicio, inicioLocal);
        zdo.Set(ChaveFim, fimLocal);
        zdo.Set(ChaveCorte, corteLocal);
    }

    // Quadro a quadro, no dono do personagem: mantém o ZDO em dia, marca o corte
    // da animação e atualiza a tela
    internal static void AtualizarLocal(Player player)
    {
        if (player.m_nview == null || !player.m_nview.IsValid()) return;
        var zdo = player.m_nview.GetZDO();
        // O poder acabou antes da hora: grava o fim
        if (modoLocal != Poder.Nenhum && !Poderes.Ativo(modoLocal))
        {
            // An early end is written only if more than 0.3 s were left. Otherwise the recorded
            // end is left to run out.
            bool antesDaHora = Agora() < fimLocal - Ticks(0.3f);
            modoLocal = Poder.Nenhum;
            if (antesDaHora)
                Gravar(player);
        }
        else if (modoLocal != Poder.Nenhum && (zdo.GetInt(ChaveModo, 0) != (int)modoLocal
            || zdo.GetLong(ChaveInicio, 0L) != inicioLocal))
            Gravar(player);
        // Movimento, ataque, bloqueio, esquiva, pulo ou preso: a animação do corpo corta nesse quadro
        var estado = Ler(player);
        // The cut is recorded at most once per mode, after the first 0.2 s and before the body
        // animation ends.
        if (estado.Ativo && corteLocal == 0L
            && estado.Decorrido > 0.2f && estado.Decorrido < Duracao(estado.Poder)
            && CortouAnimacao(player))
        {
            corteLocal = Agora();
            zdo.Set(ChaveCorte, corteLocal);
            // Read again so the screen sees the cut on this frame.
            estado = Ler(player);
        }
        if (!SemTela)
            TelaDoModo.Atualizar(player, estado);
    }

    private static bool CortouAnimacao(Player player)
        => player.m_moveDir.sqrMagnitude > 0.04f || player.InAttack() || player.IsBlocking()
            || player.InDodge() || !player.IsOnGround() || Preso(player);

    // O estado do modo de qualquer jogador, lido do seu ZDO
    internal static EstadoDoModo Ler(Player player)
    {
        var nada = new EstadoDoModo { Corte = -1f };
        if (player == null || player.m_nview == null || !player.m_nview.IsValid()) return nada;
        if (player.IsDead()) return nada;
        var zdo = player.m_nview.GetZDO();
        int modo = zdo.GetInt(ChaveModo, 0);
        // Only values from Berserker to Iluminado count as a mode. 0 and anything outside read as
        // no mode.
        if (modo is < (int)Poder.Berserker or > (int)Poder.Iluminado) return nada;
        long ini = zdo.GetLong(ChaveInicio, 0L);
        long fim = zdo.GetLong(ChaveFim, 0L);
        long corte = zdo.GetLong(ChaveCorte, 0L);
        long agora = Agora();
        var estado = new EstadoDoModo { Decorrido = Segundos(agora - ini), Restante = Segundos(fim - agora) };
        // Folga depois do fim e antes do início
        if (estado.Restante < -1.5f || estado.Decorrido < -1f) return nada;
        // A cut from before this start belongs to an earlier mode and is ignored.
        estado.Corte = corte >= ini && corte > 0L ? Segundos(corte - ini) : -1f;
        estado.Inicio = ini;
        estado.Poder = (Poder)modo;
        return estado;
    }

    // O momento do pouso: sem corte, 1,8 s; com corte, 0,25 s depois dele, no máximo 1,8 s
    internal static float Pouso(EstadoDoModo estado)
        => estado.Cortado ? Mathf.Min(1.8f, estado.Corte + 0.25f) : 1.8f;

    // A influência do círculo do Iluminado: 0 antes do pouso, sobe até 1 depois dele;
    // 1 em outros modos ou sem modo
    internal static float FatorDoCirculo(Player player)
    {
        var estado = Ler(player);
        if (estado.Poder != Poder.Iluminado) return 1f;
        float pouso = Pouso(estado);
        // 0.45 s after landing: 1 − 0.5³ = 0.875.
        return estado.Decorrido < pouso
            ? 0f
            : Anim.SaidaSuave((estado.Decorrido - pouso) / 0.9f);
    }
}

// O estado de um modo, visto no tempo do ZNet
internal struct EstadoDoModo
{
    internal Poder Poder;
    internal long Inicio;
    internal float Decorrido;
    internal float Restante;
    internal float Corte;   // segundo em que a animação do corpo cortou; negativo: não cortou

    internal bool Ativo => Poder != Poder.Nenhum;
    internal bool Cortado => Corte >= 0f;
}
