/*
 * Abstract base for components that switch a highlight on or off and report its current state.
 */
using UnityEngine;

namespace aldetor.ui
{
	public abstract class Highlight : MonoBehaviour
	{
		public abstract bool State
		{
			get;
		}
		
		public abstract void SetHighlight(bool _on);
	}
}
