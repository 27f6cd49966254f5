/*
 * Schedules three local reminders, or none when notifications are not allowed. The first comes 180
 * to 239 minutes ahead and is moved to the morning if it would fall late in the evening or early;
 * each later one follows about a day after the one before.
 */
using System;
using aldetor.util;

namespace aldetor
{
    public class NotificationHelper
    {
        public static void ScheduleLocalNotifications()
        {
            if (!NotificationUtil.NotificationAllowed)
            {
                return;
            }

            //1. notification 3-4h from now
            DateTime date1 = DateTime.Now.Add(TimeSpan.FromMinutes(UnityEngine.Random.Range(3 * 60, 4 * 60)));
            // For example, 22:15 adds 9 + 2 = 11 hours to reach 09:15 the next day, and 03:40 adds
            // 6 hours to reach 09:40.
            if (date1.Hour >= 21)
            {
                //9am next day
                date1 = date1.AddHours(9 + (24 - date1.Hour));
            }
            else if (date1.Hour <= 9)
            {
                date1 = date1.AddHours(9 - date1.Hour);
            }
            double minutes = (date1.Subtract(DateTime.Now)).TotalMinutes;
            if (minutes <= 30)
            {
                date1 = date1.AddMinutes(30 - minutes);
            }
            int seconds1 = (int)(date1.Subtract(DateTime.Now)).TotalSeconds;
            NotificationUtil.ScheduleNotification(seconds1, 0, "Idle Space", "It's time for some Missile Action!");

            // 2. notification next day
            int seconds2 = seconds1 + 23 * 60 * 60 + UnityEngine.Random.Range(0, 60 * 60);
            // The second and third reminders each add 23 hours plus 0 to 59 random minutes to the
            // previous offset. The ids 0, 1 and 2 keep the three apart.
            NotificationUtil.ScheduleNotification(seconds2, 1, "Idle Space", "Destruction Time! Load up your weapon!");


            // 3. notification day after
            int seconds3 = seconds2 + 23 * 60 * 60 + UnityEngine.Random.Range(0, 60 * 60);
            NotificationUtil.ScheduleNotification(seconds3, 2, "Idle Space", "Commander, it's getting boring without you.");
        }
    }
}
