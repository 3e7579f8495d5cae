// Stand-in for BepInEx's configuration file: reads and writes "<Guid>.cfg" in BepInEx's format
// (header line, [Section], "## description", "# Setting type:", "# Default value:", the
// acceptable values, "Key = value"), keeps the keys that no Bind claimed as orphans and raises
// SettingChanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public partial class ConfigFile
    {
        private static readonly ManualLogSource Registro = new ManualLogSource("BepInEx");

        private readonly BepInPlugin dono;

        /// <summary>Whether a change of value (or a new Bind) saves the file at once.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public string ConfigFilePath { get; }

        protected Dictionary<ConfigDefinition, ConfigEntryBase> Entries { get; } = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        /// <summary>Keys read from the file that no Bind claimed; Save writes them back too.</summary>
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            dono = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public ICollection<ConfigDefinition> Keys => Entries.Keys;

        public ConfigEntryBase this[ConfigDefinition key] => Entries[key];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var definicao = new ConfigDefinition(section, key);
            if (Entries.TryGetValue(definicao, out ConfigEntryBase existente)) return (ConfigEntry<T>)existente;

            var entrada = new ConfigEntry<T>(this, definicao, defaultValue, configDescription);
            Entries[definicao] = entrada;
            if (OrphanedEntries.TryGetValue(definicao, out string salvo))
            {
                entrada.SetSerializedValue(salvo);
                OrphanedEntries.Remove(definicao);
            }
            if (SaveOnConfigSet) Save();
            return entrada;
        }

        /// <summary>Reads the file again; the entries whose value changed raise SettingChanged.</summary>
        public void Reload()
        {
            // BepInEx also raises a ConfigReloaded event when Reload finishes. This stub has no
            // such event, so the only signal a reload gives is a SettingChanged call for each
            // entry whose value changed.
            OrphanedEntries.Clear();
            var lidos = new List<(ConfigEntryBase entrada, string valor)>();
            string secao = string.Empty;
            foreach (string linhaCrua in File.ReadAllLines(ConfigFilePath))
            {
                string linha = linhaCrua.Trim();
                if (linha.StartsWith("#")) continue;
                if (linha.StartsWith("[") && linha.EndsWith("]"))
                {
                    secao = linha.Substring(1, linha.Length - 2);
                    continue;
                }
                string[] partes = linha.Split(new[] { '=' }, 2);
                if (partes.Length != 2) continue;
                var definicao = new ConfigDefinition(secao, partes[0].Trim());
                string valor = partes[1].Trim();
                if (Entries.TryGetValue(definicao, out ConfigEntryBase entrada)) lidos.Add((entrada, valor));
                else OrphanedEntries[definicao] = valor;
            }

            // Every value is in place before any handler runs, and the file just read is not
            // rewritten meanwhile.
            var mudaram = new List<ConfigEntryBase>();
            foreach ((ConfigEntryBase entrada, string valor) in lidos)
            {
                object antes = entrada.BoxedValue;
                entrada.DefinirSemAvisar(valor);
                if (!Equals(antes, entrada.BoxedValue)) mudaram.Add(entrada);
            }
            foreach (ConfigEntryBase entrada in mudaram) AvisarMudanca(entrada);
        }

        public void Save()
        {
            string pasta = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(pasta)) Directory.CreateDirectory(pasta);

            var texto = new StringBuilder();
            if (dono != null)
            {
                texto.Append("## Settings file was created by plugin ").Append(dono.Name).Append(" v").Append(dono.Version).Append('\n');
                texto.Append("## Plugin GUID: ").Append(dono.GUID).Append('\n');
                texto.Append('\n');
            }

            var todas = Entries.Select(par => (definicao: par.Key, entrada: par.Value, valor: par.Value.GetSerializedValue()))
                .Concat(OrphanedEntries.Select(par => (definicao: par.Key, entrada: (ConfigEntryBase)null, valor: par.Value)));
            foreach (var secao in todas.GroupBy(x => x.definicao.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                texto.Append('[').Append(secao.Key).Append("]\n");
                foreach (var (definicao, entrada, valor) in secao)
                {
                    texto.Append('\n');
                    entrada?.WriteDescription(texto);
                    texto.Append(definicao.Key).Append(" = ").Append(valor).Append('\n');
                }
                texto.Append('\n');
            }
            File.WriteAllText(ConfigFilePath, texto.ToString(), new UTF8Encoding(false));
        }

        /// <summary>A value changed: saves (if SaveOnConfigSet) and raises SettingChanged.</summary>
        internal void AvisarMudanca(ConfigEntryBase entrada)
        {
            if (SaveOnConfigSet) Save();
            if (SettingChanged == null) return;
            var args = new SettingChangedEventArgs(entrada);
            foreach (EventHandler<SettingChangedEventArgs> ouvinte in SettingChanged.GetInvocationList())
            {
                try { ouvinte(this, args); }
                catch (Exception e) { Registro.LogError(e); }
            }
        }

        internal static void Avisar(string texto) => Registro.LogWarning(texto);
    }

    public partial class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting)
        {
            ChangedSetting = changedSetting;
        }

        public ConfigEntryBase ChangedSetting { get; }
    }

    public partial class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// Unlike BepInEx, this constructor accepts null, leading or trailing whitespace, and
        /// characters such as '=', '[', ']' or a newline in section and key. BepInEx rejects those
        /// with an exception, so a definition that works here can throw there.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }

        public bool Equals(ConfigDefinition other) =>
            other is not null && string.Equals(Section, other.Section, StringComparison.Ordinal) && string.Equals(Key, other.Key, StringComparison.Ordinal);

        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);

        public override int GetHashCode() => HashCode.Combine(Section, Key);

        public static bool operator ==(ConfigDefinition a, ConfigDefinition b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ConfigDefinition a, ConfigDefinition b) => !(a == b);

        public override string ToString() => Section + "." + Key;
    }

    public partial class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            // A null description becomes empty text here, while BepInEx's ConfigDescription throws
            // ArgumentNullException for it.
            Description = description ?? "";
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }
}
