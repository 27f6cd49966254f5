/*
 * Returns its object to the pool once its Animation stops, checked every frame. An animation that
 * isn't playing at its first Update is released at once.
 */
using UnityEngine;

namespace aldetor.ui
{
    [RequireComponent(typeof(Animation))]
    public class SelfReleasingAnimation : MonoBehaviour
    {
        private Animation animationComp;

        void Awake()
        {
            animationComp = GetComponent<Animation>();
        }

        void Update()
        {
            if(!animationComp.isPlaying)
            {
                PooledObjectManager.Instance.ReleaseObject(gameObject);
            }
        }
    }
}
