// Stand-in for Plugin.Fingerprint (CrossFingerprint, Abstractions.IFingerprint and its request/result types): no
// sensor off a phone; not available unless the phone stand-in sets Available, and then a request succeeds when
// Accepts (the user's finger matches).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus { Succeeded, Failed, NotAvailable }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason) { Title = title; Reason = reason; }
        public string Title { get; }
        public string Reason { get; }
        public string CancelTitle { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new StandInFingerprint();

        // ---- hook for the phone stand-in and tests ----
        public static bool Available { get; set; }
        /// <summary>Whether the user's finger matches when asked.</summary>
        public static bool Accepts { get; set; } = true;
        /// <summary>The reasons the app showed when asking.</summary>
        public static List<string> Requests { get; } = new List<string>();

        private sealed class StandInFingerprint : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(Available);

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
            {
                lock (Requests) Requests.Add(authRequestConfig?.Reason);
                var status = !Available ? FingerprintAuthenticationResultStatus.NotAvailable
                    : Accepts ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed;
                return Task.FromResult(new FingerprintAuthenticationResult { Status = status });
            }
        }
    }
}
