/*
 * Eases the object's z position from FromZ to ToZ over Duration seconds with the chosen curve,
 * starting in Start and leaving x and y unchanged. The easing is dropped once it ends, so z then
 * stays where it finished.
 */
using UnityEngine;
using aldetor;
using aldetor.util;

public class CameraFadeIn : MonoBehaviour
{
	public float FromZ;
	public float ToZ;
	public SplineEasing Easing;
	public float Duration;

	private ValueEasing easing;


	// Use this for initialization
	void Start()
	{
		Vector3 p = transform.position;
		transform.position = new Vector3(p.x, p.y, FromZ);
		easing = new ValueEasing(FromZ, ToZ, Duration, Easing);
	}
	
	// Update is called once per frame
	void Update()
	{
		if (easing != null) {
			easing.Increase(TimeManager.DeltaTime);
			Vector3 p = transform.position;
			transform.position = new Vector3(p.x, p.y, easing.Current);
			if (easing.EndReached) {
				easing = null;
			}
		}
	}
}
