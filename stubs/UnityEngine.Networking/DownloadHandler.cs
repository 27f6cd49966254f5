// Stand-in for UnityEngine.Networking's DownloadHandler and DownloadHandlerBuffer (keeps the answer's body).
using System.Text;

namespace UnityEngine.Networking
{
    /// <summary>Receives the body of a request's answer.</summary>
    public abstract class DownloadHandler
    {
        internal byte[] data { get; private set; } = new byte[0];

        public string text { get { return Encoding.UTF8.GetString(data); } }

        internal virtual void Receive(byte[] _body, long _responseCode)
        {
            data = _body;
        }
    }

    /// <summary>Keeps the body in memory.</summary>
    public class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
