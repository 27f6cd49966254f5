/*
 * Pooled floating damage number that returns itself to the pool as soon as its animation stops
 * playing.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.util;
namespace aldetor.ui
{
	[RequireComponent(typeof(Prefetchable))]
	[DisallowMultipleComponent]
	public class DamageText : MonoBehaviour
	{
		public Text Label;
		public Animation AnimationComp;

		private void Update()
		{
			if( !AnimationComp.isPlaying )
			{
				PooledObjectManager.Instance.ReleaseObject(gameObject);
			}
		}

		public void SetDamage(double _val)
		{
			Label.text = GameUtil.DoubleToFormatedString(_val, false);
		}
	}
}
