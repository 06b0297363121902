// Stand-in for the diagnostic module itself (a device; no Android counterpart): a simulated BLE
// peripheral behind the stand-in Bluetooth classes. It advertises on the phone's adapter while no
// link is up, accepts GATT links (SimulatedGatt.cs) and answers the app's protocol
// (ModuleProtocol.cs) by encoding what a JSON module file says. Its GATT table and the encodings of
// its data items come from the app's own definition files (MercuryGatt.xml, UniversalDataItems.xml,
// embedded in MobileDiagnosticApp.Core), read at run time. The file is watched: an edit reloads it,
// a removed file takes the module away (the app's link is lost), a restored one brings it back.
// MDA_MODULE_FILE names the file the stand-in loads when it starts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;
using Android.Bluetooth;
using Android.Content;
using Java.Util;

namespace Android.StandIn
{
    public sealed partial class SimulatedModule : BluetoothDevice
    {
        /// <summary>The environment variable naming the module file loaded at start.</summary>
        public const string FileVariable = "MDA_MODULE_FILE";

        internal const string Cccd = "00002902-0000-1000-8000-00805f9b34fb";

        static SimulatedModule s_current;

        readonly object _sync = new object();
        readonly object _timerLock = new object();
        readonly List<SimulatedGatt> _gatts = new List<SimulatedGatt>();
        readonly List<(string Name, string Uuid, List<string> Chars)> _services;
        readonly byte[] _record;
        Timer _timer;
        JsonNode _root;
        DateTime _fileTime;
        DateTime? _clockStart;
        DateTime _lastStream;
        volatile bool _present = true;

        internal sealed class DataItem
        {
            public ushort Id;
            public string Name;
            public string Type;
            public double Gain;
            public List<(int Start, string Name)> Bits = new List<(int, string)>();
            public bool IsString => Type == "t_string";
            public bool Signed => Type.StartsWith("t_sint");
            public int Size => Type switch
            {
                "t_uint1" or "t_sint1" or "t_boolean" or "t_Flag" or "t_8bit" => 1,
                "t_uint2" or "t_sint2" or "t_16bit" => 2,
                "t_uint3" or "t_sint3" => 3,
                "t_uint4" or "t_sint4" => 4,
                "t_uint8" or "t_sint8" => 8,
                _ => 0
            };
        }

        internal readonly Dictionary<ushort, DataItem> Items = new Dictionary<ushort, DataItem>();
        internal byte IndicationType, ResponseType = 1;

