/*
 * Keeps the talent catalogue, the boss list and two test console commands for the local player.
 * Talent levels and boss defeats live as string keys in that player's m_customData: Nivel parses a
 * level, and Comprar checks the level cap, then the row requirement, then spends Essence before
 * writing level + 1. A boss is marked when the routed RPC registered at Game.Start reaches
 * RPC_Derrotado, and Chefes.D then reads that key for the resistance and jump patches. The test
 * command works out the Essence needed to buy everything from the same cost tables, marks every
 * boss directly and resets the class-mode cooldown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Talentos
{
    // O catálogo da Árvore da Essência: 4 árvores x 3 fileiras. Cada fileira só abre com uma
    // quantidade de níveis gastos na mesma árvore (Plugin.RequisitoFileira). A lista cabe num personagem
    // sozinho: cada talento é uma chave do m_customData dele.
    internal static class Catalogo
    {
        /// <summary>
        /// Cost per level for every talent in a row, read from the config entry on each call so a
        /// changed value applies to the next purchase. The array is indexed by the row number
        /// itself (1 to 3), not by row minus one.
        /// </summary>
        internal static int Custo(int fileira)
        {
            return Plugin.CustoFileira[fileira].Value;
        }

        /// <summary>
        /// Row 1, and any number below it, is always open with a requirement of 0; higher rows read
        /// their threshold from config. For example, if row 2 asks for 5, it opens once 5 levels
        /// are spent in that tree.
        /// </summary>
        internal static int Requisito(int fileira)
        {
            return fileira <= 1 ? 0 : Plugin.RequisitoFileira[fileira].Value;
        }

        /// <summary>
        /// At most one decimal, with a Brazilian comma: 2.5 becomes "2,5" and 3.0 becomes "3".
        /// </summary>
        internal static string Numero(float valor)
        {
            return valor.ToString("0.#", PtBr);
        }

        /// <summary>
        /// Shows the currently configured shortcut; a null config entry shows "?" instead of
        /// throwing.
        /// </summary>
        private static string Tecla(ConfigEntry<KeyboardShortcut> tecla)
        {
            return tecla?.Value.ToString() ?? "?";
        }

        /// <summary>
        /// Indexed by (int)talento.Arvore in Comprar, so the order here must follow the integer
        /// values of Arvore.
        /// </summary>
        internal static readonly string[] NomeArvore =
            { "Guerreiro", "Arqueiro", "Mago", "Utilidades" };
        internal static readonly string[] IconeArvore =
            { "espada", "arco", "chama", "mochila" };

        /// <summary>
        /// Held once so formatted numbers use a comma whatever the machine's locale is.
        /// </summary>
        private static readonly System.Globalization.CultureInfo PtBr =
            new System.Globalization.CultureInfo("pt-BR");

        /// <summary>
        /// Each entry gives id, tree, row (1 to 3), display name, maximum level and icon, then
        /// either sign, amount per level, unit and text, or a lambda that builds the text from
        /// level n. Ids must be unique, because PorId is built with ToDictionary and throws on a
        /// duplicate while the class initialises; they are also the strings that patches pass to
        /// Efeitos.N. The Nova Gélida lambda indexes {30, 50, 80} with n - 1, so it needs n from 1
        /// to 3.
        /// </summary>
        internal static readonly List<Talento> Todos = new List<Talento>
        {
            // Guerreiro
            new Talento("forca_bruta", Arvore.Guerreiro, 1, "Força Bruta", 5, "punho",
                "+", 3f, "%", "de dano corpo a corpo"),
            new Talento("couro_de_troll", Arvore.Guerreiro, 1, "Couro de Troll", 5, "coracao",
                "+", 3f, "", "de vida máxima"),
            new Talento("folego_de_guerra", Arvore.Guerreiro, 1, "Fôlego de Guerra", 5, "vento",
                "−", 3f, "%", "de vigor nos ataques corpo a corpo"),
            new Talento("muralha_de_escudos", Arvore.Guerreiro, 2, "Muralha de Escudos", 3, "escudo",
                n => "+" + 10 * n + "% de bloqueio e −" + 5 * n + "% de vigor ao bloquear"),
            new Talento("aparo_perfeito", Arvore.Guerreiro, 2, "Aparo Perfeito", 3, "espada",
                "+", 20f, "%", "na janela de aparo"),
            new Talento("golpe_atordoante", Arvore.Guerreiro, 2, "Golpe Atordoante", 3, "faisca",
                "+", 15f, "%", "de atordoamento causado"),
            new Talento("sede_de_sangue", Arvore.Guerreiro, 3, "Sede de Sangue", 3, "gota",
                "", 2f, "%", "do dano corpo a corpo vira vida"),
            new Talento("golpe_de_misericordia", Arvore.Guerreiro, 3, "Golpe de Misericórdia", 3, "caveira",
                "+", 10f, "%", "de dano em alvo com menos de 30% de vida"),
            new Talento("valhalla_pode_esperar", Arvore.Guerreiro, 3, "Valhalla Pode Esperar", 1, "asas",
                n => "abaixo de 20% de vida: metade do vigor e 30% menos dano por 8 s (recarga de 5 min)"),
            // Arqueiro
            new Talento("olho_de_aguia", Arvore.Arqueiro, 1, "Olho de Águia", 5, "olho",
                "+", 3f, "%", "de dano com arco e besta"),
            new Talento("mao_firme", Arvore.Arqueiro, 1, "Mão Firme", 5, "mao",
                "−", 3f, "%", "no tempo para puxar o arco"),
            new Talento("respiracao_controlada", Arvore.Arqueiro, 1, "Respiração Controlada", 5, "vento",
                "−", 3f, "%", "de vigor ao puxar e segurar o arco"),
            new Talento("cacador_silencioso", Arvore.Arqueiro, 2, "Caçador Silencioso", 3, "adaga",
                "+", 15f, "%", "de dano no ataque furtivo"),
            new Talento("flecha_certeira", Arvore.Arqueiro, 2, "Flecha Certeira", 3, "flecha",
                "+", 10f, "%", "de velocidade da flecha"),
            new Talento("aljava_infinita", Arvore.Arqueiro, 2, "Aljava Infinita", 3, "infinito",
                "", 10f, "%", "de chance de não gastar a flecha"),
            new Talento("passos_de_cacador", Arvore.Arqueiro, 3, "Passos de Caçador", 3, "pegadas",
                "−", 10f, "%", "na lentidão com o arco puxado"),
            new Talento("tiro_de_longe", Arvore.Arqueiro, 3, "Tiro de Longe", 3, "alvo",
                "+", 10f, "%", "de dano em alvos a mais de 25 m"),
            new Talento("rota_de_fuga", Arvore.Arqueiro, 3, "Rota de Fuga", 1, "corrida",
                n => "golpe corpo a corpo recebido: +40% de velocidade por 4 s (recarga de 1 min)"),
            // Mago
            new Talento("reserva_arcana", Arvore.Mago, 1, "Reserva Arcana", 5, "frasco",
                "+", 24f, "", "de eitr máximo"),
            new Talento("fluxo_de_eter", Arvore.Mago, 1, "Fluxo de Éter", 5, "ondas",
                "+", 10f, "%", "de regeneração de eitr"),
            new Talento("foco_elemental", Arvore.Mago, 1, "Foco Elemental", 5, "cristal",
                "+", 5f, "%", "de dano mágico"),
            new Talento("economia_arcana", Arvore.Mago, 2, "Economia Arcana", 3, "moeda",
                "−", 5f, "%", "de eitr gasto por magia"),
            new Talento("inspiracao_profunda", Arvore.Mago, 2, "Inspiração Profunda", 3, "livro",
                "+", 10f, "%", "de ganho de Inspiração (com tomo)"),
            new Talento("passo_etereo", Arvore.Mago, 2, "Passo Etéreo", 3, "teleporte",
                n => "magia (tecla " + Tecla(Plugin.TeclaPassoEtereo) + "): teleporte de " + (4 + 2 * n) + " m, 20 de eitr"),
            new Talento("escudo_de_mana", Arvore.Mago, 3, "Escudo de Mana", 3, "escudogota",
                "", 10f, "%", "do dano recebido sai do eitr"),
            new Talento("nova_gelida", Arvore.Mago, 3, "Nova Gélida", 3, "floco",
                n => "magia (tecla " + Tecla(Plugin.TeclaNovaGelida) + "): "
                     + new[] { 30, 50, 80 }[n - 1] + " de gelo a 6 m e 50% mais lento por 4 s, 40 de eitr"),
            new Talento("barreira_arcana", Arvore.Mago, 3, "Barreira Arcana", 3, "hexagono",
                n => "magia (tecla " + Tecla(Plugin.TeclaBarreiraArcana) + "): escudo de "
                     + 60 * n + " por 6 s, 30 de eitr"),
            // Utilidades
            new Talento("costas_de_mula", Arvore.Utilidades, 1, "Costas de Mula", 5, "mochila",
                "+", 40f, "", "de peso carregado"),
            new Talento("folego_de_corredor", Arvore.Utilidades, 1, "Fôlego de Corredor", 5, "vento",
                n => n >= 5 ? "correr não gasta vigor" : "−" + 20 * n + "% de vigor ao correr"),
            new Talento("barriga_cheia", Arvore.Utilidades, 1, "Barriga Cheia", 5, "tigela",
                "+", 40f, "%", "de duração da comida"),
            new Talento("pernas_de_cervo", Arvore.Utilidades, 2, "Pernas de Cervo", 5, "galhada",
                "+", 10f, "%", "de velocidade de movimento"),
            new Talento("lenhador_e_minerador", Arvore.Utilidades, 2, "Lenhador e Minerador", 3, "machado",
                "+", 50f, "%", "de dano em árvores e minérios"),
            new Talento("vigor_de_ferro", Arvore.Utilidades, 2, "Vigor de Ferro", 5, "raio",
                "+", 20f, "", "de vigor máximo"),
            new Talento("repouso_profundo", Arvore.Utilidades, 3, "Repouso Profundo", 3, "lua",
                "+", 10f, " min", "de Descansado"),
            new Talento("colheita_farta", Arvore.Utilidades, 3, "Colheita Farta", 3, "trigo",
                "", 15f, "%", "de chance de item extra ao colher"),
            new Talento("sangue_quente", Arvore.Utilidades, 3, "Sangue Quente", 1, "chama",
                n => "imune a Frio e Congelando"),
        };

        /// <summary>
        /// Lookup used by Efeitos.N; an id missing from the catalogue throws KeyNotFoundException.
        /// </summary>
        internal static readonly Dictionary<string, Talento> PorId = Todos.ToDictionary(t => t.Id);

        /// <summary>
        /// Talents of one tree and row in declaration order, as a new list on each call.
        /// </summary>
        internal static List<Talento> DaArvore(Arvore arvore, int fileira)
        {
            return Todos.Where(t => t.Arvore == arvore && t.Fileira == fileira).ToList();
        }

        /// <summary>
        /// Gives 0 for a null player, a missing key or text that is not an integer. The invariant
        /// culture matches how Comprar writes the value, so it reads back the same.
        /// </summary>
        internal static int Nivel(Player player, Talento talento)
        {
            return player != null && player.m_customData.TryGetValue(talento.Chave, out string valor)
                && int.TryParse(valor, System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int nivel) ? nivel : 0;
        }

        /// <summary>
        /// Counts levels, not Essence spent: Força Bruta at 3 plus Couro de Troll at 2 gives 5 for
        /// Guerreiro.
        /// </summary>
        internal static int NiveisGastos(Player player, Arvore arvore)
        {
            return Todos.Where(t => t.Arvore == arvore).Sum(t => Nivel(player, t));
        }

        internal static bool FileiraAberta(Player player, Arvore arvore, int fileira)
        {
            return NiveisGastos(player, arvore) >= Requisito(fileira);
        }

        /// <summary>
        /// Returns a message for the player whether the purchase works or not. Essence is spent
        /// only after the cap and row checks pass, and the level is written only when Gastar
        /// reports success, so a failed purchase changes nothing.
        /// </summary>
        internal static string Comprar(Player player, Talento talento)
        {
            int nivel = Nivel(player, talento);
            // Same value as Custo(talento.Fileira), read here directly.
            int custo = Plugin.CustoFileira[talento.Fileira].Value;
            if (nivel >= talento.NiveisMax)
                return talento.Nome + " já está no nível máximo.";
            if (!FileiraAberta(player, talento.Arvore, talento.Fileira))
                return "A fileira " + talento.Fileira + " abre com " + Requisito(talento.Fileira)
                       + " níveis gastos em " + NomeArvore[(int)talento.Arvore] + ".";
            // Example: a level-2 talent with maximum 5 in an open row costs the row price; if
            // Gastar takes it, the key becomes "3".
            if (!Essencia.Gastar(player, custo))
                return "Falta Essência: " + talento.Nome + " custa " + Essencia.Formatar(custo) + ".";
            player.m_customData[talento.Chave] = (nivel + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            return talento.Nome + " subiu para o nível " + (nivel + 1) + ".";
        }
    }

    /// <summary>
    /// One boss: the id, the display name, the text of its permanent attribute, the names that
    /// identify it, and the m_customData key that marks its defeat.
    /// </summary>
    internal sealed class Chefe
    {
        internal string Id, Nome, Atributo;
        internal string[] NomesInternos;
        internal string Chave;

        internal Chefe(string id, string nome, string atributo, params string[] nomesInternos)
        {
            Id = id;
            Nome = nome;
            Atributo = atributo;
            NomesInternos = nomesInternos;
            // Only the presence of this key counts as defeated; its value is not read.
            Chave = "evlalin.talentos.chefe." + id;
        }
    }

    // Os 8 chefes. O atributo declarado em cada um é o que o código efetivamente aplica.
    internal static class Chefes
    {
        /// <summary>
        /// Atributo is display text only. The effects come from the patches that call Chefes.D with
        /// these ids, such as the multipliers in ResistenciasDosChefes and PuloDeEikthyr. Kall
        /// lists two internal names, and either one matches.
        /// </summary>
        internal static readonly List<Chefe> Todos = new List<Chefe>
        {
            new Chefe("eikthyr", "Eikthyr",
                "+7,5 de vigor máximo e −5% de vigor ao correr e pular", "$enemy_eikthyr"),
            new Chefe("anciao", "Ancião",
                "+7,5 de vida máxima e +12,5% de dano em árvores", "$enemy_gdking"),
            new Chefe("massa_ossea", "Massa Óssea",
                "+12,5% de resistência a veneno", "$enemy_bonemass"),
            new Chefe("moder", "Moder",
                "+12,5% de resistência a gelo", "$enemy_dragon"),
            new Chefe("yagluth", "Yagluth",
                "+12,5% de resistência a fogo", "$enemy_goblinking"),
            new Chefe("rainha", "A Rainha",
                "+10 de eitr máximo", "$enemy_seekerqueen"),
            new Chefe("fader", "Fader",
                "+2,5% de dano em todos os ataques", "$enemy_fader"),
            new Chefe("kall", "Kall Fimbulbringer",
                "+5% de resistência a dano físico", "$enemy_frozenking", "$enemy_frozenking_p3"),
        };

        /// <summary>
        /// Used by D and RPC_Derrotado; D throws on an id not listed here, while the RPC handler
        /// just ignores it.
        /// </summary>
        private static readonly Dictionary<string, Chefe> PorId = Todos.ToDictionary(c => c.Id);

        internal static Chefe PorNomeInterno(string nome)
        {
            // First boss whose name list contains the given name, or null when none does.
            return Todos.FirstOrDefault(c => c.NomesInternos.Contains(nome));
        }

        internal static bool Derrotado(Player player, Chefe chefe)
        {
            return player != null && player.m_customData.ContainsKey(chefe.Chave);
        }

        /// <summary>
        /// Shorthand used by the patches for the local player; false while there is no local
        /// player.
        /// </summary>
        internal static bool D(string id)
        {
            return Derrotado(Player.m_localPlayer, PorId[id]);
        }

        /// <summary>
        /// The same string is used to register the handler and must be used to send the call.
        /// </summary>
        internal const string RpcDerrotado = "evlalin.talentos.ChefeDerrotado";

        /// <summary>
        /// The sender argument is not used. An unknown id, a missing local player or a boss already
        /// marked returns early, so the message and window refresh happen only the first time.
        /// </summary>
        internal static void RPC_Derrotado(long remetente, string id)
        {
            Player player = Player.m_localPlayer;
            if (player == null || !PorId.TryGetValue(id, out Chefe chefe) || Derrotado(player, chefe))
                return;
            // Any value works; Derrotado only checks that the key exists.
            player.m_customData[chefe.Chave] = "1";
            player.Message(MessageHud.MessageType.Center, chefe.Nome + " derrotado! Atributo permanente: " + chefe.Atributo);
            Janela.AtualizarSeAberta();
        }
    }

    [HarmonyPatch(typeof(Game), nameof(Game.Start))]
    internal static class RegistrarRpcChefes
    {
        /// <summary>
        /// Registers the handler each time Game.Start finishes, so a routed call carrying a boss id
        /// reaches RPC_Derrotado.
        /// </summary>
        private static void Postfix()
        {
            ZRoutedRpc.instance.Register<string>(Chefes.RpcDerrotado, Chefes.RPC_Derrotado);
        }
    }

    // Resistências dos chefes derrotados: reduz cada tipo de dano recebido pelo jogador local.
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    internal static class ResistenciasDosChefes
    {
        /// <summary>
        /// Cuts each damage type before the hit is applied: 0.875 removes 12.5%, so 40 poison
        /// becomes 35. For Kall, 0.95 applies to blunt, slash and pierce, so 100 slash becomes 95.
        /// Other damage types pass unchanged.
        /// </summary>
        private static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || !Efeitos.EhLocal(__instance))
                return;
            if (Chefes.D("massa_ossea")) hit.m_damage.m_poison *= 0.875f;
            if (Chefes.D("moder")) hit.m_damage.m_frost *= 0.875f;
            if (Chefes.D("yagluth")) hit.m_damage.m_fire *= 0.875f;
            if (Chefes.D("kall"))
            {
                hit.m_damage.m_blunt *= 0.95f;
                hit.m_damage.m_slash *= 0.95f;
                hit.m_damage.m_pierce *= 0.95f;
            }
        }
    }

    // Pulo: Eikthyr derrotado gasta 5% menos vigor.
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyJumpStaminaUsage))]
    internal static class PuloDeEikthyr
    {
        private static void Postfix(SEMan __instance, ref float staminaUse)
        {
            // Example: a jump that costs 20 stamina costs 19 once Eikthyr is marked.
            if (Efeitos.EhLocal(__instance.m_character) && Chefes.D("eikthyr"))
                staminaUse *= 0.95f;
        }
    }

    // Comandos de teste da Árvore da Essência.
    // "test-adm" põe Essência para comprar tudo — talentos, poderes até o nível 5, Potência das armas e ramos —,
    // libera todos os chefes e zera a recarga do modo de classe. "test-recarga" liga/desliga a recarga.
    internal sealed class ComandoTeste : ConsoleCommand
    {
        public override string Name => "test-adm";
        public override string Help => "Árvore da Essência: Essência para completar as árvores e os atributos de todos os chefes";

        private static readonly Poder[] PoderesDeClasse = { Poder.Berserker, Poder.Vigilante, Poder.Iluminado };
        private const int NiveisDePoder = 5;

        /// <summary>
        /// Adds both test commands to the console.
        /// </summary>
        internal static void Registrar()
        {
            CommandManager.Instance.AddConsoleCommand(new ComandoTeste());
            CommandManager.Instance.AddConsoleCommand(new ComandoSemRecarga());
        }

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                Console.instance.Print("Entre no mundo antes de usar o test-adm.");
                return;
            }

            // Summed as long so large config costs cannot overflow int: each talent adds its
            // maximum level times its row cost, so 5 levels at cost 2 add 10.
            long talentos = Catalogo.Todos.Sum(t => (long)t.NiveisMax * Catalogo.Custo(t.Fileira));
            long poderes = 0;
            // Starts at level 2, so level 1 adds no cost here; each level's cost is counted once
            // for each of the three class powers.
            for (int nivel = 2; nivel <= NiveisDePoder; nivel++)
                poderes += Poderes.CustoDoNivel(nivel) * PoderesDeClasse.Length;
            // Armas (nível de Potência) e as três árvores de ramos de cada arma.
            for (int nivel = 2; nivel <= 8; nivel++)
                poderes += ArmasEspectrais.CustoDoNivel(nivel) * ArmasEspectrais.Todas.Count;
            long ramos = 0;
            foreach (ArmaEspectral arma in ArmasEspectrais.Todas)
                for (int no = 0; no < 3; no++)
                    for (int nivel = 1; nivel <= Ramos.MaxDoNo(arma, no); nivel++)
                        ramos += Ramos.Custo(no, nivel) * Ramos.Todos.Count;
            // From here, poderes also holds weapon Potência and branch costs, which is the total
            // the console line reports as the powers part.
            poderes += ramos;
            // Adds the whole total in one call, enough to buy every talent, power, weapon level
            // and branch counted above.
            Essencia.Adicionar(player, talentos + poderes);
            // Writes the keys directly rather than going through RPC_Derrotado, so no per-boss
            // message is shown.
            foreach (Chefe chefe in Chefes.Todos)
                player.m_customData[chefe.Chave] = "1";
            Poderes.ZerarRecarga(player);
            Janela.AtualizarSeAberta();

            string quanto = "+" + Essencia.Formatar(talentos + poderes) + " Essência de Valheim e os " + Chefes.Todos.Count + " chefes liberados";
            player.Message(MessageHud.MessageType.Center, quanto);
            Console.instance.Print("test-adm: " + quanto + " (talentos " + Essencia.Formatar(talentos) + "; poderes até o nível " + NiveisDePoder + ", "
                + "Potência das armas até o 8 e todos os ramos " + Essencia.Formatar(poderes) + "). Recarga do poder zerada.");
        }
    }

    internal sealed class ComandoSemRecarga : ConsoleCommand
    {
        public override string Name => "test-recarga";
        public override string Help => "Árvore da Essência: liga/desliga a recarga do modo de classe (para testes)";

        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                Console.instance.Print("Entre no mundo antes de usar o test-recarga.");
                return;
            }
            // AlternarSemRecarga flips the setting for this player; true means cooldown is now
            // off, which picks the message.
            string estado = Poderes.AlternarSemRecarga(player)
                ? "Modo de classe sem recarga (digite test-recarga de novo para voltar ao normal)"
                : "Recarga do modo de classe de volta ao normal";
            player.Message(MessageHud.MessageType.Center, estado);
            Console.instance.Print("test-recarga: " + estado + ".");
            // Refreshes the window, if it is open, so it shows the new cooldown state.
            Janela.AtualizarSeAberta();
        }
    }
}
