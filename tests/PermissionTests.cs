/*
 * Checks the app's start up to the language page. This covers the opening video and the
 * download-permission dialog filled from the served DLInfo.csv. It also covers that file's
 * first-row flag and the F9 key, retries from the error dialog when the info file or the server is
 * missing, and how the file splits into rows and fields. Most tests rewrite a copy of the server
 * folder made by Harness.CopyServer.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

/// <summary>
/// The start: opening video, the download-permission step and its rules.
/// </summary>
public class PermissionTests
{
    static GameObject Dialog
    {
        get { return FlowControl.Instance.m_AgreeDLDialog; }
    }

    [Fact]
    public void FirstLaunchPlaysOpeningAsksDownloadsAndShowsLanguageSelect()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            // No click here: the video plays to its end before the dialog shows over the
            // background and Connecting pages.
            _Host.Until(() => _Host.Log.Contains("video ended"));
            _Host.Until(() => Dialog.activeInHierarchy);
            _Host.Until(() => FlowControl.Instance.m_BGPage.Alpha == 1f && Harness.Shown(GlobalEnum.UIState.Connecting));
            // The dialog shows the first row after its flag, e.g. "1,text\r\n" gives "text":
            // Substring(2) drops the flag and comma, and TrimEnd drops the row end.
            Assert.Equal(File.ReadAllText(Path.Combine(Harness.s_ServerFolder, "DLInfo.csv")).Substring(2).TrimEnd(), Dialog.GetComponentInChildren<Text>().text);

            _Host.Do("click FlowControl.StartBGDownload", "click FlowControl.CloseDiscloser");
            Assert.False(Dialog.activeInHierarchy);
            Assert.True(FlowControl.Instance.m_ConnectingText.gameObject.activeInHierarchy);
            _Host.Until(() => Harness.Shown(GlobalEnum.UIState.LanguageSelect));

            Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "Insects.xml")));
            Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "Insects.dat")));
            // Single fails unless exactly one target has the name.
            foreach (string _Name in new[] { "Butterfly", "Beetle" })
            {
                ImageTargetBehaviour _Target = Object.FindObjectsOfType<ImageTargetBehaviour>().Single(iTarget => iTarget.name == _Name);
                Assert.NotNull(_Target.GetComponent<InsectTrackableEventHandler>());
            }
        }
    }

    [Fact]
    public void FirstLaunchAsksTheSecondDownloadsWithoutAsking()
    {
        using (Harness _Host = new Harness(Harness.s_ServerFolder))
        {
            // Relaunch keeps the data folder, so the second launch must not ask.
            Assert.True(_Host.Launch());
            _Host.Relaunch();
            Assert.False(_Host.Launch());
        }
    }

    [Fact]
    public void NoShowFlagSkipsTheDialogAndF9AsksAgain()
    {
        string _Served = Harness.CopyServer();
        // A flag of 0 keeps the dialog from showing at all.
        File.WriteAllText(Path.Combine(_Served, "DLInfo.csv"), "0,never shown\r\n");
        using (Harness _Host = new Harness(_Served))
        {
            Assert.False(_Host.Launch());

            File.WriteAllText(Path.Combine(_Served, "DLInfo.csv"), "1,asked again");
            // With the flag now 1, F9 must make the relaunch ask again and show the new text.
            _Host.Do("key F9");
            _Host.Relaunch();
            _Host.Do("click FlowControl.SkipOpeningVideo");
            _Host.Until(() => Dialog.activeInHierarchy);
            Assert.Equal("asked again", Dialog.GetComponentInChildren<Text>().text);
        }
    }

    [Fact]
    public void MissingInfoOrServerShowsErrorAndBackFromErrorRetries()
    {
        string _Served = Harness.CopyServer();
        string _Info = Path.Combine(_Served, "DLInfo.csv");
        File.Move(_Info, _Info + ".off");
        // No server at first, so the first request fails. Serve later starts one on the port the
        // scene was built with, so the same base URL then answers.
        using (Harness _Host = new Harness(null))
        {
            _Host.Do("click FlowControl.SkipOpeningVideo");
            _Host.Until(() => FlowControl.Instance.m_ErrorDialog.activeInHierarchy);

            _Host.Serve(_Served);
            _Host.Do("click FlowControl.BackFromError");
            Assert.False(FlowControl.Instance.m_ErrorDialog.activeInHierarchy);
            // The served folder lacks DLInfo.csv, so the retry fails again, this time with a 404.
            _Host.Until(() => FlowControl.Instance.m_ErrorDialog.activeInHierarchy);
            Assert.Contains("404", _Host.Log);

            File.Move(_Info + ".off", _Info);
            _Host.Do("click FlowControl.BackFromError");
            _Host.Until(() => Dialog.activeInHierarchy);
            Assert.False(FlowControl.Instance.m_ErrorDialog.activeInHierarchy);
        }
    }

    [Fact]
    public void InfoRowsEndAtCrlfAndFieldsSplitAtEveryComma()
    {
        string _Served = Harness.CopyServer();
        // Rows end only at \r\n, so the bare \n stays in the text. Every comma splits a field, and
        // "Agree" and " then\nwait" are joined back without it.
        File.WriteAllText(Path.Combine(_Served, "DLInfo.csv"), "1,Agree, then\nwait\r\n0,second row\r\n");
        using (Harness _Host = new Harness(_Served))
        {
            _Host.Do("click FlowControl.SkipOpeningVideo");
            _Host.Until(() => Dialog.activeInHierarchy);
            Assert.Equal("Agree then\nwait", Dialog.GetComponentInChildren<Text>().text);

            _Host.Do("click FlowControl.OpenLink");
            Assert.Contains("OpenURL " + FlowControl.Instance.m_KnowMoreLink + "\n", _Host.Log);
        }
        // The last row needs no closing \r\n to be parsed.
        Assert.Equal(new[] { "0", "last row" }, CSVParser.Parse("1,a\r\n0,last row")[1]);
    }
}
