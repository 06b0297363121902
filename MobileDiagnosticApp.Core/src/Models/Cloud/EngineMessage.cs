/*
 * Builds a Json.NET payload of hours per engine for one user, profile and module. The constructor
 * stamps TimeStamp with the current time converted to UTC, starts an empty Data list and fetches
 * the platform IDeviceInfo. DeviceId reads that object's Id again each time it is read or
 * serialized.
 */
namespace MobileDiagnosticApp.Core.Models.Cloud
{
    using GenericDataAccess.ConnectedModules;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using Xamarin.Forms;

    [JsonObject]
    public class EngineMessage
    {
        [JsonIgnore]
        private readonly IDeviceInfo _device;

        public string UserId { get; set; }
        public string DeviceId { get => _device.Id; }
        public string ProfileId { get; set; }
        public string ModuleId { get; set; }
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// Data starts empty, and callers add one EngineMessageData for each engine.
        /// </summary>
        public List<EngineMessageData> Data { get; set; }

        public EngineMessage(string userId, string profileId, string moduleId)
        {
            UserId = userId;
            ProfileId = profileId;
            ModuleId = moduleId;
            TimeStamp = DateTime.Now.ToUniversalTime();
            Data = new List<EngineMessageData>();
            _device = DependencyService.Get<IDeviceInfo>();
        }
    }

    [JsonObject]
    public class EngineMessageData
    {
        public int EngineId { get; set; }
        public double Hours { get; set; }
        
        public EngineMessageData() { }

        /// <summary>
        /// Pairs an engine ID with its hour count. The parameterless constructor leaves both at
        /// zero.
        /// </summary>
        public EngineMessageData(int engineId, double hours)
        {
            EngineId = engineId;
            Hours = hours;
        }
    }
}
