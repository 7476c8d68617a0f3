/*
 * Wraps the cross-platform local notification plugin so that scheduling or cancelling a
 * notification by integer id never throws to the caller. Any exception goes to SystemLog instead.
 */
using System;
using DraroVio.Logs;
using Plugin.LocalNotifications;

namespace DraroVio
{
    /// <summary>
    /// Local (on-device) notifications, e.g. agenda reminders, keyed by the record id.
    /// </summary>
    public static class Notification
    {
        public static void SendLocalNotificationScheduled(string titulo, string mensagem, DateTime quando, int id)
        {
            try
            {
                // CancelNotification must be given the id passed here to remove this notification.
                CrossLocalNotifications.Current.Show(titulo, mensagem, id, quando);
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
            }
        }

        public static void CancelNotification(int id)
        {
            try
            {
                CrossLocalNotifications.Current.Cancel(id);
            }
            catch (Exception ex)
            {
                SystemLog.Write(ex);
            }
        }
    }
}
