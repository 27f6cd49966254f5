/*
 * Turns a one-finger drag that starts inside this UI element into an orbit of the hangar camera
 * rig around the ship. Awake caches the RectTransform and Start seeds the pitch and yaw angles.
 * Update then reads the first touch each frame, updates the angles while a drag is tracked,
 * rotates the rig and aims the 3D camera at the ship.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using aldetor.ui;

namespace aldetor
{
	public class HangarTouch : MonoBehaviour
	{
        public GameObject Camera3DTransform;
        public HangarShip Ship;

		public Camera Camera3D;
		public Camera Camera2D;
		public float MinRot;
		public float MaxRot;

        public Vector2 StartRot;
        float x, y;

        private RectTransform rectTransform;

		protected void Awake()
		{
			rectTransform = GetComponent<RectTransform>();
		}

        protected void Start()
        {
            // StartRot.x seeds pitch and StartRot.y seeds yaw, because y feeds the Euler x axis
            // below.
            y = StartRot.x;
            x = StartRot.y;
        }

		private bool isTrackingTouch = false;
		private Vector2 lastTouchPosition = Vector2.zero;
		private bool lastTouchPositionSet = false;

		protected void Update()
		{
			var state = TouchState.None;
			var position = Vector2.zero;

			if (Input.touchCount > 0)
			{
				var touch = Input.touches[0];
				if (touch.phase == TouchPhase.Began)
				{
					state = TouchState.Down;
				}
				else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
				{
					state = TouchState.Pressed;
				}
				else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					state = TouchState.Up;
				}

				if (state != TouchState.None)
				{
					position = touch.position;
				}
			}

            if (state == TouchState.Down)
            {
                // A drag is tracked only if it begins inside this rectangle as seen through
                // Camera2D, but the start position is recorded either way.
                isTrackingTouch = RectTransformUtility.RectangleContainsScreenPoint(rectTransform, position, Camera2D);
                lastTouchPositionSet = true;
                lastTouchPosition = position;
            }
            else if (state == TouchState.Up)
            {
                isTrackingTouch = false;
                lastTouchPositionSet = false;
            }
            else if (state == TouchState.Pressed && isTrackingTouch)
            {
                Vector2 deltaPosition = (position - lastTouchPosition);

                // Dragging 100 pixels right adds 30 degrees of yaw, which is never clamped;
                // dragging up lowers the pitch, which stays within MinRot..MaxRot.
                x += deltaPosition.x * 0.3f;
                y -= deltaPosition.y * 0.3f;
                y = Mathf.Clamp(y, MinRot, MaxRot);
                
                lastTouchPosition = position;
            }

            // Runs every frame, even with no touch, so the camera keeps facing the ship.
            Camera3DTransform.transform.rotation = Quaternion.Euler(y, x, 0f);
            Camera3D.transform.rotation = Quaternion.LookRotation((Ship.transform.position - Camera3D.transform.position).normalized, Vector3.up);
        }
    }
}
