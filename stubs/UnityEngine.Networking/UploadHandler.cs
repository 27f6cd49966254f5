// Stand-in for UnityEngine.Networking's UploadHandler and UploadHandlerRaw (a request body).
namespace UnityEngine.Networking
{
    /// <summary>The body a request sends.</summary>
    public abstract class UploadHandler
    {
        internal byte[] data { get; set; }
    }

    /// <summary>A body given as bytes.</summary>
    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] _data)
        {
            data = _data;
        }
    }
}
