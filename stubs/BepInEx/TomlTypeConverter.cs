// Stand-in for BepInEx's value conversion between a setting and its text in the .cfg (invariant
// culture): string, int, float, bool, enums and KeyboardShortcut.
using System;
using System.Globalization;
using System.Text;

namespace BepInEx.Configuration
{
    public static partial class TomlTypeConverter
    {
        public static string ConvertToString(object value, Type valueType)
        {
            if (valueType == typeof(string)) return Escapar((string)value ?? "");
            if (valueType == typeof(bool)) return ((bool)value).ToString().ToLowerInvariant();
            if (valueType == typeof(int)) return ((int)value).ToString(NumberFormatInfo.InvariantInfo);
            if (valueType == typeof(float)) return ((float)value).ToString(NumberFormatInfo.InvariantInfo);
            if (valueType.IsEnum) return value.ToString();
            if (valueType == typeof(KeyboardShortcut)) return ((KeyboardShortcut)value).Serialize();
            // Any type other than the six above throws here. BepInEx also converts other types,
            // such as the other integer widths, double, decimal, Color and the Vector types.
            throw new InvalidOperationException($"Cannot convert from type {valueType}");
        }

        public static object ConvertToValue(string value, Type valueType)
        {
            if (valueType == typeof(string)) return Desescapar(value);
            if (valueType == typeof(bool)) return bool.Parse(value);
            if (valueType == typeof(int)) return int.Parse(value, NumberFormatInfo.InvariantInfo);
            if (valueType == typeof(float)) return float.Parse(value.Replace(',', '.'), NumberFormatInfo.InvariantInfo);
            if (valueType.IsEnum) return Enum.Parse(valueType, value, true);
            if (valueType == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(value);
            throw new InvalidOperationException($"Cannot convert to type {valueType.Name}");
        }

        private static string Escapar(string texto)
        {
            var saida = new StringBuilder(texto.Length);
            foreach (char c in texto)
            {
                switch (c)
                {
                    case '\\': saida.Append(@"\\"); break;
                    case '\n': saida.Append(@"\n"); break;
                    case '\r': saida.Append(@"\r"); break;
                    case '\t': saida.Append(@"\t"); break;
                    case '"': saida.Append("\\\""); break;
                    default: saida.Append(c); break;
                }
            }
            return saida.ToString();
        }

        private static string Desescapar(string texto)
        {
            var saida = new StringBuilder(texto.Length);
            for (int i = 0; i < texto.Length; i++)
            {
                char c = texto[i];
                if (c != '\\' || i + 1 >= texto.Length)
                {
                    saida.Append(c);
                    continue;
                }
                char proximo = texto[++i];
                saida.Append(proximo switch
                {
                    'n' => '\n',
                    'r' => '\r',
                    't' => '\t',
                    _ => proximo,
                });
            }
            return saida.ToString();
        }
    }
}
