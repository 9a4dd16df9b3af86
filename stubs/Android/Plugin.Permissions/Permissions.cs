// Stand-in for the Plugin.Permissions package: a permission group is granted when the app's
// manifest declares its permissions (the phone's user said yes), and denied otherwise.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using StandIn;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Location, Storage }
    public enum PermissionStatus { Denied, Disabled, Granted, Restricted, Unknown }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        static readonly Dictionary<Permission, string[]> groups = new Dictionary<Permission, string[]>
        {
            [Permission.Storage] = new[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage },
            [Permission.Location] = new[] { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation },
        };

        static PermissionStatus Status(Permission permission)
            => groups.TryGetValue(permission, out var names) && names.All(n => Phone.CheckPermission(n) == Android.Content.PM.Permission.Granted)
                ? PermissionStatus.Granted : PermissionStatus.Denied;

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission) => Task.FromResult(Status(permission));

        /// <summary>
        /// Always false here; the real plugin asks Android whether to show a rationale.
        /// </summary>
        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        /// <summary>
        /// No system prompt is shown, unlike the real plugin; each distinct permission just gets
        /// its current manifest-based status.
        /// </summary>
        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            => Task.FromResult(permissions.Distinct().ToDictionary(p => p, Status));

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public static class CrossPermissions
    {
        public static PermissionsImplementation Current => PermissionsImplementation.Current;
    }
}
