// Stand-in for UnityEngine.EventSystems' EventSystem, PointerEventData and RaycastResult (headless: nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>The scene's UI event hub; current is the one enabled last, null when none is enabled.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }

        private void OnEnable()
        {
            current = this;
        }

        private void OnDisable()
        {
            if (ReferenceEquals(current, this))
            {
                current = null;
            }
        }

        /// <summary>Headless: no UI is drawn, so no UI lies under any point and the results stay empty.</summary>
        public void RaycastAll(PointerEventData _eventData, List<RaycastResult> _raycastResults)
        {
            _raycastResults.Clear();
        }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem _eventSystem)
        {
        }

        public Vector2 position { get; set; }
    }

    public struct RaycastResult
    {
    }
}
