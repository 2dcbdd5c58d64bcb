/*
 * Finds, downloads and plays target videos through a shared video player, and switches that player
 * between an on-object material and a full-screen camera. A detected target name becomes a
 * filename tagged with language and quality. A local file is prepared and then played when
 * prepareCompleted fires. Otherwise a download starts with a progress display, and the
 * finished-download event plays the file only if the display still tracks it. The full-screen flag
 * drives the toggle and close paths, which also turn the quality and back-to-main controls off or
 * on.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using System;
using System.IO;

public class VideoManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null before Awake and after
    /// destruction.
    /// </summary>
    private static VideoManager s_Instance;
    public Camera m_FullScreenCam;
    public ProgressUpdater m_ProgressUpdater;
    public GameObject m_CloseButton;

    private bool m_IsFullScreen;

    public static VideoManager Instance
    {
        get { return s_Instance; }
    }

    public bool IsFullScreen
    {
        get { return m_IsFullScreen; }
    }

    void Awake()
    {
        s_Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // These handlers are added in Start and removed in OnDestroy, so the VideoDownloader and
        // GlobalParam instances must already exist when Start runs.
        VideoDownloader.Instance.m_OnDownloadFinished += OnDownloadFinished;
        VideoDownloader.Instance.m_OnDownloadError += OnDownloadError;
        m_IsFullScreen = false;
        CheckDirectory();
        GlobalParam.Instance.m_VideoPlayer.prepareCompleted += OnVideoPrepared;
    }

    void OnDestroy()
    {
        VideoDownloader.Instance.m_OnDownloadFinished -= OnDownloadFinished;
        VideoDownloader.Instance.m_OnDownloadError -= OnDownloadError;
        GlobalParam.Instance.m_VideoPlayer.prepareCompleted -= OnVideoPrepared;
        s_Instance = null;
    }

    public void TargetDetected(string iName)
    {
        string language = string.Empty;
        if (GlobalParam.Instance.m_CurLanguage == GlobalEnum.Language.ENG)
        {
            language = "_ENG";
        }
        else if (GlobalParam.Instance.m_CurLanguage == GlobalEnum.Language.JPN)
        {
            language = "_JPN";
        }
        // For example, name Foo in English gives Foo_ENG_L.mp4, while a language other than
        // English or Japanese adds no suffix and gives Foo_L.mp4.
        string videoFilename = iName + language + "_L.mp4";
        string homePath = string.Empty;
        // Embedded videos are read from streaming assets and downloaded ones from the persistent
        // data path, both behind the quality string.
        if (GlobalParam.Instance.m_IsAllVideoEmbedded)
        {
            homePath = Application.streamingAssetsPath + "/" + GlobalParam.Instance.QualityString + videoFilename;
        }
        else
        {
            homePath = GetVideoSavePath() + "/" + GlobalParam.Instance.QualityString + videoFilename;
        }
        if (File.Exists(homePath))
        {
            Debug.Log(homePath + " exists...play it");
            GlobalParam.Instance.m_VideoPlayer.url = homePath;
            // Playback does not start here; OnVideoPrepared plays the video once preparation
            // completes.
            GlobalParam.Instance.m_VideoPlayer.Prepare();
            GlobalParam.Instance.IsPlayingVideo = true;
        }
        else if(!GlobalParam.Instance.m_IsAllVideoEmbedded)
        {
            // A missing embedded file does nothing, because only downloadable videos reach this
            // branch.
            Debug.Log(homePath + " not exists...download it");
            VideoDownloader.Instance.Download(videoFilename);
            m_ProgressUpdater.gameObject.SetActive(true);
            m_ProgressUpdater.CurVideoFilename = videoFilename;
            m_ProgressUpdater.StartUpdate();
        }
    }

    private void OnDownloadFinished(string iFilename, string iQualityString)
    {
        Debug.Log(iFilename + " finish download");
        // A finished download is ignored if the progress display no longer tracks that file, for
        // example after LostTracking has cleared it.
        if (string.Equals(m_ProgressUpdater.CurVideoFilename, iFilename))
        {
            m_ProgressUpdater.StopUpdate();
            m_ProgressUpdater.gameObject.SetActive(false);
            GlobalParam.Instance.m_VideoPlayer.gameObject.SetActive(true);
            // This path plays without Prepare and uses the quality string passed back by the
            // downloader, not the current one.
            GlobalParam.Instance.m_VideoPlayer.url = GetVideoSavePath() + "/" + iQualityString + iFilename;
            GlobalParam.Instance.m_VideoPlayer.Play();
            GlobalParam.Instance.IsPlayingVideo = true;
        }
    }

    private void OnDownloadError(string iFilename)
    {
        if (m_ProgressUpdater.gameObject.activeInHierarchy && string.Equals(m_ProgressUpdater.CurVideoFilename, iFilename))
        {
            DisableProgress();
        }
    }

    public void ChangePlayMode()
    {
        // The method returns early when no video is playing, so the full-screen flag changes only
        // during playback.
        if (!GlobalParam.Instance.IsPlayingVideo)
            return;

        if (!m_IsFullScreen)
        {
            GlobalParam.Instance.m_VideoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
            GlobalParam.Instance.m_VideoPlayer.targetCamera = m_FullScreenCam;
            m_FullScreenCam.gameObject.SetActive(true);
            m_CloseButton.SetActive(true);
            FlowControl.Instance.EnableQualitySetting(false);
            FlowControl.Instance.EnableBackToMain(false);
            // Wide screens fit the video to their height, and other screens fit it to their width.
            if (CanvasScaleDecider.Instance.m_IsWideScreen)
            {
                GlobalParam.Instance.m_VideoPlayer.aspectRatio = VideoAspectRatio.FitVertically;
            }
            else
            {
                GlobalParam.Instance.m_VideoPlayer.aspectRatio = VideoAspectRatio.FitHorizontally;
            }
        }
        else
        {
            // Leaving full screen stops playback when tracking is off; with tracking on, the video
            // returns to the material view and keeps playing.
            if (!GlobalParam.Instance.IsTracking)
            {
                StopPlay();
            }
            GlobalParam.Instance.m_VideoPlayer.renderMode = VideoRenderMode.MaterialOverride;
            m_FullScreenCam.gameObject.SetActive(false);
            m_CloseButton.SetActive(false);
            FlowControl.Instance.EnableQualitySetting(true);
            FlowControl.Instance.EnableBackToMain(true);
        }
        // The flag is flipped last, after both branches have read its old value.
        m_IsFullScreen = !m_IsFullScreen;
    }

    public void OnCloseClicked()
    {
        // Unlike ChangePlayMode, closing always stops playback whatever the tracking state, and it
        // forces the flag to false.
        DoClose();
        StopPlay();
        FlowControl.Instance.EnableQualitySetting(true);
        FlowControl.Instance.EnableBackToMain(true);
        m_IsFullScreen = false;
    }

    void DoClose()
    {
        m_FullScreenCam.gameObject.SetActive(false);
        GlobalParam.Instance.m_VideoPlayer.renderMode = VideoRenderMode.MaterialOverride;
        m_CloseButton.SetActive(false);
    }

    public void StopPlay()
    {
        GlobalParam.Instance.m_VideoPlayer.Stop();
        // The renderer is hidden here and shown again by ShowVideo after the next preparation.
        GlobalParam.Instance.m_VideoPlayer.GetComponent<MeshRenderer>().enabled = false;
        GlobalParam.Instance.m_VideoPlayer.clip = null;
        GlobalParam.Instance.IsPlayingVideo = false;
    }

    public string GetVideoSavePath()
    {
        return Application.persistentDataPath;
    }

    /// <summary>
    /// Creates the per-quality folders under the save path and leaves existing folders in place.
    /// </summary>
    void CheckDirectory()
    {
        CreateDirectory("/360p");
        CreateDirectory("/720p");
    }

    void CreateDirectory(string iDir)
    {
        string path = GetVideoSavePath() + iDir;
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
            Debug.Log("create " + path);
        }
    }

    public void PlayOpeningVideo(string iFile)
    {
        // The opening video uses a separate player and is always read from streaming assets.
        GlobalParam.Instance.m_OpeningVideoPlayer.url = Application.streamingAssetsPath + "/" + iFile;
        GlobalParam.Instance.m_OpeningVideoPlayer.Play();
    }

    void OnVideoPrepared(VideoPlayer source)
    {
        Debug.Log("video prepared!");
        GlobalParam.Instance.m_VideoPlayer.Play();
        // The mesh renderer is enabled 0.1 seconds after Play rather than at once; Invoke finds
        // ShowVideo by name, so renaming that method breaks this.
        Invoke("ShowVideo", 0.1f);
    }

    void ShowVideo()
    {
        GlobalParam.Instance.m_VideoPlayer.GetComponent<MeshRenderer>().enabled = true;
    }

    void DisableProgress()
    {
        m_ProgressUpdater.gameObject.SetActive(false);
        // Clearing the tracked filename makes a later OnDownloadFinished for that file skip
        // playback.
        m_ProgressUpdater.CurVideoFilename = string.Empty;
        m_ProgressUpdater.StopUpdate();
    }

    public void LostTracking()
    {
        // Losing the target only hides the progress display and leaves a playing video untouched.
        DisableProgress();
    }

}
