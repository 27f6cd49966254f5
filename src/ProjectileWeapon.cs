/*
 * Fires pooled MissileProjectile objects from a command script run by a MiniStateMachine.
 * ActivateWeapon clones Commands into a new state machine. Update steps that machine with
 * TimeManager.DeltaTime until it reports completion, which clears it and raises
 * StateMachineCompleted. Shoot spawns one missile with the current damage, a crit roll, a speed, a
 * two-point start path and a target. SetDPS turns a damage-per-second figure into per-shot damage
 * based on the wait and launch commands in the script.
 */
using System;
using System.Collections.Generic;
using aldetor.statemachine;
using aldetor.util;
using UnityEngine;

namespace aldetor
{
    public class ProjectileWeapon : Weapon, IPoolingAware
    {
        public WeaponType DefaultWeaponType = WeaponType.Projectile;
        public Prefetchable Projectile;
        public float Speed;
        public double BaseCritChance;
        public double BaseCritFactor;
        /// <summary>
        /// Distance along the muzzle's forward axis to the second path point. Awake raises any
        /// value below 1 to 1.
        /// </summary>
        public float ControllPointDistance = 1.0f;

        public event Action StateMachineCompleted;
        public ProjectileWeaponStateCmdList Commands = new ProjectileWeaponStateCmdList();


        MiniStateMachine stateMachine;
        /// <summary>
        /// True when this weapon is on the Enemy layer. Such weapons aim at the player, and
        /// CommandGroupManager checks and records their damage.
        /// </summary>
        bool targetsPlayer = false;

        /// <summary>
        /// A negative value means no override, so getCritFactor uses the Base values.
        /// onObjectReleased restores -1.
        /// </summary>
        double overridenCritChance = -1;
        double overridenCritFactor = -1;
        double damage = 0.0f;
        /// <summary>
        /// Multiplies Speed for each missile. Reset sets it to 1, and SetSpeedFactor replaces it.
        /// </summary>
        float speedFactor = 0.0f;
        Destructible nextTarget = null;
        WeaponType weaponType;
        public WeaponType WeaponType{
            get { return weaponType; }
        }

        void Awake()
        {
            targetsPlayer = gameObject.layer == LayerMask.NameToLayer("Enemy");
            weaponType = DefaultWeaponType;
            if (ControllPointDistance < 1.0f)
            {
                ControllPointDistance = 1.0f;
            }
        }

        public void Shoot(Transform _transform)
        {
            // An enemy shot is dropped entirely when CommandGroupManager does not allow this
            // damage. Otherwise the damage is committed before the missile spawns.
            if (targetsPlayer && !CommandGroupManager.Instance.IsDamageAllowedForGroup(damage))
            {
                return;
            }

            if (targetsPlayer)
            {
                CommandGroupManager.Instance.CommitDamage(damage);
            }

            Prefetchable proj = Projectile;
            GameObject obj = PooledObjectManager.Instance.GetObject(proj, _transform.position, _transform.rotation);
            MissileProjectile missile = obj.GetComponent<MissileProjectile>();
            // One crit roll per shot. A factor above 1 marks the missile's damage as critical.
            double critFactor = getCritFactor();
            missile.SetDamage(damage * critFactor, critFactor > 1.0f);
            missile.SetSpeed(Speed * speedFactor);

            List<Vector3> points = new List<Vector3>();
            points.Add(_transform.position);
            // The control point lies ControllPointDistance ahead of the muzzle along its forward
            // axis. With distance 2, a muzzle at the origin facing +z gives the points (0,0,0) and
            // (0,0,2).
            Vector3 controlPoint = _transform.position + _transform.rotation * Vector3.forward * ControllPointDistance;
            points.Add(controlPoint);
            missile.SetStartPath(points);

            if (targetsPlayer && ShipManager.Instance.PlayerShip != null)
            {
                missile.SetTarget(ShipManager.Instance.PlayerShip.Destructible, false);
            }
            else
            {
                // Enemy weapons also reach this branch when there is no player ship. A target set
                // through SetTarget is kept while it stays targetable and is dropped for good once
                // it is not; otherwise the enemy nearest this weapon is used.
                Destructible nextEnemy = null;
                if (nextTarget != null)
                {
                    if (nextTarget.IsTargetable)
                    {
                        nextEnemy = nextTarget;
                    }
                    else
                    {
                        nextTarget = null;
                    }
                }
                if (nextEnemy == null)
                {
                    Enemy nextTarget = EnemyManager.Instance.GetNearestEnemy(transform.position);
                    if (nextTarget)
                    {
                        nextEnemy = nextTarget.GetComponent<Destructible>();
                    }
                }

                if (nextEnemy != null)
                {
                    // Records the missile's damage as future damage on the target before the
                    // missile lands.
                    nextEnemy.AddFutureDamage(missile.Damage, this.WeaponType);
                    missile.SetTarget(nextEnemy, true);
                }
                // Every missile fired in this branch may search for a new target, whether or not a
                // target was found here.
                missile.SetSearchNewTarget(true);
            }
        }

