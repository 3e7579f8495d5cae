using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;

namespace Talentos
{
    // Texto da interface por idioma, lido de arquivos embutidos na DLL. Um texto sem tradução
    // no idioma escolhido aparece em inglês (e depois em português). Quando a chave nem existe,
    // o código é mostrado e um aviso vai para o log.
    internal static class Idioma
    {
        // Nome do arquivo é o código BCP 47 do idioma.
        internal static readonly string[] Codigos = ["pt-BR", "en", "es", "fr", "de", "ru", "pl", "zh-CN"];

        // Valor da config que segue o idioma do jogo.
        internal const string Automatico = "Auto";
        private const string PrefixoDoRecurso = "Talentos.Idiomas.";

        private static Dictionary<string, Dictionary<string, string>> textos;
        private static string atual;
        private static NumberFormatInfo formato;
        private static string formatoDe;
        private static string[] cadeia;
        private static string cadeiaDe;

        internal static event Action Mudou;

        internal static string Atual
        {
            get
            {
                // Null here means the game's Localization is not ready yet. The "en" below is
                // returned without being stored, so the choice is tried again on the next read.
                atual ??= Escolher();
                return atual ?? "en";
            }
        }

        private static string Escolher()
        {
            string escolha = Plugin.IdiomaDoMod?.Value;
            // A config value outside Codigos (Automatico included) falls through to the game's
            // language.
            if (escolha != null && Array.IndexOf(Codigos, escolha) >= 0)
            {
                return escolha;
            }
            if (Localization.m_instance == null)
            {
                return null;
            }
            // Game languages missing from DoJogo fall back to English.
            return DoJogo.TryGetValue(Localization.m_instance.GetSelectedLanguage(), out string codigo) ? codigo : "en";
        }

        private static readonly Dictionary<string, string> DoJogo = new()
        {
            ["Portuguese_Brazilian"] = "pt-BR",
            ["Portuguese_European"] = "pt-BR",
            ["English"] = "en",
            ["Spanish"] = "es",
            ["French"] = "fr",
            ["German"] = "de",
            ["Russian"] = "ru",
            ["Polish"] = "pl",
            ["Chinese"] = "zh-CN"
        };

        // Separador decimal e de milhar padrão de cada idioma.
        private static readonly Dictionary<string, string[]> Separadores = new()
        {
            ["pt-BR"] = [",", "."],
            ["en"] = [".", ","],
            ["es"] = [",", "."],
            ["fr"] = [",", "\u00A0"],
            ["de"] = [",", "."],
            ["ru"] = [",", "\u00A0"],
            ["pl"] = [",", "\u00A0"],
            ["zh-CN"] = [".", ","]
        };

        // Texto sem tradução: a chave aparece no lugar e uma linha vai para o log.
        // Uma linha por chave basta.
        private static readonly HashSet<string> Avisadas = [];

        // Listas já montadas, guardadas junto do idioma em que foram montadas.
        private static readonly Dictionary<string[], KeyValuePair<string, string[]>> Listas = [];

        internal static string T(string chave)
        {
            string traducao = Procurar(chave);
            if (traducao != null)
            {
                return traducao;
            }
            // HashSet.Add is false for a key already warned about, so each key is logged once per
            // session.
            if (Avisadas.Add(chave))
            {
                Plugin.Log.LogWarning("Texto sem tradução: " + chave);
            }
            return chave;
        }

        internal static string T(string chave, params (string, object)[] campos)
        {
            return Preencher(T(chave), campos);
        }

        // Vários textos montados de uma vez. Chave vazia fica vazia, sem gerar aviso.
        internal static string[] Lista(string[] chaves)
        {
            string idioma = Atual;
            // The key is the array instance, not its contents. Callers hit the cache only by
            // passing the same array, and the entry is rebuilt only when the language changes.
            if (Listas.TryGetValue(chaves, out KeyValuePair<string, string[]> cache) && cache.Key == idioma)
            {
                return cache.Value;
            }
            string[] textos = new string[chaves.Length];
            for (int i = 0; i < chaves.Length; i++)
            {
                textos[i] = chaves[i].Length == 0 ? "" : T(chaves[i]);
            }
            Listas[chaves] = new KeyValuePair<string, string[]>(idioma, textos);
            return textos;
        }

        // Troca nome e dica do modelo do efeito e também da instância que estiver ativa no
        // jogador local, que é outro objeto.
        internal static void NomearEfeito(StatusEffect modelo, int hash, string nome, string dica)
        {
            if (modelo != null)
            {
                modelo.m_name = nome;
                modelo.m_tooltip = dica;
            }
            StatusEffect ativo = Player.m_localPlayer != null
                ? Player.m_localPlayer.GetSEMan().GetStatusEffect(hash)
                : null;
            if (ativo != null && ativo != modelo)
            {
                ativo.m_name = nome;
                ativo.m_tooltip = dica;
            }
        }

