using UnityEngine;

namespace aldetor
{
	/// <summary>
	/// Sits in the empty clearScene, which Lifecycle loads on a long resume; switches to the state
	/// that Lifecycle left in InterSceneContext.
	/// </summary>
	public class ClearSceneContext : MonoBehaviour
	{
		void Start()
		{
			var nextState = InterSceneContext.Instance.Get<Lifecycle.LifecycleState>("CLEAR_SCENE_NEXT_STATE", Lifecycle.LifecycleState.IdleReward);
			Lifecycle.Instance.switchState(nextState);
		}
	}
}
