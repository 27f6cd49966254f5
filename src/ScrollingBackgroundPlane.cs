/*
 * Keeps four planes moving as a conveyor along z. The front plane moves back at SpeedFactor times
 * the base speed, and the others follow at DistZ spacing. Once the front plane passes MinZ it
 * moves behind the last one. SetMaterials restores the starting order and positions and alternates
 * two materials.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
	public class ScrollingBackgroundPlane : MonoBehaviour
	{
		public MeshRenderer Plane1;
		public MeshRenderer Plane2;
		public MeshRenderer Plane3;
		public MeshRenderer Plane4;

		public float StartZ;
		public float MinZ;
		public float DistZ;

		/// <summary>
		/// Zero until SetBaseSpeed is called, so nothing moves before then.
		/// </summary>
		private float speed;
		public float SpeedFactor;

		private readonly List<MeshRenderer> planes = new List<MeshRenderer>();

		private void reset()
		{
			planes.Clear();
			planes.Add(Plane1);
			planes.Add(Plane2);
			planes.Add(Plane3);
			planes.Add(Plane4);
			float z = StartZ;
			for (int i = 0; i < planes.Count; ++i) {
				Vector3 p = planes[i].transform.position;
				planes[i].transform.position = new Vector3(p.x, p.y, z);
				z += DistZ;
			}
		}

		private void Awake()
		{
			reset();
		}

		public void SetBaseSpeed(float _val)
		{
			speed = _val;
		}

		public void SetMaterials(Material _material1, Material _material2)
		{
			reset();
			for (int i = 0; i < planes.Count; ++i) {
				Material mat = _material1;
				if (i % 2 == 1) {
					mat = _material2;
				}
				planes[i].material = mat;
			}
		}

		private void Update()
		{
			Vector3 diff = Vector3.back * TimeManager.DeltaTime * SpeedFactor *  speed;
			planes[0].transform.position += diff;
			// Example: StartZ 0, DistZ 10, MinZ -10 places the planes at 0, 10, 20 and 30. When
			// the front plane reaches -10.1, the others sit at -0.1, 9.9 and 19.9, and the front
			// plane moves to 29.9.
			Vector3 p = planes[0].transform.position + new Vector3(0, 0, DistZ);
			for (int i = 1; i < planes.Count; ++i) {
				planes[i].transform.position = p;
				p += new Vector3(0, 0, DistZ);
			}

			if (planes[0].transform.position.z < MinZ) {
				var old = planes[0];
				planes.RemoveAt(0);
				old.transform.position = planes[planes.Count - 1].transform.position + new Vector3(0, 0, DistZ);
				planes.Add(old);
			}
		}
	}
}
