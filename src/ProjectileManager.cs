/*
 * A singleton that keeps a list of projectiles and drives them from its own Update. Projectiles
 * add and remove themselves from the list. Each frame, CallUpdate passes TimeManager.DeltaTime to
 * every registered projectile, and DisarmAll and KillAll act on the whole list at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace aldetor
{
    public class ProjectileManager : MonoBehaviour
    {
        static ProjectileManager instance = null;
        // Create Singleton instance on demand
        public static ProjectileManager Instance
        {
            get
            {
                // If Instance is read while no manager exists, a new GameObject is created.
                // AddComponent runs Awake immediately, which sets instance before the return.
                if (instance == null)
                {
                    GameObject go = new GameObject("ProjectileManager");
                    go.AddComponent<ProjectileManager>();
                }
                return instance;
            }
        }
        void Awake()
        {
            // A second manager destroys itself, so only the first one keeps the static reference.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }
        void OnDestroy()
        {
            // Cleared only when this object is the registered instance, so destroying a duplicate
            // leaves the live manager in place.
            if (instance != null && instance.GetInstanceID() == GetInstanceID())
            {
                instance = null;
            }
        }

        readonly List<IProjectile> knownObjects = new List<IProjectile>();
        public void Register(IProjectile _proj)
        {
            knownObjects.Add(_proj);
        }
        public void Unregister(IProjectile _proj)
        {
            knownObjects.Remove(_proj);
        }
        public void DisarmAll()
        {
            for (int k=0; k<knownObjects.Count; ++k)
            {
                knownObjects[k].Disarm();
            }
        }
        public void KillAll()
        {
            // The game objects are copied out first because releasing a projectile can remove it
            // from knownObjects (SimpleProjectile unregisters itself on release), which would
            // shift indices in a direct loop.
            List<GameObject> toKill = new List<GameObject>();
            for (int k = 0; k < knownObjects.Count; ++k)
            {
                toKill.Add(knownObjects[k].GetGameObject());
            }
            for (int k = 0; k < toKill.Count; ++k)
            {
                PooledObjectManager.Instance.ReleaseObject(toKill[k]);
            }
        }
        void Update()
        {
            CallUpdate(TimeManager.DeltaTime);
        }

        public void CallUpdate(float _dt)
        {
            // A zero or negative step skips every update, so projectiles hold still.
            if (_dt > 0.0f)
            {
                for (int s=0; s<knownObjects.Count; ++s)
                {
                    knownObjects[s].Update_internal(_dt);
                }
            }
        }
    }
}
