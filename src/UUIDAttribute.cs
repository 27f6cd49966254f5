/*
 * Marker attribute that derives from Unity's PropertyAttribute and adds no members of its own.
 */
namespace aldetor
{
    public class UUIDAttribute : UnityEngine.PropertyAttribute
    {
    }
}
