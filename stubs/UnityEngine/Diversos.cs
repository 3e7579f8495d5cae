// Stand-in for UnityEngine (the Unity engine): Debug, Random, Application, Screen, LayerMask and
// other small engine services.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        public static void LogError(object message) => Escrever(LogType.Error, message);
        public static void LogException(Exception exception) => Escrever(LogType.Exception, exception);

        private static void Escrever(LogType tipo, object message)
        {
            Application.Registrar(message?.ToString() ?? "Null", message is Exception e ? e.StackTrace ?? "" : "", tipo);
            System.Console.Error.WriteLine($"[Unity {tipo}] {message}");
        }
    }

    public static partial class Random
    {
        /// <summary>
        /// The fixed seed repeats the same sequence on every run, while Unity seeds its generator
        /// randomly at startup.
        /// </summary>
        private static System.Random s_gerador = new(12345);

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
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Registrar(string mensagem, string pilha, LogType tipo) => logMessageReceived?.Invoke(mensagem, pilha, tipo);
    }

    public static partial class Screen
    {
        /// <summary>
        /// Width and height are settable and start at fixed values here. Unity's Screen.width and
        /// height are read-only and report the real display.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public partial struct LayerMask
    {
        private int m_Mask;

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

        /// <summary>
        /// Only the built-in layers listed above have names here, while Unity also returns the
        /// names of user-defined layers from the project settings.
        /// </summary>
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_nomes[layer] ?? "" : "";
    }
}
