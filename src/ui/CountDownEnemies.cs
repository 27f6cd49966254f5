/*
 * Shows how many enemies are left, starting at StartValue and dropping by one on each EnemyKilled
 * event, never below zero; the handler is added in Start and removed in OnDestroy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace aldetor.ui
{
    public class CountDownEnemies : MonoBehaviour
    {
        public LocalizableText Text;
        public int StartValue;
        int counter;

        void Start()
        {
            GameProgressManager.Instance.EnemyKilled += onEnemyKilled;
            Text.SetText(StartValue);
        }

        void onEnemyKilled()
        {
            ++counter;
            // With StartValue 5, the sixth kill gives 5 - 6 = -1, shown as 0.
            Text.SetText(Math.Max(0, StartValue - counter));
        }

        void OnDestroy()
        {
            GameProgressManager.Instance.EnemyKilled -= onEnemyKilled;
        }

        void Update()
        {
        }

    }
}
