// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking; Unity cannot be had here): a
// real HTTP GET in the background. downloadProgress grows as bytes arrive; isNetworkError
// when no answer comes, isHttpError for a status of 400 or more. Dispose lets go of the body.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();

        string m_URL;
        long m_Received;
        long m_Length = -1;
        volatile bool m_IsDone;

        public bool isNetworkError;
        public bool isHttpError;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string iURL)
        {
            UnityWebRequest _Request = new UnityWebRequest();
            _Request.m_URL = iURL;
            return _Request;
        }

        public float downloadProgress
        {
            get
            {
                long _Length = Interlocked.Read(ref m_Length);
                if (m_IsDone)
                {
                    return 1f;
                }
                return _Length > 0 ? (float)Interlocked.Read(ref m_Received) / _Length : 0f;
            }
        }

        internal bool isDone
        {
            get { return m_IsDone; }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Each call here starts another fetch on the same request. Unity instead throws
            // InvalidOperationException when a request is sent a second time.
            Task.Run(Fetch);
            return new UnityWebRequestAsyncOperation(this);
        }

        public void Dispose()
        {
            downloadHandler = null;
        }

        async Task Fetch()
        {
            try
            {
                using (HttpResponseMessage _Response = await s_Client.GetAsync(m_URL, HttpCompletionOption.ResponseHeadersRead))
                {
                    Interlocked.Exchange(ref m_Length, _Response.Content.Headers.ContentLength ?? -1);
                    MemoryStream _Body = new MemoryStream();
                    using (Stream _Stream = await _Response.Content.ReadAsStreamAsync())
                    {
                        byte[] _Buffer = new byte[16384];
                        int _Count;
                        while ((_Count = await _Stream.ReadAsync(_Buffer, 0, _Buffer.Length)) > 0)
                        {
                            _Body.Write(_Buffer, 0, _Count);
                            Interlocked.Add(ref m_Received, _Count);
                        }
                    }
                    downloadHandler.data = _Body.ToArray();
                    if ((int)_Response.StatusCode >= 400)
                    {
                        isHttpError = true;
                        error = "HTTP/1.1 " + (int)_Response.StatusCode + " " + _Response.ReasonPhrase;
                    }
                }
            }
            catch (Exception _Exception)
            {
                isNetworkError = true;
                error = _Exception.Message;
            }
            m_IsDone = true;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        UnityWebRequest m_Request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest iRequest)
        {
            m_Request = iRequest;
        }

        public override bool isDone
        {
            get { return m_Request.isDone; }
        }
    }

    public class DownloadHandler
    {
        public byte[] data = new byte[0];

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }
    }
}
