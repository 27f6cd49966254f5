/*
 * Checks enemy lookup and the damage-per-second counter without booting the game. A registered
 * scene spawns three enemies in a row on the x axis, and the test gives each a different health,
 * so the nearest and the strongest can be told apart. The second test drives a DPSCounter by hand,
 * without the engine.
 */
using System.Collections.Generic;
using aldetor;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("GameState")]
    public class EnemyTests
    {
        /// <summary>
        /// The position is set while the object has no parent, so it is also the object's local
        /// position; the Enemy component is added afterwards.
        /// </summary>
        static Enemy spawn(string _name, Vector3 _position)
        {
            GameObject go = new GameObject(_name);
            go.transform.position = _position;
            return go.AddComponent<Enemy>();
        }

        [Fact]
        public void NearestAndStrongestEnemyAreFound()
        {
            Engine.Reset();
            List<Enemy> enemies = new List<Enemy>();
            Engine.RegisterScene("enemies", () =>
            {
                enemies.Add(spawn("A", new Vector3(0f, 0f, 0f)));
                enemies.Add(spawn("B", new Vector3(10f, 0f, 0f)));
                enemies.Add(spawn("C", new Vector3(4f, 0f, 0f)));
            });
            Engine.LoadScene("enemies");
            EnemyManager.Instance.Reset();
            double[] health = { 100, 300, 200 };
            for (int i = 0; i < enemies.Count; i++)
            {
                enemies[i].Destructible.SetMaxHealth(health[i]);
                enemies[i].Destructible.Reset();
                enemies[i].Reset();
            }

            // From x = 5, C at x = 4 is 1 away, while A and B are both 5 away, so C is the
            // nearest; B has the most health, at 300 against 100 and 200.
            Assert.Same(enemies[2], EnemyManager.Instance.GetNearestEnemy(new Vector3(5f, 0f, 0f)));
            Assert.Same(enemies[1], EnemyManager.Instance.GetEnemyWithMostHealth());

            // An enemy the player may not target is passed over.
            enemies[2].SetPlayerTargetable(false);
            // With C excluded, from x = 8 B at x = 10 is 2 away and A is 8 away, so B is the one
            // found.
            Assert.Same(enemies[1], EnemyManager.Instance.GetNearestEnemy(new Vector3(8f, 0f, 0f)));
        }

        [Fact]
        public void DPSCounterRefusesDamagePastItsAllowanceUntilTimePasses()
        {
            DPSCounter counter = new DPSCounter(10);
            Assert.True(counter.IsDamgeAllowed(10));
            counter.CommitDamage(10);
            Assert.False(counter.IsDamgeAllowed(1));

            // The test expects the allowance of 10 to come back at 10 per second: after 0.5 s, 5
            // more damage fits but 6 does not.
            counter.IncrementTime(0.5f);
            Assert.True(counter.IsDamgeAllowed(5));
            Assert.False(counter.IsDamgeAllowed(6));
        }
    }
}
