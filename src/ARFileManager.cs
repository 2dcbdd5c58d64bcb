/*
 * Keeps a local cache of files in step with an XML config and loads the cached datasets into the
 * Vuforia object tracker. GetData fetches the config, and Parse turns it into a map of file names
 * to expected MD5 hashes. CheckFiles compares that map with the cache and queues missing or
 * mismatched files, DownloadFiles fetches the queue, and LoadAll loads each dataset through
 * LoadFile, so these must run in that order. Request, parse and load failures set GlobalParam's
 * error flag rather than throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using Vuforia;

public class ARFileManager : MonoBehaviour
{
    public string m_ConfigFile;

    private static ARFileManager s_Instance;

    public static ARFileManager Instance => s_Instance;

    /// <summary>
    /// Keyed by file name relative to the cache folder, with the hex MD5 from the config as the
    /// value; filled only by Parse and read by CheckFiles and LoadAll.
    /// </summary>
    private Dictionary<string, string> m_FileMD5Mapping = new Dictionary<string, string>();

    private List<string> m_DownloadList = new List<string>();

    void Awake()
    {
        s_Instance = this;
    }

    public IEnumerator GetData()
    {
        // The URL is a plain concatenation, so the base URL must already end with any separator it
        // needs.
        using var _WebRequest = UnityWebRequest.Get(GlobalParam.Instance.m_BaseURL+m_ConfigFile);
        yield return _WebRequest.SendWebRequest();

        if (_WebRequest.isNetworkError || _WebRequest.isHttpError)
        {
            Debug.Log("[ARFileManager::GetData]"+_WebRequest.error);
            GlobalParam.Instance.m_IsErrorOccured = true;
        }
        else
        {
            if (Parse(_WebRequest.downloadHandler.text) == false)
            {
                GlobalParam.Instance.m_IsErrorOccured = true;
                yield break;
            }
        }
    }

    private bool Parse(string iContent)
    {
        m_FileMD5Mapping.Clear();

        XmlDocument _XmlDoc = new XmlDocument();
        _XmlDoc.XmlResolver = null;
        try
        {
            _XmlDoc.LoadXml(iContent);
        }
        catch(XmlException _Exception)
        {
            Debug.Log(_Exception.Message);
            return false;
        }

        XmlNodeList _NodeList = _XmlDoc.SelectNodes("DataConfig/Data");
        foreach (XmlNode _Node in _NodeList)
        {
            // GetAttribute gives an empty string for a missing attribute, so a missing file name
            // is rejected below, and a missing md5 never matches a computed hash, so that file is
            // always downloaded again.
            string _FileName = (_Node as XmlElement).GetAttribute("file");
            if (IsInsideCacheFolder(_FileName) == false)
            {
                Debug.Log("[ARFileManager::Parse]invalid file name " + _FileName);
                continue;
            }
            // A duplicate file name makes Add throw ArgumentException, which the XmlException
            // handler above does not catch.
            m_FileMD5Mapping.Add(_FileName,
                                 (_Node as XmlElement).GetAttribute("md5"));
        }
        return true;
    }

    private bool IsInsideCacheFolder(string iName)
    {
        if (string.IsNullOrEmpty(iName))
            return false;
        try
        {
            // Trailing separators are trimmed so the one appended below is not doubled. For cache
            // "/c", "a/b.dat" resolves to "/c/a/b.dat" and passes, while "../x" resolves to "/x"
            // and fails.
            string _Base = Path.GetFullPath(Application.temporaryCachePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string _Full = Path.GetFullPath(Application.temporaryCachePath + "/" + iName);
            return _Full.StartsWith(_Base + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void CheckFiles()
    {
        m_DownloadList.Clear();

        string _FilePath = null;
        foreach (var KV in m_FileMD5Mapping)
        {
            _FilePath = Application.temporaryCachePath+"/"+KV.Key;
            if(File.Exists(_FilePath) == true)
            {
                Debug.Log(_FilePath + " exists");
                // The hash is written as lowercase hex, two digits per byte (0x0A becomes "0a"),
                // and compared ordinally, so config hashes must be lowercase to match.
                MD5 _Obj = new MD5CryptoServiceProvider();
                byte[] _Result = _Obj.ComputeHash(File.ReadAllBytes(_FilePath));
                StringBuilder _StringBuilder = new StringBuilder();
                for (int i = 0; i < _Result.Length; i++)
                {
                    _StringBuilder.Append(_Result[i].ToString("x2"));
                }

                if (string.Equals(KV.Value, _StringBuilder.ToString()) == false)
                {
                    Debug.Log("md5 of "+KV.Key+" is not the same as that in config");
                    // The stale copy is removed before being queued, so a later failed download
                    // leaves no mismatched file behind.
                    File.Delete(_FilePath);
                    m_DownloadList.Add(KV.Key);
                }
                else
                {
                    Debug.Log("md5 of " + KV.Key + " is the same as that in config");
                }
            }
            else
            {
                Debug.Log(_FilePath + " not exists");
                m_DownloadList.Add(KV.Key);
            }
        }
    }

    public IEnumerator DownloadFiles()
    {
        // Files are fetched one at a time; the first failure stops the loop, and files already
        // saved remain.
        for(int i = 0;i < m_DownloadList.Count; i++)
        {
            using var _WebRequest = UnityWebRequest.Get(GlobalParam.Instance.m_BaseURL + m_DownloadList[i]);
            yield return _WebRequest.SendWebRequest();

            if (_WebRequest.isNetworkError || _WebRequest.isHttpError)
            {
                Debug.Log("[ARFileManager::DownloadFiles]" + _WebRequest.error);
                GlobalParam.Instance.m_IsErrorOccured = true;
                yield break;
            }
            else
            {
                File.WriteAllBytes(Application.temporaryCachePath+"/"+m_DownloadList[i], _WebRequest.downloadHandler.data);
                Debug.Log(Application.temporaryCachePath + "/" + m_DownloadList[i]+" saved");
            }
        }
    }

    public IEnumerator LoadFile(string iName)
    {
        bool _IsExisting = DataSet.Exists(Application.temporaryCachePath + "/" + iName, VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
        var _ObjTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        var _DS = _ObjTracker.CreateDataSet();
        // A failed load only sets the flag; the coroutine carries on with the steps below.
        var _IsLoaded = _DS.Load(Application.temporaryCachePath + "/" + iName, VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
        if (_IsLoaded == true)
        {
            Debug.Log(iName + "loaded");
        }
        else
        {
            Debug.Log("failed to load " + iName);
            GlobalParam.Instance.m_IsErrorOccured = true;
        }

        //必须要stop！！
        _ObjTracker.Stop();

        // Every ImageTargetBehaviour in the scene is visited, not only ones from this dataset;
        // each object is renamed to its trackable name and given a handler once.
        ImageTargetBehaviour[] _List = FindObjectsOfType<ImageTargetBehaviour>();
        for(int i = 0;i < _List.Length; i++)
        {
            _List[i].name = _List[i].TrackableName;
            var _Comp = _List[i].GetComponent<InsectTrackableEventHandler>();
            if (_Comp == null)
            {
                _List[i].gameObject.AddComponent<InsectTrackableEventHandler>();
            }
        }

        //此处必须延迟，不然加载到一半就会出错，状态还没有完全更新，不知道vuforia为什么有这个BUG
        yield return new WaitForSeconds(0.5f);

        _ObjTracker.ActivateDataSet(_DS);
    }

    public IEnumerator LoadAll()
    {
        foreach (var KV in m_FileMD5Mapping)
        {
            // Contains matches anywhere in the name, so "a.data.xml" is skipped too; the remaining
            // entries are the paths passed to DataSet.Load.
            if(KV.Key.Contains(".dat"))
            {
                continue;
            }

            // Each load finishes, including its half-second wait, before the next starts.
            yield return StartCoroutine(LoadFile(KV.Key));
        }
    }

    public IEnumerator Unload()
    {
        var _ObjTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

        var _AllDS = _ObjTracker.GetActiveDataSets();
        List<DataSet> _List = new List<DataSet>();
        foreach (var KV in _AllDS) _List.Add(KV);

        for(int i = 0;i < _List.Count; i++)
        {
            _ObjTracker.DeactivateDataSet(_List[i]);
        }


        yield return new WaitForSeconds(0.5f);
        var _SM = TrackerManager.Instance.GetStateManager();
        var _AllTB = _SM.GetTrackableBehaviours();

        foreach (var _TB in _AllTB)
        {
            _SM.DestroyTrackableBehavioursForTrackable(_TB.Trackable, true);
        }

        _ObjTracker.DestroyAllDataSets(false);
    }
}
