/*
 * A pooled projectile that flies in a straight line and is moved by ProjectileManager instead of
 * its own Update. Reset registers it, clears the disarmed flag and spawns a trail. Update_internal
 * moves it forward and drags the trail along until it leaves the screen. A trigger hit releases it
 * and, unless it is disarmed, deals damage and spawns an explosion. onObjectReleased unregisters
 * it and stops the trail from spawning particles, and DoSanityCheck reports setup errors in the
 * collider, layer and rigidbody.
 */
using aldetor.debug;
using aldetor.util;
using UnityEngine;

namespace aldetor 
{
    [RequireComponent (typeof(Prefetchable)), 
    RequireComponent (typeof(Rigidbody)),
    DisallowMultipleComponent]
    public class SimpleProjectile : MonoBehaviour, ISanityCheck, 
        IPoolingAware, IPrefetchRequired, IProjectile
    {
        public Prefetchable MissileTrail;
        public Prefetchable OnHitExplosion;

        public SoundList SoundList = new SoundList();

        CachedCamera cachedCamera = new CachedCamera();
        Transform myTransform;
        GameObject trail;
        double damage;
        /// <summary>
        /// World units per second in Update_internal. It is 80 until SetSpeed changes it.
        /// </summary>
        float speed = 80.0f;
        /// <summary>
        /// Set by Disarm. Later hits still release the projectile but deal no damage and spawn no
        /// explosion.
        /// </summary>
        bool disarmed = false;

        AudioSource audioSource;


        public double Damage
        {
            get { return damage; }
        }
        public GameObject GetGameObject()
        {
            return gameObject;
        }

        void Awake() 
        {
            myTransform = transform;
            audioSource = GetComponent<AudioSource>();
        }	

        public void SetSpeed(float _speed)
        {
            speed = _speed;
        }

        public void SetDamage(double _damage)
        {
            damage = _damage;
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            ProjectileManager.Instance.Unregister(this);
            if (trail != null)
            {
                Trail trailComponent = trail.GetComponent<Trail>();
                if (trailComponent != null)
                {
                    trailComponent.StopSpawningParticles();
                }
            }
            // Only the trail's particle spawning stops; the trail object is not released here,
            // only the reference is dropped.
            trail = null;
        }

        public void Disarm()
        {
            disarmed = true;
        }

        void OnEnable()
        {
            SoundList.PlayRandomSound(audioSource);
        }

        public void Reset()
        {
            disarmed = false;
            ProjectileManager.Instance.Register(this);
            if (MissileTrail != null)
            {
                // The trail starts at the projectile's position and rotation.
                trail = PooledObjectManager.Instance.GetObject(MissileTrail, transform.position, transform.rotation);
            }
        }

        public void Update_internal(float _dt)
        {
            // Leaving the screen releases the projectile and skips the move for this step.
            if (GameUtil.IsOutOfScreenDestroyable(cachedCamera.Main, transform.position))
            {
                PooledObjectManager.Instance.ReleaseObject(gameObject);
                return;
            }
            // Moves along the local forward axis by speed times the step. At speed 80 and a step
            // of 0.02, it moves 1.6 units.
            myTransform.position += transform.rotation * Vector3.forward * speed * _dt;
            if (trail)
            {
                trail.transform.position = transform.position;
            }
        }
        
        void OnTriggerEnter(Collider collider)
        {
            
            // The projectile is released first on every trigger contact. Damage and the explosion
            // then use the values this component still holds.
            PooledObjectManager.Instance.ReleaseObject(gameObject);
            if(disarmed){
                return;
            }
            IDamageable damageable = collider.GetComponentInParent<IDamageable>();
            if(damageable != null){
                damageable.AddDamage(damage, WeaponType.Projectile, true, false);
            }
            if (OnHitExplosion != null)
            {
                PooledObjectManager.Instance.GetObject(OnHitExplosion, transform.position, transform.rotation);
            }
        }

        /// <summary>
        /// Returns false for a missing or non-trigger collider, or for a missing, non-kinematic or
        /// gravity-using rigidbody. A wrong layer is only logged and does not change the result.
        /// </summary>
        public bool DoSanityCheck()
        {
            bool result = true;

            Collider col = GetComponent<Collider>();
            if (!col)
            {
                Debug.LogWarning("Projectile has no collider attached!", gameObject);
                result = false;
            }
            else if (!col.isTrigger)
            {
                Debug.LogWarning("Projectile Collider has to be a Trigger!", gameObject);
                result = false;
            }

            if (gameObject.layer != LayerMask.NameToLayer("Projectile") && gameObject.layer != LayerMask.NameToLayer("EnemyProjectile"))
            {
                Debug.LogWarning("Projectile has to be in Layer Projectile or in Layer EnemyProjectile!", gameObject);
            }

            Rigidbody body = GetComponent<Rigidbody>();
            if (!body)
            {
                Debug.LogWarning("Projectile has no Rigid Body attached!", gameObject);
                result = false;
            }
            else
            {
                if (!body.isKinematic)
                {
                    Debug.LogWarning("Projectiole Rigidbody has to be kinematic!", gameObject);
                    result = false;
                }
                if (body.useGravity)
                {
                    Debug.LogWarning("Projectile Rigidbody should not use Gravity!", gameObject);
                    result = false;
                }
            }

            return result;
        }
        /// <summary>
        /// Requests one trail and one explosion. A new array is built on each read.
        /// </summary>
        public PrefetchInfo[] RequiredPrefetchables { 
            get {
                return new PrefetchInfo[]{
                    new PrefetchInfo { Prefab=MissileTrail, Count = 1 },
                    new PrefetchInfo { Prefab=OnHitExplosion, Count = 1 }
                };
            } 
        }
    }
}
