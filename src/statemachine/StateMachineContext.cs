/*
 * Binds a state machine to one scene object and carries the shared state its commands use.
 * SetGameObject prepares the object: an Enemy gets sector-based health and damage and a health
 * bar, death and chest-click hooks are attached, and weapons are switched on. Later, Died,
 * ChestClicked or KillGameObject report the object's loss through ObjectDestroyedExternally, and
 * CleanupObject removes the hooks and returns the object to the pool. Positions pass through an
 * optional reference transform set by SetTransform, so commands work in its local space. Two
 * dictionaries keep keyed Unity objects and plain variables, and Jump and SpawnSubCommandGroup
 * forward requests to any subscribers of JumpSignal and NewSubCommandGroup.
 */
using UnityEngine;
using System.Collections.Generic;
using aldetor.balancing;
using aldetor.ui;

namespace aldetor.statemachine
{
    public class StateMachineContext
    {

        public event System.Action<string> JumpSignal;
        public event System.Action<string, CommandGroup, bool> NewSubCommandGroup;
        public event System.Action ObjectDestroyedExternally;

        /// <summary>
        /// Values here are UnityEngine.Object references, because System is not imported and Object
        /// resolves to UnityEngine.Object. contextVariables holds any System.Object value instead.
        /// </summary>
        private Dictionary<string, Object> contextData = new Dictionary<string, Object>();
        private Dictionary<string, object> contextVariables = new Dictionary<string, object>();

        private GameObject gameObject;
        private Destructible destructibleComp;
        /// <summary>
        /// Optional reference frame for ApplyPosition, GetPosition and GetRotation; when it is
        /// null, world space is used.
        /// </summary>
        private Transform transform;

        private bool isBossGroup;
        private double bossDps;
        /// <summary>
        /// When true, CleanupObject keeps the object out of the pool and only drops the reference.
        /// </summary>
        private bool dontAutoCleanup;

        public delegate bool CheckSubGroupDelegate(string _id);
        private CheckSubGroupDelegate checkSubGroupDelegate;

        public GameObject ContextGameObject {
            get {
                return gameObject;
            }
        }

        /// <summary>
        /// Must be called before SetGameObject, which reads these values to choose boss health and
        /// to distribute bossDps instead of sector damage.
        /// </summary>
        public void SetBossGroup(bool _isBoss, double _bossDps) {
            isBossGroup = _isBoss;
            bossDps = _bossDps;
        }

        public void SetCheckSubGroupDelegate(CheckSubGroupDelegate _delegate) {
            checkSubGroupDelegate = _delegate;
        }

        /// <summary>
        /// Returns false when no delegate is set, so a WaitForSubCommandGroupCmd treats the group
        /// as already finished.
        /// </summary>
        public bool IsSubGroupActive(string _id) {
            if (checkSubGroupDelegate != null) {
                return checkSubGroupDelegate(_id);
            }
            return false;
        }

        /// <summary>
        /// _obj must not be null, because every component lookup below dereferences it.
        /// </summary>
        public void SetGameObject(GameObject _obj, bool _dontAutoCleanup=false, bool _enableWeapons = true) {
            dontAutoCleanup = _dontAutoCleanup;
            gameObject = _obj;
            Enemy enemy = gameObject.GetComponent<Enemy>();
            if (enemy) {
                // Health and damage scale with the current sector. A boss takes its health from
                // the boss table and its damage from the dps given to SetBossGroup.
                int currentSector = GameProgressManager.Instance.CurrentSector;
                if (isBossGroup) {
                    double health = SectorBalancing.Instance.GetBossHealth(currentSector);
                    enemy.SetBaseHealth(health);
                    enemy.DistributeDPS(bossDps);
                } else {
                    double health = SectorBalancing.Instance.GetEnemyHealth(currentSector);
                    enemy.SetBaseHealth(health);
                    double dmg = SectorBalancing.Instance.GetEnemyDamage(currentSector);
                    enemy.DistributeDamage(dmg);
                }

                // The health bar is added for bosses and normal enemies alike.
                InGameUIController.Instance.AddEnemyHealthBar(enemy);

            }

            Destructible damg = gameObject.GetComponent<Destructible>();
            if (damg) {
                // A death is reported once, because onObjectDied unsubscribes itself before
                // raising ObjectDestroyedExternally.
                damg.Died += onObjectDied;
            }

            Chest chest = gameObject.GetComponent<Chest>();
            if (chest != null) {
                chest.ChestClicked += onChestClicked;
            }

            if(_enableWeapons) {
                EnableWeapons();
            }
        }

        /// <summary>
        /// A clicked chest counts as the object going away, so the state machine learns of it
        /// through the same event as a death.
        /// </summary>
        private void onChestClicked(Chest _chest) {
            _chest.ChestClicked -= onChestClicked;
            if (ObjectDestroyedExternally != null) {
                ObjectDestroyedExternally();
            }
        }

        /// <summary>
        /// Deactivates every Weapon on the object and its active children, including those
        /// EnableWeapons skipped. Does nothing when no object is set.
        /// </summary>
        public void DisableWeapons() {
            if (gameObject != null) {
                Weapon[] weaps = gameObject.GetComponentsInChildren<Weapon>();
                foreach (Weapon w in weaps) {
                    w.DeactivateWeapon();
                }
            }
        }

        public void EnableWeapons() {
            if (gameObject != null) {
                Weapon[] weaps = gameObject.GetComponentsInChildren<Weapon>();
                foreach (Weapon w in weaps) {
                    // Weapons flagged IgnoreInitialActivate stay off here.
                    if (w.IgnoreInitialActivate == false)
                    {
                        w.ActivateWeapon();
                    }
                }
            }
        }

