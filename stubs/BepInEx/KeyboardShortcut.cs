// Stand-in for BepInEx's keyboard shortcut setting: a main key plus modifiers, read from
// UnityEngine.Input, saved as text like "U + LeftShift".
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public partial struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();

        private readonly KeyCode[] teclas;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            if (mainKey == KeyCode.None && modifiers.Any())
                throw new ArgumentException($"Can't set {nameof(mainKey)} to KeyCode.None if there are any {nameof(modifiers)}");
            teclas = mainKey == KeyCode.None
                ? new KeyCode[0]
                : new[] { mainKey }.Concat(modifiers.Distinct().Where(x => x != mainKey).OrderBy(x => (int)x)).ToArray();
        }

        private KeyCode[] Todas => teclas ?? new KeyCode[0];

        public KeyCode MainKey => Todas.Length > 0 ? Todas[0] : KeyCode.None;

        public IEnumerable<KeyCode> Modifiers => Todas.Skip(1);

        public string Serialize() => string.Join(" + ", Todas.Select(x => x.ToString()));

        public static KeyboardShortcut Deserialize(string str)
        {
            // An unknown key name makes Enum.Parse throw out of Deserialize here. BepInEx catches
            // that, logs an error and returns Empty instead.
            KeyCode[] partes = str.Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => (KeyCode)Enum.Parse(typeof(KeyCode), x, true)).ToArray();
            return partes.Length == 0 ? Empty : new KeyboardShortcut(partes[0], partes.Skip(1).ToArray());
        }

        public override string ToString() => MainKey == KeyCode.None ? "Not set" : Serialize();

        public bool Equals(KeyboardShortcut other) => MainKey == other.MainKey && Modifiers.SequenceEqual(other.Modifiers);

        public override bool Equals(object obj) => obj is KeyboardShortcut outro && Equals(outro);

        public override int GetHashCode() => Todas.Aggregate(17, (h, k) => h * 31 + (int)k);
    }
}