        void Update()
        {
            if (stateMachine != null)
            {
                stateMachine.Update(TimeManager.DeltaTime);
            }
        }

        public void onObjectReleased(GameObject _releasedObject)
        {
            // Pooled weapons come back with base crit stats and no running script.
            overridenCritChance = -1;
            overridenCritFactor = -1;
            stateMachine = null;
        }

        public void Reset()
        {
            speedFactor = 1.0f;
        }

        void onStateMachineCompleted(MiniStateMachine _miniStateMachine)
        {
            if (stateMachine != null)
            {
                stateMachine.CommandCompleted -= onStateMachineCompleted;
                stateMachine = null;
            }
            if (StateMachineCompleted != null)
            {
                StateMachineCompleted();
            }
        }
        public override void SetSpeedFactor (double _speedFactor){
            speedFactor = (float)_speedFactor;
        }
        public override void SetDamage (double _damage){
            damage = _damage;
        }

        public override void SetDPS(double _dps)
        {
            // Per-shot damage is the script's total wait time times the DPS, divided over its
            // launch commands. Waits of 0.5 and 1.5 with 4 launches at 10 DPS give 2 × 10 / 4 = 5
            // damage per shot.
            List<WaitCmd> waits = Commands.GetCommands<WaitCmd>();
            float duration = 0;
            for (int k=0; k<waits.Count; ++k)
            {
                duration += waits[k].Duration;
            }
            List<LaunchProjectileCmd> projectiles = Commands.GetCommands<LaunchProjectileCmd>();
            damage = duration * _dps / projectiles.Count;
        }
        public override void SetTarget(Destructible _target)
        {
            nextTarget = _target;
        }
        public override double GetDefaultCritChance()
        {
            return BaseCritChance;
        }
        public override double GetDefaultCritFactor()
        {
            return BaseCritFactor;
        }
        public override void SetCritStats(double _chance, double _factor){
            overridenCritChance = _chance;
            overridenCritFactor = _factor;
        }
        /// <summary>
        /// Rolls Random.value against the crit chance and, on a hit, returns 1 plus the crit
        /// factor. With chance 0.2 and factor 0.5, it returns 1.5 on about one roll in five and 1.0
        /// otherwise.
        /// </summary>
        double getCritFactor()
        {
            double critChance = BaseCritChance;
            if (overridenCritChance >= 0.0)
            {
                critChance = overridenCritChance;
            }
            if (UnityEngine.Random.value <= critChance)
            {
                double critFac = BaseCritFactor;
                if (overridenCritFactor >= 0.0)
                {
                    critFac = overridenCritFactor;
                }
                return 1.0 + critFac;
            }
            return 1.0;
        }

        public override void SetBoost(bool _val)
        {
        }
        public override void ActivateWeapon()
        {
            if (stateMachine == null)
            {
                // Each activation runs its own copy of the script. Because a new machine is
                // created only when none exists, calling ActivateWeapon during a run does nothing.
                stateMachine = new MiniStateMachine(Commands.Clone());
                stateMachine.Context.SetGameObject(gameObject, false, true);
                stateMachine.CommandCompleted += onStateMachineCompleted;
                stateMachine.Activate(null);
            }
        }
        public override void DeactivateWeapon()
        {
            // Unsubscribing before dropping the machine means a stopped script never raises
            // StateMachineCompleted.
            if (stateMachine != null)
            {
                stateMachine.CommandCompleted -= onStateMachineCompleted;
                stateMachine = null;
            }
        }
    }
}
