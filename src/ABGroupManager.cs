/*
 * Exposes one static method that supplies an A/B group string.
 */
using UnityEngine;
using aldetor;
using aldetor.tracking;

namespace aldetor
{
	public class ABGroupManager
	{
		public static string AssignABGroup()
		{
			float rValue = Random.value;
			string m_group = string.Empty;

			return m_group;
		}
	}
}
