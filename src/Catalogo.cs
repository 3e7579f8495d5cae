/*
 * Defines the talent catalogue and the rules for buying it. Each talent's level lives in the
 * player's m_customData as an invariant-culture integer string under its Chave, and Nivel reads a
 * missing or unreadable value as 0. Costs grow geometrically per level from the row's configured
 * base, and a row opens once the tree's summed levels reach the configured requirement. Comprar
 * checks the level cap first, then the row, then spends Essência before it writes the new level.
 * When the local player spawns, MigrarTalentos moves levels saved under old talent ids onto their
 * replacements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;

namespace Talentos
{
    // Árvores de talentos: cada árvore tem fileiras, e cada fileira custa Essência e pede um número
    // de níveis já gastos na árvore para abrir.
    internal sealed class Talento
    {
        /// <summary>
        /// Chave is built from Id in the constructor, so renaming an Id leaves saved levels behind
        /// unless a Trocados entry maps the old id to the new one.
        /// </summary>
        internal string Id, Icone, Chave;
        /// <summary>
        /// Fileira indexes the configured cost and requirement arrays through CustoBase and
        /// Requisito; NiveisMax caps buying and the level Efeito passes to custom descriptions.
        /// </summary>
        internal int Fileira, NiveisMax;
        internal Arvore Arvore;
        /// <summary>
        /// Stays at 0 for custom-effect talents, which use porNivel instead.
        /// </summary>
        private readonly float valor;                     // +%/nível (talento linear)
        /// <summary>
        /// Null marks a linear talent; Efeito checks this first, so a talent is treated as custom
        /// whenever porNivel is set.
        /// </summary>
        private readonly Func<int, string> porNivel;      // descrição do efeito para qualquer nível

        /// <summary>
        /// Looked up on every read, so the name follows the current language.
        /// </summary>
        internal string Nome => Idioma.T("talento." + Id + ".nome");

        // Talento "linear": valor por nível; o efeito é a porcentagem acumulada.
        internal Talento(string id, Arvore arvore, int fileira, int niveisMax, string icone, float valor)
            : this(id, arvore, fileira, niveisMax, icone, (Func<int, string>)null) { this.valor = valor; }

        // Efeito customizado: a descrição é montada para o nível pedido.
        internal Talento(string id, Arvore arvore, int fileira, int niveisMax, string icone, Func<int, string> porNivel)
        {
            // The linear constructor also runs through here, with a null porNivel, and assigns
            // valor afterwards.
            Id = id; Arvore = arvore; Fileira = fileira; NiveisMax = niveisMax; Icone = icone; this.porNivel = porNivel;
            // MigrarTrocados builds old keys with this same prefix, so the two have to stay in
            // step.
            Chave = "evlalin.talentos.nivel." + id;
        }

        /// <summary>
        /// A level of 0 or below gives the not-learned text. Custom talents get n capped at
        /// NiveisMax, and linear ones show valor times n: forca_bruta, at 3 per level, shows 12 at
        /// level 4.
        /// </summary>
        internal string Efeito(int n) => n <= 0 ? Idioma.T("talento.nao_aprendido")
            : porNivel != null ? porNivel(Math.Min(n, NiveisMax))
            : Idioma.T("talento." + Id + ".efeito", ("valor", Catalogo.Numero(valor * n)));
    }

    internal static class Catalogo
    {
        internal static int CustoBase(int fileira) => Plugin.CustoFileira[fileira].Value;
        /// <summary>
        /// Row 1 needs no spent levels and never reads the config.
        /// </summary>
        internal static int Requisito(int fileira) => fileira > 1 ? Plugin.RequisitoFileira[fileira].Value : 0;

        // Custo de subir ao nível desejado.
        internal static long Custo(Talento talento, int nivelDesejado) =>
            (long)System.Math.Round(CustoBase(talento.Fileira) * System.Math.Pow(1d + Plugin.AumentoPorNivel.Value / 100d, System.Math.Max(0, nivelDesejado - 1)));

        // Essência para encher um talento do começo ao fim.
        internal static long CustoTotal(Talento talento)
        {
            // Sums Custo for levels 1 through NiveisMax. Custo multiplies the row base by (1 +
            // AumentoPorNivel/100) raised to the level minus 1, then rounds. With a base of 100
            // and a 20% increase, a 3-level talent costs 100 + 120 + 144 = 364.
            long total = 0;
            for (int n = 1; n <= talento.NiveisMax; n++) total += Custo(talento, n);
            return total;
        }

        internal static string Numero(float valor) => Idioma.Numero(valor);

        // Tecla do jogador (do .cfg) no texto do efeito dos talentos com tecla.
        private static string Tecla(ConfigEntry<KeyboardShortcut> tecla) => tecla?.Value.ToString() ?? "?";

        // Passa os níveis dos talentos que trocaram de lugar para o talento novo (só se o novo
        // estiver abaixo) e apaga a entrada antiga.
        internal static void MigrarTrocados(Player player)
        {
            // The level saved under each old id moves over only when it is higher than the new
            // talent's current level, capped at the new talent's NiveisMax; the old key is removed
            // either way.
            foreach ((string antigo, string novo) in Trocados)
            {
                string chave = "evlalin.talentos.nivel." + antigo;
                if (!player.m_customData.TryGetValue(chave, out string gravado)) continue;
                Talento talento = PorId[novo];
                // An unparsable saved value leaves feito at 0, which does not beat a level of 0 or
                // more, so that value is just dropped.
                int.TryParse(gravado, NumberStyles.Integer, CultureInfo.InvariantCulture, out int feito);
                // Example: an old level of 5 moving to a 3-level talent already at level 1 writes
                // 3; if the new talent already stood at 3, nothing is written.
                if (Math.Min(feito, talento.NiveisMax) > Nivel(player, talento))
                    player.m_customData[talento.Chave] = Math.Min(feito, talento.NiveisMax).ToString(CultureInfo.InvariantCulture);
                // Removing the old key keeps the pair from being processed again at the next
                // spawn.
                player.m_customData.Remove(chave);
                Plugin.Log.LogInfo($"Talento {antigo} (nível {gravado}) passou para {novo}.");
            }
        }

        internal static readonly List<Talento> Todos = new()
        {
            // Guerreiro
            new Talento("forca_bruta", Arvore.Guerreiro, 1, 5, "punho", 3),
            new Talento("couro_de_troll", Arvore.Guerreiro, 1, 5, "coracao", 3),
            new Talento("folego_de_guerra", Arvore.Guerreiro, 1, 5, "vento", 3),
            new Talento("muralha_de_escudos", Arvore.Guerreiro, 2, 3, "escudo", n => Idioma.T("talento.muralha_de_escudos.efeito", ("bloqueio", 10 * n), ("vigor", 5 * n))),
            new Talento("aparo_perfeito", Arvore.Guerreiro, 2, 3, "espada", 20),
            new Talento("golpe_atordoante", Arvore.Guerreiro, 2, 3, "faisca", 15),
            new Talento("sede_de_sangue", Arvore.Guerreiro, 3, 3, "gota", 2),
            new Talento("golpe_de_misericordia", Arvore.Guerreiro, 3, 3, "caveira", 10),
            new Talento("valhalla_pode_esperar", Arvore.Guerreiro, 3, 1, "asas", n => Idioma.T("talento.valhalla_pode_esperar.efeito")),
            // Arqueiro
            new Talento("olho_de_aguia", Arvore.Arqueiro, 1, 5, "olho", 3),
            new Talento("mao_firme", Arvore.Arqueiro, 1, 5, "mao", 3),
            new Talento("respiracao_controlada", Arvore.Arqueiro, 1, 5, "vento", 3),
            new Talento("cacador_silencioso", Arvore.Arqueiro, 2, 3, "adaga", 15),
            new Talento("flecha_certeira", Arvore.Arqueiro, 2, 3, "flecha", 10),
            new Talento("aljava_infinita", Arvore.Arqueiro, 2, 3, "infinito", 10),
            new Talento("passos_de_cacador", Arvore.Arqueiro, 3, 3, "pegadas", 10),
            new Talento("tiro_de_longe", Arvore.Arqueiro, 3, 3, "alvo", 10),
            new Talento("rota_de_fuga", Arvore.Arqueiro, 3, 1, "corrida", n => Idioma.T("talento.rota_de_fuga.efeito")),
            // Mago
            new Talento("reserva_arcana", Arvore.Mago, 1, 5, "frasco", 12),
            new Talento("fluxo_de_eter", Arvore.Mago, 1, 5, "ondas", 10),
            new Talento("foco_elemental", Arvore.Mago, 1, 5, "cristal", 5),
            new Talento("economia_arcana", Arvore.Mago, 2, 3, "moeda", 5),
            new Talento("afinidade_elemental", Arvore.Mago, 2, 3, "prisma",
                n => Idioma.T(n >= 3 ? "talento.afinidade_elemental.efeito_maximo" : "talento.afinidade_elemental.efeito", ("valor", 10 * n))),
            new Talento("olho_do_abismo", Arvore.Mago, 2, 3, "abismo",
                n => Idioma.T("talento.olho_do_abismo.efeito", ("tecla", Tecla(Plugin.TeclaOlhoDoAbismo)), ("eter", Numero(Plugin.EitrDoOlho.Value)), ("recarga", Numero(Magias.RecargaDoOlho(n))))),
            new Talento("sifao_de_eter", Arvore.Mago, 3, 3, "sifao", 10),
            new Talento("juizo_final", Arvore.Mago, 3, 3, "juizo",
                n => Idioma.T(Plugin.AreaDoJuizo.Value > 0 ? "talento.juizo_final.efeito" : "talento.juizo_final.efeito_sem_area",
                    ("tecla", Tecla(Plugin.TeclaJuizoFinal)), ("area", Numero(Plugin.AreaDoJuizo.Value)),
                    ("eter", Numero(Plugin.EitrDoJuizo.Value)), ("teto", Idioma.Num(MaoDoJuizo.Teto(n), "0.##")))),
            new Talento("barreira_arcana", Arvore.Mago, 3, 3, "hexagono",
                n => Idioma.T("talento.barreira_arcana.efeito",
                    ("tecla", Tecla(Plugin.TeclaBarreiraArcana)), ("escudo", Numero(Magias.AbsorcaoDaBarreira(Player.m_localPlayer, n))),
                    ("vezes", Idioma.Num(Magias.DisparosDaBarreira(n), "0.##")), ("segundos", Numero(Plugin.DuracaoDaBarreira.Value)))),
            // Utilidades
            new Talento("costas_de_mula", Arvore.Utilidades, 1, 5, "mochila", 40),
            new Talento("folego_de_corredor", Arvore.Utilidades, 1, 5, "vento", n => n >= 5 ? Idioma.T("talento.folego_de_corredor.efeito_maximo") : Idioma.T("talento.folego_de_corredor.efeito", ("valor", 20 * n))),
            new Talento("barriga_cheia", Arvore.Utilidades, 1, 5, "tigela", 20),
            new Talento("pernas_de_cervo", Arvore.Utilidades, 2, 5, "galhada", 10),
            new Talento("lenhador_e_minerador", Arvore.Utilidades, 2, 3, "machado", 50),
            new Talento("vigor_de_ferro", Arvore.Utilidades, 2, 5, "raio", 20),
            new Talento("repouso_profundo", Arvore.Utilidades, 3, 3, "lua", 10),
            new Talento("colheita_farta", Arvore.Utilidades, 3, 3, "trigo", 15),
            new Talento("sangue_quente", Arvore.Utilidades, 3, 1, "chama", n => Idioma.T("talento.sangue_quente.efeito")),
        };

        /// <summary>
        /// ToDictionary throws on a repeated Id, which fails the class's static initialisation.
        /// </summary>
        internal static readonly Dictionary<string, Talento> PorId = Todos.ToDictionary(t => t.Id);

        /// <summary>
        /// Comprar indexes this by (int)Arvore, so ChavesDaArvore must list the trees in the order
        /// of the Arvore values.
        /// </summary>
        internal static string[] NomeArvore => Idioma.Lista(ChavesDaArvore);
        private static readonly string[] ChavesDaArvore = { "arvore.guerreiro", "arvore.arqueiro", "arvore.mago", "arvore.utilidades" };
        internal static readonly string[] IconeArvore = { "espada", "arco", "chama", "mochila" };

        // Talentos trocados de lugar: antigo → novo
        private static readonly (string, string)[] Trocados = {
            ("inspiracao_profunda", "afinidade_elemental"),
            ("passo_etereo", "olho_do_abismo"),
            ("escudo_de_mana", "sifao_de_eter"),
            ("nova_gelida", "juizo_final"),
        };

        internal static List<Talento> DaArvore(Arvore arvore, int fileira) =>
            Todos.Where(t => t.Arvore == arvore && t.Fileira == fileira).ToList();

        /// <summary>
        /// A null player, a missing key or a non-integer value all read as level 0.
        /// </summary>
        internal static int Nivel(Player player, Talento talento) =>
            player != null && player.m_customData.TryGetValue(talento.Chave, out string s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : 0;

        // Níveis gastos dentro de uma árvore.
        internal static int NiveisGastos(Player player, Arvore arvore) =>
            Todos.Where(t => t.Arvore == arvore).Sum(t => Nivel(player, t));

        // Uma fileira só abre quando a árvore soma os níveis do requisito.
        internal static bool FileiraAberta(Player player, Arvore arvore, int fileira) =>
            NiveisGastos(player, arvore) >= Requisito(fileira);

        /// <summary>
        /// Returns a localized message for every outcome; only the success path spends Essência and
        /// writes the level.
        /// </summary>
        internal static string Comprar(Player player, Talento talento)
        {
            int atual = Nivel(player, talento);
            long custo = Custo(talento, atual + 1);
            // Checked before the row and the payment, so buying past the cap never charges.
            if (atual >= talento.NiveisMax) return Idioma.T("catalogo.nivel_maximo", ("talento", talento.Nome));
            if (!FileiraAberta(player, talento.Arvore, talento.Fileira))
                return Idioma.T("catalogo.fileira_fechada", ("fileira", talento.Fileira), ("requisito", Requisito(talento.Fileira)), ("arvore", NomeArvore[(int)talento.Arvore]));
            // The level is written only after Gastar returns true, so a failed payment leaves it
            // unchanged.
            if (!Essencia.Gastar(player, custo)) return Idioma.T("catalogo.falta_essencia", ("talento", talento.Nome), ("nivel", atual + 1), ("custo", Essencia.Formatar(custo)));
            player.m_customData[talento.Chave] = (atual + 1).ToString(CultureInfo.InvariantCulture);
            return Idioma.T("catalogo.subiu", ("talento", talento.Nome), ("nivel", atual + 1));
        }
    }

    // Roda no instante em que o personagem nasce no mundo: o m_customData já veio do save.
    [HarmonyLib.HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    internal static class MigrarTalentos
    {
        private static void Postfix(Player __instance)
        {
            // Only the local player is migrated, and any error is logged so that it does not
            // escape the patched OnSpawned.
            try { if (__instance == Player.m_localPlayer) Catalogo.MigrarTrocados(__instance); }
            catch (System.Exception erro) { Plugin.Log.LogError($"Erro ao passar os níveis dos talentos trocados: {erro}"); }
        }
    }
}
