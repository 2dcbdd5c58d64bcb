/*
 * Drives the app's screen flow: an optional opening video, a download-permission check, a staged
 * background download, then language selection or the main menu, help, QR code and AR scanning.
 * Every page change goes through ToPage, which uses a UIState's integer value as an index into
 * m_AllPageControllers. Download coroutines share GlobalParam.m_IsErrorOccured, clearing it first
 * and checking it after each stage. The object tracker is restarted when the tip closes and
 * stopped on return to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Vuforia;
using System.Collections;
using UnityEngine.Networking;
using DG.Tweening;
using UnityEngine.Video;

public class FlowControl : MonoBehaviour
{
    static FlowControl s_Instance;
    
    public PageController m_BGPage;
    public PageController m_StartPage;
    public Image m_Tip;
    public GameObject m_TipCloseButton;
    public GameObject m_ErrorDialog;
    public GameObject m_AgreeDLDialog;
    public string m_KnowMoreLink;
    public GameObject m_BackToMain;
    public GameObject m_QualitySetting;
    public Text m_ConnectingText;
    public string m_OpeningVideoFile;
    public GameObject m_SkipButton;
    /// <summary>
    /// Holds -1 while the PlayerPrefs key is missing, 0 until a background download has started,
    /// then 1; only 0 lets the download dialog show.
    /// </summary>
    int m_IsDownloadNotified;
    Tween m_ConnectingTextTween;

    /// <summary>
    /// Indexed by UIState's integer value, so entry 3 holds the MainMenu pages; states at or past
    /// Count have no pages.
    /// </summary>
    public List<PageControllerList> m_AllPageControllers;
    GlobalEnum.UIState m_CurPage;
    
    // return one instance of FlowControl
    public static FlowControl Instance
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
        // GetInt returns the -1 default only when the key is absent, which marks a first run; 0 is
        // then stored.
        m_IsDownloadNotified = PlayerPrefs.GetInt(GlobalParam.Instance.m_IsDownloadNotifiedKey, -1);
        if (m_IsDownloadNotified == -1)
        {
            Debug.Log("key " + GlobalParam.Instance.m_IsDownloadNotifiedKey + " not found");
            m_IsDownloadNotified = 0;
            PlayerPrefs.SetInt(GlobalParam.Instance.m_IsDownloadNotifiedKey, m_IsDownloadNotified);
        }

        // register vuforia
        VuforiaARController.Instance.RegisterVuforiaStartedCallback(OnVuforiaStarted);

        // With an opening video set, all pages start transparent and the listed ones also
        // inactive, so only the video shows; the flow resumes in OnVideoEnded.
        if (!string.IsNullOrEmpty(m_OpeningVideoFile))
        {
            GlobalParam.Instance.m_OpeningVideoPlayer.loopPointReached += OnVideoEnded;
            VideoManager.Instance.PlayOpeningVideo(m_OpeningVideoFile);

            m_BGPage.Alpha = 0f;
            m_StartPage.Alpha = 0f;
            for (int i = 0; i < m_AllPageControllers.Count; i++)
            {
                for (int j = 0; j < m_AllPageControllers[i].m_PageControllerList.Count; j++)
                {
                    m_AllPageControllers[i].m_PageControllerList[j].Alpha = 0f;
                    m_AllPageControllers[i].m_PageControllerList[j].gameObject.SetActive(false);
                }
            }
        }
        m_CurPage = GlobalEnum.UIState.Max;
    }

    /// <summary>
    /// Sets continuous autofocus, then, with the object tracker stopped, prepares the image targets
    /// and activates every dataset before starting tracking again.
    /// </summary>
    void OnVuforiaStarted()
    {
        Debug.Log("vuforia started");
        CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO);
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        tracker.Stop();
        ImageTargetBehaviour[] _TargetBehaviours = FindObjectsOfType<ImageTargetBehaviour>();
        for (int i = 0; i < _TargetBehaviours.Length; i++)
        {
            // Targets whose names contain the embed prefix keep their names and get no handler
            // added here.
            if (_TargetBehaviours[i].name.Contains(GlobalParam.Instance.m_EmbedPrefix))
            {
                continue;
            }
            // Other targets take their TrackableName as object name and get an
            // InsectTrackableEventHandler only if they have none, so none is attached twice.
            _TargetBehaviours[i].name = _TargetBehaviours[i].TrackableName;
            InsectTrackableEventHandler _EventHandler = _TargetBehaviours[i].GetComponent<InsectTrackableEventHandler>();
            if (_EventHandler == null)
            {
                _TargetBehaviours[i].gameObject.AddComponent<InsectTrackableEventHandler>();
            }
        }
        IEnumerable<DataSet> _DataSetList = tracker.GetDataSets();
        foreach (DataSet _DataSet in _DataSetList)
        {
            tracker.ActivateDataSet(_DataSet);
        }
        tracker.Start();
    }

    public void OnStartClicked()
    {
        ToPage(GlobalEnum.UIState.Connecting);

        StartCoroutine(AskForDLPermission_E());
    }

    public IEnumerator AskForDLPermission_E()
    {
        // Cleared first so an error left from an earlier attempt does not abort this one.
        GlobalParam.Instance.m_IsErrorOccured = false;
        yield return StartCoroutine(DLInfoDiscloser.Instance.GetData());
        if (GlobalParam.Instance.m_IsErrorOccured)
        {
            m_ErrorDialog.SetActive(true);
            yield break;
        }

        bool _IsShowDialog = false;
        // A NoShow flag skips the dialog even on first run; otherwise the dialog shows only while
        // the stored flag is still 0.
        if (DLInfoDiscloser.Instance.Flag == DLInfoDiscloser.DiscloserFlag.NoShow)
        {
            _IsShowDialog = false;
        }
        else if (m_IsDownloadNotified == 0)
        {
            _IsShowDialog = true;
        }
        else
        {
            _IsShowDialog = false;
        }

        if (_IsShowDialog)
        {
            Text _Text = m_AgreeDLDialog.GetComponentInChildren<Text>();
            if (_Text != null)
            {
                _Text.text = DLInfoDiscloser.Instance.DialogText;
            }
            m_AgreeDLDialog.SetActive(true);
        }
        else
        {
            // With no dialog, the download starts after 0.1 seconds; when the dialog shows,
            // StartBGDownload must be called separately. Invoke finds the method by its name
            // string, so a rename must update this string.
            Invoke("StartBGDownload", 0.1f);
        }
    }

    /// <summary>
    /// Stores 1 under the notified key, so later runs skip the dialog, which needs the stored value
    /// 0.
    /// </summary>
    public void StartBGDownload()
    {
        StartCoroutine(BackgroundDownload_E());
        m_IsDownloadNotified = 1;
        PlayerPrefs.SetInt(GlobalParam.Instance.m_IsDownloadNotifiedKey, m_IsDownloadNotified);
    }

    public void StartScan()
    {
        CanvasScaleDecider.Instance.ShowFill(false, 1f);
        m_BGPage.FadeOut();
        ToPage(GlobalEnum.UIState.Scan);
    }

    /// <summary>
    /// Runs the stages in order: file list fetch, file check, download, load, then map data when a
    /// MapDataManager exists. A stage that sets the shared error flag ends the chain with the error
    /// dialog; after all stages it goes to LanguageSelect when multiple languages are needed, else
    /// to MainMenu.
    /// </summary>
    public IEnumerator BackgroundDownload_E()
    {
        EnableConnectingText(true);
        GlobalParam.Instance.m_IsErrorOccured = false;
        yield return StartCoroutine(ARFileManager.Instance.GetData());
        if (GlobalParam.Instance.m_IsErrorOccured)
        {
            EnableConnectingText(false);
            m_ErrorDialog.SetActive(true);
            yield break;
        }

        ARFileManager.Instance.CheckFiles();
        yield return StartCoroutine(ARFileManager.Instance.DownloadFiles());
        if (GlobalParam.Instance.m_IsErrorOccured)
        {
            EnableConnectingText(false);
            m_ErrorDialog.SetActive(true);
            yield break;
        }

        yield return StartCoroutine(ARFileManager.Instance.LoadAll());
        if (GlobalParam.Instance.m_IsErrorOccured)
        {
            m_ErrorDialog.SetActive(true);
            yield break;
        }
        
        if (MapDataManager.Instance != null)
        {
            yield return StartCoroutine(MapDataManager.Instance.GetData());
            if (GlobalParam.Instance.m_IsErrorOccured)
            {
                EnableConnectingText(false);
                m_ErrorDialog.SetActive(true);
                yield break;
            }
        }

        if (GlobalParam.Instance.m_IsMultiLanguageNeeded)
        {
            ToPage(GlobalEnum.UIState.LanguageSelect);
        }
        else
        {
            ToPage(GlobalEnum.UIState.MainMenu);
        }
        Debug.Log("background download completed");
    }

    /// <summary>
    /// Help, QR code and language handlers ignore calls while m_IsInTransition is set, so a second
    /// tap cannot start an overlapping fade.
    /// </summary>
    public void ShowHelpInfo()
    {
        if (GlobalParam.Instance.m_IsInTransition)
        {
            return;
        }
        ToPage(GlobalEnum.UIState.Help);
    }

    public void HideHelpInfo()
    {
        if (GlobalParam.Instance.m_IsInTransition)
        {
            return;
        }
        ToPage(GlobalEnum.UIState.MainMenu);
    }

    /// <summary>
    /// Retries from the permission check, not from the stage that failed.
    /// </summary>
    public void BackFromError()
    {
        m_ErrorDialog.SetActive(false);
        OnStartClicked();
    }

    public void CloseDiscloser()
    {
        m_AgreeDLDialog.SetActive(false);
    }

    public void OpenLink()
    {
        Application.OpenURL(m_KnowMoreLink);
    }

    public void BackToMain()
    {
        EnableBackToMain(false);
        m_QualitySetting.SetActive(false);
        CanvasScaleDecider.Instance.ShowFill(true, 1f);
        m_BGPage.FadeIn();
        ToPage(GlobalEnum.UIState.MainMenu);
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        tracker.Stop();
    }

    public void EnableBackToMain(bool iIsEnabled)
    {
        m_BackToMain.SetActive(iIsEnabled);
    }

    /// <summary>
    /// Going to Max fades out the current pages and, when Max has no list entry, fades in nothing;
    /// after m_FadeTime, OnTipClosed shows the scan controls and starts the tracker.
    /// </summary>
    public void CloseTip()
    {
        if (GlobalParam.Instance.m_IsInTransition)
        {
            return;
        }
        ToPage(GlobalEnum.UIState.Max);
        Invoke("OnTipClosed", GlobalParam.Instance.m_FadeTime);
    }

    void OnTipClosed()
    {
        EnableBackToMain(true);
        m_QualitySetting.SetActive(true);
        ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        tracker.Start();
    }

    /// <summary>
    /// Enabling starts an endless yoyo tween (loops -1) that fades the text color toward white at
    /// alpha 0 over 1 second and back; disabling kills it without completing it, then the text's
    /// active state follows the flag.
    /// </summary>
    void EnableConnectingText(bool iIsEnable)
    {
        if (iIsEnable)
        {
            Color _TransparentColor = new Color(1f, 1f, 1f, 0f);
            m_ConnectingTextTween = DOTween.To(() => m_ConnectingText.color, x => m_ConnectingText.color = x, _TransparentColor, 1f).SetLoops(-1, LoopType.Yoyo);
        }
        else
        {   
            // The tween is started at the top of BackgroundDownload_E, before any of its error paths.
            m_ConnectingTextTween.Kill(false);
        }
        m_ConnectingText.gameObject.SetActive(iIsEnable);
    }

    /// <summary>
    /// Reached from the player's loopPointReached event or from SkipOpeningVideo with null; iPlayer
    /// is never read, so passing null changes nothing. The player and main camera are switched off
    /// only after m_FadeTime, while the background fades in.
    /// </summary>
    void OnVideoEnded(VideoPlayer iPlayer)
    {
        Debug.Log("video ended");
        Invoke("TurnOffOpeningVideoPlayer", GlobalParam.Instance.m_FadeTime);
        m_BGPage.FadeIn();
        // The download-permission check, then the download, begins as soon as the video ends or is
        // skipped.
        OnStartClicked();

        // The skip button is disabled at once and its image faded to alpha 0 over m_FadeTime, so
        // it cannot be pressed mid-fade.
        if (m_SkipButton != null)
        {
            Button _Btn = m_SkipButton.GetComponent<Button>();
            if (_Btn != null)
            {
                _Btn.enabled = false;
            }
            Image _Img = m_SkipButton.GetComponent<Image>();
            if (_Img != null)
            {
                Color _NewColor = _Img.color;
                _NewColor.a = 0f;
                DOTween.To(() => _Img.color, x => _Img.color = x, _NewColor, GlobalParam.Instance.m_FadeTime);
            }
        }
    }

    /// <summary>
    /// iLang is cast straight to GlobalEnum.Language, e.g. 1 gives ENG; the cast checks no range,
    /// so values outside 0 to 3 are stored as they are.
    /// </summary>
    public void LanguageSelected(int iLang)
    {
        if (GlobalParam.Instance.m_IsInTransition)
        {
            return;
        }
        GlobalParam.Instance.m_CurLanguage = (GlobalEnum.Language)iLang;
        ToPage(GlobalEnum.UIState.MainMenu);
    }

    public void BackToLanguageSelect()
    {
        if (GlobalParam.Instance.m_IsInTransition)
        {
            return;
        }

        ToPage(GlobalEnum.UIState.LanguageSelect);
    }

    public void ShowQRCode()
    {
        if (GlobalParam.Instance.m_IsInTransition)
        {
            return;
        }
        ToPage(GlobalEnum.UIState.QRCode);
    }

    public void HideQRCode()
    {
        if (GlobalParam.Instance.m_IsInTransition)
        {
            return;
        }
        ToPage(GlobalEnum.UIState.MainMenu);
    }

    /// <summary>
    /// Fades out every page of the current state and fades in every page of iPage, skipping a side
    /// whose index is at or past Count. Example: MainMenu (3) to Help (4) fades out list 3 and
    /// fades in list 4. m_IsInTransition is set true here but not cleared.
    /// </summary>
    void ToPage(GlobalEnum.UIState iPage)
    {
        GlobalParam.Instance.m_IsInTransition = true;
        int _PageIndex = (int)m_CurPage;
        if (_PageIndex < m_AllPageControllers.Count)
        {
            for (int i = 0; i < m_AllPageControllers[_PageIndex].m_PageControllerList.Count; i++)
            {
                m_AllPageControllers[_PageIndex].m_PageControllerList[i].FadeOut();
            }
        }
        _PageIndex = (int)iPage;
        if (_PageIndex < m_AllPageControllers.Count)
        {
            for (int i = 0; i < m_AllPageControllers[_PageIndex].m_PageControllerList.Count; i++)
            {
                m_AllPageControllers[_PageIndex].m_PageControllerList[i].FadeIn();
            }
        }
        m_CurPage = iPage;
    }

    void TurnOffOpeningVideoPlayer()
    {
        GlobalParam.Instance.m_OpeningVideoPlayer.gameObject.SetActive(false);
        Camera.main.gameObject.SetActive(false);
    }

    public void EnableQualitySetting(bool iIsEnable)
    {
        m_QualitySetting.SetActive(iIsEnable);
    }

    public void SkipOpeningVideo()
    {
        GlobalParam.Instance.m_OpeningVideoPlayer.Stop();
        OnVideoEnded(null);
    }
}
