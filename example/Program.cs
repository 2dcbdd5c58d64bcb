// Does Unity's part as the host: takes the options, builds the scene, runs about 60 frames a
// second and turns typed lines, one a frame, into a user's taps and into what the camera sees.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Vuforia;

/// <summary>
/// Parses the command-line options in name and value pairs, then sets up the engine before building
/// the scene, because the scene's scripts read the data folder, screen and platform. It then loops:
/// a reader thread queues console lines, and each pass takes at most one queued line, hands it to
/// Execute and steps one frame. The loop ends when input has ended or Execute returns false. Click
/// turns a "Type.Method arg" text into a reflected call on the first active instance of that type.
/// </summary>
public static class Program
{
    public static int Main(string[] iArgs)
    {
        string _BaseURL = "http://localhost:8000/";
        string _DataFolder = Path.Combine(Path.GetTempPath(), "InsectAR");
        int _Width = 1920;
        int _Height = 1080;
        RuntimePlatform _Platform = RuntimePlatform.Android;
        // The i + 1 < Length test drops a trailing name that has no value. Any unknown name prints
        // usage and returns 2 before anything is set up.
        for (int i = 0; i + 1 < iArgs.Length; i += 2)
        {
            switch (iArgs[i])
            {
                case "--base-url":
                    _BaseURL = iArgs[i + 1].EndsWith("/") ? iArgs[i + 1] : iArgs[i + 1] + "/";
                    break;
                case "--data":
                    _DataFolder = iArgs[i + 1];
                    break;
                case "--screen":
                    string[] _Size = iArgs[i + 1].Split('x');
                    _Width = int.Parse(_Size[0]);
                    _Height = int.Parse(_Size[1]);
                    break;
                case "--platform":
                    // Enum.Parse matches the name exactly, so the value must spell a
                    // RuntimePlatform member as written.
                    _Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), iArgs[i + 1]);
                    break;
                default:
                    Console.Error.WriteLine("usage: InsectAR [--base-url URL] [--data DIR] [--screen WxH] [--platform Android|IPhonePlayer|WindowsEditor]");
                    return 2;
            }
        }

        Engine.Setup(_DataFolder, _Width, _Height, _Platform);
        Scene.Build(_BaseURL);

        // Lines are read on their own thread, so that frames run on while nothing is typed.
        BlockingCollection<string> _Lines = new BlockingCollection<string>();
        Thread _Reader = new Thread(() =>
        {
            string _Line;
            while ((_Line = Console.ReadLine()) != null)
            {
                _Lines.Add(_Line);
            }
            _Lines.CompleteAdding();
        });
        // A background thread does not keep the process alive once Main returns, even while it is
        // still blocked in ReadLine.
        _Reader.IsBackground = true;
        _Reader.Start();

        // IsCompleted turns true only after CompleteAdding and once every queued line has been
        // taken, so lines typed before input ends still run.
        while (!_Lines.IsCompleted)
        {
            string _Line;
            // TryTake does not wait, so with nothing queued the loop still steps a frame. A false
            // from Execute leaves the loop before that frame is run.
            if (_Lines.TryTake(out _Line) && !Execute(_Line))
            {
                break;
            }
            Engine.Step();
        }
        return 0;
    }

    /// <summary>
    /// Carries out one command line before the next frame; false for quit.
    /// </summary>
    public static bool Execute(string iLine)
    {
        // Splits into at most two words, so "click  Type.Method 3" gives "click" and "Type.Method
        // 3". A blank line gives no words and is skipped.
        string[] _Words = iLine.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (_Words.Length == 0)
        {
            return true;
        }
        string _Argument = _Words.Length > 1 ? _Words[1].Trim() : string.Empty;
        switch (_Words[0])
        {
            case "click":
                Click(_Argument);
                break;
            case "select":
                // The dropdown value is set first, because SetQuality is called afterwards and the
                // choice must already be in place.
                GlobalParam.Instance.m_QualitySelection.value = int.Parse(_Argument);
                GlobalParam.Instance.SetQuality();
                break;
            case "see":
                VuforiaBehaviour.See(_Argument);
                break;
            case "lose":
                VuforiaBehaviour.Lose(_Argument);
                break;
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), _Argument));
                break;
            case "tap":
                // One finger is set for one frame only, because Input.EndFrame clears it at the
                // end of the next step.
                Input.Touch(1);
                break;
            case "wait":
                // Invariant culture makes "0.5" parse the same whatever the machine's locale is.
                Engine.RunFor(float.Parse(_Argument, CultureInfo.InvariantCulture));
                break;
            case "show":
                Console.Write(Engine.Describe());
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("unknown command: " + iLine);
                break;
        }
        return true;
    }

    /// <summary>
    /// A button wired to Component.Method, with an optional int; a method that returns
    /// IEnumerator is started as a coroutine.
    /// </summary>
    static void Click(string iHandler)
    {
        // Splits on dots and spaces, so "FlowControl.OnClick 2" gives FlowControl, OnClick and 2.
        string[] _Parts = iHandler.Split(new[] { '.', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // The type is looked up by name in this program's assembly only. A namespaced name cannot
        // be given, because its dots are split apart by the step above.
        Type _Type = _Parts.Length < 2 ? null : typeof(Program).Assembly.GetType(_Parts[0]);
        MethodInfo _Method = _Type == null ? null : _Type.GetMethod(_Parts[1], BindingFlags.Instance | BindingFlags.Public);
        // FindObjectsOfType is generic, so it is called through MakeGenericMethod with the type
        // found at run time. When the type or method is not found, the target list is empty.
        UnityEngine.Object[] _Targets = _Method == null ? new UnityEngine.Object[0] : (UnityEngine.Object[])typeof(UnityEngine.Object).GetMethod("FindObjectsOfType").MakeGenericMethod(_Type).Invoke(null, null);
        if (_Targets.Length == 0)
        {
            Console.WriteLine("no button is wired to " + iHandler);
            return;
        }
        MonoBehaviour _Target = (MonoBehaviour)_Targets[0];
        // Only a single int argument can be passed. Without one, null is passed, which fits a
        // method that takes no parameters.
        object[] _Arguments = _Parts.Length > 2 ? new object[] { int.Parse(_Parts[2]) } : null;
        try
        {
            object _Result = _Method.Invoke(_Target, _Arguments);
            if (_Result is IEnumerator)
            {
                _Target.StartCoroutine((IEnumerator)_Result);
            }
        }
        catch (TargetInvocationException _Exception)
        {
            // An exception thrown inside the handler is logged rather than passed on, so the next
            // command still runs.
            Debug.Log(_Exception.InnerException);
        }
    }
}
