// Stand-in for the Unity engine's player loop (Unity cannot be had here). Engine is this
// stand-in's own driver, not a Unity API: the host and the tests build a scene, step frames
// and unload it. The static classes below stand in for Unity's Time, Input, Screen,
// Application, PlayerPrefs and Debug, with only the members that the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        const double c_FrameSeconds = 1.0 / 60.0;

        static List<GameObject> s_Objects = new List<GameObject>();
        static List<Coroutine> s_Coroutines = new List<Coroutine>();
        static List<Invocation> s_Invocations = new List<Invocation>();
        static Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrameTime;
        static int s_FrameCount;

        class Invocation
        {
            public MonoBehaviour m_Owner;
            public string m_MethodName;
            public float m_Time;
        }

        /// <summary>
        /// Points the data folder (persistent data, cache and prefs), the screen and the platform
        /// at what the host was given.
        /// </summary>
        public static void Setup(string iDataFolder, int iScreenWidth, int iScreenHeight, RuntimePlatform iPlatform)
        {
            string _Folder = Path.GetFullPath(iDataFolder);
            Application.persistentDataPath = Path.Combine(_Folder, "files");
            Application.temporaryCachePath = Path.Combine(_Folder, "cache");
            Directory.CreateDirectory(Application.persistentDataPath);
            Directory.CreateDirectory(Application.temporaryCachePath);
            Application.platform = iPlatform;
            PlayerPrefs.Open(Path.Combine(_Folder, "prefs.txt"));
            Screen.width = iScreenWidth;
            Screen.height = iScreenHeight;
            s_LastFrameTime = s_Clock.Elapsed.TotalSeconds;
        }

        /// <summary>
        /// Runs one frame, about a sixtieth of a second after the last: Start where due, Update,
        /// due Invokes, then coroutines whose wait is over.
        /// </summary>
        public static void Step()
        {
            double _Wait = s_LastFrameTime + c_FrameSeconds - s_Clock.Elapsed.TotalSeconds;
            if (_Wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(_Wait));
            }
            double _Now = s_Clock.Elapsed.TotalSeconds;
            Time.deltaTime = (float)(_Now - s_LastFrameTime);
            s_LastFrameTime = _Now;
            s_FrameCount++;

            List<Behaviour> _Behaviours = new List<Behaviour>();
            foreach (GameObject _Object in s_Objects.ToArray())
            {
                if (_Object.activeInHierarchy)
                {
                    _Behaviours.AddRange(_Object.GetComponents<Behaviour>());
                }
            }
            foreach (Behaviour _Behaviour in _Behaviours)
            {
                MonoBehaviour _Script = _Behaviour as MonoBehaviour;
                if (_Script != null && _Script.enabled && !_Script.m_IsStarted && !_Script.m_IsDestroyed && _Script.gameObject.activeInHierarchy)
                {
                    _Script.m_IsStarted = true;
                    Call(_Script, "Start");
                }
            }
            foreach (Behaviour _Behaviour in _Behaviours)
            {
                if (_Behaviour.enabled && !_Behaviour.m_IsDestroyed && _Behaviour.gameObject.activeInHierarchy)
                {
                    Guard(_Behaviour.OnFrame);
                }
            }

            foreach (Invocation _Invocation in s_Invocations.ToArray())
            {
                if (_Invocation.m_Time <= Time.time)
                {
                    s_Invocations.Remove(_Invocation);
                    if (!_Invocation.m_Owner.m_IsDestroyed)
                    {
                        Call(_Invocation.m_Owner, _Invocation.m_MethodName);
                    }
                }
            }

            foreach (Coroutine _Coroutine in s_Coroutines.ToArray())
            {
                if (_Coroutine.m_Owner.m_IsDestroyed || !_Coroutine.m_Owner.gameObject.activeInHierarchy)
                {
                    _Coroutine.m_IsDone = true;
                }
                else if (IsWaitOver(_Coroutine))
                {
                    Advance(_Coroutine);
                }
                if (_Coroutine.m_IsDone)
                {
                    s_Coroutines.Remove(_Coroutine);
                }
            }
            Input.EndFrame();
        }

        /// <summary>
        /// Runs frames until the condition holds or the time-out passes; tells which.
        /// </summary>
        public static bool RunUntil(Func<bool> iCondition, float iTimeOut)
        {
            double _End = s_Clock.Elapsed.TotalSeconds + iTimeOut;
            while (!iCondition())
            {
                if (s_Clock.Elapsed.TotalSeconds > _End)
                {
                    return false;
                }
                Step();
            }
            return true;
        }

        public static void RunFor(float iSeconds)
        {
            double _End = s_Clock.Elapsed.TotalSeconds + iSeconds;
            RunUntil(() => s_Clock.Elapsed.TotalSeconds >= _End, iSeconds + 1f);
        }

        /// <summary>
        /// Destroys every object (so OnDestroy runs and the stand-ins drop their tweens and
        /// tracking state), coroutines, Invokes and input, for a fresh scene.
        /// </summary>
        public static void Unload()
        {
            foreach (GameObject _Object in s_Objects.ToArray())
            {
                if (_Object.transform.parent == null)
                {
                    Destroy(_Object);
                }
            }
            s_Objects.Clear();
            s_Coroutines.Clear();
            s_Invocations.Clear();
            Input.EndFrame();
        }

        /// <summary>
        /// One line an object active in the hierarchy, with what its shown components tell.
        /// </summary>
        public static string Describe()
        {
            StringBuilder _Text = new StringBuilder();
            foreach (GameObject _Object in s_Objects)
            {
                if (!_Object.activeInHierarchy)
                {
                    continue;
                }
                List<string> _Parts = new List<string>();
                foreach (Component _Component in _Object.GetComponents<Component>())
                {
                    if (_Component.GetType().GetMethod("ToString", Type.EmptyTypes).DeclaringType != typeof(object) && _Component.ToString() != string.Empty)
                    {
                        _Parts.Add(_Component.ToString());
                    }
                }
                string _Path = _Object.name;
                for (Transform _Parent = _Object.transform.parent; _Parent != null; _Parent = _Parent.parent)
                {
                    _Path = _Parent.name + "/" + _Path;
                }
                _Text.AppendLine(_Parts.Count > 0 ? _Path + ": " + string.Join("; ", _Parts) : _Path);
            }
            return _Text.ToString();
        }

        internal static float CurrentTime
        {
            get { return (float)s_Clock.Elapsed.TotalSeconds; }
        }

        internal static int FrameCount
        {
            get { return s_FrameCount; }
        }

        internal static void Register(GameObject iObject)
        {
            s_Objects.Add(iObject);
        }

        internal static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> _Found = new List<T>();
            foreach (GameObject _Object in s_Objects)
            {
                if (_Object.activeInHierarchy)
                {
                    _Found.AddRange(_Object.GetComponents<T>());
                }
            }
            return _Found.ToArray();
        }

        /// <summary>
        /// Unlike Unity's Object.Destroy, which puts off destruction until after the current Update
        /// loop, this takes effect at once. Children go first, then the object is unparented,
        /// marked and unlisted, and each awakened script's OnDestroy runs before the call returns.
        /// </summary>
        internal static void Destroy(Object iObject)
        {
            GameObject _Object = iObject as GameObject;
            if (_Object == null)
            {
                Component _Component = (Component)iObject;
                _Component.gameObject.RemoveComponent(_Component);
                Dispose(_Component);
                return;
            }
            foreach (Transform _Child in _Object.transform.m_Children.ToArray())
            {
                Destroy(_Child.gameObject);
            }
            _Object.transform.SetParent(null);
            _Object.m_IsDestroyed = true;
            s_Objects.Remove(_Object);
            foreach (Component _Component in _Object.GetComponents<Component>())
            {
                Dispose(_Component);
            }
        }

        static void Dispose(Component iComponent)
        {
            iComponent.m_IsDestroyed = true;
            if (iComponent.m_IsAwake && iComponent is MonoBehaviour)
            {
                Call((MonoBehaviour)iComponent, "OnDestroy");
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour iOwner, IEnumerator iRoutine)
        {
            Coroutine _Coroutine = new Coroutine();
            _Coroutine.m_Owner = iOwner;
            _Coroutine.m_Routine = iRoutine;
            Advance(_Coroutine);
            if (!_Coroutine.m_IsDone)
            {
                s_Coroutines.Add(_Coroutine);
            }
            return _Coroutine;
        }

        static void Advance(Coroutine iCoroutine)
        {
            try
            {
                if (!iCoroutine.m_Routine.MoveNext())
                {
                    iCoroutine.m_IsDone = true;
                    return;
                }
            }
            catch (Exception _Exception)
            {
                Debug.Log(_Exception);
                iCoroutine.m_IsDone = true;
                return;
            }
            iCoroutine.m_Wait = iCoroutine.m_Routine.Current;
            iCoroutine.m_WaitFrame = s_FrameCount;
            WaitForSeconds _Seconds = iCoroutine.m_Wait as WaitForSeconds;
            iCoroutine.m_ResumeTime = Time.time + (_Seconds != null ? _Seconds.m_Seconds : 0f);
        }

        static bool IsWaitOver(Coroutine iCoroutine)
        {
            if (iCoroutine.m_WaitFrame == s_FrameCount)
            {
                return false;
            }
            if (iCoroutine.m_Wait is AsyncOperation)
            {
                return ((AsyncOperation)iCoroutine.m_Wait).isDone;
            }
            if (iCoroutine.m_Wait is Coroutine)
            {
                return ((Coroutine)iCoroutine.m_Wait).m_IsDone;
            }
            return Time.time >= iCoroutine.m_ResumeTime;
        }

        internal static void Invoke(MonoBehaviour iOwner, string iMethodName, float iTime)
        {
            Invocation _Invocation = new Invocation();
            _Invocation.m_Owner = iOwner;
            _Invocation.m_MethodName = iMethodName;
            _Invocation.m_Time = Time.time + iTime;
            s_Invocations.Add(_Invocation);
        }

        /// <summary>
        /// Calls a script's message (Awake, Start, Update, OnDestroy or an Invoke's method) by
        /// name, private ones too; as in Unity, an exception is logged and the frame goes on.
        /// </summary>
        internal static void Call(MonoBehaviour iScript, string iMethodName)
        {
            MethodInfo _Method = null;
            for (Type _Type = iScript.GetType(); _Method == null && _Type != typeof(MonoBehaviour); _Type = _Type.BaseType)
            {
                _Method = _Type.GetMethod(iMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            if (_Method != null)
            {
                Guard(() => _Method.Invoke(iScript, null));
            }
        }

        static void Guard(Action iAction)
        {
            try
            {
                iAction();
            }
            catch (Exception _Exception)
            {
                Debug.Log(_Exception is TargetInvocationException ? _Exception.InnerException : _Exception);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        /// <summary>
        /// This is read live from the stopwatch, so it grows even within one frame. Unity's
        /// Time.time is the time at the start of the current frame and gives the same value to
        /// every call in that frame.
        /// </summary>
        public static float time
        {
            get { return Engine.CurrentTime; }
        }
    }

    public enum KeyCode
    {
        F9,
        K
    }

    public static class Input
    {
        static HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        /// <summary>
        /// Fingers touching in this frame; the host's tap is one finger for one frame.
        /// </summary>
        public static int touchCount { get; private set; }

        public static bool GetKeyDown(KeyCode iKey)
        {
            return s_KeysDown.Contains(iKey);
        }

        public static void PressKey(KeyCode iKey)
        {
            s_KeysDown.Add(iKey);
        }

        public static void Touch(int iFingers)
        {
            touchCount = iFingers;
        }

        internal static void EndFrame()
        {
            s_KeysDown.Clear();
            touchCount = 0;
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; }
        public static int height { get; internal set; }
    }

    public enum RuntimePlatform
    {
        WindowsEditor,
        IPhonePlayer,
        Android
    }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; }
        public static string temporaryCachePath { get; internal set; }
        public static RuntimePlatform platform { get; internal set; }

        /// <summary>
        /// This is always a StreamingAssets folder beside the running program, whatever platform
        /// Setup chose. In Unity the path depends on the platform, and on Android it points inside
        /// the app package rather than to a plain folder.
        /// </summary>
        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        /// <summary>
        /// There is no browser here, so the link is printed.
        /// </summary>
        public static void OpenURL(string iURL)
        {
            Console.WriteLine("OpenURL " + iURL);
        }
    }

    /// <summary>
    /// Keeps its values in a file in the data folder, written at each change.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> s_Values = new Dictionary<string, int>();
        static string s_File;

        internal static void Open(string iFile)
        {
            s_File = iFile;
            s_Values.Clear();
            if (File.Exists(iFile))
            {
                foreach (string _Line in File.ReadAllLines(iFile))
                {
                    string[] _Fields = _Line.Split('\t');
                    s_Values[_Fields[0]] = int.Parse(_Fields[1]);
                }
            }
        }

        public static int GetInt(string iKey, int iDefaultValue)
        {
            int _Value;
            return s_Values.TryGetValue(iKey, out _Value) ? _Value : iDefaultValue;
        }

        public static void SetInt(string iKey, int iValue)
        {
            s_Values[iKey] = iValue;
            Save();
        }

        public static void DeleteKey(string iKey)
        {
            s_Values.Remove(iKey);
            Save();
        }

        static void Save()
        {
            List<string> _Lines = new List<string>();
            foreach (KeyValuePair<string, int> _Pair in s_Values)
            {
                _Lines.Add(_Pair.Key + "\t" + _Pair.Value);
            }
            File.WriteAllLines(s_File, _Lines);
        }
    }

    public static class Debug
    {
        public static void Log(object iMessage)
        {
            Console.WriteLine(iMessage);
        }
    }
}
