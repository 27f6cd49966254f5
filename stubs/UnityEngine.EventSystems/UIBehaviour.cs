// Stand-in for UnityEngine.EventSystems' UIBehaviour, the base of the UI components (headless engine stand-in).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
