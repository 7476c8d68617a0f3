// Stand-in for Com.OneSignal.OneSignal (Current, StartInit(...).EndInit(), IdsAvailable): no push service off a
// phone; the app id given is kept, and the IdsAvailable callback gets the device id the phone stand-in set
// (PlayerId; at once if set, else when it is set).
using System;

namespace Com.OneSignal
{
    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        // ---- hook for the phone stand-in and tests ----
        /// <summary>The app id the app started with (null until EndInit).</summary>
        public static string AppId { get; private set; }
        public static string PushToken { get; set; }
        /// <summary>The device's id at the push service; setting it answers a waiting IdsAvailable.</summary>
        public static string PlayerId
        {
            get => playerId;
            set { playerId = value; var cb = waiting; if (value != null && cb != null) { waiting = null; cb(value, PushToken); } }
        }
        private static string playerId;
        private static IdsAvailableCallback waiting;

        private OneSignal() { }

        public Builder StartInit(string appId) => new Builder(appId);

        public void IdsAvailable(IdsAvailableCallback callback)
        {
            if (PlayerId != null) callback(PlayerId, PushToken);
            else waiting = callback;
        }

        public class Builder
        {
            private readonly string appId;
            internal Builder(string appId) { this.appId = appId; }
            public void EndInit() { AppId = appId; }
        }
    }
}
