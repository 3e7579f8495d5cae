using UnityEngine;
using Jotunn.Entities;
using Jotunn.Managers;

namespace Talentos;

// Os efeitos de status dos ramos de Fogo, Gelo e Veneno, e os filtros de alvo usados por eles.

internal static class EfeitosDosRamos
{
    /// <summary>
    /// Name hashes from Registrar; they stay 0 until RegistrarEfeitos runs.
    /// </summary>
    internal static int Queimadura1, Queimadura2, Lentidao1, Lentidao2, Congelado1, Congelado2;
    internal static int Toxina1, Toxina2, Praga1, Praga2;

    // Lentidão e congelamento do Gelo no Mago, por nível.
    internal static readonly float[] LentoDoMago = { 0.30f, 0.45f, 0.60f };
    internal static readonly float[] TempoLentoDoMago = { 3f, 4f, 4f };
    internal static readonly float[] TempoCongeladoDoMago = { 1.5f, 2f, 3f };
    internal static readonly int[] LentidaoMago = new int[3];
    internal static readonly int[] CongeladoMago = new int[3];

    // A espera entre congelamentos, em segundos.
    internal const float EsperaDoCongelarDoMago = 6f;
    internal const float EsperaDoCongelar = 8f;

    // A chance de congelar o acertado com o Gelo no Mago; sem nível, vem da configuração (em %).
    internal static float ChanceDeCongelarDoMago(int nivel)
        => nivel < 2 ? nivel == 1 ? 0.30f : Plugin.CongelarSemNoDoGelo.Value / 100f : 0.50f;

    // O texto do Gelo no Mago, com os mesmos números do código.
    internal static string TextoDoGeloNoMago(int no, int nivel)
    {
        // Keeps out-of-range levels from indexing past the tables. Any "no" other than 1 gets the
        // freeze text.
        nivel = Mathf.Clamp(nivel, 0, 2);
        return no == 1
            ? Idioma.T("ramo.gelo.lentidao.mago", ("lento", Idioma.Num(LentoDoMago[nivel] * 100f, "0")), ("tempo", Idioma.Numero(TempoLentoDoMago[nivel])))
            : Idioma.T("ramo.gelo.congelar.mago", ("chance", Idioma.Num(ChanceDeCongelarDoMago(nivel) * 100f, "0.#")), ("tempo", Idioma.Numero(TempoCongeladoDoMago[nivel])), ("espera", Idioma.Numero(EsperaDoCongelarDoMago)));
    }

    /// <summary>
    /// Call only once: a second call adds every effect to Nomes again and subscribes Renomear
    /// twice.
    /// </summary>
    internal static void RegistrarEfeitos()
    {
        Queimadura1 = Marca("evlalin_Queimadura1", "ramo.fogo.queimadura", 6f);
        Queimadura2 = Marca("evlalin_Queimadura2", "ramo.fogo.queimadura", 6f);
        Lentidao1 = Lento("evlalin_Lentidao1", "ramo.gelo.lentidao", -0.30f, 3f);
        Lentidao2 = Lento("evlalin_Lentidao2", "ramo.gelo.lentidao", -0.50f, 3f);
        Congelado1 = Lento("evlalin_Congelado1", "ramo.efeito.congelado", -1f, 1.5f);
        Congelado2 = Lento("evlalin_Congelado2", "ramo.efeito.congelado", -1f, 2.5f);
        Toxina1 = Toxina("evlalin_Toxina1", 0.9f);
        Toxina2 = Toxina("evlalin_Toxina2", 0.8f);
        Praga1 = Marca("evlalin_Praga1", "ramo.veneno.praga", 30f);
        Praga2 = Marca("evlalin_Praga2", "ramo.veneno.praga", 30f);
        for (int i = 0; i < 3; i++)
        {
            // The index in the id keeps each level's name, and therefore its hash, distinct.
            LentidaoMago[i] = Lento($"evlalin_LentidaoMago{i}", "ramo.gelo.lentidao", -LentoDoMago[i], TempoLentoDoMago[i]);
            CongeladoMago[i] = Lento($"evlalin_CongeladoMago{i}", "ramo.efeito.congelado", -1f, TempoCongeladoDoMago[i]);
        }
        Idioma.Mudou += Renomear;
    }

    // Os efeitos e as chaves dos seus nomes, para trocar o texto quando o idioma muda.
    private static readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<StatusEffect, string>> Nomes = new();

    private static void Renomear()
    {
        foreach (var par in Nomes)
        {
            // Also skips effects that Unity has already destroyed, since those compare equal to
            // null.
            if (par.Key != null) par.Key.m_name = Idioma.T(par.Value);
        }
    }

    private static int Registrar(StatusEffect efeito, string id, string chaveDoNome, float duracao)
    {
        // The returned hash is derived from this id, so every id must be unique.
        efeito.name = id;
        efeito.m_name = Idioma.T(chaveDoNome);
        Nomes.Add(new System.Collections.Generic.KeyValuePair<StatusEffect, string>(efeito, chaveDoNome));
        efeito.m_ttl = duracao;
        efeito.m_icon = Icone.Arvore;
        ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(efeito, false));
        return efeito.NameHash();
    }

    // O efeito que só marca quem o carrega — queimadura e praga.
    private static int Marca(string id, string chaveDoNome, float duracao)
        => Registrar(ScriptableObject.CreateInstance<StatusEffect>(), id, chaveDoNome, duracao);

    private static int Lento(string id, string chaveDoNome, float velocidade, float duracao)
    {
        var efeito = ScriptableObject.CreateInstance<SE_Stats>();
        efeito.m_speedModifier = velocidade;
        return Registrar(efeito, id, chaveDoNome, duracao);
    }

    // Toxina muda o dano de ataque de todas as perícias de quem a carrega.
    private static int Toxina(string id, float dano)
    {
        var stats = ScriptableObject.CreateInstance<SE_Stats>();
        stats.m_modifyAttackSkill = Skills.SkillType.All;
        stats.m_damageModifier = dano;
        return Registrar(stats, id, "ramo.veneno.toxina", 6f);
    }

    // Mortos-vivos ou quem é fraco a espírito.
    internal static bool SensivelAEspirito(Character alvo)
        => alvo != null && (alvo.m_faction == Character.Faction.Undead || AfinidadeElemental.Fraco(alvo.GetDamageModifiers().m_spirit));

    // Inimigo é quem não é jogador, não é domado, não está morto e não é da facção dos jogadores.
    internal static bool Inimigo(Character alvo)
        => alvo != null && !alvo.IsPlayer() && !alvo.IsTamed() && !alvo.IsDead() && alvo.m_faction != Character.Faction.Players;

    /// <summary>
    /// Returns enemies other than "exceto" within the radius, edge included, nearest first. The
    /// list is empty when none qualify.
    /// </summary>
    internal static System.Collections.Generic.List<Character> Perto(Vector3 centro, float raio, Character exceto = null)
        => System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderBy(
            System.Linq.Enumerable.Where(Character.GetAllCharacters(), c => c != exceto && Inimigo(c)
                && Vector3.Distance(c.transform.position, centro) <= raio),
            c => Vector3.Distance(c.transform.position, centro)));
}
