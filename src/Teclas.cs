using BepInEx.Configuration;
using UnityEngine;

namespace Talentos
{
    /// <summary>Atalho de teclado no formato do BepInEx (a chave mais o que tem que estar apertado junto).</summary>
    internal static class Teclas
    {
        /// <summary>
        /// True only on the frame the main key goes down while every modifier is held; an unset
        /// main key never fires.
        /// </summary>
        internal static bool Apertou(ConfigEntry<KeyboardShortcut> atalho)
        {
            KeyboardShortcut t = atalho.Value;
            if (t.MainKey == KeyCode.None || !Input.GetKeyDown(t.MainKey))
                return false;
            foreach (KeyCode modificador in t.Modifiers)
            {
                if (!Input.GetKey(modificador))
                    return false;
            }
            return true;
        }
    }
}
