/*
 * Downloads a small CSV config and reads its first row: the first field becomes a flag for whether
 * a download notice is shown, and the other fields form the notice text.
 */
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using UnityEngine; 
using UnityEngine.Networking;

//提示下载体验文件相关信息
public class DLInfoDiscloser : MonoBehaviour 
{
    public enum DiscloserFlag
    {
        NoShow = 0,
        ShowByUserConsent
    }

    private static DLInfoDiscloser s_Instance;
    public static DLInfoDiscloser Instance => s_Instance;

    public string m_ConfigFile;

    private string m_DialogText;

    public string DialogText => m_DialogText;

    private DiscloserFlag m_DiscloserFlag;

    public DiscloserFlag Flag => m_DiscloserFlag;

    void Awake()
    {
        s_Instance = this;
    }

    public IEnumerator GetData()
    {
        using var _WebRequest = UnityWebRequest.Get(GlobalParam.Instance.m_BaseURL + m_ConfigFile);
        yield return _WebRequest.SendWebRequest();

        if (_WebRequest.isNetworkError || _WebRequest.isHttpError)
        {
            Debug.Log("[DLInfoDiscloser::GetData]" + _WebRequest.error);
            GlobalParam.Instance.m_IsErrorOccured = true;
        }
        else
        {
            // Reset so a config with no rows leaves empty text, while the flag keeps its earlier
            // value.
            m_DialogText = string.Empty;

            var _PList = CSVParser.Parse(_WebRequest.downloadHandler.text);
            if(_PList.Count > 0)
            {
                // int.Parse throws on a non-numeric field, and any integer is cast to the enum
                // unchecked.
                m_DiscloserFlag = (DiscloserFlag) int.Parse(_PList[0][0]);
                // Fields are joined without separators, so commas in the text are lost: "1,Hello,
                // world" yields "Hello world".
                for(int j = 1; j < _PList[0].Count; j++)
                {
                    m_DialogText += _PList[0][j];
                }
            }

        }
    }
}
