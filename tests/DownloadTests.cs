/*
 * Drives the app through Harness against a content folder served over loopback HTTP, and checks
 * the background download of the AR data. It covers what reaches the cache on a first and a next
 * launch, how an unsafe file name and a changed cache file are handled, and that each broken step
 * of the chain shows the error dialog until BackFromError gets through. It also checks the stages
 * in which Unload takes the targets and data sets down. Assertions read the harness log, the cache
 * under Application.temporaryCachePath and the Vuforia stub's tracker and targets.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Vuforia;
using Xunit;

/// <summary>
/// The background download of the AR data, its rules, error paths and Unload.
/// </summary>
public class DownloadTests
{
    /// <summary>
    /// Looked up through TrackerManager.Instance on each use rather than stored, since
    /// VuforiaBehaviour.OnDestroy resets that singleton.
    /// </summary>
    static ObjectTracker Tracker
    {
        get { return TrackerManager.Instance.GetTracker<ObjectTracker>(); }
    }

    static bool IsError
    {
        get { return FlowControl.Instance.m_ErrorDialog.activeInHierarchy; }
    }

    [Fact]
    public void FirstLaunchDownloadsAndLoadsNextLaunchDownloadsNothing()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            _Host.Launch();
            // The log holds everything written since the Harness was made, so it still counts the
            // first launch's saves after a relaunch.
            Assert.Equal(2, Regex.Matches(_Host.Log, " saved").Count);
            Assert.Equal(File.ReadAllText(Path.Combine(Harness.s_ServerFolder, "Insects.xml")), File.ReadAllText(Path.Combine(Application.temporaryCachePath, "Insects.xml")));
            // Names are sorted so the check does not depend on the order FindObjectsOfType
            // returns.
            Assert.Equal(new[] { "Beetle", "Butterfly", "Embed_Mantis" }, Object.FindObjectsOfType<ImageTargetBehaviour>().Select(iTarget => iTarget.name).OrderBy(iName => iName));
            Assert.Equal(2, Tracker.GetActiveDataSets().Count());

            _Host.Relaunch();
            _Host.Launch();
            // Still two after the second launch, so that launch saved nothing.
            Assert.Equal(2, Regex.Matches(_Host.Log, " saved").Count);
            Assert.Contains("md5 of Insects.xml is the same as that in config", _Host.Log);
            Assert.Contains("md5 of Insects.dat is the same as that in config", _Host.Log);
        }
    }

    [Fact]
    public void ChangedCacheFileIsFetchedAgainAndBadNamesAreSkipped()
    {
        string _Served = Harness.CopyServer();
        string _Index = Path.Combine(_Served, "DataConfig.xml");
        // Adds an index entry whose name points above the cache folder; it must be refused by name
        // and never written there.
        File.WriteAllText(_Index, File.ReadAllText(_Index).Replace("</DataConfig>", "<Data file=\"../x.xml\" md5=\"0\"/></DataConfig>"));
        using (Harness _Host = new Harness(_Served))
        {
            _Host.Launch();
            Assert.Contains("invalid file name ../x.xml", _Host.Log);
            Assert.False(File.Exists(Path.Combine(Application.temporaryCachePath, "..", "x.xml")));

            string _Cached = Path.Combine(Application.temporaryCachePath, "Insects.xml");
            // The appended comment keeps the XML valid but changes its md5, so the next launch
            // must find a mismatch and fetch the served file again.
            File.AppendAllText(_Cached, "<!-- changed -->");
            _Host.Relaunch();
            _Host.Launch();
            Assert.Contains("md5 of Insects.xml is not the same as that in config", _Host.Log);
            Assert.Equal(File.ReadAllText(Path.Combine(_Served, "Insects.xml")), File.ReadAllText(_Cached));
        }
    }

    [Fact]
    public void EachFailingStepShowsTheErrorDialogAndBackFromErrorRetries()
    {
        string _Served = Harness.CopyServer();
        string _Xml = File.ReadAllText(Path.Combine(_Served, "Insects.xml"));
        string _Index = Path.Combine(_Served, "DataConfig.xml");
        string _IndexXml = File.ReadAllText(_Index);
        // A hidden file is renamed with a .off suffix so the server answers 404 for it.
        System.Action<string> _Hide = iName => File.Move(Path.Combine(_Served, iName), Path.Combine(_Served, iName + ".off"));
        System.Action<string> _Restore = iName => File.Move(Path.Combine(_Served, iName + ".off"), Path.Combine(_Served, iName));
        // Each change undoes the previous break and breaks a later stage: missing index, index
        // that is not XML, missing Insects.dat, Insects.xml whose root is not QCARConfig (Publish
        // keeps its md5 in step), missing MapData.xml. The last change only restores.
        System.Action[] _Changes =
        {
            () => _Hide("DataConfig.xml"),
            () => { _Restore("DataConfig.xml"); File.WriteAllText(_Index, "not xml"); },
            () => { File.WriteAllText(_Index, _IndexXml); _Hide("Insects.dat"); },
            () => { _Restore("Insects.dat"); Harness.Publish(_Served, "Insects.xml", "<NotQCAR/>"); },
            () => { Harness.Publish(_Served, "Insects.xml", _Xml); _Hide("MapData.xml"); },
            () => _Restore("MapData.xml")
        };
        using (Harness _Host = new Harness(_Served))
        {
            for (int i = 0; i < _Changes.Length; i++)
            {
                _Changes[i]();
                // Only the first round starts from the opening video and agrees; later rounds
                // retry with BackFromError.
                _Host.Do(i == 0 ? "click FlowControl.SkipOpeningVideo" : "click FlowControl.BackFromError");
                if (i == 0)
                {
                    _Host.Until(() => FlowControl.Instance.m_AgreeDLDialog.activeInHierarchy);
                    _Host.Do("click FlowControl.StartBGDownload", "click FlowControl.CloseDiscloser");
                }
                if (i < _Changes.Length - 1)
                {
                    // Every round before the last must end on the error dialog with the language
                    // page not shown.
                    _Host.Until(() => IsError);
                    Assert.False(Harness.Shown(GlobalEnum.UIState.LanguageSelect));
                }
            }
            _Host.Until(() => Harness.Shown(GlobalEnum.UIState.LanguageSelect));
            Assert.Contains("[ARFileManager::GetData]HTTP/1.1 404", _Host.Log);
            Assert.Contains("[ARFileManager::DownloadFiles]HTTP/1.1 404", _Host.Log);
            Assert.Contains("failed to load Insects.xml", _Host.Log);
            Assert.Contains("[MapDataManager::GetData]HTTP/1.1 404", _Host.Log);
        }
    }

    [Fact]
    public void UnloadDeactivatesThenDestroysTargetsThenDataSets()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            _Host.Launch();
            // Unload works in stages: deactivation is immediate, while the three targets and the
            // data sets stay until later frames remove them within the two-second wait.
            _Host.Do("click ARFileManager.Unload");
            Assert.Empty(Tracker.GetActiveDataSets());
            Assert.Equal(3, Object.FindObjectsOfType<ImageTargetBehaviour>().Length);
            Assert.NotEmpty(Tracker.GetDataSets());

            _Host.Until(() => Object.FindObjectsOfType<ImageTargetBehaviour>().Length == 0, 2f);
            Assert.Null(GameObjectNamed("Butterfly"));
            Assert.Empty(Tracker.GetDataSets());
        }
    }

    /// <summary>
    /// Searches through Transform, which every GameObject has.
    /// </summary>
    static GameObject GameObjectNamed(string iName)
    {
        return Object.FindObjectsOfType<Transform>().Select(iTransform => iTransform.gameObject).FirstOrDefault(iObject => iObject.name == iName);
    }
}