        public void MakeInvincible(bool _val)
        {
            if (gameObject != null)
            {
                Destructible dest = gameObject.GetComponent<Destructible>();
                if (dest)
                {
                    dest.SetInvincible(_val);
                }
            }
        }

        /// <summary>
        /// Returns true when removal has started. An Enemy fades out and reports later through
        /// onObjectFadedOut, while a Prefetchable object is released to the pool and reported at
        /// once. Returns false, raising nothing, for a null object or one with neither component.
        /// </summary>
        public bool KillGameObject() {
            if (gameObject != null) {
                Enemy enemy = gameObject.GetComponent<Enemy>();
                if (enemy) {
                    enemy.FadeOut(onObjectFadedOut);
                    return true;
                }else if(gameObject.GetComponent<Prefetchable>() != null) {
                    PooledObjectManager.Instance.ReleaseObject(gameObject);
                    if (ObjectDestroyedExternally != null)
                    {
                        ObjectDestroyedExternally();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unhooks Died first, so a death after the fade cannot raise ObjectDestroyedExternally a
        /// second time.
        /// </summary>
        private void onObjectFadedOut() {
            Destructible damg = gameObject.GetComponent<Destructible>();
            if (damg) {
                damg.Died -= onObjectDied;
            }
            if (ObjectDestroyedExternally != null) {
                ObjectDestroyedExternally();
            }
        }

        private void onObjectDied(Destructible _destructible) {
            _destructible.Died -= onObjectDied;
            if (ObjectDestroyedExternally != null) {
                ObjectDestroyedExternally();
            }
        }

        public void SetTransform(Transform _transform) {
            transform = _transform;
        }

        /// <summary>
        /// _position and _rotation are local to the reference transform. Example: with the
        /// reference at (10,0,0) and identity rotation, _position (1,2,0) places the object at
        /// (11,2,0).
        /// </summary>
        public void ApplyPosition(Vector3 _position, Quaternion _rotation) {
            if (gameObject != null) {
                Transform objectTransform = gameObject.transform;
                if (transform != null) {
                    objectTransform.rotation = transform.rotation * _rotation;
                    objectTransform.position = transform.rotation * _position + transform.position;
                } else {
                    objectTransform.rotation = _rotation;
                    objectTransform.position = _position;
                }
            }
        }

        public Vector3 GetPosition() {
            Vector3 pos = Vector3.zero;
            if (gameObject != null) {
                Transform objectTransform = gameObject.transform;
                if (transform != null) {
                    // Inverse of ApplyPosition. With the reference at (10,0,0) and identity
                    // rotation, an object at (11,2,0) reads back as (1,2,0). Returns Vector3.zero
                    // when no object is set.
                    pos = (Quaternion.Inverse(transform.rotation) * (objectTransform.position - transform.position));
                } else {
                    pos = objectTransform.position;
                }
            }
            return pos;
        }

        public Quaternion GetRotation() {
            Quaternion rot = Quaternion.identity;
            if (gameObject != null) {
                Transform objectTransform = gameObject.transform;
                if (transform != null) {
                    // Removes the reference rotation, so the result can be passed straight back
                    // into ApplyPosition.
                    rot = Quaternion.Inverse(transform.rotation) * (objectTransform.rotation);
                } else {
                    rot = objectTransform.rotation;
                }
            }
            return rot;
        }

        /// <summary>
        /// Unhooks both handlers before releasing the object, so a pooled object reused elsewhere
        /// does not call back into this context. A second call does nothing because gameObject is
        /// cleared.
        /// </summary>
        public void CleanupObject() {
            if (gameObject != null) {

                Destructible damg = gameObject.GetComponent<Destructible>();
                if (damg) {
                    damg.Died -= onObjectDied;
                }

                Chest chest = gameObject.GetComponent<Chest>();
                if (chest) {
                    chest.ChestClicked -= onChestClicked;
                }

                if (!dontAutoCleanup) {
                    PooledObjectManager.Instance.ReleaseObject(gameObject);
                }

                gameObject = null;
            }
        }

        public void StoreInContext(string _key, Object _obj) {
            // Dictionary.Add throws on a key that is already stored, so each key can be stored
            // only once per context.
            contextData.Add(_key, _obj);
        }

        /// <summary>
        /// Returns null for unknown keys instead of throwing.
        /// </summary>
        public Object GetFromContext(string _key) {
            if (contextData.ContainsKey(_key)) {
                return contextData[_key];
            }
            return null;
        }

        /// <summary>
        /// Unlike StoreInContext, an existing key is overwritten.
        /// </summary>
        public void StoreVariable(string _key, object _obj) {
            if (!contextVariables.ContainsKey(_key)) {
                contextVariables.Add(_key, _obj);
            }else {
                contextVariables[_key] = _obj;
            }
        }

        public object GetVariable(string _key) {
            if (contextVariables.ContainsKey(_key)) {
                return contextVariables[_key];
            }
            return null;
        }

        /// <summary>
        /// Without a JumpSignal subscriber the jump is dropped; SpawnSubCommandGroup behaves the
        /// same way with its own event.
        /// </summary>
        public void Jump(string _label) {
            if (JumpSignal != null) {
                JumpSignal(_label);
            }
        }

        public void SpawnSubCommandGroup(string _id, CommandGroup _grp, bool _destroyChilds) {
            if (NewSubCommandGroup != null) {
                NewSubCommandGroup(_id, _grp, _destroyChilds);
            }
        }
    }
}
