/*
 * Downloads video files one at a time from GlobalParam's base URL and saves them under
 * VideoManager's save path. Download queues a filename unless it is already queued, and starts a
 * coroutine only if the queue was empty. Each finished coroutine removes the head task, and 0.1
 * seconds later CheckList starts the next one. The active download uses one shared web request,
 * which GetProgress reads. Listeners learn each result through the finished or error events.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class VideoDownloader : MonoBehaviour
{
    private static VideoDownloader s_Instance;
    private List<DownloadTask> m_DownloadList = new List<DownloadTask>();
    public static VideoDownloader Instance
    {
        get
        {
            return s_Instance;
        }
    }

    private UnityWebRequest m_WebRequest;

    /// <summary>
    /// Receives the filename and the quality prefix it was fetched and saved with.
    /// </summary>
    public event System.Action<string, string> m_OnDownloadFinished;
    public event System.Action<string> m_OnDownloadError;

    void Awake()
    {
        s_Instance = this;
    }

    public void Download( string iFilename )
    {
        for( int i = 0; i < m_DownloadList.Count; i++ )
        {
            if( string.Equals( m_DownloadList[i].m_Filename, iFilename ) )
            {
                // Already downloading
                return;
            }
        }

        DownloadTask _DownloadTask = new DownloadTask();
        _DownloadTask.m_Filename = iFilename;
        _DownloadTask.m_IsDownloading = false;
        m_DownloadList.Add( _DownloadTask );

        Debug.Log( "going to download " + iFilename );
        
        // Count is 1 only when the queue was empty, so a running download is not interrupted and
        // new files wait for CheckList.
        if( m_DownloadList.Count == 1 )
        {
            // Start Download
            _DownloadTask.m_IsDownloading = true;
            StartCoroutine( Download_C( iFilename, GlobalParam.Instance.QualityString ) );
        }
    }

    public IEnumerator Download_C( string iFilename, string iQualityString )
    {
        m_WebRequest = UnityWebRequest.Get(GlobalParam.Instance.m_BaseURL + iQualityString + iFilename);
        yield return m_WebRequest.SendWebRequest();

        if( m_WebRequest.isNetworkError || m_WebRequest.isHttpError )
        {
            Debug.Log("[ARFileManager::GetData]" + m_WebRequest.error + "...by " + iFilename);

            if( m_OnDownloadError != null )
            {
                m_OnDownloadError( iFilename );
            }
        }
        else
        {
            // The saved name puts the quality string before the filename, matching the remote path
            // after the base URL.
            File.WriteAllBytes( VideoManager.Instance.GetVideoSavePath() + "/" + iQualityString + iFilename, m_WebRequest.downloadHandler.data );

            if( m_OnDownloadFinished != null )
            {
                m_OnDownloadFinished( iFilename, iQualityString );
            }
        }

        m_WebRequest.Dispose();

        // The head task is the one that was downloading, because only the head is ever started.
        m_DownloadList.RemoveAt( 0 );

        Invoke( "CheckList", 0.1f );
    }

    void CheckList()
    {
        // A task that Download already started while this call waited is not started again.
        if( m_DownloadList.Count > 0 && !m_DownloadList[0].m_IsDownloading )
        {
            m_DownloadList[0].m_IsDownloading = true;
            // Quality is read when each download starts, not when the file was queued.
            StartCoroutine( Download_C( m_DownloadList[0].m_Filename, GlobalParam.Instance.QualityString ) );
        }
    }

    public float GetProgress( string iFilename )
    {
        float _Progress = 0;

        for( int i = 0; i < m_DownloadList.Count; i++ )
        {
            if( string.Equals( m_DownloadList[i].m_Filename, iFilename ) && m_DownloadList[i].m_IsDownloading )
            {
                // Only the active head task has a live request, so queued or unknown filenames
                // report 0.
                _Progress = m_WebRequest.downloadProgress;
            }
        }

        return _Progress;
    }

    public class DownloadTask
    {
        public string m_Filename;
        public bool m_IsDownloading;
    }
}
