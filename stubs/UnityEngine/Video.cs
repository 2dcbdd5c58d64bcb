// Stand-in for Unity's video player (UnityEngine.Video; Unity cannot be had here). Nothing is
// decoded or shown: a file that exists is prepared on a later frame, plays for a fixed
// stand-in length and then raises loopPointReached; a missing file is logged as an error.
namespace UnityEngine.Video
{
    public enum VideoRenderMode
    {
        CameraNearPlane,
        MaterialOverride
    }

    public enum VideoAspectRatio
    {
        FitVertically,
        FitHorizontally
    }

    public class VideoClip : Object
    {
    }

    public class VideoPlayer : Behaviour
    {
        public const float c_ClipSeconds = 2f;

        public delegate void EventHandler(VideoPlayer iSource);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        public VideoClip clip;
        public VideoRenderMode renderMode = VideoRenderMode.MaterialOverride;
        public Camera targetCamera;
        public VideoAspectRatio aspectRatio;

        string m_URL;
        bool m_IsPreparing;
        int m_PrepareFrame;
        bool m_IsPrepared;
        bool m_IsPlayPending;
        bool m_IsPlaying;
        float m_PlayTime;

        public string url
        {
            get { return m_URL; }
            set
            {
                m_URL = value;
                m_IsPrepared = false;
            }
        }

        public void Prepare()
        {
            // This stub accepts only a local file path that exists, so a web address is reported
            // as unreadable. Unity's url also accepts http and https addresses.
            if (!System.IO.File.Exists(m_URL))
            {
                Debug.Log("VideoPlayer error: cannot read " + m_URL);
                return;
            }
            m_IsPreparing = true;
            m_PrepareFrame = Engine.FrameCount;
        }

        /// <summary>
        /// Prepares first where needed, raising prepareCompleted, then plays.
        /// </summary>
        public void Play()
        {
            if (m_IsPrepared)
            {
                if (!m_IsPlaying)
                {
                    m_IsPlaying = true;
                    m_PlayTime = 0f;
                }
                return;
            }
            Prepare();
            m_IsPlayPending = m_IsPreparing;
        }

        public void Stop()
        {
            m_IsPreparing = false;
            m_IsPrepared = false;
            m_IsPlayPending = false;
            m_IsPlaying = false;
        }

        internal override void OnFrame()
        {
            if (m_IsPreparing && m_PrepareFrame < Engine.FrameCount)
            {
                m_IsPreparing = false;
                m_IsPrepared = true;
                if (prepareCompleted != null)
                {
                    prepareCompleted(this);
                }
                if (m_IsPlayPending)
                {
                    m_IsPlayPending = false;
                    Play();
                }
            }
            else if (m_IsPlaying)
            {
                m_PlayTime += Time.deltaTime;
                if (m_PlayTime >= c_ClipSeconds)
                {
                    m_IsPlaying = false;
                    if (loopPointReached != null)
                    {
                        loopPointReached(this);
                    }
                }
            }
        }

        public override string ToString()
        {
            return "VideoPlayer " + (m_IsPlaying ? "playing " : "stopped ") + m_URL + " " + renderMode + " " + aspectRatio;
        }
    }
}
