// Stand-in for the Vuforia image-tracking engine (no registry serves it). Data sets are read
// from Vuforia's data-set XML; the camera is the host's: `see NAME` puts a target in view and
// `lose NAME` takes it out. A target is TRACKED while it is in view, the tracker runs and its
// data set is active, else NO_POSE. VuforiaBehaviour, on the AR camera, drives it each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Vuforia
{
    public static class VuforiaUnity
    {
        public enum StorageType
        {
            STORAGE_ABSOLUTE
        }
    }

    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status iPreviousStatus, TrackableBehaviour.Status iNewStatus);
    }

    /// <summary>
    /// A target as the tracker knows it, in the data set that loaded it.
    /// </summary>
    public class Trackable
    {
        internal DataSet m_DataSet;
    }

    public class TrackableBehaviour : MonoBehaviour
    {
        public enum Status
        {
            NO_POSE,
            DETECTED,
            TRACKED
        }

        List<ITrackableEventHandler> m_Handlers = new List<ITrackableEventHandler>();
        Status m_Status = Status.NO_POSE;

        public string TrackableName { get; internal set; }
        public Trackable Trackable { get; internal set; }

        public void RegisterTrackableEventHandler(ITrackableEventHandler iHandler)
        {
            m_Handlers.Add(iHandler);
        }

        internal void SetStatus(Status iStatus)
        {
            Status _Previous = m_Status;
            if (_Previous == iStatus)
            {
                return;
            }
            m_Status = iStatus;
            foreach (ITrackableEventHandler _Handler in m_Handlers.ToArray())
            {
                _Handler.OnTrackableStateChanged(_Previous, iStatus);
            }
        }
    }

    public class ImageTargetBehaviour : TrackableBehaviour
    {
        internal Vector2 m_Size;

        public Vector2 GetSize()
        {
            return m_Size;
        }
    }

    public class DataSet
    {
        /// <summary>
        /// In this stub the storage type is ignored and the path is checked as given. In Vuforia
        /// the storage type decides where the path is looked up, and only STORAGE_ABSOLUTE takes it
        /// as a plain file path.
        /// </summary>
        public static bool Exists(string iPath, VuforiaUnity.StorageType iStorageType)
        {
            return File.Exists(iPath);
        }

        /// <summary>
        /// Reads a data-set XML (its .dat beside it) and gives each ImageTarget a behaviour: the
        /// scene's own where it holds one by that name, else a new object.
        /// </summary>
        public bool Load(string iPath, VuforiaUnity.StorageType iStorageType)
        {
            // As in Exists, the storage type is ignored here, so a relative path resolves against
            // the working directory, unlike Vuforia.
            if (!File.Exists(iPath) || !File.Exists(Path.ChangeExtension(iPath, ".dat")))
            {
                return false;
            }
            XmlDocument _Doc = new XmlDocument();
            _Doc.XmlResolver = null;
            List<KeyValuePair<string, Vector2>> _Targets = new List<KeyValuePair<string, Vector2>>();
            try
            {
                _Doc.Load(iPath);
                if (_Doc.DocumentElement.Name != "QCARConfig")
                {
                    return false;
                }
                foreach (XmlElement _Element in _Doc.SelectNodes("QCARConfig/Tracking/ImageTarget"))
                {
                    string[] _Size = _Element.GetAttribute("size").Split(' ');
                    _Targets.Add(new KeyValuePair<string, Vector2>(_Element.GetAttribute("name"),
                        new Vector2(float.Parse(_Size[0], CultureInfo.InvariantCulture), float.Parse(_Size[1], CultureInfo.InvariantCulture))));
                }
            }
            catch (Exception)
            {
                return false;
            }

            foreach (KeyValuePair<string, Vector2> _Target in _Targets)
            {
                ImageTargetBehaviour _Behaviour = null;
                foreach (ImageTargetBehaviour _Found in UnityEngine.Object.FindObjectsOfType<ImageTargetBehaviour>())
                {
                    if (_Found.TrackableName == _Target.Key)
                    {
                        _Behaviour = _Found;
                    }
                }
                if (_Behaviour == null)
                {
                    _Behaviour = new GameObject().AddComponent<ImageTargetBehaviour>();
                    _Behaviour.TrackableName = _Target.Key;
                }
                _Behaviour.m_Size = _Target.Value;
                _Behaviour.Trackable = new Trackable();
                _Behaviour.Trackable.m_DataSet = this;
            }
            return true;
        }
    }

    public class ObjectTracker
    {
        List<DataSet> m_DataSets = new List<DataSet>();
        List<DataSet> m_ActiveDataSets = new List<DataSet>();
        bool m_IsActive;

        public DataSet CreateDataSet()
        {
            DataSet _DataSet = new DataSet();
            m_DataSets.Add(_DataSet);
            return _DataSet;
        }

        public bool ActivateDataSet(DataSet iDataSet)
        {
            if (!m_ActiveDataSets.Contains(iDataSet))
            {
                m_ActiveDataSets.Add(iDataSet);
            }
            return true;
        }

        public bool DeactivateDataSet(DataSet iDataSet)
        {
            return m_ActiveDataSets.Remove(iDataSet);
        }

        public IEnumerable<DataSet> GetDataSets()
        {
            return m_DataSets.ToArray();
        }

        public IEnumerable<DataSet> GetActiveDataSets()
        {
            return m_ActiveDataSets.ToArray();
        }

        /// <summary>
        /// With iDestroyTrackables, the objects of the data sets' targets go too.
        /// </summary>
        public void DestroyAllDataSets(bool iDestroyTrackables)
        {
            foreach (TrackableBehaviour _Behaviour in UnityEngine.Object.FindObjectsOfType<TrackableBehaviour>())
            {
                if (iDestroyTrackables && _Behaviour.Trackable != null && m_DataSets.Contains(_Behaviour.Trackable.m_DataSet))
                {
                    UnityEngine.Object.Destroy(_Behaviour.gameObject);
                }
            }
            m_DataSets.Clear();
            m_ActiveDataSets.Clear();
        }

        public bool Start()
        {
            m_IsActive = true;
            return true;
        }

        public void Stop()
        {
            m_IsActive = false;
        }

        internal bool IsTracking(Trackable iTrackable)
        {
            return m_IsActive && iTrackable != null && m_ActiveDataSets.Contains(iTrackable.m_DataSet);
        }
    }

    public class StateManager
    {
        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
        {
            return UnityEngine.Object.FindObjectsOfType<TrackableBehaviour>();
        }

        public void DestroyTrackableBehavioursForTrackable(Trackable iTrackable, bool iDestroyGameObject)
        {
            foreach (TrackableBehaviour _Behaviour in UnityEngine.Object.FindObjectsOfType<TrackableBehaviour>())
            {
                if (_Behaviour.Trackable == iTrackable)
                {
                    UnityEngine.Object.Destroy(iDestroyGameObject ? (UnityEngine.Object)_Behaviour.gameObject : _Behaviour);
                }
            }
        }
    }

    public class TrackerManager
    {
        static TrackerManager s_Instance;
        ObjectTracker m_ObjectTracker = new ObjectTracker();
        StateManager m_StateManager = new StateManager();

        public static TrackerManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new TrackerManager();
                }
                return s_Instance;
            }
        }

        public T GetTracker<T>() where T : class
        {
            return m_ObjectTracker as T;
        }

        public StateManager GetStateManager()
        {
            return m_StateManager;
        }

        internal static void Reset()
        {
            s_Instance = null;
        }
    }

    public class VuforiaARController
    {
        static VuforiaARController s_Instance;
        List<Action> m_StartedCallbacks = new List<Action>();
        bool m_IsStarted;

        public static VuforiaARController Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new VuforiaARController();
                }
                return s_Instance;
            }
        }

        /// <summary>
        /// Runs the callback when Vuforia has started, or at once when it has already.
        /// </summary>
        public void RegisterVuforiaStartedCallback(Action iCallback)
        {
            if (m_IsStarted)
            {
                iCallback();
                return;
            }
            m_StartedCallbacks.Add(iCallback);
        }

        internal void OnStarted()
        {
            m_IsStarted = true;
            foreach (Action _Callback in m_StartedCallbacks)
            {
                _Callback();
            }
        }

        internal static void Reset()
        {
            s_Instance = null;
        }
    }

    public class CameraDevice
    {
        public enum FocusMode
        {
            FOCUS_MODE_CONTINUOUSAUTO
        }

        static CameraDevice s_Instance = new CameraDevice();
        FocusMode m_FocusMode;

        public static CameraDevice Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// This stub only stores the mode and always returns true. Vuforia returns false when the
        /// camera cannot use the requested mode.
        /// </summary>
        public bool SetFocusMode(FocusMode iMode)
        {
            m_FocusMode = iMode;
            return true;
        }
    }

    /// <summary>
    /// The stand-in's driver on the AR camera, not a called API: on its first frame it loads the
    /// bundled data set (m_BundledDataSet, under StreamingAssets) and starts; then it reports
    /// each target's status change to its handlers.
    /// </summary>
    public class VuforiaBehaviour : MonoBehaviour
    {
        static HashSet<string> s_InView = new HashSet<string>();

        public string m_BundledDataSet;
        bool m_IsVuforiaStarted;

        public static void See(string iTargetName)
        {
            s_InView.Add(iTargetName);
        }

        public static void Lose(string iTargetName)
        {
            s_InView.Remove(iTargetName);
        }

        void Update()
        {
            ObjectTracker _Tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            if (!m_IsVuforiaStarted)
            {
                m_IsVuforiaStarted = true;
                DataSet _DataSet = _Tracker.CreateDataSet();
                if (_DataSet.Load(Path.Combine(Application.streamingAssetsPath, m_BundledDataSet), VuforiaUnity.StorageType.STORAGE_ABSOLUTE))
                {
                    _Tracker.ActivateDataSet(_DataSet);
                }
                _Tracker.Start();
                VuforiaARController.Instance.OnStarted();
            }
            foreach (TrackableBehaviour _Behaviour in FindObjectsOfType<TrackableBehaviour>())
            {
                bool _IsTracked = s_InView.Contains(_Behaviour.TrackableName) && _Tracker.IsTracking(_Behaviour.Trackable);
                _Behaviour.SetStatus(_IsTracked ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NO_POSE);
            }
        }

        void OnDestroy()
        {
            s_InView.Clear();
            TrackerManager.Reset();
            VuforiaARController.Reset();
        }
    }
}
