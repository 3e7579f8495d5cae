// Stand-in for Jotunn's GUI manager: the two layers the mods draw on (CustomGUIFront and
// CustomGUIBack), the game's fonts and a button maker.
//
// Stand-in only, for the game stand-in to call when a scene with a GUI starts (main menu, game):
//   GUIManager.Instance.CriarCamadas()   creates the two layers if they are missing.
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn.Managers
{
    public partial class GUIManager
    {
        private static GUIManager instance;

        public static GUIManager Instance => instance ??= new GUIManager();

        /// <summary>The layer in front of the game's GUI; null until the GUI exists.</summary>
        public static GameObject CustomGUIFront { get; private set; }

        /// <summary>The layer behind the game's GUI; null until the GUI exists.</summary>
        public static GameObject CustomGUIBack { get; private set; }

        public Font AveriaSerif { get; } = new Font { name = "AveriaSerifLibre-Regular" };

        public Font AveriaSerifBold { get; } = new Font { name = "AveriaSerifLibre-Bold" };

        /// <summary>A dedicated server has no screen; the stand-in game always has one.</summary>
        public static bool IsHeadless() => false;

        /// <summary>Stand-in only: creates the two layers if they are missing.</summary>
        public void CriarCamadas()
        {
            if (CustomGUIBack == null) CustomGUIBack = Camada("CustomGUIBack");
            if (CustomGUIFront == null) CustomGUIFront = Camada("CustomGUIFront");
        }

        private static GameObject Camada(string nome)
        {
            var camada = new GameObject(nome, typeof(RectTransform));
            var rect = (RectTransform)camada.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return camada;
        }

        /// <summary>A button with a centred label, placed by its anchors at <paramref name="position"/>.</summary>
        public GameObject CreateButton(string text, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f)
        {
            var botao = new GameObject("BaseButton", typeof(RectTransform), typeof(Image), typeof(Button));
            botao.transform.SetParent(parent, false);
            var rect = (RectTransform)botao.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);

            var rotulo = new GameObject("Text", typeof(RectTransform), typeof(Text));
            rotulo.transform.SetParent(botao.transform, false);
            var rectDoRotulo = (RectTransform)rotulo.transform;
            rectDoRotulo.anchorMin = Vector2.zero;
            rectDoRotulo.anchorMax = Vector2.one;
            rectDoRotulo.sizeDelta = Vector2.zero;
            Text texto = rotulo.GetComponent<Text>();
            texto.text = text;
            texto.font = AveriaSerifBold;
            texto.fontSize = 16;
            texto.alignment = TextAnchor.MiddleCenter;
            return botao;
        }
    }
}
