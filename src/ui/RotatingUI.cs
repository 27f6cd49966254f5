/*
 * Spins the object each frame by Rotation degrees per second around its local axes. It uses
 * TimeManager.DeltaTime instead of Unity's frame time when UseTimeManager is set.
 */
using UnityEngine;

namespace aldetor.ui
{
    public class RotatingUI : MonoBehaviour
    {
        public Vector3 Rotation;
        public bool UseTimeManager;

        void Update()
        {
            float dt = Time.deltaTime;
            if(UseTimeManager)
            {
                dt = TimeManager.DeltaTime;
            }
            transform.rotation *= Quaternion.Euler(Rotation * dt);
        }
    }
}
