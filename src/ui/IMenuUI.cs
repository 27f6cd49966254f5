using System;
using UnityEngine;

namespace aldetor.ui
{
	/// <summary>
	/// A component that supports showing/hiding by scripted and parameterized behaviour. May contain more than one
	/// visual components that require animations or transitions.
	/// </summary>
	public interface IMenuUI
	{
		event Action Close;
		
		void SetScreenController( ScreenController _screenController );
		
		/// <summary>
		/// The config is typed as object, so callers and implementations must agree on its real
		/// type.
		/// </summary>
		void Show( object _config );
		
		void Hide();
	}
}
