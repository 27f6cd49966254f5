// Stand-in engine entry point, UI part: a player's click on a Button (headless engine stand-in).
namespace StandIn
{
    public static partial class Engine
    {
        /// <summary>
        /// Clicks the button as a player would: only a live button whose object is active in the hierarchy and which
        /// is enabled and interactable invokes onClick and returns true; otherwise nothing happens and false returns.
        /// </summary>
        public static bool Click(UnityEngine.UI.Button _button)
        {
            if (_button == null || !_button.gameObject.activeInHierarchy || !_button.enabled || !_button.interactable)
            {
                return false;
            }
            _button.onClick.Invoke();
            return true;
        }
    }
}
