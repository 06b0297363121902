// Stand-in for the radio link to the simulated diagnostic module (Android's BluetoothGatt, client
// side): the link comes up and goes down, services are discovered, and every operation is answered
// through the app's BluetoothGattCallback. As on a phone, callbacks arrive one at a time on the
// link's own thread, never on the caller's stack; each is spaced by the module's reply delay. Only
// characteristics whose CCCD the app has switched on are notified.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.Bluetooth;

namespace Android.StandIn
{
    /// <summary>
    /// Each request checks for a live link and is then queued for the pump thread, which runs
    /// actions in order after their delay and skips them once the gatt is closed. Most actions
    /// check the link again before answering, so a request made just before a disconnect gets no
    /// callback.
    /// </summary>
    public sealed class SimulatedGatt : BluetoothGatt
    {
        readonly SimulatedModule _module;
        readonly bool _autoConnect;
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        volatile bool _wantConnect;
        int _tickPending;

        // The link's state on the module side, touched only on the link's thread.
        readonly HashSet<string> _subscribed = new HashSet<string>();
        internal readonly Dictionary<string, List<byte[]>> Channels = new Dictionary<string, List<byte[]>>();
        internal readonly Dictionary<string, bool> ReportedFaults = new Dictionary<string, bool>();
        internal bool Broadcast;

        internal SimulatedGatt(SimulatedModule module, BluetoothGattCallback callback, bool autoConnect) : base(module, callback)
        {
            _module = module;
            _autoConnect = autoConnect;
            new Thread(Pump) { IsBackground = true, Name = "GATT " + module.Name }.Start();
        }

        internal bool IsConnected => ConnectionState == ProfileState.Connected;

        public override bool Connect()
        {
            if (IsClosed)
                return false;
            _wantConnect = true;
            if (_module.Present)
                Post(Link, 100);
            else if (!_autoConnect)
                Post(() => Callback.OnConnectionStateChange(this, GattStatus.Failure, ProfileState.Disconnected), 1000);
            return true;
        }

        public override void Disconnect()
        {
            _wantConnect = false;
            Post(() => Unlink(GattStatus.Success), _module.ReplyDelayMs);
        }

        public override void Close()
        {
            _wantConnect = false;
            ConnectionState = ProfileState.Disconnected;
            base.Close();
            _module.Forget(this);
            _queue.CompleteAdding();
        }

        public override bool DiscoverServices()
        {
            if (!IsConnected)
                return false;
            Post(() =>
            {
                if (!IsConnected)
                    return;
                if (Services.Count == 0)
                {
                    foreach (var service in _module.BuildServices())
                        Services.Add(service);
                }
                Callback.OnServicesDiscovered(this, GattStatus.Success);
            }, _module.ReplyDelayMs);
            return true;
        }

        /// <summary>
        /// The enable argument is ignored and nothing is registered; here only the CCCD write
        /// decides delivery, whereas Android also needs this call before it passes notifications to
        /// the callback.
        /// </summary>
        public override bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable) => characteristic != null;

