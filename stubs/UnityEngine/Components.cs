// Stand-in for Unity's built-in components (Unity cannot be had here): Camera, MeshRenderer
// and CanvasGroup. Nothing is drawn; ToString tells what a screen would show, for `show`.
using System.Globalization;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>
        /// The first enabled camera on an active object tagged "MainCamera".
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera _Camera in Object.FindObjectsOfType<Camera>())
                {
                    if (_Camera.enabled && _Camera.gameObject.tag == "MainCamera")
                    {
                        return _Camera;
                    }
                }
                return null;
            }
        }

        public override string ToString()
        {
            return "Camera rect " + rect;
        }
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;

        public override string ToString()
        {
            return "MeshRenderer " + (enabled ? "shown" : "hidden");
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;

        public override string ToString()
        {
            return "CanvasGroup alpha " + alpha.ToString("F2", CultureInfo.InvariantCulture);
        }
    }
}
