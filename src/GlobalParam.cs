/*
 * Holds settings and runtime flags shared across the app through a static instance set in Awake;
 * because Unity runs every Awake before any Start, other scripts can read Instance from their
 * Start. Coroutines signal failure through m_IsErrorOccured, and FlowControl's page handlers check
 * m_IsInTransition.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Video;

public class GlobalParam : MonoBehaviour
{
    static GlobalParam s_Instance;

    public string m_BaseURL;
    public string m_EmbedPrefix;

    // For scale judgement
    public float m_TemplateWidth = 1920f;
    public float m_TemplateHeight = 1080f;
    public RectTransform m_Curtain;

    public VideoPlayer m_VideoPlayer;
    public VideoPlayer m_OpeningVideoPlayer;
    
    bool m_IsPlayingVideo;
    bool m_IsAgreeDownload;

    [HideInInspector]
    public bool m_IsErrorOccured;
    [HideInInspector]
    public float m_ScreenRatio;

    public string m_IsDownloadNotifiedKey;
    public bool m_IsAllVideoEmbedded;
    public Dropdown m_QualitySelection;
    string m_QualityString;
    public float m_FadeTime;

    public GlobalEnum.Language m_CurLanguage;
    public bool m_IsMultiLanguageNeeded;

    /// <summary>
    /// Set by FlowControl.ToPage at the start of each page change.
    /// </summary>
    public bool m_IsInTransition;

    bool m_IsTracking;

    public static GlobalParam Instance
    {
        get
        {
            return s_Instance;
        }
    }

    public bool IsPlayingVideo
    {
        get
        {
            return m_IsPlayingVideo;
        }
        set
        {
            m_IsPlayingVideo = value;
        }
    }

    public bool IsAgreeDownload
    {
        get
        {
            return m_IsAgreeDownload;
        }
        set
        {
            m_IsAgreeDownload = value;
        }
    }

    public string QualityString
    {
        get
        {
            return m_QualityString;
        }
    }

    public bool IsTracking
    {
        get { return m_IsTracking; }
        set { m_IsTracking = value; }
    }

    void Awake()
    {
        s_Instance = this;
    }
    // Start is called before the first frame update
    void Start()
    {
        m_IsErrorOccured = false;
        // Height over width as floats; a 1920 by 1080 landscape screen gives 0.5625, the portrait
        // one about 1.78.
        m_ScreenRatio = (float)Screen.height / Screen.width;
        m_IsPlayingVideo = false;

        SetQuality();

        m_IsInTransition = false;

        m_IsTracking = false;
    }

    /// <summary>
    /// Dropdown index 0 selects 360p/ and any other index 720p/; Start calls this once, so a later
    /// dropdown change takes effect only after another call.
    /// </summary>
    public void SetQuality()
    {
        if (m_QualitySelection.value == 0)
        {
            m_QualityString = "360p/";
        }
        else
        {
            m_QualityString = "720p/";
        }
    }
}
