/*
 * Tests the scanning flow through a Harness built on the server folder. Each test launches the
 * app, enters scanning with Scan, and feeds scripted events through Do: seeing or losing a target,
 * taps, clicks, selection and waits. Asynchronous results are polled with Until. The tests then
 * check the singletons' UI objects, the player's string form, files under persistentDataPath and
 * the harness log. The static properties below fetch shared objects on each access, so every check
 * reads the current instances.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

/// <summary>
/// Scanning: a seen target's video, its names and downloads, the embedded target, full screen.
/// </summary>
public class ScanTests
{
    static VideoPlayer Player
    {
        get { return GlobalParam.Instance.m_VideoPlayer; }
    }

    /// <summary>
    /// The video counts as on screen when the player's MeshRenderer is enabled; downloads and
    /// preparation are asynchronous, so tests wait on this with Until instead of asserting at once.
    /// </summary>
    static bool IsShowingVideo
    {
        get { return Player.GetComponent<MeshRenderer>().enabled; }
    }

    static GameObject Progress
    {
        get { return VideoManager.Instance.m_ProgressUpdater.gameObject; }
    }

    [Fact]
    public void SeenTargetDownloadsItsVideoWithProgressThenPlaysIt()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            _Host.Launch();
            _Host.Scan(0);
            Assert.Equal(0f, FlowControl.Instance.m_BGPage.Alpha);
            Assert.False(Harness.Shown(GlobalEnum.UIState.Scan));
            Assert.True(FlowControl.Instance.m_QualitySetting.activeInHierarchy);

            _Host.Do("see Butterfly");
            Assert.True(Progress.activeInHierarchy);
            // The ring text must be digits followed by a percent sign, such as "42%"; a decimal or
            // empty value fails the pattern.
            Assert.Matches("^[0-9]+%$", VideoManager.Instance.m_ProgressUpdater.m_ProgressText.text);
            _Host.Until(() => IsShowingVideo);
            // The expected file sits in the 360p folder under the target's name with an "_L"
            // suffix and no language tag.
            string _File = Application.persistentDataPath + "/360p/Butterfly_L.mp4";
            Assert.True(File.Exists(_File));
            // Matching the player's string form against the full path proves playback reads the
            // downloaded copy.
            Assert.StartsWith("VideoPlayer playing " + _File, Player.ToString());
            Assert.False(Progress.activeInHierarchy);
            Assert.True(MapDataManager.Instance.m_MapButton.activeInHierarchy);
        }
    }

    [Fact]
    public void LocalCopyLanguageAndQualityNamesErrorsAndTheStoppedTracker()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            _Host.Launch();
            _Host.Scan(1);
            _Host.Do("see Butterfly");
            _Host.Until(() => IsShowingVideo);
            // After Scan(1) the name gains the "_ENG" language tag, so the file chosen depends on
            // the current language.
            Assert.Contains("/360p/Butterfly_ENG_L.mp4", Player.ToString());
            _Host.Do("see Beetle");
            // A second target seen while one video plays must not start a download for it.
            Assert.DoesNotContain("Beetle_L.mp4", _Host.Log);

            _Host.Do("lose Butterfly");
            Assert.False(IsShowingVideo);
            Assert.StartsWith("VideoPlayer stopped", Player.ToString());
            Assert.False(MapDataManager.Instance.m_MapButton.activeInHierarchy);
            _Host.Do("lose Beetle", "see Butterfly");
            // Seeing the target again reuses the stored copy, so the log reports it and no
            // progress ring appears.
            Assert.Contains("Butterfly_ENG_L.mp4 exists...play it", _Host.Log);
            Assert.False(Progress.activeInHierarchy);
            _Host.Until(() => IsShowingVideo);

            // Japanese: no such file on the server, so the progress ring goes again.
            GlobalParam.Instance.m_CurLanguage = GlobalEnum.Language.JPN;
            _Host.Do("lose Butterfly", "select 1", "see Butterfly");
            Assert.True(Progress.activeInHierarchy);
            // The missing file still ends with the ring hidden, and the log ties the 404 to the
            // JPN file name.
            _Host.Until(() => !Progress.activeInHierarchy);
            Assert.Matches("404 .*by Butterfly_JPN_L.mp4", _Host.Log);

            // The same file is queued once, and the next waits for the one before it.
            GlobalParam.Instance.m_CurLanguage = GlobalEnum.Language.CHT;
            _Host.Do("lose Butterfly");
            VideoDownloader.Instance.Download("Beetle_L.mp4");
            VideoDownloader.Instance.Download("Beetle_L.mp4");
            VideoDownloader.Instance.Download("Butterfly_L.mp4");
            // Two calls with the same name yield a single "going to download" line.
            Assert.Single(Regex.Matches(_Host.Log, "going to download Beetle_L.mp4"));
            _Host.Until(() => _Host.Log.Contains("Butterfly_L.mp4 finish download"));
            Assert.True(_Host.Log.IndexOf("Beetle_L.mp4 finish download") < _Host.Log.IndexOf("Butterfly_L.mp4 finish download"));
            // After "select 1" the Chinese request has no language tag and lands in the 720p
            // folder.
            Assert.True(File.Exists(Application.persistentDataPath + "/720p/Butterfly_L.mp4"));
            // Queued within 0.1 s of the queue emptying: each file is fetched once, in order.
            VideoDownloader.Instance.Download("Beetle_L.mp4");
            VideoDownloader.Instance.Download("Butterfly_L.mp4");
            _Host.Until(() => Regex.Matches(_Host.Log, "Butterfly_L.mp4 finish download").Count == 2);
            // The extra wait lets any duplicate fetch finish before the counts are checked: two
            // each means one per round.
            _Host.Do("wait 0.5");
            Assert.Equal(2, Regex.Matches(_Host.Log, "Beetle_L.mp4 finish download").Count);
            Assert.Equal(2, Regex.Matches(_Host.Log, "Butterfly_L.mp4 finish download").Count);

            // Found events are counted before returning to the menu; the count must not grow when
            // Beetle is seen there.
            int _Found = Regex.Matches(_Host.Log, "OnTrackingFound Beetle").Count;
            _Host.Do("click FlowControl.BackToMain", "see Beetle");
            _Host.Until(() => Harness.Shown(GlobalEnum.UIState.MainMenu));
            Assert.Equal(_Found, Regex.Matches(_Host.Log, "OnTrackingFound Beetle").Count);
            Assert.False(FlowControl.Instance.m_BackToMain.activeInHierarchy);
            // The background page returns to full opacity on the main menu, whereas it was 0 while
            // scanning.
            Assert.Equal(1f, FlowControl.Instance.m_BGPage.Alpha);
        }
    }

    [Fact]
    public void EmbeddedTargetPlaysBundledVideoAndDoubleTapsSwitchFullScreen()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            _Host.Launch();
            _Host.Scan(0);
            _Host.Do("see Embed_Mantis");
            _Host.Until(() => IsShowingVideo);
            // An "Embed_" target plays from streamingAssetsPath and writes no download line to the
            // log.
            Assert.Contains(Path.Combine(Application.streamingAssetsPath, "Mantis_L.mp4"), Player.ToString());
            Assert.DoesNotContain("going to download", _Host.Log);

            GameObject _FullScreenCamera = VideoManager.Instance.m_FullScreenCam.gameObject;
            // Two taps switch to full screen: the player renders to the camera near plane, and the
            // quality and back buttons are hidden.
            _Host.Do("tap", "tap");
            Assert.True(_FullScreenCamera.activeInHierarchy);
            Assert.True(VideoManager.Instance.m_CloseButton.activeInHierarchy);
            Assert.False(FlowControl.Instance.m_QualitySetting.activeInHierarchy || FlowControl.Instance.m_BackToMain.activeInHierarchy);
            Assert.Equal(VideoRenderMode.CameraNearPlane, Player.renderMode);
            _Host.Do("tap", "tap");
            Assert.False(_FullScreenCamera.activeInHierarchy);
            Assert.True(FlowControl.Instance.m_QualitySetting.activeInHierarchy && FlowControl.Instance.m_BackToMain.activeInHierarchy);
            Assert.Equal(VideoRenderMode.MaterialOverride, Player.renderMode);

            // A target lost in full screen plays on until full screen ends.
            _Host.Do("tap", "tap", "lose Embed_Mantis");
            // The lost target keeps its video showing while full screen lasts; the next double tap
            // ends full screen and hides it.
            Assert.True(IsShowingVideo);
            _Host.Do("tap", "tap");
            Assert.False(IsShowingVideo);

            _Host.Do("see Embed_Mantis");
            _Host.Until(() => IsShowingVideo);
            // The close button leaves full screen, hides the video and brings back the back
            // button.
            _Host.Do("tap", "tap", "click VideoManager.OnCloseClicked");
            Assert.False(_FullScreenCamera.activeInHierarchy || VideoManager.Instance.m_CloseButton.activeInHierarchy);
            Assert.False(IsShowingVideo);
            Assert.True(FlowControl.Instance.m_BackToMain.activeInHierarchy);
        }
    }
}
