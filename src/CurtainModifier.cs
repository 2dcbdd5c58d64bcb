using UnityEngine;
using UnityEngine.UI;

public class CurtainModifier : MonoBehaviour
{
    public CanvasScaler m_CanvasScaler;
    // Start is called before the first frame update
    void Start()
    {
        // Longer screen side drives the scale, 1920 wide giving a factor of 1.1.
        int _Base = (Screen.width > Screen.height) ? Screen.width : Screen.height;
        m_CanvasScaler.scaleFactor = _Base/1920f*1.1f;
    }
}
