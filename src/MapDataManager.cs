/*
 * Downloads an XML table mapping target names to a web URL and an app URL, and shows a map button
 * while the tracked target has an entry. GetData fetches and parses the table into m_MapMap;
 * assigning CurKey looks up that key's URL list and toggles the button; OpenMap opens the list's
 * app URL through an Android intent, or its web URL.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;

public class MapDataManager : MonoBehaviour
{
    static MapDataManager s_Instance;
    public GameObject m_MapButton;
    public string m_MapFilename;
    public bool m_IsLaunchMapApp;
    public MapType m_MapType = MapType.Baidu;
    public enum MapType
    {
        Baidu
    };
    public enum UrlType
    {
        Web,
        App
    }
    /// <summary>
    /// Keyed by each entry's id; each list holds the web URL at index 0 and the app URL at index 1,
    /// matching UrlType.
    /// </summary>
    Dictionary<string, List<string>> m_MapMap = new Dictionary<string, List<string>>();
    string m_CurKey;
    List<string> m_CurUrlList;
    public static MapDataManager Instance
    {
        get
        {
            return s_Instance;
        }
    }
    /// <summary>
    /// Empty or null hides the button and clears the list; an unknown key also leaves the list
    /// null, since TryGetValue sets its out value to default; a found key shows the button when its
    /// list is non-empty. Without a button only the key is stored.
    /// </summary>
    public string CurKey
    {
        set
        {
            m_CurKey = value;
            if (m_MapButton == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(m_CurKey))
            {
                m_MapButton.SetActive(false);
                m_CurUrlList = null;
            }
            else if (!m_MapMap.TryGetValue(m_CurKey, out m_CurUrlList))
            {
                Debug.Log("failed to get url list related to " + m_CurKey);
                m_MapButton.SetActive(false);
            }
            else if (m_CurUrlList.Count > 0)
            {
                m_MapButton.SetActive(true);
            }
            else
            {
                m_MapButton.SetActive(false);
            }
        }
    }

    void Awake()
    {
        s_Instance = this;
    }

    public IEnumerator GetData()
    {
        using UnityWebRequest _WebRequest = UnityWebRequest.Get(GlobalParam.Instance.m_BaseURL + m_MapFilename);
        yield return _WebRequest.SendWebRequest();
        // A network or HTTP error sets the shared error flag that FlowControl checks after this
        // coroutine.
        if (_WebRequest.isNetworkError || _WebRequest.isHttpError)
        {
            Debug.Log("[MapDataManager::GetData]" + _WebRequest.error);
            GlobalParam.Instance.m_IsErrorOccured = true;
            yield break;
        }
        else
        {
            if (!Parse(_WebRequest.downloadHandler.text))
            {
                yield break;
            }
        }
    }

    bool Parse(string iContent)
    {
        XmlDocument _Doc = new XmlDocument();
        // A null resolver stops LoadXml from fetching external resources such as DTDs.
        _Doc.XmlResolver = null;
        try
        {
            _Doc.LoadXml(iContent);
        }
        catch (XmlException _Exception)
        {
            Debug.Log(_Exception.Message);
            return false;
        }
        // Each data/entry element adds one list: an entry with id a, str_web w and str_app p
        // yields m_MapMap[a] = [w, p]; a missing attribute gives an empty string, and a repeated
        // id makes Dictionary.Add throw.
        XmlNodeList _NodeList = _Doc.SelectNodes("data/entry");
        foreach (XmlNode _Node in _NodeList)
        {
            List<string> _List = new List<string>();
            _List.Add(((XmlElement)_Node).GetAttribute("str_web"));
            _List.Add(((XmlElement)_Node).GetAttribute("str_app"));
            m_MapMap.Add(((XmlElement)_Node).GetAttribute("id"), _List);
        }

        // Resets the key so the button starts hidden until a target is found.
        CurKey = string.Empty;
        m_CurUrlList = null;

        return true;
    }

    /// <summary>
    /// Platforms other than Android, iPhone and the Windows editor do nothing.
    /// </summary>
    public void OpenMap()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (!m_IsLaunchMapApp)
            {
                Application.OpenURL(m_CurUrlList[(int)UrlType.Web]);
            }
            else
            {
                // Gets a launch intent for the map app's package and turns it into a VIEW intent
                // carrying the app URL; if the intent is null or any call throws, the web URL
                // opens instead.
                bool _IsError = false;
                string _PackageName = string.Empty;
                if (m_MapType == MapType.Baidu)
                {
                    _PackageName = "com.baidu.BaiduMap";
                }

                AndroidJavaClass _Clazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject _CurActivity = _Clazz.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject _PackageManager = _CurActivity.Call<AndroidJavaObject>("getPackageManager");

                AndroidJavaClass _UriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject _Uri = _UriClass.CallStatic<AndroidJavaObject>("parse", m_CurUrlList[(int)UrlType.App]);
                AndroidJavaObject _Intent = null;
                try
                {
                    _Intent = _PackageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", _PackageName);
                    _Intent.Call<AndroidJavaObject>("setAction", "android.intent.action.VIEW");
                    _Intent.Call<AndroidJavaObject>("setData", _Uri);
                }
                catch (System.Exception)
                {
                    _IsError = true;
                }

                if (_IsError || _Intent == null)
                {
                    Application.OpenURL(m_CurUrlList[(int)UrlType.Web]);
                }
                else
                {
                    _CurActivity.Call("startActivity", _Intent);
                }

                // The Java proxies are disposed to release their JNI references, whether or not
                // the activity started.
                _Uri.Dispose();
                _UriClass.Dispose();
                _Clazz.Dispose();
                _CurActivity.Dispose();
                _PackageManager.Dispose();
                if (_Intent != null)
                {
                    _Intent.Dispose();
                }
            }
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL(m_CurUrlList[(int)UrlType.Web]);
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            Application.OpenURL(m_CurUrlList[(int)UrlType.Web]);
        }
    }
}
