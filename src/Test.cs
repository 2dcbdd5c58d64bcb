using UnityEngine;
using UnityEngine.Video;

public class Test : MonoBehaviour
{
    public VideoPlayer m_VP;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // K plays the video bundled in StreamingAssets.
        if( Input.GetKeyDown(KeyCode.K) )
        {
            m_VP.url = Application.streamingAssetsPath + "/Logo_SH_1080p.mp4";
            m_VP.Play();
        }
    }
}