        // Textos que variam com o número. {n} é o número. A forma do plural vem da
        // gramática de cada idioma.
        internal static string Plural(string chave, long n, params (string, object)[] campos)
        {
            string modelo = null;
            // Each language in the chain is tried with its own plural rule. Within a language, the
            // exact form comes first, then ".muitos".
            foreach (string codigo in Cadeia())
            {
                modelo = Buscar(codigo, chave + "." + Forma(codigo, n)) ?? Buscar(codigo, chave + ".muitos");
                if (modelo != null)
                {
                    break;
                }
            }
            // Sem nenhuma forma em nenhum idioma, T avisa da chave que falta.
            modelo ??= T(chave + ".muitos");
            // Fields go in before {n}, so a field named "n" takes its place.
            return Preencher(Preencher(modelo, campos), ("n", Inteiro(n)));
        }

        // Os números usam os separadores do idioma escolhido, não os da cultura do sistema.
        internal static string Numero(float valor)
        {
            // "0.#" keeps at most one decimal and drops a zero one: 3 gives "3", 1.5 gives "1,5"
            // in pt-BR.
            return valor.ToString("0.#", Formato);
        }

        internal static string Inteiro(long valor)
        {
            // N0 groups thousands with the language separator: 12345 gives "12.345" in de and "12
            // 345" (no-break space) in fr.
            return valor.ToString("N0", Formato);
        }

        internal static string Num(float valor, string padrao)
        {
            return valor.ToString(padrao, Formato);
        }

        internal static NumberFormatInfo Formato
        {
            get
            {
                string idioma = Atual;
                if (formato == null || formatoDe != idioma)
                {
                    // InvariantCulture's NumberFormat is read-only, so the separators are set on a
                    // clone. The clone is rebuilt only when Atual changes.
                    formato = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
                    string[] separador = Separadores.TryGetValue(idioma, out string[] s) ? s : Separadores["en"];
                    formato.NumberDecimalSeparator = separador[0];
                    formato.NumberGroupSeparator = separador[1];
                    formatoDe = idioma;
                }
                return formato;
            }
        }

        internal static void RegistrarConfig(ConfigFile arquivo)
        {
            config = arquivo;
            Localization.OnLanguageChange += Recarregar;
        }

        private static ConfigFile config;

        internal static void Recarregar()
        {
            // Cleared first so that everything below reads the new language. The text files are
            // not read again, because textos stays loaded.
            atual = null;
            TraduzirConfig();
            // Each handler runs in its own try, so one that throws does not stop the others.
            foreach (Action pedido in Mudou?.GetInvocationList() ?? [])
            {
                try
                {
                    pedido();
                }
                catch (Exception erro)
                {
                    Plugin.Log.LogWarning($"Erro ao trocar o idioma: {erro}");
                }
            }
            // Runs last, after the config text and the handlers already use the new language.
            Janela.RemontarSeAberta();
        }

        // Troca categoria, nome e descrição das opções mostradas no ConfigurationManager pelas
        // traduções; sem tradução fica o texto original. A categoria usa a chave "cfg.<seção>"
        // e cada opção "cfg.<seção>.<opção>", com ".desc" para a descrição.
        private static void TraduzirConfig()
        {
            if (config == null)
            {
                return;
            }
            // Only entries tagged with ConfigurationManagerAttributes are changed. Procurar is
            // used instead of T so a missing translation keeps the original text without a log
            // line.
            foreach (ConfigDefinition definicao in config.Keys.ToList())
            {
                ConfigEntryBase entrada = config[definicao];
                if (entrada.Description.Tags?.OfType<ConfigurationManagerAttributes>().FirstOrDefault() is ConfigurationManagerAttributes atributos)
                {
                    string categoria = "cfg." + Slug(definicao.Section);
                    string opcao = categoria + "." + Slug(definicao.Key);
                    atributos.Category = Procurar(categoria) ?? definicao.Section;
                    atributos.DispName = Procurar(opcao) ?? definicao.Key;
                    atributos.Description = Procurar(opcao + ".desc") ?? entrada.Description.Description;
                }
            }
        }

        // A chave de tradução sai do nome da opção: minúsculas, sem acento, tudo que não for
        // letra ou número vira um único "_".
        internal static string Slug(string texto)
        {
            // Example: "Dano Recebido (Iluminado)" gives "dano_recebido_iluminado". Separators at
            // the start or end leave no "_".
            StringBuilder saida = new();
            bool separou = false;
            foreach (char caractere in texto.ToLowerInvariant())
            {
                // The two strings pair up by position and must stay the same length. Other
                // non-ASCII letters count as separators.
                int acentuado = "áàâãäéèêëíìîïóòôõöúùûüç".IndexOf(caractere);
                char limpo = acentuado >= 0 ? "aaaaaeeeeiiiiooooouuuuc"[acentuado] : caractere;
                if (limpo is >= 'a' and <= 'z' || limpo is >= '0' and <= '9')
                {
                    if (separou && saida.Length > 0)
                    {
                        saida.Append('_');
                    }
                    saida.Append(limpo);
                    separou = false;
                }
                else
                {
                    separou = true;
                }
            }
            return saida.ToString();
        }

