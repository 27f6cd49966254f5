// Stand-in for UnityEngine's WWW (only the URL escaping the game uses).
using System.Web;

namespace UnityEngine
{
    public class WWW
    {
        /// <summary>URL-encodes UTF-8 text; a space becomes '+'.</summary>
        public static string EscapeURL(string _s)
        {
            return HttpUtility.UrlEncode(_s);
        }
    }
}
