// Stand-in for Plugin.LocalNotifications (CrossLocalNotifications, Abstractions.ILocalNotifications): nothing
// rings off a phone; what the app schedules stays in CrossLocalNotifications.Scheduled until it is
// cancelled (its id then goes to Cancelled), for the phone stand-in and tests to read.
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.LocalNotifications.Abstractions;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id, DateTime notifyTime);
        void Cancel(int id);
    }
}

namespace Plugin.LocalNotifications
{
    /// <summary>A notification the app scheduled.</summary>
    public sealed class ScheduledNotification
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public DateTime NotifyTime { get; set; }
    }

    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new StandInNotifications();

        // ---- hook for the phone stand-in and tests ----
        private static readonly List<ScheduledNotification> scheduled = new List<ScheduledNotification>();
        private static readonly List<int> cancelled = new List<int>();
        public static IReadOnlyList<ScheduledNotification> Scheduled { get { lock (scheduled) return scheduled.ToList(); } }
        public static IReadOnlyList<int> Cancelled { get { lock (scheduled) return cancelled.ToList(); } }

        private sealed class StandInNotifications : ILocalNotifications
        {
            public void Cancel(int id)
            {
                lock (scheduled) { scheduled.RemoveAll(n => n.Id == id); cancelled.Add(id); }
            }

            public void Show(string title, string body, int id, DateTime notifyTime)
            {
                lock (scheduled)
                {
                    scheduled.RemoveAll(n => n.Id == id);
                    scheduled.Add(new ScheduledNotification { Id = id, Title = title, Body = body, NotifyTime = notifyTime });
                }
            }
        }
    }
}
