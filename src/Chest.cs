/*
 * Chest registers itself with the instant-boost manager on Reset, and on pool release unregisters
 * itself and raises ChestClicked with itself.
 */
using UnityEngine;
using System;

namespace aldetor {
	public class Chest: MonoBehaviour, IPoolingAware {

		public event Action<Chest> ChestClicked;

		public void onObjectReleased( GameObject _releasedObject ) {

			InstantBoostManager.Instance.UnregisterChest( this );

			if (ChestClicked != null) {
				ChestClicked.Invoke( this );
			}
		}

		public void Reset() {

			InstantBoostManager.Instance.RegisterChest( this );
		}
	}
}
