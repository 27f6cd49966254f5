using System;
using System.Collections.Generic;
using System.Globalization;
using aldetor.balancing;
using UnityEngine;

namespace aldetor.util
{
	/// <summary>
	/// Number and time texts for the UI, idle credits, screen tests and small conversions.
	/// </summary>
	public static class GameUtil
	{
		/// <summary>
		/// While the game is not running, one enemy of the current sector counts as killed every
		/// this many seconds.
		/// </summary>
		private const double IDLE_SECONDS_PER_ENEMY = 10.0;

		private static readonly string[] suffixes = { "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc" };
		private static readonly long[] unitSeconds = { 86400, 3600, 60, 1 };
		private static readonly string[] unitNames = { "d", "h", "m", "s" };

		/// <summary>
		/// Below 1000 the plain number, with one decimal if _withDecimals (12.5) or rounded (13);
		/// above, up to two decimals and a suffix per thousand: 1.23K, 45.6M, 7B.
		/// </summary>
		public static string DoubleToFormatedString(double _value, bool _withDecimals = true)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			if (Math.Abs(_value) < 1000)
			{
				return _value.ToString(_withDecimals ? "0.#" : "0", inv);
			}
			int k = Math.Min((int)(Math.Log10(Math.Abs(_value)) / 3), suffixes.Length - 1);
			double mantissa = _value / Math.Pow(1000, k);
			if (Math.Abs(Math.Round(mantissa, 2)) >= 1000 && k < suffixes.Length - 1)
			{
				k++;
				mantissa /= 1000;
			}
			if (Math.Abs(mantissa) >= 1000)
			{
				return _value.ToString("0.##e0", inv);
			}
			return mantissa.ToString("0.##", inv) + suffixes[k];
		}

		/// <summary>
		/// hh:mm:ss, hours not wrapped at a day; negative times show 00:00:00.
		/// </summary>
		public static string DoubleToCountdownString(double _seconds)
		{
			long s = (long)Math.Max(0, Math.Floor(_seconds));
			return string.Format("{0:00}:{1:00}:{2:00}", s / 3600, s / 60 % 60, s % 60);
		}

		/// <summary>
		/// Every non-zero unit: "2h 5m 30s".
		/// </summary>
		public static string DoubleToFormatedTimeString(double _seconds)
		{
			return timeUnits(_seconds, 4);
		}

		/// <summary>
		/// The largest unit and the next one: "2h 5m", "4m 59s", "45s".
		/// </summary>
		public static string DoubleToFormatedShortTimeString(double _seconds)
		{
			return timeUnits(_seconds, 2);
		}

		private static string timeUnits(double _seconds, int _units)
		{
			long s = (long)Math.Max(0, Math.Floor(_seconds));
			var parts = new List<string>();
			int first = -1;
			for (int i = 0; i < unitSeconds.Length; i++)
			{
				long n = s / unitSeconds[i];
				s %= unitSeconds[i];
				if (n > 0 && first < 0)
				{
					first = i;
				}
				if (n > 0 && i - first < _units)
				{
					parts.Add(n + unitNames[i]);
				}
			}
			return parts.Count > 0 ? string.Join(" ", parts) : "0s";
		}

		/// <summary>
		/// A multiplier as "x1.5".
		/// </summary>
		public static string DoubleFactorToFormatedstring(double _factor)
		{
			return "x" + _factor.ToString("0.##", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Rounds up to a whole number, and from 100 on to two significant digits: 347 gives 350.
		/// </summary>
		public static double DoubleRoundToGoodNumber(double _value)
		{
			if (_value < 100)
			{
				return Math.Ceiling(_value);
			}
			double step = Math.Pow(10, Math.Floor(Math.Log10(_value)) - 1);
			return Math.Ceiling(_value / step) * step;
		}

		/// <summary>
		/// Credits that idle time earns in the current sector, before boosts.
		/// </summary>
		public static double CalculateIdleCredits(double _seconds)
		{
			double enemies = _seconds / IDLE_SECONDS_PER_ENEMY;
			return enemies * SectorBalancing.Instance.GetEnemyCredits(GameProgressManager.Instance.CurrentSector);
		}

		/// <summary>
		/// A random point of the ground plane (y = 0) that the camera shows.
		/// </summary>
		public static Vector3 GetRandomScreenPosition(Camera _camera)
		{
			Ray ray = _camera.ViewportPointToRay(new Vector3(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), 0f));
			float distance;
			new Plane(Vector3.up, Vector3.zero).Raycast(ray, out distance);
			return ray.GetPoint(distance);
		}

		public static bool IsVisible(Camera _camera, Vector3 _position)
		{
			return isOnScreen(_camera, _position, 0f);
		}

		/// <summary>
		/// True once the point is behind the camera or a quarter screen width beyond an edge.
		/// </summary>
		public static bool IsOutOfScreenDestroyable(Camera _camera, Vector3 _position)
		{
			return !isOnScreen(_camera, _position, 0.25f * Screen.width);
		}

		private static bool isOnScreen(Camera _camera, Vector3 _position, float _margin)
		{
			Vector3 p = _camera.WorldToScreenPoint(_position);
			return p.z > 0f && p.x >= -_margin && p.x <= Screen.width + _margin && p.y >= -_margin && p.y <= Screen.height + _margin;
		}

		/// <summary>
		/// Mixer decibels for a linear volume: 20 log10(v), silence at -80 dB.
		/// </summary>
		public static float LinearToDb(float _linear)
		{
			return _linear > 0f ? Math.Max(-80f, 20f * (float)Math.Log10(_linear)) : -80f;
		}

		/// <summary>
		/// Null when the text is not a version such as "1.2.3".
		/// </summary>
		public static Version ParseVersion(string _version)
		{
			Version version;
			return Version.TryParse(_version, out version) ? version : null;
		}
	}
}
