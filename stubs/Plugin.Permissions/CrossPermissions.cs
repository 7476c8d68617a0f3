// Stand-in for Plugin.Permissions (CrossPermissions, the Camera/Location/Storage permissions,
// Abstractions.PermissionStatus): no permission dialog off a phone; a check or a request answers
// CrossPermissions.Answer (what the user grants), and each request is recorded by the permission's name.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Denied, Granted }
}

namespace Plugin.Permissions
{
    public abstract class BasePermission { }
    public class CameraPermission : BasePermission { }
    public class LocationPermission : BasePermission { }
    public class StoragePermission : BasePermission { }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new();
        Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new();
    }

    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new StandInPermissions();

        // ---- hook for the phone stand-in and tests ----
        /// <summary>What every permission is (what the user granted).</summary>
        public static PermissionStatus Answer { get; set; } = PermissionStatus.Granted;
        /// <summary>The permissions the app asked the user for (class names, e.g. "CameraPermission").</summary>
        public static List<string> Requested { get; } = new List<string>();

        private sealed class StandInPermissions : IPermissions
        {
            public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
                => Task.FromResult(Answer);

            public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
            {
                lock (Requested) Requested.Add(typeof(T).Name);
                return Task.FromResult(Answer);
            }
        }
    }
}
