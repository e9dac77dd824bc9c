/*
 * Returns the status of one runtime permission, and asks the user only when the permission is not
 * already granted.
 */
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace MobileAppMvvm.Helpers
{
    public static class PermissionHelper
    {
        public static async Task<PermissionStatus> CheckPermission(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

            if (status == PermissionStatus.Granted)
            {
                return status;
            }
            var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);

            // If the result dictionary has no entry for the permission, the status from the first
            // check is returned unchanged; for example, Denied stays Denied.
            if (results.ContainsKey(permission))
            {
                status = results[permission];
            }

            return status;
        }

    }
}
