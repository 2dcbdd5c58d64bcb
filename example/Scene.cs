// Does Unity's part of loading the app's scene: builds in code the objects, parents,
// components and inspector values that the scripts in src/ read. No Unity scene file is
// written; this stands in for one.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Vuforia;

/// <summary>
/// Creates the scene's object graph in a fixed order. First comes the manager object with its
/// components and inspector values, then the cameras, the video objects and the embedded image
/// target. After that comes a canvas holding the fills, a background page, one page for each UI
/// state, and the dialogs and buttons that scripts reach through their fields. The helpers parent
/// new objects, start them inactive, or give them a CanvasGroup and a PageController. The second
/// Page overload only reads back a page that already exists, so it works only after the state loop
/// has filled m_AllPageControllers.
/// </summary>
public static class Scene
{
    /// <summary>
    /// Builds the scene against the content server at iBaseURL (ending in '/'); Engine.Setup
    /// has pointed the data folder, screen and platform first.
    /// </summary>
    public static void Build(string iBaseURL)
    {
        // Managers first, so that their Awake has run when the other objects wake.
        GameObject _Managers = new GameObject("Managers");
        GlobalParam _Param = _Managers.AddComponent<GlobalParam>();
        // Program has already added the trailing slash, so scripts can append a file name to this
        // URL directly.
        _Param.m_BaseURL = iBaseURL;
        _Param.m_EmbedPrefix = "Embed_";
        _Param.m_IsDownloadNotifiedKey = "IsDownloadNotified";
        _Param.m_FadeTime = 0.3f;
        _Param.m_CurLanguage = GlobalEnum.Language.CHS;
        _Param.m_IsMultiLanguageNeeded = true;
        FlowControl _Flow = _Managers.AddComponent<FlowControl>();
        _Managers.AddComponent<ARFileManager>().m_ConfigFile = "DataConfig.xml";
        _Managers.AddComponent<DLInfoDiscloser>().m_ConfigFile = "DLInfo.csv";
        MapDataManager _Map = _Managers.AddComponent<MapDataManager>();
        _Map.m_MapFilename = "MapData.xml";
        _Map.m_IsLaunchMapApp = true;
        VideoManager _VideoManager = _Managers.AddComponent<VideoManager>();
        _Managers.AddComponent<VideoDownloader>();
        _Managers.AddComponent<InputManager>();

        // Cameras: the opening one is Camera.main; the AR camera runs Vuforia.
        GameObject _MainCamera = new GameObject("Main Camera");
        // The tag is what makes Camera.main find this camera. The AR camera and the full-screen
        // camera carry no tag, so neither is ever returned as main.
        _MainCamera.tag = "MainCamera";
        _MainCamera.AddComponent<Camera>();
        _Param.m_OpeningVideoPlayer = new GameObject("Opening Video").AddComponent<VideoPlayer>();
        _Param.m_OpeningVideoPlayer.renderMode = VideoRenderMode.CameraNearPlane;
        // The opening video is drawn on the near plane of the main camera, which is the camera
        // whose GameObject was just created.
        _Param.m_OpeningVideoPlayer.targetCamera = _MainCamera.GetComponent<Camera>();
        GameObject _ARCamera = new GameObject("ARCamera");
        _ARCamera.AddComponent<Camera>();
        _ARCamera.AddComponent<VuforiaBehaviour>().m_BundledDataSet = "Vuforia/Embedded.xml";
        _ARCamera.AddComponent<ViewportScaler>().m_GapWidth = 120;
        GameObject _FullScreenCamera = new GameObject("Full Screen Camera");
        _VideoManager.m_FullScreenCam = _FullScreenCamera.AddComponent<Camera>();
        // This object starts inactive, so its camera is left out of FindObjectsOfType and of each
        // frame's updates until a script activates it.
        _FullScreenCamera.SetActive(false);

        // The target video plays on a quad whose mesh shows once the video is prepared.
        GameObject _Video = new GameObject("Video");
        _Param.m_VideoPlayer = _Video.AddComponent<VideoPlayer>();
        _Video.AddComponent<MeshRenderer>().enabled = false;
        // The trackable name begins with "Embed_", the m_EmbedPrefix set on GlobalParam, which
        // marks it as a target bundled with the app.
        GameObject _Embedded = new GameObject("Embed_Mantis");
        _Embedded.AddComponent<ImageTargetBehaviour>().TrackableName = "Embed_Mantis";
        _Embedded.AddComponent<InsectTrackableEventHandler>();
        // Test gets a VideoPlayer on a separate object, so it does not share a player with the
        // opening video or the target video.
        _Managers.AddComponent<Test>().m_VP = new GameObject("Logo Video").AddComponent<VideoPlayer>();

        GameObject _Canvas = new GameObject("Canvas");
        _Canvas.AddComponent<CanvasScaler>();
        CanvasScaleDecider _Decider = _Canvas.AddComponent<CanvasScaleDecider>();
        _Decider.m_TopFill = Fill(_Canvas, "Top Fill");
        _Decider.m_BottomFill = Fill(_Canvas, "Bottom Fill");
        _Decider.m_LeftFill = Fill(_Canvas, "Left Fill");
        _Decider.m_RightFill = Fill(_Canvas, "Right Fill");
        // The background page is made before the state pages and is not added to
        // m_AllPageControllers, so state indexes are not shifted by it.
        _Flow.m_BGPage = Page(_Canvas, "Background");

        // One page for each GlobalEnum.UIState, in that order.
        _Flow.m_AllPageControllers = new List<PageControllerList>();
        // The second Page overload indexes this list by (int)state. The list lines up with the
        // states only while Start is 0 and the states run one apart up to Max.
        for (GlobalEnum.UIState _State = GlobalEnum.UIState.Start; _State < GlobalEnum.UIState.Max; _State++)
        {
            PageControllerList _List = new PageControllerList();
            _List.m_PageControllerList = new List<PageController> { Page(_Canvas, _State.ToString()) };
            _Flow.m_AllPageControllers.Add(_List);
        }
        _Flow.m_StartPage = Page(GlobalEnum.UIState.Start, _Flow);
        // The connecting text belongs to the Connecting page and starts hidden, so it shows only
        // when it is turned on.
        _Flow.m_ConnectingText = Child(Page(GlobalEnum.UIState.Connecting, _Flow).gameObject, "Connecting Text").AddComponent<Text>();
        _Flow.m_ConnectingText.text = "Connecting...";
        _Flow.m_ConnectingText.gameObject.SetActive(false);

        // The main page names the app in each language; only the current one shows.
        PageController _MainMenu = Page(GlobalEnum.UIState.MainMenu, _Flow);
        LanguageDecider _Title = Child(_MainMenu.gameObject, "Title").AddComponent<LanguageDecider>();
        // This replaces the empty array that Page gave, so the main page is the only page listing
        // a LanguageDecider.
        _MainMenu.m_MultiLanguageObjs = new LanguageDecider[] { _Title };
        string[] _Titles = { "昆虫图鉴", "Insect AR", "昆虫図鑑", "昆蟲圖鑑" };
        _Title.m_LanguageMarkers = new LanguageMarker[_Titles.Length];
        // Entry i is marked with (GlobalEnum.Language)i, so the title array must stay in the order
        // of the Language values, from 0 to 3.
        for (int i = 0; i < _Titles.Length; i++)
        {
            GameObject _Marker = Child(_Title.gameObject, "Title " + (GlobalEnum.Language)i);
            _Title.m_LanguageMarkers[i] = _Marker.AddComponent<LanguageMarker>();
            _Title.m_LanguageMarkers[i].m_Language = (GlobalEnum.Language)i;
            _Marker.AddComponent<Text>().text = _Titles[i];
        }
        Child(_MainMenu.gameObject, "More Info").AddComponent<MoreInfo>().m_Link = "https://example.org/insects/more";
        Child(_MainMenu.gameObject, "Website").AddComponent<OpenURL>().m_URL = "https://example.org/insects";

        PageController _Scan = Page(GlobalEnum.UIState.Scan, _Flow);
        _Flow.m_Tip = Child(_Scan.gameObject, "Tip").AddComponent<Image>();
        _Flow.m_TipCloseButton = Child(_Scan.gameObject, "Tip Close");
        _Flow.m_TipCloseButton.AddComponent<Button>();

        // Objects made with Hidden start inactive, so Describe and FindObjectsOfType skip them
        // until something activates them.
        _Flow.m_BackToMain = Hidden(_Canvas, "Back To Main");
        _Flow.m_BackToMain.AddComponent<Button>();
        _Flow.m_QualitySetting = Hidden(_Canvas, "Quality Setting");
        // The quality dropdown sits on the hidden Quality Setting object. The `select` command
        // writes its value directly, even while it is hidden.
        _Param.m_QualitySelection = _Flow.m_QualitySetting.AddComponent<Dropdown>();
        _Map.m_MapButton = Hidden(_Canvas, "Map Button");
        _Map.m_MapButton.AddComponent<Button>();
        _VideoManager.m_CloseButton = Hidden(_Canvas, "Close Button");
        _VideoManager.m_CloseButton.AddComponent<Button>();
        _Flow.m_ErrorDialog = Hidden(_Canvas, "Error Dialog");
        // The error dialog's text is filled in here, while the agree dialog's text is left empty.
        Child(_Flow.m_ErrorDialog, "Error Text").AddComponent<Text>().text = "Network error. Please try again.";
        _Flow.m_AgreeDLDialog = Hidden(_Canvas, "Agree Dialog");
        Child(_Flow.m_AgreeDLDialog, "Agree Text").AddComponent<Text>();
        _Flow.m_KnowMoreLink = "https://example.org/insects/download";
        // The skip button is made with Child, not Hidden, so unlike the dialogs it is active from
        // the start.
        _Flow.m_SkipButton = Child(_Canvas, "Skip Button");
        _Flow.m_SkipButton.AddComponent<Button>();
        _Flow.m_SkipButton.AddComponent<Image>();
        _Flow.m_OpeningVideoFile = "Opening.mp4";

        GameObject _Progress = Hidden(_Canvas, "Progress");
        _VideoManager.m_ProgressUpdater = _Progress.AddComponent<ProgressUpdater>();
        _VideoManager.m_ProgressUpdater.m_ProgressText = Child(_Progress, "Percent").AddComponent<Text>();
        _VideoManager.m_ProgressUpdater.m_Ring = Child(_Progress, "Ring").transform;
        _VideoManager.m_ProgressUpdater.m_AngularSpeed = -180f;

        GameObject _Curtain = new GameObject("Curtain");
        // The curtain sits outside the canvas, so its CurtainModifier gets its own CanvasScaler
        // rather than the canvas's.
        _Curtain.AddComponent<CurtainModifier>().m_CanvasScaler = _Curtain.AddComponent<CanvasScaler>();

        // The tween samples.
        Basics _Basics = new GameObject("Basics").AddComponent<Basics>();
        _Basics.cubeA = new GameObject("Cube A").transform;
        // The two sample cubes start six units apart on the x axis, at -3 and 3.
        _Basics.cubeA.position = new Vector3(-3f, 0f, 0f);
        _Basics.cubeB = new GameObject("Cube B").transform;
        _Basics.cubeB.position = new Vector3(3f, 0f, 0f);
        // The sequence sample drives a cube of its own, separate from the two cubes used by
        // Basics.
        new GameObject("Sequences").AddComponent<Sequences>().target = new GameObject("Cube").transform;
    }

