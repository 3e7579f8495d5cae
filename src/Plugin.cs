/*
 * Loads the mod's settings and starts its systems: at load it binds every config entry into static
 * fields that other classes read through .Value, then starts the mod's other parts and applies the
 * Harmony patches. Entries fall into two groups. Balance values are marked admin-only through
 * Jotunn's attributes. Interface and visual values stay local to each player. Awake's order
 * matters: it reads the mod version saved in the cfg header before any Bind, migrates one stale
 * value, drops three orphaned keys and hooks a SettingChanged handler that reloads the language or
 * invalidates essence values. The registrations and PatchAll run only after that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Utils;
using UnityEngine;

namespace Talentos
{
    /// <summary>
    /// Jotunn's NetworkCompatibility with EveryoneMustHaveMod and Minor strictness requires the mod
    /// on server and clients, with matching major and minor version numbers.
    /// </summary>
    [BepInPlugin(Guid, Nome, Versao)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Guid also serves as the Harmony instance id below, so this plugin's patches are grouped
        /// under it.
        /// </summary>
        public const string Guid = "evlalin.talentos";
        public const string Nome = "Árvore da Essência de Valheim";
        /// <summary>
        /// Versao is what BepInEx writes into the cfg header, and VersaoDoCfg parses it back out on
        /// the next load.
        /// </summary>
        public const string Versao = "0.9.26";

        private readonly Harmony harmony = new Harmony(Guid);
        /// <summary>
        /// Static so other classes can log through it. Awake assigns it before any Log call,
        /// including the migration message.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Every entry is static and stays null until Awake binds it. Callers read .Value at the
        /// moment of use, so a changed value takes effect without a restart of this class.
        /// </summary>
        internal static ConfigEntry<string> ValoresPorEstrela;
        internal static ConfigEntry<float> DivisorVidaBase;

        internal static ConfigEntry<int> EssenciaPrimeiroChefe;
        internal static ConfigEntry<int> SomaPorChefe;
        internal static ConfigEntry<float> ParteDoTrofeu;
        internal static ConfigEntry<float> MateriaisDoChefe;
        internal static ConfigEntry<float> ParteDaInvocacao;

        internal static ConfigEntry<float> FatorDosDrops;
        internal static ConfigEntry<float> EssenciaPorMoeda;
        internal static ConfigEntry<string> ValoresFixos;

        internal static ConfigEntry<float> AumentoPorNivel;
        /// <summary>
        /// Indexed by row number, not from zero. Awake fills CustoFileira[1..3] and
        /// RequisitoFileira[2..3], so the remaining slots stay null.
        /// </summary>
        internal static ConfigEntry<int>[] CustoFileira = new ConfigEntry<int>[4];
        internal static ConfigEntry<int>[] RequisitoFileira = new ConfigEntry<int>[4];

        internal static ConfigEntry<int> CustoDoNivel2Poder;
        internal static ConfigEntry<float> MultiplicadorDoPoder;
        internal static ConfigEntry<float> DuracaoPorNivel;
        internal static ConfigEntry<float> RecargaPoder;
        internal static ConfigEntry<float> DanoPorFlechaVigilante;
        internal static ConfigEntry<float> VelocidadeBerserker;

        internal static ConfigEntry<float> FracaoDoBioma;
        internal static ConfigEntry<float> BonusPorNivelArma;
        internal static ConfigEntry<int> CustoDoNivel2Arma;
        internal static ConfigEntry<float> MultiplicadorDaArma;
        internal static ConfigEntry<float> DanoExtraDoGelo;
        internal static ConfigEntry<float> CongelarSemNoDoGelo;
        internal static ConfigEntry<float> PisoDaEssencia;
        internal static ConfigEntry<float> EitrDaEssencia;
        internal static ConfigEntry<float> EitrPorNivelDaEssencia;
        internal static ConfigEntry<float> AreaDoRaio;
        internal static ConfigEntry<float> DanoEmAreaDoRaio;
        internal static ConfigEntry<float> ChanceDeCadeiaDoRaio;
        internal static ConfigEntry<float> EsperaDaTrocaEmCombate;
        internal static ConfigEntry<float> DefesaDaEspada;
        internal static ConfigEntry<float> DefesaDaEssencia;
        /// <summary>
        /// One entry per node kind in a weapon branch: index 0 is the element node, 1 the first
        /// effect, 2 the second.
        /// </summary>
        internal static ConfigEntry<int>[] PrecoDoNo = new ConfigEntry<int>[3];
        internal static ConfigEntry<float> MultiplicadorDoRamo;

        internal static ConfigEntry<float> RaioDoCirculo;
        internal static ConfigEntry<float> DanoDoCirculo;
        internal static ConfigEntry<float> CuraDoCirculo;
        internal static ConfigEntry<float> EitrDoMago;
        internal static ConfigEntry<float> DanoRecebidoIluminado;
        internal static ConfigEntry<float> EitrDoJuizo;
        internal static ConfigEntry<float> RecargaDoJuizo;
        internal static ConfigEntry<float> TetoDoJuizo;
        internal static ConfigEntry<float> AreaDoJuizo;
        internal static ConfigEntry<float> EitrDoOlho;
        internal static ConfigEntry<float> RecargaDoOlho;
        internal static ConfigEntry<float> DuracaoDoOlho;
        internal static ConfigEntry<float> ApagarDoOlho;
        internal static ConfigEntry<float> RaioDoOlho;
        internal static ConfigEntry<float> DuracaoDaBarreira;
        internal static ConfigEntry<float> AbsorcaoDaBarreira;
        internal static ConfigEntry<float> BarraX;
        internal static ConfigEntry<float> BarraY;
        internal static ConfigEntry<float> QuadrosX;
        internal static ConfigEntry<float> QuadrosY;

        internal static ConfigEntry<KeyboardShortcut> TeclaPoder;
        internal static ConfigEntry<KeyboardShortcut> TeclaClasse;
        internal static ConfigEntry<KeyboardShortcut> TeclaOlhoDoAbismo;
        internal static ConfigEntry<KeyboardShortcut> TeclaJuizoFinal;
        internal static ConfigEntry<bool> OlhoEspectral;
        internal static ConfigEntry<bool> VisualDoJuizo;
        internal static ConfigEntry<bool> VisualDoJuizoDiscreto;
        internal static ConfigEntry<KeyboardShortcut> TeclaBarreiraArcana;
        internal static ConfigEntry<KeyboardShortcut> TeclaArma;
        internal static ConfigEntry<KeyboardShortcut> TeclaRoda;
        internal static ConfigEntry<float> TempoDaRoda;
        internal static ConfigEntry<bool> BordaDeSangue;
        internal static ConfigEntry<bool> SomDoCoracao;
        internal static ConfigEntry<bool> TremorDaCamera;
        internal static ConfigEntry<bool> GestoDaArma;
        internal static ConfigEntry<string> IdiomaDoMod;

        /// <summary>
        /// Adds Jotunn's IsAdminOnly flag, which makes the server push the value to clients and
        /// keeps non-admins from editing it. The optional range still clamps what is typed.
        /// </summary>
        private static ConfigDescription SoAdmin(string descricao, AcceptableValueBase faixa = null) =>
            new ConfigDescription(descricao, faixa, new ConfigurationManagerAttributes { IsAdminOnly = true });

        /// <summary>
        /// Uses an empty attribute set with no IsAdminOnly flag, so the entry is not synced and
        /// each player keeps their own value.
        /// </summary>
        private static ConfigDescription Local(string descricao, AcceptableValueBase faixa = null) =>
            new ConfigDescription(descricao, faixa, new ConfigurationManagerAttributes());

        // A versão do mod em que este cfg foi salvo (a primeira linha dele), ou nada na primeira vez
        private Version VersaoDoCfg()
        {
            // Returns null when the file is missing or empty, when its first line has no " v",
            // when the text after it does not parse, or when reading throws IOException. Other
            // exception types are not caught here.
            try
            {
                if (!File.Exists(Config.ConfigFilePath)) return null;
                // ReadLines is lazy, so only the first line is read. An empty file yields null,
                // which becomes "" so that LastIndexOf returns -1 and the method returns null.
                string primeira = File.ReadLines(Config.ConfigFilePath).FirstOrDefault() ?? "";
                // An ordinal, case-sensitive LastIndexOf takes the final " v", so " V" in the
                // plugin name or an earlier " v" cannot move the split. For a first line ending
                // "... de Valheim v0.9.22", p lands on " v0.9.22".
                int p = primeira.LastIndexOf(" v", StringComparison.Ordinal);
                // Substring(p + 2) skips the space and the "v". Trim drops trailing spaces or a
                // carriage return. "0.9.22" parses to Version 0.9.22, while a tail like "abc"
                // fails TryParse and gives null.
                return p >= 0 && Version.TryParse(primeira.Substring(p + 2).Trim(), out var v) ? v : null;
            }
            catch (IOException) { return null; }
        }

        /// <summary>
        /// Unity calls Awake once when the plugin component starts. All static entries are bound
        /// here, ahead of the registrations at the end.
        /// </summary>
        private void Awake()
        {
            // Set first because the migration and cleanup below log through it.
            Log = Logger;

            // Antes de criar os valores, porque cada ligação com padrão novo os troca no arquivo
            Version versaoDoCfg = VersaoDoCfg(); // nada na primeira vez

            // This is the first Bind. From here on, a new key or a new default can make BepInEx
            // save the file with the current version in its header. Read after this point,
            // versaoDoCfg would show 0.9.26 and the migration test below could never match. This
            // entry builds its admin-only description inline, the same as SoAdmin with no range.
            // Its six comma-separated numbers are one string that is not validated here.
            ValoresPorEstrela = Config.Bind("Essência", "Valor por estrelas", "2,5,20,50,100,200",
                new ConfigDescription("Essência por abate de 0 a 5 estrelas, separados por vírgula, antes de multiplicar pela vida base do bicho.",
                    null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
            // The range of 1 to 10000 keeps the divisor from being zero or negative.
            DivisorVidaBase = Config.Bind("Essência", "Divisor da vida base", 100f,
                SoAdmin("Essência = valor das estrelas × vida base do bicho ÷ este número.", new AcceptableValueRange<float>(1, 10000)));

            // Boss totals are admin-only integers up to 100 million. 0 is allowed, which zeroes
            // the first boss or the step added per boss.
            EssenciaPrimeiroChefe = Config.Bind("Chefes", "Essência do 1º chefe", 250, SoAdmin("Total do Eikthyr: o abate mais o troféu.", new AcceptableValueRange<int>(0, 100000000)));
            SomaPorChefe = Config.Bind("Chefes", "Soma por chefe", 250, SoAdmin("Quanto cada chefe seguinte soma ao total do anterior (250 = 250, 500, 750 ... 2.000 no Kall).", new AcceptableValueRange<int>(0, 100000000)));
            // Stored as a percent from 0 to 100, not a fraction, so 20 means a fifth of the boss
            // total.
            ParteDoTrofeu = Config.Bind("Chefes", "Parte do troféu (%)", 20f, SoAdmin("Parte do total do chefe que fica no troféu (vale na Oferenda); o resto vem no abate, para cada jogador que causou dano.", new AcceptableValueRange<float>(0, 100)));
            // The ceiling of 1000% lets materials and summon items be worth more than the trophy
            // or the boss total they are measured against.
            MateriaisDoChefe = Config.Bind("Chefes", "Materiais do abate (% do troféu)", 50f, SoAdmin("O que mais cai do chefe (Galhada dura, Ossinho da sorte...), somado, vale esta parte do troféu na Oferenda.", new AcceptableValueRange<float>(0, 1000)));
            ParteDaInvocacao = Config.Bind("Chefes", "Itens de invocação (% do total)", 20f, SoAdmin("O que o altar pede para invocar o chefe, somado, vale esta parte do total do chefe na Oferenda.", new AcceptableValueRange<float>(0, 1000)));

            // This entry and the rest of the Oferenda section feed the SettingChanged handler
            // below, so changing any of them invalidates cached values.
            FatorDosDrops = Config.Bind("Oferenda", "Fator dos drops (%)", 50f, SoAdmin("Item que cai de criatura vale a Essência do abate sem estrelas ÷ (chance de cair × quantidade), vezes este fator. Nunca vale menos que pela receita.", new AcceptableValueRange<float>(0, 10000)));
            EssenciaPorMoeda = Config.Bind("Oferenda", "Essência por moeda", 2f, SoAdmin("Tesouros valem o preço de venda e as compras dos vendedores o preço pago, em moedas, vezes este número.", new AcceptableValueRange<float>(0, 1000)));
            // A free-form string of prefab=value pairs, with no range or format check at bind
            // time.
            ValoresFixos = Config.Bind("Oferenda", "Valores fixos", "BlackCore=100",
                SoAdmin("Valor exato de itens na Oferenda, por nome do prefab, separados por vírgula (ex.: BlackCore=100,Thunderstone=150). Vale por cima de todas as regras.", null));

            // Slot 0 is a placeholder so the array index equals the row number. The loop binds
            // rows 1 to 3 with defaults of 500, 1500 and 4000 under keys ending in the row number.
            int[] custoFileira = { 0, 500, 1500, 4000 };
            for (int fileira = 1; fileira <= 3; fileira++)
            {
                CustoFileira[fileira] = Config.Bind("Preços", $"Custo por nível na fileira {fileira}", custoFileira[fileira],
                    SoAdmin($"Essência do nível 1 de um talento da fileira {fileira}. Os níveis seguintes ficam mais caros pelo aumento por nível.", new AcceptableValueRange<int>(0, 10000000)));
            }
            // 0 is inside the 0 to 1000 range, so growth per level can be turned off entirely.
            AumentoPorNivel = Config.Bind("Preços", "Aumento do custo por nível (%)", 20f,
                SoAdmin("Cada nível de um talento custa o anterior mais esta porcentagem (20% = 500, 600, 720, 864, 1.037). 0 deixa todos os níveis com o mesmo preço.", new AcceptableValueRange<float>(0, 1000)));
            // Only rows 2 and 3 get a requirement, with defaults of 8 and 15 levels spent. Row 1
            // has no entry.
            int[] requisitoFileira = { 0, 0, 8, 15 };
            for (int fileira = 2; fileira <= 3; fileira++)
            {
                RequisitoFileira[fileira] = Config.Bind("Preços", $"Níveis gastos para abrir a fileira {fileira}", requisitoFileira[fileira],
                    SoAdmin($"Níveis gastos na mesma árvore para abrir a fileira {fileira}.", new AcceptableValueRange<int>(0, 1000)));
            }

            // Level-2 costs for powers and spectral weapons are integers. Their multipliers are
            // floats with a floor of 1, so the per-level factor can never drop below one.
            CustoDoNivel2Poder = Config.Bind("Poderes", "Custo do nível 2", 5000,
                SoAdmin("Preço do nível 2 dos poderes de classe (o nível 1 é grátis). Cada nível seguinte custa o anterior vezes o multiplicador. Até a 0.9.24 o nível 2 custava 30.000.", new AcceptableValueRange<int>(0, 100000000)));
            MultiplicadorDoPoder = Config.Bind("Poderes", "Multiplicador do custo por nível", 2f,
                SoAdmin("Cada nível do poder custa o anterior vezes este número (2 = 5.000, 10.000, 20.000...).", new AcceptableValueRange<float>(1, 10)));
            // The range starts at 1 s, so the per-level duration cannot be zero.
            DuracaoPorNivel = Config.Bind("Poderes", "Duração por nível (segundos)", 20f,
                SoAdmin("O poder ativo dura este tempo multiplicado pelo nível do poder.", new AcceptableValueRange<float>(1, 3600)));
            // Recharge may be 0 or up to 86400 s, one day.
            RecargaPoder = Config.Bind("Poderes", "Recarga (segundos)", 600f, SoAdmin("Tempo de recarga do poder, contado a partir da ativação.", new AcceptableValueRange<float>(0, 86400)));
            // A percent of one normal shot per arrow, from 1 to 200.
            DanoPorFlechaVigilante = Config.Bind("Poderes", "Vigilante: dano de cada flecha (%)", 50f,
                SoAdmin("Dano de cada uma das 6 flechas do Modo Vigilante, em % de um disparo normal. 50% = o disparo inteiro vale 3 flechas quando todas acertam.", new AcceptableValueRange<float>(1, 200)));
            VelocidadeBerserker = Config.Bind("Poderes", "Berserker: velocidade do ataque", 2f,
                SoAdmin("Quantas vezes mais rápido o ataque fica durante o Modo Berserker (2 = o dobro).", new AcceptableValueRange<float>(1, 5)));

            // A fraction, not a percent: 0.8 means 80%, and the range is 0.1 to 3.
            FracaoDoBioma = Config.Bind("Armas espectrais", "Fração da arma do bioma", 0.8f,
                SoAdmin("Dano base das armas espectrais em relação à arma típica do bioma alcançado (0,8 = 80%).", new AcceptableValueRange<float>(0.1f, 3)));
            BonusPorNivelArma = Config.Bind("Armas espectrais", "Bônus por nível (%)", 10f,
                SoAdmin("Quanto cada nível comprado soma ao dano base da arma espectral, em porcentagem.", new AcceptableValueRange<float>(0, 1000)));
            CustoDoNivel2Arma = Config.Bind("Armas espectrais", "Custo do nível 2", 5000,
                SoAdmin("Preço do nível 2 da Potência das armas espectrais (o nível 1 é grátis). Cada nível seguinte custa o anterior vezes o multiplicador. Até a 0.9.24 o nível 2 custava 30.000.", new AcceptableValueRange<int>(0, 100000000)));
            MultiplicadorDaArma = Config.Bind("Armas espectrais", "Multiplicador do custo por nível", 1.5f,
                SoAdmin("Cada nível da Potência custa o anterior vezes este número (1,5 = 5.000, 7.500, 11.250...). Até a 0.9.24 dobrava.", new AcceptableValueRange<float>(1, 10)));
            // The range includes 0, which the description gives as the off value for the skill
            // floor.
            PisoDaEssencia = Config.Bind("Armas espectrais", "Essência do Mago: piso da habilidade", 50f,
                SoAdmin("Enquanto a Magia Elemental do jogador está abaixo deste nível, o disparo da Essência do Mago conta como se ela estivesse nele (no jogo, a habilidade 0 dá 40% do dano e a 50 dá 70%). 0 desliga.", new AcceptableValueRange<float>(0, 100)));
            // The eitr entries are plain floats from 0 to 1000. The level-2-and-up increment is
            // added on top of this base, as the description states.
            EitrDaEssencia = Config.Bind("Armas espectrais", "Essência do Mago: eitr no nível 1", 30f,
                SoAdmin("Eitr por disparo da Essência do Mago com o nó do elemento no nível 0 ou 1 (antes da habilidade e da Economia Arcana).", new AcceptableValueRange<float>(0, 1000)));
            EitrPorNivelDaEssencia = Config.Bind("Armas espectrais", "Essência do Mago: eitr a mais por nível", 1.75f,
                SoAdmin("Quanto cada nível do nó do elemento, a partir do 2, soma ao eitr do disparo (30 + 1,75 por nível = 38,75 no nível 6). Assim cada nível rende +2,5% de dano por eitr, como cada melhoria do Cajado de brasas. Até a 0.9.22 era 24, e o nível 1 dava mais dano total que os de cima.", new AcceptableValueRange<float>(0, 1000)));
            // Migrates one stale value. This is skipped on a first run, where versaoDoCfg is null.
            // It applies only to a cfg saved before 0.9.23 whose value is still exactly 24. For
            // example, a file from 0.9.22 holding 24 becomes 1.75, while one holding 30 keeps 30.
            // The exact float compare works because 24 is representable.
            if (versaoDoCfg != null && versaoDoCfg < new Version(0, 9, 23) && EitrPorNivelDaEssencia.Value == 24f)
            {
                // DefaultValue is typed object, so it is cast back to float. Reading it, rather
                // than a literal, keeps the migration in step with the default passed to Bind.
                EitrPorNivelDaEssencia.Value = (float)EitrPorNivelDaEssencia.DefaultValue;
                Log.LogInfo($"Essência do Mago: eitr a mais por nível 24 → {EitrPorNivelDaEssencia.Value} (padrão da 0.9.23)");
            }
            // The lightning, frost and element-swap entries all accept 0, which their descriptions
            // treat as off. The chance entries are percents from 0 to 100.
            AreaDoRaio = Config.Bind("Armas espectrais", "Essência de Relâmpago: raio da área (m)", 3f,
                SoAdmin("Raio do choque que a Essência de Relâmpago solta ao acertar, um pisão do Eikthyr em miniatura (o dele pega 10 m). A onda roxa acompanha o raio; a poeira e as faíscas são feitas para os 3 m. 0 desliga o choque (dano e visual).", new AcceptableValueRange<float>(0, 20)));
            DanoEmAreaDoRaio = Config.Bind("Armas espectrais", "Essência de Relâmpago: dano em área (%)", 30f,
                SoAdmin("Dano do choque, em % do disparo, em cada inimigo dentro do raio (quem o próprio disparo já feriu não leva de novo). 0 desliga o choque (dano e visual).", new AcceptableValueRange<float>(0, 200)));
            ChanceDeCadeiaDoRaio = Config.Bind("Armas espectrais", "Essência de Relâmpago: chance de cadeia (%)", 10f,
                SoAdmin("Chance de o raio saltar para 1 inimigo a até 8 m com metade do dano de relâmpago, sem o nó Cadeia (com a Cadeia, o salto é garantido). 0 desliga.", new AcceptableValueRange<float>(0, 100)));
            DanoExtraDoGelo = Config.Bind("Armas espectrais", "Essência de Gelo: dano a mais (%)", 30f,
                SoAdmin("Quanto a Essência de Gelo bate mais forte, no esmagador e no gelo: ela acerta um alvo só, enquanto a bola de fogo pega todos a até 3 m. 0 desliga.", new AcceptableValueRange<float>(0, 200)));
            CongelarSemNoDoGelo = Config.Bind("Armas espectrais", "Essência de Gelo: chance de congelar sem o nó (%)", 10f,
                SoAdmin("Chance de a Essência de Gelo congelar o alvo por 1,5 s sem o nó Congelar (com ele, 30% ou 50%). Chefes não congelam, e o mesmo alvo só congela de novo depois de 6 s. 0 desliga.", new AcceptableValueRange<float>(0, 100)));
            EsperaDaTrocaEmCombate = Config.Bind("Armas espectrais", "Essência do Mago: espera ao trocar de elemento em combate (s)", 0.6f,
                SoAdmin("Em combate, a Essência que acabou de trocar de elemento (pela roda ou pela árvore) só atira depois deste tempo, o da animação de se formar. Fora de combate não há espera. 0 desliga. Até a 0.9.19 a troca de elemento só valia fora de combate.", new AcceptableValueRange<float>(0, 5)));

            // Block values are percents from 0 to 300 of the biome weapon's block, not absolute
            // numbers.
            DefesaDaEspada = Config.Bind("Armas espectrais", "Espada Espectral: bloqueio (% da arma do bioma)", 80f,
                SoAdmin("Bloqueio da Espada Espectral em % do da arma de uma mão típica do bioma alcançado (nunca menos que 3). O aparo (2x) e o empurrão são os de toda espada. Até a 0.9.19 era 39 (o da Espada de metal negro) em qualquer bioma.", new AcceptableValueRange<float>(0, 300)));
            DefesaDaEssencia = Config.Bind("Armas espectrais", "Essência do Mago: bloqueio (% da arma do bioma)", 25f,
                SoAdmin("Bloqueio da Essência do Mago em % do da arma de uma mão típica do bioma alcançado (nunca menos que 3, o de um arco). Aparo 1,5x e sem empurrão. Até a 0.9.19 era 48 (o de todo cajado do jogo) em qualquer bioma.", new AcceptableValueRange<float>(0, 300)));
            // descPreco doubles as the three key names. The three entries share one description
            // and default to 2000, 6000 and 18000.
            string[] descPreco = { "Preço do nó do elemento", "Preço do 1º efeito", "Preço do 2º efeito" };
            int[] precoPadrao = { 2000, 6000, 18000 };
            for (int n = 0; n < 3; n++)
            {
                PrecoDoNo[n] = Config.Bind("Ramos da arma", descPreco[n], precoPadrao[n],
                    SoAdmin("Preço do nível 1 deste nó em cada ramo da arma espectral (Fogo, Gelo, Relâmpago, Veneno, Espírito).", new AcceptableValueRange<int>(0, 100000000)));
            }
            // The floor of 1 keeps the branch multiplier from shrinking a level's cost.
            MultiplicadorDoRamo = Config.Bind("Ramos da arma", "Multiplicador por nível", 3f,
                SoAdmin("Cada nível de um nó do ramo custa o anterior vezes este número.", new AcceptableValueRange<float>(1, 10)));

            // Bound here but stored in the "Poderes" section. The file groups entries by section,
            // not by bind order.
            RaioDoCirculo = Config.Bind("Poderes", "Círculo do Iluminado: raio (m)", 10f,
                SoAdmin("Raio do círculo em volta do mago enquanto o Modo Iluminado está ativo.", new AcceptableValueRange<float>(1, 50)));
            DanoDoCirculo = Config.Bind("Poderes", "Círculo do Iluminado: dano (%)", 10f,
                SoAdmin("Quanto o círculo soma ao dano de quem está dentro.", new AcceptableValueRange<float>(0, 100)));
            CuraDoCirculo = Config.Bind("Poderes", "Círculo do Iluminado: cura por segundo", 5f,
                SoAdmin("Vida recuperada por segundo dentro do círculo.", new AcceptableValueRange<float>(0, 100)));
            // Eitr granted while this power is chosen, from 0 to 1000.
            EitrDoMago = Config.Bind("Poderes", "Iluminado: eitr base do mago", 60f,
                SoAdmin("Eitr máximo que o mago ganha enquanto o Modo Iluminado é o poder escolhido, mesmo sem comida de eitr. A Reserva Arcana e a Rainha somam em cima.", new AcceptableValueRange<float>(0, 1000)));
            DanoRecebidoIluminado = Config.Bind("Poderes", "Iluminado: dano recebido (%)", 50f,
                SoAdmin("Dano de qualquer fonte que o mago recebe com o Modo Iluminado ativo, como no Berserker. Até a 0.9.23 o modo deixava imune a dano físico.", new AcceptableValueRange<float>(0, 100)));
            // The Mago spell entries share their own section. The eitr costs are given before
            // Economia Arcana is applied, per the descriptions.
            EitrDoJuizo = Config.Bind("Magias do Mago", "Mão do Juízo Final: eitr", 50f,
                SoAdmin("Eitr para carregar a Mão do Juízo Final (antes da Economia Arcana). É cobrado também no Modo Iluminado; o disparo cobra o eitr normal da Essência.", new AcceptableValueRange<float>(0, 1000)));
            RecargaDoJuizo = Config.Bind("Magias do Mago", "Mão do Juízo Final: recarga (s)", 1f,
                SoAdmin("Tempo depois do disparo carregado até a Mão do Juízo Final poder ser carregada de novo.", new AcceptableValueRange<float>(0, 600)));
            // The floor of 1 keeps the level-3 cap at no less than one normal Essência shot.
            TetoDoJuizo = Config.Bind("Magias do Mago", "Mão do Juízo Final: teto no nível 3", 2f,
                SoAdmin("Dano máximo do disparo carregado, em vezes um disparo normal da Essência, no nível 3. Os níveis 1 e 2 ficam com metade e três quartos do que passa de 1 (2 = 1,5, 1,75 e 2).", new AcceptableValueRange<float>(1, 10)));
            AreaDoJuizo = Config.Bind("Magias do Mago", "Mão do Juízo Final: área (m)", 3f,
                SoAdmin("Raio da explosão do disparo carregado, com dano cheio em todos dentro, qualquer que seja o elemento na mão. 0 = a área do projétil do elemento na mão, como até a 0.9.25 (Fogo, Veneno e Espírito 3 m; Gelo só o alvo; Relâmpago 0,25 m e o choque).", new AcceptableValueRange<float>(0, 20)));
            EitrDoOlho = Config.Bind("Magias do Mago", "Olho do Abismo: eitr", 100f, SoAdmin("Eitr do Olho do Abismo (antes da Economia Arcana).", new AcceptableValueRange<float>(0, 1000)));
            // Only the level-1 recharge is stored. The description gives levels 2 and 3 as three
            // quarters and half of it.
            RecargaDoOlho = Config.Bind("Magias do Mago", "Olho do Abismo: recarga no nível 1 (s)", 120f, SoAdmin("Recarga do Olho do Abismo no nível 1; o nível 2 tem três quartos e o 3, metade (120 = 120, 90 e 60).", new AcceptableValueRange<float>(0, 3600)));
            // The minimum of 0.5 s keeps the reveal from lasting zero time. The fade has its own
            // range starting at 0.
            DuracaoDoOlho = Config.Bind("Magias do Mago", "Olho do Abismo: duração (s)", 2f, SoAdmin("Quanto tempo os monstros aparecem através das paredes, antes de começarem a se apagar.", new AcceptableValueRange<float>(0.5f, 30)));
            ApagarDoOlho = Config.Bind("Magias do Mago", "Olho do Abismo: tempo para apagar (s)", 2f, SoAdmin("Quanto tempo as formas dos monstros levam para se apagar depois da duração.", new AcceptableValueRange<float>(0, 30)));
            RaioDoOlho = Config.Bind("Magias do Mago", "Olho do Abismo: raio dos aliados (m)", 10f, SoAdmin("Jogadores a até esta distância do mago também veem os monstros.", new AcceptableValueRange<float>(0, 100)));
            DuracaoDaBarreira = Config.Bind("Magias do Mago", "Barreira Arcana: duração (s)", 15f,
                SoAdmin("Quanto tempo a Barreira Arcana dura se não quebrar. Até a 0.9.23 eram 6 s.", new AcceptableValueRange<float>(1, 600)));
            // The minimum of 0.1 keeps the barrier from absorbing nothing.
            AbsorcaoDaBarreira = Config.Bind("Magias do Mago", "Barreira Arcana: absorção no nível 3 (disparos)", 2f,
                SoAdmin("Dano que a Barreira Arcana absorve no nível 3, em vezes o dano de um disparo da Essência do Mago (que segue o bioma). Os níveis 1 e 2 absorvem metade e três quartos disso. Até a 0.9.23 eram 60, 120 e 180 fixos.", new AcceptableValueRange<float>(0.1f, 50)));

            // Every key and visual entry from here on uses Local, so bindings and visuals are per
            // player.
            TeclaPoder = Config.Bind("Interface", "Tecla do poder de classe", new KeyboardShortcut(KeyCode.G),
                Local("Tecla que ativa o poder de classe escolhido (o F continua sendo o poder dos chefes)."));
            TeclaOlhoDoAbismo = Config.Bind("Interface", "Tecla: Olho do Abismo", new KeyboardShortcut(KeyCode.H),
                Local("Magia do Mago: mostra os monstros por perto através das paredes, para você e os aliados ao lado."));
            TeclaJuizoFinal = Config.Bind("Interface", "Tecla: Mão do Juízo Final", new KeyboardShortcut(KeyCode.J),
                Local("Magia do Mago: carrega o próximo disparo da Essência com todos os elementos aprendidos."));
            // The visual toggles only change what this player sees, so they need no server sync.
            OlhoEspectral = Config.Bind("Interface", "Olho do Abismo: visual espectral", true,
                Local("Os monstros que o Olho do Abismo mostra ficam com o visual dos aspectos que o Kall invoca, em rosa. Desligado, ficam com um brilho rosa simples (use se o espectral ficar estranho no seu PC)."));
            VisualDoJuizo = Config.Bind("Interface", "Mão do Juízo Final: visual", true,
                Local("As esferas dos elementos girando na mão enquanto a magia está carregada, o cometa com as cores trançadas e a explosão colorida com raios. Desligado, fica como até a 0.9.25: só o ícone da magia carregada, o disparo pintado e o acerto do elemento na mão. Vale só para o que você vê."));
            VisualDoJuizoDiscreto = Config.Bind("Interface", "Mão do Juízo Final: visual discreto", false,
                Local("Versão mais leve do visual da Mão do Juízo Final: esferas menores, sem rastro e sem brasas, flocos, estalos, gotas e névoa; o cometa sem a trança; a explosão com metade das chamas e menos raios."));
            TeclaBarreiraArcana = Config.Bind("Interface", "Tecla: Barreira Arcana", new KeyboardShortcut(KeyCode.K), Local("Magia única do Mago: escudo que absorve dano."));
            TeclaArma = Config.Bind("Interface", "Tecla: arma espectral", new KeyboardShortcut(KeyCode.U), Local("Invoca ou guarda a arma espectral do modo de classe escolhido."));
            // The default is Shift+U, which shares U with TeclaArma and TeclaRoda. Whether the
            // Shift variant fires is decided by the condition registered just after.
            TeclaClasse = Config.Bind("Interface", "Tecla: trocar de classe", new KeyboardShortcut(KeyCode.U, KeyCode.LeftShift),
                Local("Passa para a próxima classe (Berserker → Vigilante → Iluminado), fora de combate e com o modo desligado. A arma espectral na mão troca junto. Com Shift, só vale com o personagem parado: andando, o Shift é o correr do jogo e a tecla da arma continua valendo."));
            TeclaRoda = Config.Bind("Interface", "Tecla: roda dos elementos", new KeyboardShortcut(KeyCode.U),
                Local("Mago: segure para abrir a roda dos elementos da Essência, mova o mouse até o elemento (ou passe com a rodinha) e solte. Na mesma tecla da arma espectral, o toque rápido continua chamando ou guardando a arma; numa tecla só dela (um botão lateral do mouse, por exemplo), a roda abre na hora."));
            // Hold time runs from 0.1 to 1 s. It matters only when the wheel shares its key with
            // the weapon key.
            TempoDaRoda = Config.Bind("Interface", "Roda dos elementos: tempo para abrir (s)", 0.25f,
                Local("Quanto tempo segurar a tecla para a roda abrir, quando ela é a mesma tecla da arma espectral. Soltar antes disso chama ou guarda a arma.", new AcceptableValueRange<float>(0.1f, 1)));
            // All seven shortcuts are bound above, so none is null when handed to Teclas.
            Teclas.Registrar(TeclaPoder, TeclaOlhoDoAbismo, TeclaJuizoFinal, TeclaBarreiraArcana, TeclaArma, TeclaClasse, TeclaRoda);
            // The class key counts only when its shortcut has no Shift, when there is no local
            // player, or when the player's move direction has a squared length under 0.01 (a
            // length under 0.1). Comparing the squared length avoids a square root. With the
            // default Shift+U, pressing while walking fails the test.
            Teclas.SoQuando(TeclaClasse, () => !Teclas.UsaShift(TeclaClasse) || Player.m_localPlayer == null || Player.m_localPlayer.m_moveDir.sqrMagnitude < 0.01f);
            // The mode animations are local booleans, so each player can turn off the border,
            // heartbeat, shake or gesture.
            BordaDeSangue = Config.Bind("Animações dos modos", "Borda de sangue na tela", true, Local("Mostra a borda de sangue pulsando na sua tela durante o Modo Berserker."));
            SomDoCoracao = Config.Bind("Animações dos modos", "Som do coração", true, Local("Toca a batida do coração durante o Modo Berserker (só você ouve)."));
            TremorDaCamera = Config.Bind("Animações dos modos", "Tremor da câmera", true, Local("Sacode a câmera quando um Berserker perto de você ativa o modo."));
            GestoDaArma = Config.Bind("Animações dos modos", "Gesto ao invocar a arma", true, Local("Fora de combate, invocar e guardar a arma espectral fazem o gesto de sacar arma do jogo (o da tecla R): como no R, por cerca de 1 s o personagem não ataca, não apara e anda em vez de correr. Em combate o gesto nunca toca. Desligado, a arma só se forma (as faíscas e o clarão continuam)."));
            // The HUD offsets have no range, so any float is accepted in either direction.
            BarraX = Config.Bind("Interface", "Barra do inventário: deslocamento X", 0f, Local("Move a barra da árvore e da Oferenda (embaixo do inventário) para a direita (positivo) ou esquerda."));
            BarraY = Config.Bind("Interface", "Barra do inventário: deslocamento Y", 0f, Local("Move a barra da árvore e da Oferenda para baixo (positivo) ou para cima."));
            QuadrosX = Config.Bind("Interface", "Quadros do HUD: deslocamento X", 0f, Local("Move os quadros do poder de classe e da arma espectral (ao lado do poder do chefe) para a direita (positivo) ou esquerda. O mod já pula sozinho os botões que outros mods põem ali."));
            QuadrosY = Config.Bind("Interface", "Quadros do HUD: deslocamento Y", 0f, Local("Move os quadros do poder de classe e da arma espectral para baixo (positivo) ou para cima."));
            // The allowed list is "Auto" followed by Idioma.Codigos. BepInEx's list check falls
            // back to its first item, "Auto", when the saved value is not in it.
            IdiomaDoMod = Config.Bind("Interface", "Idioma", "Auto", Local("Idioma dos textos do mod. Auto segue o idioma do jogo (português de Portugal mostra pt-BR; os idiomas sem tradução, inglês).",
                new AcceptableValueList<string>(new[] { "Auto" }.Concat(Idioma.Codigos).ToArray())));
            // Idioma gets the ConfigFile only after IdiomaDoMod is bound.
            Idioma.RegistrarConfig(Config);
            // Runs after every Bind, while the three listed old keys still sit among the orphaned
            // entries.
            LimparChavesAntigas();

            // One handler covers every entry. IdiomaDoMod reloads the language. Any entry whose
            // section is Essência, Chefes or Oferenda calls Valor.Invalidar. Entries in other
            // sections, such as Preços, Poderes or Interface, get no action here.
            Config.SettingChanged += (_, mudanca) =>
            {
                if (mudanca.ChangedSetting == IdiomaDoMod) Idioma.Recarregar();
                else if (mudanca.ChangedSetting.Definition.Section is "Essência" or "Chefes" or "Oferenda") Valor.Invalidar();
            };

            // Started only after every entry above is bound, so the static fields these systems
            // can reach are already set.
            Poderes.RegistrarEfeitos();
            Magias.RegistrarEfeitos();
            EfeitosDosRamos.RegistrarEfeitos();
            AuraIluminado.RegistrarEfeitos();
            Berserker.Iniciar();
            ArmasEspectrais.Registrar();
            ComandoTeste.Registrar();
            // Applies every Harmony patch class in this assembly under the Guid id, after the
            // effects, weapons and command are registered.
            harmony.PatchAll();
            Log.LogInfo($"{Nome} {Versao} carregado");
        }

        // Chaves que saíram do mod e ficaram no arquivo
        private void LimparChavesAntigas()
        {
            // ConfigDefinition compares by section and key, so these new instances match the stale
            // entries when passed to Remove.
            var paraTirar = new[]
            {
                new ConfigDefinition("Poderes", "Base do custo do poder"),
                new ConfigDefinition("Armas espectrais", "Base do custo da arma"),
                new ConfigDefinition("Poderes", "Círculo do Iluminado: bônus (%)"),
            };
            // Any failure, reflection included, is only logged as a warning, so Awake goes on to
            // start the mod.
            try
            {
                // Chaves que o cfg lembra mas o mod não lê mais
                var orfas = HarmonyLib.AccessTools.Property(typeof(ConfigFile), "OrphanedEntries")?.GetValue(Config, null)
                            as Dictionary<ConfigDefinition, string>;
                // With no orphan dictionary there is nothing to remove, and the file is not saved.
                if (orfas == null) return;
                var tiradas = new List<string>();
                foreach (ConfigDefinition chave in paraTirar)
                    if (orfas.Remove(chave)) tiradas.Add($"[{chave.Section}] {chave.Key}");
                // Saves only when at least one key was removed, so an unchanged file is not
                // rewritten on every load.
                if (tiradas.Count > 0)
                {
                    Config.Save();
                    Log.LogInfo("Chaves que saíram do mod tiradas do .cfg: " + string.Join(", ", tiradas));
                }
            }
            catch (Exception e) { Log.LogWarning("Não deu para tirar as chaves antigas do .cfg: " + e.Message); }
        }
    }
}
