using UnityEngine;
using UnityEngine.UI;
using aldetor.util;

namespace aldetor
{
	/// <summary>
	/// Loading screen bar: shows a status text and moves the fill to the reported progress over
	/// the given time, from wherever it is now.
	/// </summary>
	public class LoadingBar : MonoBehaviour
	{
		public Text Label;
		public Image Fill;

		private ValueEasing progressEasing;

		public void SimProgress(string _text, float _progress, float _duration)
		{
			Label.text = _text;
			progressEasing = new ValueEasing(Fill.fillAmount, _progress, _duration, SplineEasing.Linear);
		}

		private void Update()
		{
			if (progressEasing != null)
			{
				progressEasing.Increase(Time.deltaTime);
				Fill.fillAmount = progressEasing.Current;
				if (progressEasing.EndReached)
				{
					progressEasing = null;
				}
			}
		}
	}
}
