/*
 * Registers a one-finger double-tap recognizer that tells VideoManager to change play mode, and
 * lets F9 delete the stored download-notified flag.
 */
using UnityEngine;

public class InputManager : MonoBehaviour
{
    static InputManager s_Instance;
    TKTapRecognizer m_DoubleTapRecognizer;

    // return one instance of InputManager
    public static InputManager Instance
    {
        get
        {
            return s_Instance;
        }
    }

    void Awake()
    {
        s_Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        m_DoubleTapRecognizer = new TKTapRecognizer();
        m_DoubleTapRecognizer.gestureRecognizedEvent += OnDoubleTapFired;
        m_DoubleTapRecognizer.numberOfTapsRequired = 2;
        m_DoubleTapRecognizer.numberOfTouchesRequired = 1;
        TouchKit.addGestureRecognizer(m_DoubleTapRecognizer);
    }

    void Update()
    {
        // Deleting the key makes the next FlowControl.Start find it missing, store 0 and show the
        // download dialog again if the discloser allows it.
        if (Input.GetKeyDown(KeyCode.F9))
        {
            PlayerPrefs.DeleteKey(GlobalParam.Instance.m_IsDownloadNotifiedKey);
            Debug.Log("delete key " + GlobalParam.Instance.m_IsDownloadNotifiedKey);
        }
    }

    void OnDoubleTapFired(TKTapRecognizer iTapRecognizer)
    {
        Debug.Log("double tap!");
        VideoManager.Instance.ChangePlayMode();
    }
}
