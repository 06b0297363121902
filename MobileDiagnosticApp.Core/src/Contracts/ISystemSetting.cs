/*
 * Opens the location, Bluetooth and data settings and reports the location-always permission
 * status.
 */
using Plugin.Permissions.Abstractions;

namespace MobileDiagnosticApp.Core.Contracts
{
    public interface ISystemSetting
    {
        void NavToLocationSettings();

        void NavToBlueToothSettings();

        void NavToDataSettings();

        PermissionStatus CheckLocationAlwaysPermission();
    }
}
