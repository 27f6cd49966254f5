/*
 * Pooled day cell for the daily raffle grid. Its setters fill in the day number and the formatted
 * amount and toggle the taken and next-day marker objects. DailyRaffleScreen sets all four on
 * every use, so the empty pooling hooks have nothing to clear.
 */
using UnityEngine;
using UnityEngine.UI;
using aldetor.config;
using aldetor.util;

namespace aldetor.ui
{
	public class DailyRaffleEntryUI : MonoBehaviour, IPoolingAware
	{
		public Text DayNumber;
		public Text Amount;
		public GameObject TakenGroup;
		public GameObject NextGroup;

		public void SetDay(int _day)
		{
			DayNumber.text = _day.ToString();
		}

		public void SetAmount(double _val)
		{
			Amount.text = GameUtil.DoubleToFormatedString(_val);
		}

		public void SetTaken(bool _taken)
		{
			TakenGroup.SetActive(_taken);
		}

		public void SetNextHighlight(bool _val)
		{
			NextGroup.SetActive(_val);
		}

		#region IPoolingAware implementation

		public void onObjectReleased(GameObject _releasedObject)
		{

		}

		public void Reset()
		{

		}
		#endregion
	}
}
