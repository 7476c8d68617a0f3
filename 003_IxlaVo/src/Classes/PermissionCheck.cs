/*
 * Ensures camera or location access through the Plugin.Permissions cross-platform API. Each method
 * checks the current status and asks the user only when access is not already granted. It then
 * reads the status again and returns true only when that final status is Granted.
 */
using Plugin.Permissions;
using DraroVio;
using System;
using System.Threading.Tasks;

namespace IxlaVo.Classes
{
    public static class PermissionCheck
    {
        public static async Task<bool> CheckPermissionCamera()
        {

            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.CameraPermission>();
            if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                return true;
            }

            var result = await CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.CameraPermission>();

            // The status is read again after the prompt, so only a platform-reported Granted
            // counts; denied, restricted or unknown all return false.
            status = await CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.CameraPermission>();
            if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                return true;
            }
            return false;
        }

        public static async Task<bool> CheckPermissionLocation()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.LocationPermission>();
            if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                return true;
            }

            var result = await CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.LocationPermission>();

            status = await CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.LocationPermission>();
            if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                return true;
            }
            return false;
        }
    }
}