        SimulatedModule(string path, JsonNode root, string name, string address) : base(name, address)
        {
            FilePath = path;
            _root = root;
            _fileTime = File.GetLastWriteTimeUtc(path);

            // The definitions: the app's embedded ones, or the folder the file names.
            Assembly core = null;
            try { core = Assembly.Load(new AssemblyName("MobileDiagnosticApp.Core")); } catch (Exception) { }
            var folder = Str(Find(root, "definitions"));
            if (folder != null)
                folder = Path.Combine(Path.GetDirectoryName(path), folder);

            _services = Definition("MercuryGatt.xml", folder, core).Root.Elements("Service")
                .Select(s => ((string)s.Element("Name"), Canon((string)s.Element("Uuid")),
                    s.Element("Characteristics")?.Elements("Characteristic").Select(c => Canon((string)c.Element("Uuid"))).ToList() ?? new List<string>()))
                .ToList();
            foreach (var e in Definition("UniversalDataItems.xml", folder, core).Root.Elements("SmartCraftDataItem"))
            {
                var item = new DataItem
                {
                    Id = ushort.Parse((string)e.Attribute("Id"), CultureInfo.InvariantCulture),
                    Name = (string)e.Attribute("Name") ?? "",
                    Type = (string)e.Attribute("Type") ?? "t_null",
                    Gain = double.TryParse((string)e.Attribute("Gain"), NumberStyles.Float, CultureInfo.InvariantCulture, out var gain) ? gain : 1
                };
                foreach (var bit in ((string)e.Attribute("Bits") ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
                {
                    var f = bit.Split(',');
                    item.Bits.Add((int.Parse(f[0], CultureInfo.InvariantCulture), f.Length > 2 ? f[2].Trim() : ""));
                }
                Items[item.Id] = item;
            }

            // Byte 3 of a user var reply, as the app defines it.
            var messageType = core?.GetType("MobileDiagnosticApp.Core.Models.Enumerations.UserVarPageMessageType");
            if (messageType != null)
            {
                IndicationType = Convert.ToByte(Enum.Parse(messageType, "Indication"));
                ResponseType = Convert.ToByte(Enum.Parse(messageType, "Response"));
            }

            var nameBytes = Encoding.UTF8.GetBytes(name);
            _record = new byte[] { 2, 0x01, 0x06, (byte)(nameBytes.Length + 1), 0x09 }.Concat(nameBytes).ToArray();
            Roles();
            ResetState();
        }

        /// <summary>The module the stand-in adapter finds when the app scans, or null.</summary>
        public static SimulatedModule Current => s_current;

        /// <summary>
        /// Switches on the module the file describes (the one before it goes away), advertising
        /// from now on. Throws when the file or the app's definitions cannot be read.
        /// </summary>
        public static SimulatedModule Load(string path)
        {
            Unload();
            path = Path.GetFullPath(path);
            var root = Parse(path);
            var name = Str(Find(root, "name")) ?? throw new InvalidDataException(path + ": no \"name\"");
            var module = new SimulatedModule(path, root, name, Str(Find(root, "address")) ?? AddressOf(name));
            module._timer = new Timer(module.OnTimer, null, 100, 100);
            s_current = module;
            Phone.Show($"module {name} ({module.Address}) switched on from {path}");
            return module;
        }

        /// <summary>Switches the current module off: it goes away and stops advertising.</summary>
        public static void Unload()
        {
            var module = s_current;
            s_current = null;
            if (module != null)
            {
                module._timer?.Dispose();
                module.GoAway();
            }
        }

        // Runs when the stand-in is loaded, as a module is on before the app starts.
#pragma warning disable CA2255
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void LoadFromEnvironment()
        {
            var path = Environment.GetEnvironmentVariable(FileVariable);
            if (string.IsNullOrEmpty(path))
                return;
            try
            {
                Load(path);
            }
            catch (Exception e)
            {
                Phone.Show($"module file {path} not loaded: {e.Message}");
            }
        }

        public string FilePath { get; }

        /// <summary>Whether the module is on and in range.</summary>
        public bool Present => _present;

        /// <summary>The module's clock in seconds: it starts at its first link and restarts when the module comes back.</summary>
        public double Elapsed => _clockStart is DateTime start ? (DateTime.UtcNow - start).TotalSeconds : 0;

        internal int ReplyDelayMs => (int)Num(Find(_root, "replyDelayMs"), 15);
        internal bool Trace => Bool(Find(_root, "trace"), false);
        internal int Rssi => (int)Num(Find(_root, "rssi"), -60);

        /// <summary>The module goes out of range: every link is lost.</summary>
        public void GoAway()
        {
            if (!_present)
                return;
            _present = false;
            Phone.Show($"module {Name} gone");
            foreach (var gatt in Gatts())
                gatt.LinkLost();
        }

        /// <summary>The module is back: it advertises again and links still wanted come up.</summary>
        public void ComeBack()
        {
            if (_present || s_current != this)
                return;
            _clockStart = null;
            _present = true;
            Phone.Show($"module {Name} back");
            foreach (var gatt in Gatts())
                gatt.ModuleBack();
        }

        public override BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new SimulatedGatt(this, callback, autoConnect);
            lock (_gatts)
                _gatts.Add(gatt);
            gatt.Connect();
            return gatt;
        }

        internal void Forget(SimulatedGatt gatt)
        {
            lock (_gatts)
                _gatts.Remove(gatt);
        }

        internal void Linked()
        {
            _clockStart ??= DateTime.UtcNow;
        }

        SimulatedGatt[] Gatts()
        {
            lock (_gatts)
                return _gatts.ToArray();
        }

        /// <summary>
        /// Every 100 ms: watch the file, go away when "disconnectAfterSeconds" is up, advertise
        /// while no link is up, and let each link stream its channels and report its faults.
        /// </summary>
        void OnTimer(object state)
        {
            if (!Monitor.TryEnter(_timerLock))
                return;
            try
            {
                WatchFile();
                var after = Num(Find(_root, "disconnectAfterSeconds"));
                if (_present && after > 0 && Elapsed >= after)
                    GoAway();
                if (!_present)
                    return;

                var linked = Gatts().Where(g => g.IsConnected).ToList();
                if (linked.Count == 0)
                    ((BluetoothManager)Phone.GetSystemService("bluetooth")).Adapter.Advertise(this, Rssi, _record);

                var stream = (DateTime.UtcNow - _lastStream).TotalMilliseconds >= Num(Find(_root, "streamPeriodMs"), 500);
                if (stream)
                    _lastStream = DateTime.UtcNow;
                foreach (var gatt in linked)
                    gatt.PostTick(stream);
            }
            catch (Exception e)
            {
                Phone.Show($"module {Name}: {e.Message}");
            }
            finally
            {
                Monitor.Exit(_timerLock);
            }
        }

        void WatchFile()
        {
            if (!File.Exists(FilePath))
            {
                _fileTime = default;
                GoAway();
                return;
            }
            var time = File.GetLastWriteTimeUtc(FilePath);
            if (time == _fileTime)
                return;
            _fileTime = time;
            try
            {
                var root = Parse(FilePath);
                lock (_sync)
                {
                    _root = root;
                    ResetState();
                }
                Phone.Show($"module {Name} reloaded {FilePath}");
            }
            catch (Exception e)
            {
                Phone.Show($"module {Name}: {FilePath} not reloaded: {e.Message}");
                return;
            }
            ComeBack();
        }

        internal IEnumerable<Bluetooth.BluetoothGattService> BuildServices()
        {
            var access = new Bluetooth.BluetoothGattService(UUID.FromString("00001800-0000-1000-8000-00805f9b34fb"), GattServiceType.Primary);
            var deviceName = new BluetoothGattCharacteristic(UUID.FromString("00002a00-0000-1000-8000-00805f9b34fb"), GattProperty.Read, GattPermission.Read);
            deviceName.SetValue(Encoding.UTF8.GetBytes(Name));
            access.AddCharacteristic(deviceName);
            yield return access;

            foreach (var (_, uuid, chars) in _services)
            {
                var service = new Bluetooth.BluetoothGattService(UUID.FromString(uuid), GattServiceType.Primary);
                foreach (var c in chars)
                {
                    var characteristic = new BluetoothGattCharacteristic(UUID.FromString(c),
                        GattProperty.Read | GattProperty.Write | GattProperty.Notify | GattProperty.Indicate, GattPermission.Read | GattPermission.Write);
                    characteristic.AddDescriptor(new BluetoothGattDescriptor(UUID.FromString(Cccd), GattDescriptorPermission.Read | GattDescriptorPermission.Write));
                    service.AddCharacteristic(characteristic);
                }
                yield return service;
            }
        }

        static XDocument Definition(string file, string folder, Assembly core)
        {
            using var stream = folder != null
                ? File.OpenRead(Path.Combine(folder, file))
                : core?.GetManifestResourceStream("MobileDiagnosticApp.Core.Resources." + file)
                  ?? throw new FileNotFoundException("no MobileDiagnosticApp.Core resource and no \"definitions\" folder for " + file);
            return XDocument.Load(stream);
        }

        static JsonNode Parse(string path) =>
            JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true })
            ?? throw new InvalidDataException(path + " is empty");

