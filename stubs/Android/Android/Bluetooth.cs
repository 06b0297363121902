// Stand-in for Android.Bluetooth and Android.Bluetooth.LE of Mono.Android. Plain and callback-driven:
// the adapter passes advertisements to the running LE scans, and a BluetoothDevice subclass (a
// simulated device, written elsewhere) overrides ConnectGatt to return a BluetoothGatt subclass that
// answers the GATT operations through the app's BluetoothGattCallback. A base device has nothing
// behind it: its gatt never connects and every operation returns false.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Java.Util;

namespace Android.Bluetooth
{
    public enum ProfileType { Gatt = 7 }

    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    public enum GattStatus { Success = 0, Failure = 257 }

    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

    public enum GattWriteType { NoResponse = 1, Default = 2, Signed = 4 }

    public enum GattServiceType { Primary = 0, Secondary = 1 }

    [Flags]
    public enum GattProperty { Read = 2, WriteNoResponse = 4, Write = 8, Notify = 16, Indicate = 32 }

    [Flags]
    public enum GattPermission { Read = 1, Write = 16 }

    [Flags]
    public enum GattDescriptorPermission { Read = 1, Write = 16 }

    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();

        /// <summary>The devices whose GATT link is up.</summary>
        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile) => BluetoothGatt.ConnectedDevices();
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        readonly List<ILeScanCallback> _scans = new List<ILeScanCallback>();

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }

        /// <summary>Whether the phone's Bluetooth is switched on.</summary>
        public bool IsEnabled { get; set; } = true;

        public bool StartLeScan(ILeScanCallback callback)
        {
            if (!IsEnabled)
                return false;
            lock (_scans)
            {
                if (!_scans.Contains(callback))
                    _scans.Add(callback);
            }
            return true;
        }

        public void StopLeScan(ILeScanCallback callback)
        {
            lock (_scans)
                _scans.Remove(callback);
        }

        /// <summary>The radio hears a device advertise: every running LE scan is told.</summary>
        public void Advertise(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            ILeScanCallback[] scans;
            lock (_scans)
                scans = _scans.ToArray();
            foreach (var scan in scans)
                scan.OnLeScan(device, rssi, scanRecord);
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        protected BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public string Address { get; }
        public Bond BondState { get; protected set; } = Bond.None;

        public virtual BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            // A plain device's gatt never calls the callback, while Android reports the outcome of
            // a connection attempt through OnConnectionStateChange.
            return new BluetoothGatt(this, callback);
        }
    }

    public class BluetoothGatt : Java.Lang.Object
    {
        static readonly List<BluetoothGatt> s_open = new List<BluetoothGatt>();

        protected internal BluetoothGatt(BluetoothDevice device, BluetoothGattCallback callback)
        {
            Device = device;
            Callback = callback;
            lock (s_open)
                s_open.Add(this);
        }

        public BluetoothDevice Device { get; }

        /// <summary>The app's callback, through which every result is reported.</summary>
        protected BluetoothGattCallback Callback { get; }

        /// <summary>The link's state; kept by the subclass that drives the link.</summary>
        protected ProfileState ConnectionState { get; set; }

        protected bool IsClosed { get; private set; }

        /// <summary>Empty until a service discovery fills it.</summary>
        public IList<BluetoothGattService> Services { get; } = new List<BluetoothGattService>();

        /// <summary>
        /// On Android these start an asynchronous request and report its result through the
        /// callback; there Disconnect also ends with OnConnectionStateChange, which this empty body
        /// never calls.
        /// </summary>
        public virtual bool Connect() => false;
        public virtual void Disconnect() { }
        public virtual bool DiscoverServices() => false;
        public virtual bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => false;
        public virtual bool WriteDescriptor(BluetoothGattDescriptor descriptor) => false;
        public virtual bool WriteCharacteristic(BluetoothGattCharacteristic characteristic) => false;
        public virtual bool ReadCharacteristic(BluetoothGattCharacteristic characteristic) => false;
        public virtual bool ReadRemoteRssi() => false;

        public virtual void Close()
        {
            IsClosed = true;
            lock (s_open)
                s_open.Remove(this);
        }

        internal static IList<BluetoothDevice> ConnectedDevices()
        {
            lock (s_open)
                return s_open.Where(g => g.ConnectionState == ProfileState.Connected).Select(g => g.Device).Distinct().ToList();
        }
    }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status) { }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        readonly List<BluetoothGattCharacteristic> _characteristics = new List<BluetoothGattCharacteristic>();

        public BluetoothGattService(UUID uuid, GattServiceType serviceType)
        {
            Uuid = uuid;
            Type = serviceType;
        }

        public UUID Uuid { get; }
        public GattServiceType Type { get; }
        public IList<BluetoothGattCharacteristic> Characteristics => _characteristics;

        public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            characteristic.Service = this;
            _characteristics.Add(characteristic);
            return true;
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => _characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        readonly List<BluetoothGattDescriptor> _descriptors = new List<BluetoothGattDescriptor>();
        byte[] _value;

        public BluetoothGattCharacteristic(UUID uuid, GattProperty properties, GattPermission permissions)
        {
            Uuid = uuid;
            Properties = properties;
            Permissions = permissions;
        }

        public UUID Uuid { get; }
        public GattProperty Properties { get; }
        public GattPermission Permissions { get; }
        public BluetoothGattService Service { get; internal set; }
        /// <summary>
        /// This starts as Default whatever the properties are; Android starts a characteristic that
        /// has the WriteNoResponse property as NoResponse.
        /// </summary>
        public GattWriteType WriteType { get; set; } = GattWriteType.Default;
        public IList<BluetoothGattDescriptor> Descriptors => _descriptors;

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }

        public bool AddDescriptor(BluetoothGattDescriptor descriptor)
        {
            descriptor.Characteristic = this;
            _descriptors.Add(descriptor);
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => _descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        public static readonly IList<byte> EnableNotificationValue = Array.AsReadOnly(new byte[] { 0x01, 0x00 });
        public static readonly IList<byte> EnableIndicationValue = Array.AsReadOnly(new byte[] { 0x02, 0x00 });
        public static readonly IList<byte> DisableNotificationValue = Array.AsReadOnly(new byte[] { 0x00, 0x00 });

        byte[] _value;

        public BluetoothGattDescriptor(UUID uuid, GattDescriptorPermission permissions)
        {
            Uuid = uuid;
            Permissions = permissions;
        }

        public UUID Uuid { get; }
        public GattDescriptorPermission Permissions { get; }
        public BluetoothGattCharacteristic Characteristic { get; internal set; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value;
            return true;
        }
    }
}

namespace Android.Bluetooth.LE
{
    public class ScanResult : Java.Lang.Object
    {
        public ScanResult(BluetoothDevice device, int rssi)
        {
            Device = device;
            Rssi = rssi;
        }

        public BluetoothDevice Device { get; }
        public int Rssi { get; }
    }
}
