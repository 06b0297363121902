using GenericDataAccess.ConnectedModules;
using Realms;
using System;
using RealmDAL.Repository;

namespace RealmDAL.Models.ConnectedModules
{
    /// <summary>
    /// A module seen over Bluetooth; Distance is estimated from the signal strength, so a stronger
    /// signal gives a smaller distance.
    /// </summary>
    [Explicit]
    public class RealmDeviceInfo : RealmObject, IDeviceInfo
    {
        // Signal strength at one metre and the free-space path-loss exponent of the estimate.
        const int RssiAtOneMetre = -59;
        const double PathLossExponent = 2.0;

        [PrimaryKey]
        public string Id { get; set; }

        public string Name { get; set; }

        public string Address { get; set; }

        public int RSSI { get; set; }

        public string ProfileBoatName { get; set; }

        public double Distance
        {
            get { return Math.Pow(10, (RssiAtOneMetre - RSSI) / (10 * PathLossExponent)); }
        }

        RealmRepository<RealmDeviceInfo> _repo;

        public void Save()
        {
            if (_repo == null) _repo = new RealmRepository<RealmDeviceInfo>();
            // A new device gets a GUID key on first save, so saving again updates the same record.
            if (string.IsNullOrEmpty(Id))
            {
                Id = Guid.NewGuid().ToString();
            }
            _repo.Save(this);
        }

        public void Remove()
        {
            if (_repo == null) _repo = new RealmRepository<RealmDeviceInfo>();
            _repo.Remove(this);
        }
    }
}
