// Stand-in for BepInEx's configuration entries: a typed value bound to a section and key, clamped
// to its acceptable values; setting it saves the file and raises SettingChanged.
using System;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public abstract partial class ConfigEntryBase
    {
        protected internal ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription configDescription)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            // Unlike BepInEx, this constructor accepts AcceptableValues made for a type other than
            // the setting's. BepInEx throws an ArgumentException there; here a mismatch only fails
            // later, when Limitar clamps a value.
            Description = configDescription ?? ConfigDescription.Empty;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }

        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        public void SetSerializedValue(string value)
        {
            try { BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType); }
            catch (Exception e) { ConfigFile.Avisar($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }

        /// <summary>Sets the value read from the file without saving or raising anything (Reload raises afterwards).</summary>
        internal void DefinirSemAvisar(string value)
        {
            try { DefinirValor(TomlTypeConverter.ConvertToValue(value, SettingType)); }
            catch (Exception e) { ConfigFile.Avisar($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }

        private protected abstract void DefinirValor(object value);

        /// <summary>The comment lines above "Key = value" in the file.</summary>
        internal void WriteDescription(StringBuilder texto)
        {
            if (!string.IsNullOrEmpty(Description.Description))
                texto.Append("## ").Append(Description.Description.Replace("\n", "\n## ")).Append('\n');
            texto.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            texto.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(DefaultValue, SettingType)).Append('\n');
            if (Description.AcceptableValues != null)
                texto.Append(Description.AcceptableValues.ToDescriptionString()).Append('\n');
            else if (SettingType.IsEnum)
            {
                texto.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(SettingType))).Append('\n');
                if (SettingType.GetCustomAttributes(typeof(FlagsAttribute), false).Any())
                    texto.Append("# Multiple values can be set at the same time by separating them with , (e.g. Debug, Warning)").Append('\n');
            }
        }
    }

    public sealed partial class ConfigEntry<T> : ConfigEntryBase
    {
        private T valor;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription configDescription)
            : base(configFile, definition, typeof(T), defaultValue, configDescription)
        {
            valor = Limitar(defaultValue);
            configFile.SettingChanged += (remetente, args) =>
            {
                if (args.ChangedSetting == this) SettingChanged?.Invoke(remetente, args);
            };
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => valor;
            set
            {
                value = Limitar(value);
                if (Equals(valor, value)) return;
                valor = value;
                ConfigFile.AvisarMudanca(this);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }

        private protected override void DefinirValor(object value) => valor = Limitar((T)value);

        private T Limitar(T value) =>
            Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(value) : value;
    }
}
