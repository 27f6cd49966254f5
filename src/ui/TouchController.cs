/*
 * Turns the first touch of each frame into a gameplay tap. A touch that begins outside any UI
 * element, while touches are not ignored, is passed to InstantBoostManager. It is then projected
 * onto the ground plane through the main camera and used to fire the player's missiles at the
 * enemy nearest that point. Only one instance is kept, and later copies destroy themselves.
 */
using aldetor.util;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace aldetor.ui
{
    public class TouchController : MonoBehaviour
    {
        public static TouchController Instance { get { return instance; } }

        static TouchController instance;

        /// <summary>
        /// Set by IgnoreTouches and cleared by EnableTouches; while true, Update still reads the
        /// touch and runs the UI check but starts no tap.
        /// </summary>
        bool ignoreTouches;
        Plane levelPlane;
        CachedCamera cam = new CachedCamera();
        int currentFinger = -1;

        void Awake()
        {
            if (instance != null && instance.GetInstanceID() != GetInstanceID())
            {
                Destroy(gameObject);
                return;
            }
            instance = this;

            // x-z is where the ship wants to fly
            levelPlane = new Plane(Vector3.up, Vector3.zero);
        }

        public void IgnoreTouches()
        {
            ignoreTouches = true;
        }

        public void EnableTouches()
        {
            ignoreTouches = false;
        }

        void Update()
        {
            TouchState touchState = TouchState.None;
            Vector2 touchPosition = Vector2.zero;

            {
                // Only touch index 0 is read, so extra fingers are ignored. Only the Down state,
                // from TouchPhase.Began, leads to an action below; holding or lifting a finger
                // does nothing.
                if (Input.touchCount > 0)
                {
                    Touch touch = Input.touches[0];
                    if (touch.phase == TouchPhase.Began)
                    {
                        touchState = TouchState.Down;
                    }
                    else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                    {
                        touchState = TouchState.Pressed;
                    }
                    else if (touch.phase == TouchPhase.Canceled || touch.phase == TouchPhase.Ended)
                    {
                        touchState = TouchState.Up;
                    }

                    if (touchState != TouchState.None)
                    {
                        touchPosition = touch.position;
                    }
                }
            }

            // find out if the touch was in the GUI
            bool touchInGUI = false;
            // Any raycast hit counts as a UI hit, whatever object it lands on; with no EventSystem
            // present, every touch counts as outside the UI.
            if (touchState != TouchState.None && EventSystem.current != null)
            {
                PointerEventData eventData = new PointerEventData(EventSystem.current);
                eventData.position = touchPosition;
                List<RaycastResult> raycastResults = new List<RaycastResult>();
                EventSystem.current.RaycastAll(eventData, raycastResults);

                if (raycastResults.Count > 0)
                {
                    touchInGUI = true;
                }
            }

            if (!ignoreTouches)
            {
                if (!touchInGUI && touchState == TouchState.Down)
                {
                    InstantBoostManager.Instance.CheckTap(touchPosition);

                    // get a ray from the touch position
                    Ray ray = cam.Main.ScreenPointToRay(touchPosition);
                    float d = 0;
                    // d is the distance along the ray to the y = 0 plane, so GetPoint(d) gives the
                    // world point under the finger.
                    levelPlane.Raycast(ray, out d);
                    // get a point from the ray
                    Vector3 tapPosition = ray.GetPoint(d);

                    Enemy nearestEnemy = EnemyManager.Instance.GetNearestEnemy(tapPosition);

                    // With no player ship or no launcher the tap ends here, after the boost check,
                    // and no click is counted.
                    PlayerShip playerShip = ShipManager.Instance.PlayerShip;
                    if (playerShip)
                    {
                        MissileLauncher launcher = playerShip.missileLauncher;
                        if (launcher != null)
                        {
                            // One click is counted per tap that reaches a launcher, however many
                            // missiles it fires.
                            statistics.SectorStatistics.Instance.CountClick();

                            GameObject nearestEnemyObject = null;
                            if (nearestEnemy != null)
                            {
                                nearestEnemyObject = nearestEnemy.gameObject;
                            }

                            // The boosted count is a double compared against an int, so a
                            // fractional value rounds up: 2.5 fires three missiles (i = 0, 1, 2
                            // are all below 2.5), and zero or less fires none.
                            double count = BoostHelper.CalculateBoostedValue(1.0, BoostQueryType.MissileMultiplicator);

                            for (int i = 0; i < count; i++)
                            {
                                // nearestEnemyObject is null when no enemy was found, and it is
                                // still passed to Shoot.
                                launcher.Shoot(nearestEnemyObject);
                            }
                        }
                    }
                }
            }
        }
    }
}
