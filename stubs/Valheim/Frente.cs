// Stand-in for the game's keyboard, mouse and screen: a text front end that reads one command a
// line (keys, the mouse, the console, the inventory, clicks on what the screen shows, creatures,
// attacks, hits, items; the configuration manager's window and the game's language menu) and
// prints a short answer for each; every command runs at least one frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Frente
{
    private static GameObject s_sobOPonteiro;

    public static void Rodar(TextReader entrada, TextWriter saida)
    {
        string linha;
        while ((linha = entrada.ReadLine()) != null)
        {
            linha = linha.Trim();
            if (linha.Length == 0) continue;
            int espaco = linha.IndexOf(' ');
            string comando = (espaco < 0 ? linha : linha.Substring(0, espaco)).ToLowerInvariant();
            string resto = espaco < 0 ? "" : linha.Substring(espaco + 1).Trim();
            if (comando == "quit") return;
            try { Executar(comando, resto, saida); }
            catch (Exception e) { saida.WriteLine($"error: {e.GetType().Name}: {e.Message}"); }
            saida.Flush();
        }
    }

    private static void Executar(string comando, string resto, TextWriter saida)
    {
        string[] args = resto.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Player player = Player.m_localPlayer;
        switch (comando)
        {
            case "key": Tecla(args, saida); break;
            case "hold":
                {
                    KeyCode tecla = Codigo(args.ElementAtOrDefault(0));
                    float s = Numero(args.ElementAtOrDefault(1), 1f);
                    // Unity's Input gives code no way to press, hold or release a key; Segurar and
                    // Apertar belong only to the stub's Input, which the game code then reads as
                    // real key state.
                    Input.Segurar(tecla, true);
                    Motor.Rodar(s);
                    Input.Segurar(tecla, false);
                    Motor.Quadro();
                    saida.WriteLine($"held {tecla} for {s}s");
                    break;
                }
            case "press":
            case "release":
                {
                    KeyCode tecla = Codigo(args.ElementAtOrDefault(0));
                    Input.Segurar(tecla, comando == "press");
                    Motor.Quadro();
                    saida.WriteLine($"{tecla} {(comando == "press" ? "down" : "up")}");
                    break;
                }
            case "mouse":
                {
                    float x = Numero(args.ElementAtOrDefault(0), Screen.width / 2f), y = Numero(args.ElementAtOrDefault(1), Screen.height / 2f);
                    // In Unity, Input.mousePosition and Input.mouseScrollDelta are read-only and
                    // follow the real device; in the stub's Input they can be set, so a command
                    // can place the pointer or turn the wheel.
                    Input.mousePosition = new Vector3(x, y, 0f);
                    Motor.Quadro();
                    saida.WriteLine($"mouse at {x} {y}");
                    break;
                }
            case "scroll":
                {
                    // One notch at a time, a tenth of a second apart.
                    int notches = (int)Numero(args.ElementAtOrDefault(0), 1f);
                    for (int i = 0; i < Math.Abs(notches); i++)
                    {
                        Input.mouseScrollDelta = new Vector2(0f, Math.Sign(notches));
                        Motor.Rodar(0.1f);
                    }
                    saida.WriteLine($"scrolled {notches}");
                    break;
                }
            case "wait":
                {
                    float s = Numero(args.ElementAtOrDefault(0), 1f);
                    Motor.Rodar(s);
                    saida.WriteLine($"waited {s}s");
                    break;
                }
            case "console": Consola(resto, saida); break;
            case "set": Definir(resto, saida); break;
            case "language":
                if (resto.Length == 0) throw new ArgumentException("usage: language <name>");
                Localization.instance.SetLanguage(resto);
                Motor.Quadro();
                saida.WriteLine("language " + Localization.instance.GetSelectedLanguage());
                break;
            case "inventory":
                InventoryGui.instance.Show(null);
                Motor.Quadro();
                saida.WriteLine(InventoryGui.IsVisible() ? "inventory open" : "inventory did not open");
                break;
            case "close":
                InventoryGui.instance.Hide();
                Motor.Quadro();
                saida.WriteLine("inventory closed");
                break;
            case "screen":
                Motor.Quadro();
                Tela(saida);
                break;
            case "click": Clicar(resto, saida); break;
            case "hover": Passar(resto, saida); break;
            case "spawn":
                {
                    if (args.Length == 0) throw new ArgumentException("usage: spawn <prefab> [stars]");
                    int estrelas = (int)Numero(args.ElementAtOrDefault(1), 0f);
                    Vector3 onde = player.transform.position + player.transform.forward * 2f;
                    GameObject go = Mundo.Criar(args[0], estrelas, onde);
                    if (go == null) throw new ArgumentException("no prefab " + args[0]);
                    Motor.Quadro();
                    Character c = go.GetComponent<Character>();
                    saida.WriteLine(c != null
                        ? $"spawned {go.name} {c.GetHoverName()} stars {c.GetLevel() - 1} hp {c.GetHealth():0.#}/{c.GetMaxHealth():0.#}"
                        : $"spawned {go.name}");
                    break;
                }
            case "attack": Atacar(player, saida); break;
            case "hurt": Ferir(player, args, saida); break;
            case "give":
                {
                    if (args.Length == 0) throw new ArgumentException("usage: give <item> [amount]");
                    int quantos = (int)Numero(args.ElementAtOrDefault(1), 1f);
                    ItemDrop.ItemData item = player.GetInventory().AddItem(args[0], quantos);
                    Motor.Quadro();
                    saida.WriteLine(item != null ? $"gave {quantos} {args[0]}" : $"could not give {args[0]}");
                    break;
                }
            case "equip":
                {
                    ItemDrop.ItemData item = Item(player, resto);
                    if (item == null) throw new ArgumentException("no item " + resto + " in the inventory");
                    bool ok = player.EquipItem(item, true);
                    Motor.Quadro();
                    saida.WriteLine(ok ? $"equipped {Nome(item)}" : $"could not equip {Nome(item)}");
                    break;
                }
            case "state":
                Motor.Quadro();
                Estado(player, saida);
                break;
            default:
                Motor.Quadro();
                saida.WriteLine($"error: unknown command '{comando}'");
                break;
        }
    }

    // ---- Keyboard ----

    private static void Tecla(string[] args, TextWriter saida)
    {
        if (args.Length == 0) throw new ArgumentException("usage: key <KeyCode> [modifier...]");
        KeyCode tecla = Codigo(args[0]);
        KeyCode[] modificadores = args.Skip(1).Select(Codigo).ToArray();
        foreach (KeyCode m in modificadores) Input.Segurar(m, true);
        Input.Apertar(tecla);
        Motor.Quadro(); // down
        Motor.Quadro(); // up
        foreach (KeyCode m in modificadores) Input.Segurar(m, false);
        Motor.Quadro();
        saida.WriteLine($"pressed {string.Join("+", modificadores.Append(tecla))}");
    }

    private static KeyCode Codigo(string nome)
    {
        switch ((nome ?? "").ToLowerInvariant())
        {
            case "shift": return KeyCode.LeftShift;
            case "ctrl": case "control": return KeyCode.LeftControl;
            case "alt": return KeyCode.LeftAlt;
        }
        if (Enum.TryParse(nome, true, out KeyCode tecla)) return tecla;
        throw new ArgumentException("unknown key " + nome);
    }

    private static float Numero(string texto, float padrao) =>
        texto == null ? padrao
        : float.TryParse(texto, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float v) ? v
        : throw new ArgumentException("not a number: " + texto);

    // ---- The game's console ----

    private static void Consola(string linha, TextWriter saida)
    {
        Console console = Console.instance;
        int antes = console.m_chatBuffer.Count;
        // The console prints its lines as they come; to another writer they are copied after.
        bool direto = Terminal.m_imprimir && saida == System.Console.Out;
        bool imprimia = Terminal.m_imprimir;
        Terminal.m_imprimir = direto;
        try { console.TryRunCommand(linha); }
        finally { Terminal.m_imprimir = imprimia; }
        if (!direto)
            foreach (string l in console.m_chatBuffer.Skip(antes)) saida.WriteLine("[console] " + l);
        Motor.Quadro();
    }

    // ---- The configuration manager's window ----

    // "[Section] Key = value": the plug-in's entry takes the value from its text form; the file
    // is saved and SettingChanged raised. Nothing changes when the entry or the value is wrong.
    private static void Definir(string linha, TextWriter saida)
    {
        Match partes = Regex.Match(linha, @"^\[([^\]]+)\]\s*([^=]+?)\s*=\s*(.*)$");
        if (!partes.Success) throw new ArgumentException("usage: set [<Section>] <Key> = <value>");
        ConfigFile config = Chainloader.ManagerObject.GetComponent<BaseUnityPlugin>().Config;
        var definicao = new ConfigDefinition(partes.Groups[1].Value.Trim(), partes.Groups[2].Value);
        if (!config.Keys.Contains(definicao)) throw new ArgumentException($"no setting {Nome(definicao)}");
        ConfigEntryBase entrada = config[definicao];
        string texto = partes.Groups[3].Value.Trim();
        object valor;
        try { valor = TomlTypeConverter.ConvertToValue(texto, entrada.SettingType); }
        catch (Exception e) { throw new ArgumentException($"'{texto}' is no {entrada.SettingType.Name} for {Nome(definicao)}: {e.Message}"); }
        entrada.BoxedValue = valor;
        Motor.Quadro();
        saida.WriteLine($"{Nome(definicao)} = {entrada.GetSerializedValue()}");
    }

    private static string Nome(ConfigDefinition definicao) => $"[{definicao.Section}] {definicao.Key}";

    // ---- Screen ----

    private static IEnumerable<GameObject> Raizes()
    {
        GameObject[] raizes =
        {
            GUIManager.CustomGUIBack,
            Hud.instance != null ? Hud.instance.gameObject : null,
            InventoryGui.instance != null ? InventoryGui.instance.gameObject : null,
            UnifiedPopup.instance != null ? UnifiedPopup.instance.gameObject : null,
            GUIManager.CustomGUIFront,
        };
        return raizes.Where(g => g != null && g.activeInHierarchy);
    }

    private static IEnumerable<GameObject> Filhos(GameObject g)
    {
        foreach (Transform f in g.transform)
            if (f != null && f.gameObject.activeSelf && f is RectTransform) yield return f.gameObject;
    }

    private static bool Clicavel(GameObject g) =>
        g.GetComponents<Component>().Any(c => c is IPointerClickHandler && (c is not Behaviour b || b.enabled));

    private static string TextoProprio(GameObject g)
    {
        foreach (Component c in g.GetComponents<Component>())
        {
            if (c is Text t && t.enabled && !string.IsNullOrWhiteSpace(t.text)) return Limpo(t.text);
            if (c is TMP_Text m && m.enabled && !string.IsNullOrWhiteSpace(m.text)) return Limpo(m.text);
        }
        return null;
    }

    private static string Limpo(string texto) =>
        Regex.Replace(Regex.Replace(texto, "<[^<>]*>", ""), @"\s*\n\s*", " | ").Trim();

    // The texts of a clickable object: its own and those of the plain (not clickable) objects in it.
    private static List<string> Rotulos(GameObject g)
    {
        var textos = new List<string>();
        string proprio = TextoProprio(g);
        if (proprio != null) textos.Add(proprio);
        foreach (GameObject f in Filhos(g))
            if (!Clicavel(f)) textos.AddRange(Rotulos(f));
        return textos;
    }

    private static string Icone(GameObject g)
    {
        foreach (Image i in g.GetComponentsInChildren<Image>())
            if (i.enabled && i.sprite != null) return string.IsNullOrEmpty(i.sprite.name) ? "icon" : i.sprite.name;
        return null;
    }

    // Every active object on screen, in the order the screen is printed.
    private static List<GameObject> Todos()
    {
        var todos = new List<GameObject>();
        void Juntar(GameObject g)
        {
            todos.Add(g);
            foreach (GameObject f in Filhos(g)) Juntar(f);
        }
        foreach (GameObject raiz in Raizes()) Juntar(raiz);
        return todos;
    }

    // A name that several clickable objects on screen share gets its place among them: "No#3".
    private static Dictionary<GameObject, string> s_nomes = new();

    private static void Tela(TextWriter saida)
    {
        List<GameObject> todos = Todos();
        s_nomes = new Dictionary<GameObject, string>();
        foreach (IGrouping<string, GameObject> grupo in todos.Where(Clicavel).GroupBy(g => g.name).Where(g => g.Count() > 1))
        {
            int n = 0;
            foreach (GameObject g in grupo) s_nomes[g] = g.name + "#" + ++n;
        }
        var linhas = new List<string>();
        foreach (GameObject raiz in Raizes()) Escrever(raiz, 0, linhas);
        if (linhas.Count == 0) linhas.Add("(nothing on screen)");
        foreach (string l in linhas) saida.WriteLine(l);
    }

    // A node is printed when it shows a text or can be clicked, or when something under it is.
    private static bool Escrever(GameObject g, int nivel, List<string> linhas)
    {
        string recuo = new string(' ', nivel * 2);
        if (Clicavel(g))
        {
            List<string> rotulos = Rotulos(g);
            string icone = rotulos.Count == 0 ? Icone(g) : null;
            // An empty inventory slot shows nothing.
            if (rotulos.Count == 0 && (icone == null || g.GetComponent<InventoryElement>() != null)) return false;
            var linha = new StringBuilder(recuo + Nome(g) + " [button]");
            foreach (string r in rotulos) linha.Append(" \"").Append(r).Append('"');
            if (icone != null) linha.Append(" <").Append(icone).Append('>');
            linhas.Add(linha.ToString());
            foreach (GameObject f in Filhos(g))
                if (Clicavel(f)) Escrever(f, nivel + 1, linhas);
            return true;
        }
        string texto = TextoProprio(g);
        int aqui = linhas.Count;
        linhas.Add(recuo + Nome(g) + (texto != null ? $" \"{texto}\"" : ""));
        bool algo = texto != null;
        foreach (GameObject f in Filhos(g)) algo |= Escrever(f, nivel + 1, linhas);
        if (!algo) linhas.RemoveAt(aqui);
        return algo;
    }

    private static string Nome(GameObject g) => s_nomes.TryGetValue(g, out string nome) ? nome : g.name;

    // ---- Mouse ----

    // The first active object on screen with this name (or name#n: the n-th clickable one of that
    // name) or shown text (whole, then a part of it).
    private static GameObject Achar(string alvo)
    {
        List<GameObject> todos = Todos();
        bool Igual(string a) => a != null && string.Equals(a.Trim(), alvo, StringComparison.OrdinalIgnoreCase);
        int cerquilha = alvo.LastIndexOf('#');
        if (cerquilha > 0 && int.TryParse(alvo.Substring(cerquilha + 1), out int n) && n >= 1)
        {
            string nome = alvo.Substring(0, cerquilha);
            GameObject nEsimo = todos.Where(g => Clicavel(g) && string.Equals(g.name, nome, StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(n - 1);
            if (nEsimo != null) return nEsimo;
        }
        return todos.FirstOrDefault(g => Igual(g.name))
            ?? todos.FirstOrDefault(g => Igual(TextoProprio(g)))
            ?? todos.FirstOrDefault(g => TextoProprio(g)?.IndexOf(alvo, StringComparison.OrdinalIgnoreCase) >= 0)
            ?? throw new ArgumentException($"nothing on screen named or showing '{alvo}'");
    }

    private static string Chamado(string texto, GameObject alvo) =>
        string.Equals(texto, alvo.name, StringComparison.OrdinalIgnoreCase) ? alvo.name : $"{texto} ({alvo.name})";

    private static PointerEventData Ponteiro(GameObject alvo) => new PointerEventData(EventSystem.current)
    {
        button = PointerEventData.InputButton.Left,
        pointerEnter = alvo,
        pointerPress = alvo,
        pointerClick = alvo,
        clickCount = 1,
    };

    private static void Passar(string texto, TextWriter saida)
    {
        GameObject achado = Achar(texto);
        GameObject alvo = ExecuteEvents.GetEventHandler<IPointerEnterHandler>(achado) ?? achado;
        if (s_sobOPonteiro != null && s_sobOPonteiro != alvo)
            ExecuteEvents.Execute(s_sobOPonteiro, Ponteiro(s_sobOPonteiro), ExecuteEvents.pointerExitHandler);
        s_sobOPonteiro = alvo;
        // Unity's EventSystem finds what is under the pointer by raycasting and has no member to
        // set it; SobOPonteiro exists only on the stub's EventSystem.
        EventSystem.SobOPonteiro = alvo;
        bool ouviu = ExecuteEvents.Execute(alvo, Ponteiro(alvo), ExecuteEvents.pointerEnterHandler);
        Motor.Quadro();
        saida.WriteLine($"hovering {Chamado(texto, alvo)}" + (ouviu ? "" : " (no hover handler)"));
    }

    // IPointerClickHandler.OnPointerClick on the clickable object: a Button's invokes its onClick,
    // an inventory slot's goes through its grid to InventoryGui.OnSelectedItem.
    private static void Clicar(string texto, TextWriter saida)
    {
        GameObject achado = Achar(texto);
        GameObject alvo = ExecuteEvents.GetEventHandler<IPointerClickHandler>(achado);
        if (alvo == null)
        {
            Motor.Quadro();
            saida.WriteLine($"{achado.name} is not clickable");
            return;
        }
        EventSystem.SobOPonteiro = alvo;
        PointerEventData dados = Ponteiro(alvo);
        ExecuteEvents.Execute(alvo, dados, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(alvo, dados, ExecuteEvents.pointerUpHandler);
        Button botao = alvo.GetComponent<Button>();
        bool fechado = botao != null && !botao.IsInteractable();
        ExecuteEvents.Execute(alvo, dados, ExecuteEvents.pointerClickHandler);
        Motor.Quadro();
        saida.WriteLine($"clicked {Chamado(texto, alvo)}" + (fechado ? " (not interactable)" : ""));
    }

    // ---- World ----

    private static Character MaisPerto(Player player) =>
        Character.GetAllCharacters()
            .Where(c => c != null && !c.IsPlayer() && !c.IsDead())
            .OrderBy(c => Vector3.Distance(c.transform.position, player.transform.position))
            .FirstOrDefault();

    private static void Atacar(Player player, TextWriter saida)
    {
        Character alvo = MaisPerto(player);
        string nomeDoAlvo = alvo != null ? alvo.GetHoverName() : null;
        if (alvo != null) player.SetLookDir(alvo.GetCenterPoint() - player.GetCenterPoint());
        float antes = alvo != null ? alvo.GetHealth() : 0f;
        ItemDrop.ItemData arma = player.GetCurrentWeapon();
        if (!player.StartAttack(alvo, false))
        {
            Motor.Quadro();
            saida.WriteLine($"attack with {Nome(arma)} did not start");
            return;
        }
        float t = 0f;
        do { Motor.Quadro(); t += 1f / 30f; } while (player.InAttack() && t < 5f);
        Motor.Rodar(0.5f); // projectiles on their way
        if (nomeDoAlvo == null) saida.WriteLine($"attacked with {Nome(arma)} (no creature near)");
        else saida.WriteLine($"attacked {nomeDoAlvo} with {Nome(arma)}: hp {antes:0.#} -> {(alvo != null && !alvo.IsDead() ? alvo.GetHealth().ToString("0.#") : "dead")}");
    }

    private static void Ferir(Player player, string[] args, TextWriter saida)
    {
        float dano = Numero(args.ElementAtOrDefault(0), 10f);
        string tipo = (args.ElementAtOrDefault(1) ?? "blunt").ToLowerInvariant();
        FieldInfo campo = typeof(HitData.DamageTypes).GetField("m_" + tipo)
            ?? throw new ArgumentException("unknown damage type " + tipo);
        Character atacante = MaisPerto(player);
        var hit = new HitData { m_point = player.GetCenterPoint(), m_hitType = HitData.HitType.EnemyHit };
        object tipos = hit.m_damage;
        campo.SetValue(tipos, dano);
        hit.m_damage = (HitData.DamageTypes)tipos;
        if (atacante != null)
        {
            hit.SetAttacker(atacante);
            hit.m_dir = (player.transform.position - atacante.transform.position).normalized;
        }
        float antes = player.GetHealth();
        player.Damage(hit);
        Motor.Quadro();
        saida.WriteLine($"hurt by {(atacante != null ? atacante.GetHoverName() : "nothing")}: {dano:0.#} {tipo}, hp {antes:0.#} -> {player.GetHealth():0.#}");
    }

    private static ItemDrop.ItemData Item(Player player, string nome) =>
        player.GetInventory().GetAllItems().FirstOrDefault(i =>
            string.Equals(i.m_dropPrefab != null ? i.m_dropPrefab.name : null, nome, StringComparison.OrdinalIgnoreCase)
            || string.Equals(Nome(i), nome, StringComparison.OrdinalIgnoreCase));

    private static string Nome(ItemDrop.ItemData item) =>
        item == null ? "nothing" : Localization.instance.Localize(item.m_shared.m_name);

    // The mod's own reader of its balance (Talentos.Essencia.Saldo), found at run time.
    private static string Essencia(Player player)
    {
        Type tipo = AppDomain.CurrentDomain.GetAssemblies()
            .Select(a => a.GetType("Talentos.Essencia", false)).FirstOrDefault(t => t != null);
        MethodInfo saldo = tipo?.GetMethod("Saldo", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        return saldo != null ? saldo.Invoke(null, new object[] { player }).ToString() : "(mod not loaded)";
    }

    private static void Estado(Player player, TextWriter saida)
    {
        saida.WriteLine($"health {player.GetHealth():0.#}/{player.GetMaxHealth():0.#}");
        saida.WriteLine($"stamina {player.GetStamina():0.#}/{player.GetMaxStamina():0.#}");
        saida.WriteLine($"eitr {player.GetEitr():0.#}/{player.GetMaxEitr():0.#}");
        saida.WriteLine($"essencia {Essencia(player)}");
        saida.WriteLine($"custom data ({player.m_customData.Count}):");
        foreach (KeyValuePair<string, string> par in player.m_customData.OrderBy(p => p.Key, StringComparer.Ordinal))
            saida.WriteLine($"  {par.Key} = {par.Value}");
        List<StatusEffect> efeitos = player.GetSEMan().GetStatusEffects();
        saida.WriteLine("status effects: " + (efeitos.Count == 0 ? "none" : string.Join(", ", efeitos.Select(e =>
            $"{e.name} ({Localization.instance.Localize(e.m_name)}{(e.m_ttl > 0f ? $", {e.GetRemaningTime():0}s" : "")})"))));
    }
}
