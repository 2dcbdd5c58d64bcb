/*
 * Shows the download percentage of the video named in CurVideoFilename and spins a ring each frame
 * while enabled, polling VideoDownloader for the progress.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressUpdater : MonoBehaviour
{
    public Text m_ProgressText;
    public Transform m_Ring;
    public float m_AngularSpeed;
    private string m_CurVideoFilename;

    public string CurVideoFilename
    {
        get
        {
            return m_CurVideoFilename;
        }

        set
        {
            m_CurVideoFilename = value;
        }
    }

    void Update()
    {
        float _Progress = VideoDownloader.Instance.GetProgress( m_CurVideoFilename );
        // The cast truncates toward zero, so a progress of 0.437 shows as 43%.
        int _Percent = (int)(_Progress * 100);

        m_ProgressText.text = _Percent + "%";
        // Turns the ring m_AngularSpeed degrees per second about its z axis.
        m_Ring.Rotate( new Vector3( 0, 0, Time.deltaTime * m_AngularSpeed ) );
    }

    public void StartUpdate()
    {
        enabled = true;
        m_ProgressText.text = "0%";
    }

    public void StopUpdate()
    {
        enabled = false;
    }
}