        static string AddressOf(string name)
        {
            uint hash = 2166136261;
            foreach (var b in Encoding.UTF8.GetBytes(name))
                hash = (hash ^ b) * 16777619;
            return "5A:" + string.Join(":", BitConverter.GetBytes(hash).Select(b => b.ToString("X2"))) + ":01";
        }

        static string Canon(string uuid) => UUID.FromString(uuid.Trim()).ToString();

        static string Norm(string s) => new string(s.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

        /// <summary>A property of a JSON object, its name compared without case, spaces or punctuation.</summary>
        internal static JsonNode Find(JsonNode node, string name)
        {
            if (node is JsonObject o)
            {
                var key = Norm(name);
                foreach (var p in o)
                {
                    if (Norm(p.Key) == key)
                        return p.Value;
                }
            }
            return null;
        }

        internal static double Num(JsonNode node, double otherwise = 0)
        {
            if (node is JsonValue v)
            {
                if (v.TryGetValue(out double d))
                    return d;
                if (v.TryGetValue(out string s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return d;
            }
            return otherwise;
        }

        internal static string Str(JsonNode node) =>
            node is JsonValue v ? (v.TryGetValue(out string s) ? s : v.ToJsonString()) : null;

        internal static bool Bool(JsonNode node, bool otherwise) =>
            node is JsonValue v && v.TryGetValue(out bool b) ? b : otherwise;
    }
}