        private static string[] Cadeia()
        {
            string idioma = Atual;
            // Português fica depois do inglês: os idiomas sem tradução de um texto novo
            // pegam o texto em inglês, não em português.
            if (cadeia == null || cadeiaDe != idioma)
            {
                // Distinct stops "en" or "pt-BR" from being searched twice when it is the chosen
                // language.
                cadeia = new[] { idioma, "en", "pt-BR" }.Distinct().ToArray();
                cadeiaDe = idioma;
            }
            return cadeia;
        }

        private static string Procurar(string chave)
        {
            foreach (string codigo in Cadeia())
            {
                if (Buscar(codigo, chave) is string traducao)
                {
                    return traducao;
                }
            }
            return null;
        }

        private static string Buscar(string codigo, string chave)
        {
            // The files are read once, on the first lookup.
            textos ??= Carregar();
            return textos.TryGetValue(codigo, out Dictionary<string, string> tabela) && tabela.TryGetValue(chave, out string traducao)
                ? traducao
                : null;
        }

        // Forma do plural pela gramática de cada idioma; o chinês tem uma só.
        private static string Forma(string codigo, long n)
        {
            // Math.Abs throws OverflowException for long.MinValue.
            n = Math.Abs(n);
            long resto10 = n % 10;
            long resto100 = n % 100;
            // Examples: 22 and 103 give true; 12 to 14 and 112 give false.
            bool poucos = resto10 is >= 2 and <= 4 && !(resto100 is >= 12 and <= 14);
            switch (codigo)
            {
                case "ru":
                    // ru: 1, 21, 101 give "um", 11 gives "muitos", 22 gives "poucos", 25 gives
                    // "muitos".
                    return resto10 == 1 && resto100 != 11 ? "um" : (poucos ? "poucos" : "muitos");
                case "pl":
                    // pl: only 1 itself is "um"; 21 is "muitos" and 22 is "poucos".
                    return n == 1 ? "um" : (poucos ? "poucos" : "muitos");
                case "fr":
                    // fr: 0 and 1 both take the singular.
                    return n <= 1 ? "um" : "muitos";
                case "zh-CN":
                    return "muitos";
                default:
                    return n == 1 ? "um" : "muitos";
            }
        }

        private static string Preencher(string texto, params (string chave, object valor)[] campos)
        {
            // With no '{' in the text, nothing can match, so the copy is skipped.
            if (campos == null || campos.Length == 0 || texto.IndexOf('{') < 0)
            {
                return texto;
            }
            StringBuilder saida = new(texto);
            foreach ((string chave, object valor) campo in campos)
            {
                // Valores numéricos saem com o separador decimal do idioma.
                string valor = Convert.ToString(campo.valor, Formato);
                saida.Replace("{" + campo.chave + "}", valor);
            }
            return saida.ToString();
        }

        // Arquivos de texto embutidos na DLL, agrupados pela pasta de cada idioma.
        // Formato "chave = texto"; "\n" quebra linha no meio da frase.
        private static Dictionary<string, Dictionary<string, string>> Carregar()
        {
            Dictionary<string, Dictionary<string, string>> todas = [];
            Assembly assembly = typeof(Idioma).Assembly;
            foreach (string recurso in assembly.GetManifestResourceNames().Where(r => r.StartsWith(PrefixoDoRecurso, StringComparison.Ordinal)))
            {
                string nome = recurso.Substring(PrefixoDoRecurso.Length);
                // The part before the first slash is the language code. A resource with no code is
                // skipped.
                int separador = nome.IndexOfAny(['\\', '/']);
                if (separador <= 0)
                {
                    continue;
                }
                string codigo = nome.Substring(0, separador);
                if (!todas.TryGetValue(codigo, out Dictionary<string, string> tabela))
                {
                    todas[codigo] = tabela = [];
                }
                using Stream entrada = assembly.GetManifestResourceStream(recurso);
                using StreamReader leitor = new(entrada, Encoding.UTF8);
                int linha = 0;
                for (string bruto; (bruto = leitor.ReadLine()) != null;)
                {
                    linha++;
                    string l = bruto.Trim();
                    if (l.Length == 0 || l[0] == '#')
                    {
                        continue;
                    }
                    // The separator is " = " with spaces, and only the first one counts, so the
                    // text itself may contain " = ".
                    int igual = l.IndexOf(" = ", StringComparison.Ordinal);
                    if (igual <= 0)
                    {
                        Plugin.Log.LogWarning($"{nome}:{linha}: linha sem \" = \"");
                        continue;
                    }
                    string chave = l.Substring(0, igual).Trim();
                    // The later line wins, after the warning.
                    if (tabela.ContainsKey(chave))
                    {
                        Plugin.Log.LogWarning($"{nome}:{linha}: chave repetida {chave}");
                    }
                    // The two-character sequence \n in the file becomes a real line break.
                    tabela[chave] = l.Substring(igual + 3).Trim().Replace("\\n", "\n");
                }
            }
            return todas;
        }
    }

    // Recarrega os textos sempre que o menu principal abre.
    [HarmonyPatch(typeof(FejdStartup), nameof(FejdStartup.Awake))]
    internal static class IdiomaNoMenu
    {
        private static void Postfix()
        {
            Idioma.Recarregar();
        }
    }
}
