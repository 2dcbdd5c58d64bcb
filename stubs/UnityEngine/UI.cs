// Stand-in for Unity's UI package (UnityEngine.UI; Unity cannot be had here): Text, Image,
// Button, Dropdown and CanvasScaler hold the values that the scripts set; nothing is drawn,
// and ToString tells what a screen would show, for `show`.
using System.Globalization;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Text : Graphic
    {
        public string text = string.Empty;

        public override string ToString()
        {
            return "Text \"" + text + "\" " + color;
        }
    }

    public class Image : Graphic
    {
        public override string ToString()
        {
            return "Image " + color;
        }
    }

    public class Button : Behaviour
    {
        public override string ToString()
        {
            return "Button " + (enabled ? "enabled" : "disabled");
        }
    }

    public class Dropdown : Behaviour
    {
        public int value;

        public override string ToString()
        {
            return "Dropdown option " + value;
        }
    }

    public class CanvasScaler : Behaviour
    {
        public float matchWidthOrHeight;
        public float scaleFactor = 1f;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "CanvasScaler match {0:F2} scale {1:F3}", matchWidthOrHeight, scaleFactor);
        }
    }
}
