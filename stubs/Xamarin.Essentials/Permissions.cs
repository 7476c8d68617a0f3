// Stand-in for Xamarin.Essentials.Permissions (and PermissionStatus): no permission dialog off a phone; every
// request answers Permissions.Answer (what the user grants) and is recorded by the permission's name.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus { Denied, Granted }

    public static class Permissions
    {
        // ---- hook for the phone stand-in and tests ----
        public static PermissionStatus Answer { get; set; } = PermissionStatus.Granted;
        /// <summary>The permissions the app asked for (e.g. "StorageWrite"), in order.</summary>
        public static List<string> Requested { get; } = new List<string>();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            lock (Requested) Requested.Add(typeof(TPermission).Name);
            return Task.FromResult(Answer);
        }

        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class Photos : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
    }
}