    static GameObject Child(GameObject iParent, string iName)
    {
        GameObject _Child = new GameObject(iName);
        _Child.transform.SetParent(iParent.transform);
        return _Child;
    }

    /// <summary>
    /// The object is parented first and deactivated afterwards, so its activeInHierarchy is false
    /// from the moment it is returned.
    /// </summary>
    static GameObject Hidden(GameObject iParent, string iName)
    {
        GameObject _Child = Child(iParent, iName);
        _Child.SetActive(false);
        return _Child;
    }

    static PageController Page(GameObject iCanvas, string iName)
    {
        GameObject _Page = Child(iCanvas, iName);
        _Page.AddComponent<CanvasGroup>();
        PageController _Controller = _Page.AddComponent<PageController>();
        // Every page starts with an empty, non-null list of language objects, so a page without
        // any LanguageDecider can still be walked safely.
        _Controller.m_MultiLanguageObjs = new LanguageDecider[0];
        return _Controller;
    }

    static PageController Page(GlobalEnum.UIState iState, FlowControl iFlow)
    {
        // Each state's list holds exactly one page, so the first entry is that state's page. This
        // throws if called before the state loop has run.
        return iFlow.m_AllPageControllers[(int)iState].m_PageControllerList[0];
    }

    static RectTransform Fill(GameObject iCanvas, string iName)
    {
        GameObject _Fill = Child(iCanvas, iName);
        // Each fill is an opaque black image, and its RectTransform is handed back to fill
        // CanvasScaleDecider's fields.
        _Fill.AddComponent<Image>().color = new Color(0f, 0f, 0f, 1f);
        return _Fill.AddComponent<RectTransform>();
    }
}
