// Stand-in for UnityEngine's ScriptableObject, the base of data assets loaded through Resources (headless engine stand-in).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
