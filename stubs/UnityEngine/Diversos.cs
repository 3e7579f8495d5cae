// Stand-in for UnityEngine (the Unity engine): Debug, Random, Application, Screen, LayerMask and
// other small engine services.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        public static bool isDebugBuild => false;
        public static void Log(object message) => Escrever(LogType.Log, message);
        public static void Log(object message, Object context) => Escrever(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Escrever(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Escrever(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Escrever(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Escrever(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Escrever(LogType.Error, message);
        public static void LogError(object message, Object context) => Escrever(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Escrever(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Escrever(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Escrever(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Escrever(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Escrever(LogType.Assert, message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }

        private static void Escrever(LogType tipo, object message)
        {
            Application.Registrar(message?.ToString() ?? "Null", message is Exception e ? e.StackTrace ?? "" : "", tipo);
            System.Console.Error.WriteLine($"[Unity {tipo}] {message}");
        }
    }

    public static partial class Random
    {
        private static System.Random s_gerador = new(12345);

        public static void InitState(int seed) => s_gerador = new System.Random(seed);
        public static float value => (float)s_gerador.NextDouble();
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)s_gerador.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : s_gerador.Next(minInclusive, maxExclusive);
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 v = new(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 v = new(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
        public static Vector3 onUnitSphere
        {
            get
            {
                Vector3 v;
                do v = insideUnitSphere; while (v.sqrMagnitude < 1E-6f);
                return v.normalized;
            }
        }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Registrar(string mensagem, string pilha, LogType tipo) => logMessageReceived?.Invoke(mensagem, pilha, tipo);

        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isBatchMode => true;
        public static bool isFocused => true;
        public static string version => "0.0.0";
        public static string unityVersion => "2022.3.0f1";
        public static string productName => "Game";
        public static string dataPath => System.IO.Path.Combine(AppContext.BaseDirectory, "Game_Data");
        public static string persistentDataPath => System.IO.Path.Combine(AppContext.BaseDirectory, "persistent");
        public static string streamingAssetsPath => System.IO.Path.Combine(dataPath, "StreamingAssets");
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static event Action quitting;
        public static void Quit() => quitting?.Invoke();
        public static void Quit(int exitCode) => quitting?.Invoke();
        public static void OpenURL(string url) { }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Icelandic = 19,
        Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
        Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35,
        Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42, Hungarian = 18,
    }

    public static partial class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi => 96f;
        public static bool fullScreen { get; set; }
    }

    public partial struct LayerMask
    {
        private int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }

        private static readonly string[] s_nomes = new string[32];
        static LayerMask()
        {
            s_nomes[0] = "Default";
            s_nomes[1] = "TransparentFX";
            s_nomes[2] = "Ignore Raycast";
            s_nomes[4] = "Water";
            s_nomes[5] = "UI";
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new() { m_Mask = intVal };

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_nomes[layer] ?? "" : "";
        public static int NameToLayer(string layerName) => Array.IndexOf(s_nomes, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
        /// <summary>Stand-in only: names a layer (the game's project settings).</summary>
        public static void Nomear(int layer, string nome) => s_nomes[layer] = nome;
    }
}
