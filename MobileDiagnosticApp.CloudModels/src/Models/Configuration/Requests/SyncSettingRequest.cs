/*
 * Request syncing a user's settings from a device, with that device's last sync time in
 * LastSyncDate.
 */
using System;

namespace MobileDiagnosticApp.Cloud.Models.Configuration.Requests
{
    public class SyncSettingRequest
    {
        public string UserId { get; set; }

        public string DeviceId { get; set; }

        public SettingsViewModel Data { get; set; }

        public DateTime LastSyncDate { get; set; }
    }
}