        public override bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            if (!IsConnected || descriptor?.Characteristic == null)
                return false;
            var on = descriptor.GetValue()?.Any(b => b != 0) == true;
            var uuid = descriptor.Characteristic.Uuid.ToString();
            Post(() =>
            {
                if (!IsConnected)
                    return;
                if (!on)
                    _subscribed.Remove(uuid);
                else if (_subscribed.Add(uuid))
                    _module.Subscribed(this, uuid);
                Callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            }, _module.ReplyDelayMs);
            return true;
        }

        /// <summary>
        /// Operations are queued, not refused, while another is pending, unlike Android, which
        /// returns false when a read or write starts before the last one's callback.
        /// </summary>
        public override bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!IsConnected || characteristic == null)
                return false;
            var data = (byte[])(characteristic.GetValue() ?? new byte[0]).Clone();
            Post(() =>
            {
                if (!IsConnected)
                    return;
                Trace("write", characteristic, data);
                Callback.OnCharacteristicWrite(this, Copy(characteristic, data), GattStatus.Success);
                _module.Received(this, characteristic, data);
            }, _module.ReplyDelayMs);
            return true;
        }

        /// <summary>
        /// The callback carries whatever value the characteristic already holds, whereas Android
        /// first sets the value read from the remote device.
        /// </summary>
        public override bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!IsConnected || characteristic == null)
                return false;
            Post(() =>
            {
                if (IsConnected)
                    Callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
            }, _module.ReplyDelayMs);
            return true;
        }

        public override bool ReadRemoteRssi()
        {
            if (!IsConnected)
                return false;
            Post(() =>
            {
                if (IsConnected)
                    Callback.OnReadRemoteRssi(this, _module.Rssi, GattStatus.Success);
            }, _module.ReplyDelayMs);
            return true;
        }

        /// <summary>Sends a notification (or indication) on the characteristic, if the app has switched it on.</summary>
        internal void Notify(BluetoothGattCharacteristic characteristic, byte[] packet)
        {
            Post(() =>
            {
                if (!IsConnected || !_subscribed.Contains(characteristic.Uuid.ToString()))
                    return;
                Trace("notify", characteristic, packet);
                // A fresh copy carries the packet, where Android sets the value on the discovered
                // characteristic itself and passes that object.
                Callback.OnCharacteristicChanged(this, Copy(characteristic, packet));
            }, _module.ReplyDelayMs);
        }

        internal BluetoothGattCharacteristic Find(string uuid) =>
            Services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.ToString() == uuid);

        /// <summary>Queues one round of streaming and fault alerts, unless the last one is still queued.</summary>
        internal void PostTick(bool stream)
        {
            if (Interlocked.Exchange(ref _tickPending, 1) == 0)
            {
                Post(() =>
                {
                    _tickPending = 0;
                    if (IsConnected)
                        _module.Tick(this, stream);
                }, 0);
            }
        }

        /// <summary>The module went out of range: the link drops with a link-loss status (8).</summary>
        internal void LinkLost()
        {
            _wantConnect &= _autoConnect;
            Post(() => Unlink((GattStatus)8), 0);
        }

        /// <summary>The module is back: a link asked for with autoConnect comes up again.</summary>
        internal void ModuleBack()
        {
            if (_wantConnect && !IsClosed)
                Post(Link, 100);
        }

        void Link()
        {
            if (IsConnected || !_wantConnect || !_module.Present)
                return;
            _subscribed.Clear();
            Channels.Clear();
            ReportedFaults.Clear();
            Broadcast = false;
            ConnectionState = ProfileState.Connected;
            _module.Linked();
            Callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
        }

        void Unlink(GattStatus status)
        {
            if (!IsConnected)
                return;
            ConnectionState = ProfileState.Disconnected;
            Callback.OnConnectionStateChange(this, status, ProfileState.Disconnected);
        }

        void Post(Action action, int delayMs)
        {
            try
            {
                _queue.Add(() =>
                {
                    if (delayMs > 0)
                        Thread.Sleep(delayMs);
                    if (!IsClosed)
                        action();
                });
            }
            catch (InvalidOperationException)
            {
                // closed
            }
        }

        void Pump()
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // As Android does, an exception thrown by the app's callback is only logged.
                    Phone.Show($"module {_module.Name}: callback failed: {e}");
                }
            }
        }

        void Trace(string what, BluetoothGattCharacteristic characteristic, byte[] data)
        {
            if (_module.Trace)
                Console.WriteLine($"[module] {what} {characteristic.Uuid.ToString().Substring(0, 8)} {BitConverter.ToString(data)}");
        }

        static BluetoothGattCharacteristic Copy(BluetoothGattCharacteristic characteristic, byte[] value)
        {
            var copy = new BluetoothGattCharacteristic(characteristic.Uuid, characteristic.Properties, characteristic.Permissions) { Service = characteristic.Service };
            copy.SetValue(value);
            return copy;
        }
    }
}
