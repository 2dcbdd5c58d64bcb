using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Serves a folder over loopback HTTP with python3's http.server, builds the scene with
/// Scene.Build on a fresh data folder, as Program does, and drives it with the host's commands.
/// </summary>
public sealed class Harness : IDisposable
{
    static readonly string s_Root = FindRoot();
    public static readonly string s_ServerFolder = Path.Combine(s_Root, "stubs", "server");

    readonly TextWriter m_Out = Console.Out;
    readonly StringWriter m_Log = new StringWriter();
    readonly int m_Port;
    Process m_Server;

    readonly string m_DataFolder;
    readonly string m_BaseURL;

    public Harness(string iServeFolder, int iWidth = 1920, int iHeight = 1080)
    {
        Console.SetOut(m_Log);
        TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        _Listener.Start();
        m_Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
        _Listener.Stop();
        m_BaseURL = "http://127.0.0.1:" + m_Port + "/";
        if (iServeFolder != null)
        {
            Serve(iServeFolder);
        }
        m_DataFolder = NewFolder();
        Engine.Setup(m_DataFolder, iWidth, iHeight, RuntimePlatform.Android);
        Scene.Build(m_BaseURL);
        Engine.Step();
    }

    public string Log
    {
        get { return m_Log.ToString(); }
    }

    public static string NewFolder()
    {
        string _Folder = Path.Combine(Path.GetTempPath(), "insectar-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(_Folder);
        return _Folder;
    }

    /// <summary>
    /// A copy of stubs/server that a test may change.
    /// </summary>
    public static string CopyServer()
    {
        string _Folder = NewFolder();
        foreach (string _File in Directory.GetFiles(s_ServerFolder, "*", SearchOption.AllDirectories))
        {
            string _Copy = Path.Combine(_Folder, Path.GetRelativePath(s_ServerFolder, _File));
            Directory.CreateDirectory(Path.GetDirectoryName(_Copy));
            File.Copy(_File, _Copy);
        }
        return _Folder;
    }

    /// <summary>
    /// Writes a served file and puts its new md5 into DataConfig.xml.
    /// </summary>
    public static void Publish(string iFolder, string iName, string iText)
    {
        string _Index = Path.Combine(iFolder, "DataConfig.xml");
        string _Old = Md5(Path.Combine(iFolder, iName));
        File.WriteAllText(Path.Combine(iFolder, iName), iText);
        File.WriteAllText(_Index, File.ReadAllText(_Index).Replace(_Old, Md5(Path.Combine(iFolder, iName))));
    }

    static string Md5(string iFile)
    {
        return Convert.ToHexString(MD5.HashData(File.ReadAllBytes(iFile))).ToLowerInvariant();
    }

    public void Serve(string iFolder)
    {
        ProcessStartInfo _Start = new ProcessStartInfo("python3", "-m http.server " + m_Port + " --bind 127.0.0.1 --directory \"" + iFolder + "\"");
        _Start.RedirectStandardError = true;
        _Start.RedirectStandardOutput = true;
        m_Server = Process.Start(_Start);
        m_Server.BeginErrorReadLine();
        m_Server.BeginOutputReadLine();
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", m_Port).Dispose();
                return;
            }
            catch (SocketException)
            {
                System.Threading.Thread.Sleep(50);
            }
        }
        throw new TimeoutException("the content server did not start");
    }

    /// <summary>
    /// Each line is carried out before a frame of its own, as the host does.
    /// </summary>
    public void Do(params string[] iLines)
    {
        foreach (string _Line in iLines)
        {
            Program.Execute(_Line);
            Engine.Step();
        }
    }

    public void Until(Func<bool> iCondition, float iTimeOut = 10f)
    {
        Assert.True(Engine.RunUntil(iCondition, iTimeOut), "timed out; log:\n" + Log);
    }

    /// <summary>
    /// The page is active, faded in and its transition over.
    /// </summary>
    public static bool Shown(GlobalEnum.UIState iPage)
    {
        PageController _Page = FlowControl.Instance.m_AllPageControllers[(int)iPage].m_PageControllerList[0];
        return _Page.gameObject.activeInHierarchy && _Page.Alpha == 1f && !GlobalParam.Instance.m_IsInTransition;
    }

    /// <summary>
    /// Skips the opening, agrees where asked and waits for the language page; tells whether
    /// the agree dialog showed.
    /// </summary>
    public bool Launch()
    {
        Do("click FlowControl.SkipOpeningVideo");
        Until(() => FlowControl.Instance.m_AgreeDLDialog.activeInHierarchy || Shown(GlobalEnum.UIState.LanguageSelect));
        bool _IsAsked = FlowControl.Instance.m_AgreeDLDialog.activeInHierarchy;
        if (_IsAsked)
        {
            Do("click FlowControl.StartBGDownload", "click FlowControl.CloseDiscloser");
        }
        Until(() => Shown(GlobalEnum.UIState.LanguageSelect));
        return _IsAsked;
    }

    /// <summary>
    /// From the language page to scanning, with the tip closed and the tracker running.
    /// </summary>
    public void Scan(int iLanguage)
    {
        Do("click FlowControl.LanguageSelected " + iLanguage);
        Until(() => Shown(GlobalEnum.UIState.MainMenu));
        Do("click FlowControl.StartScan");
        Until(() => Shown(GlobalEnum.UIState.Scan));
        Do("click FlowControl.CloseTip");
        Until(() => FlowControl.Instance.m_BackToMain.activeInHierarchy);
    }

    /// <summary>
    /// The same data folder, a new scene: the app's next launch.
    /// </summary>
    public void Relaunch()
    {
        Engine.Unload();
        Engine.Setup(m_DataFolder, Screen.width, Screen.height, RuntimePlatform.Android);
        Scene.Build(m_BaseURL);
        Engine.Step();
    }

    public void Dispose()
    {
        Engine.Unload();
        Console.SetOut(m_Out);
        if (m_Server != null)
        {
            m_Server.Kill();
            m_Server.WaitForExit();
        }
    }

    static string FindRoot()
    {
        string _Folder = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(_Folder, "InsectAR.csproj")))
        {
            _Folder = Path.GetDirectoryName(_Folder);
        }
        return _Folder;
    }
}
