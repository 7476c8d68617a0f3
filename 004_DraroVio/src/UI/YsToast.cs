/*
 * Shows a toast through Acr.UserDialogs with a given position and a duration in whole seconds; the
 * ToastDuration overload passes the enum value as seconds, so Long lasts six.
 */
using Acr.UserDialogs;
using System;

namespace DraroVio.UI
{
    public static class YsToast
    {
        public static void Toast(string message, int seconds = 3, ToastPosition position = ToastPosition.Bottom)
        {
            var config = new ToastConfig(message);
            config.Position = position;
            config.Duration = TimeSpan.FromSeconds(seconds);
            UserDialogs.Instance.Toast(config);
        }

        public enum ToastDuration
        {
            Short = 3,
            Long = 6,
            VeryLong = 10
        }

        public static void Toast(string message, ToastDuration duration)
        {
            Toast(message, (int)duration);
        }
    }
}
