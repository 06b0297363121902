// Stand-in for the diagnostic module's firmware: what it answers on each characteristic of its GATT
// profile, every reply encoded from the module file (the inverse of the app's parsers). Module
// Service char 0: commands [cmd, args…] answered [0, cmd, …], long answers paged (20-byte packets,
// continuations [n, …]). Engine Data Service: the last characteristic reads and writes user vars; the
// others take 6-byte channel configs and, while broadcast is on, stream the configured channels
// [idLo, idHi, engine 1…4 values]. Fault Service char 0: live fault alerts (4-byte legacy, 9-byte
// universal) as faults come and go.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Android.Bluetooth;

namespace Android.StandIn
{
    public sealed partial class SimulatedModule
    {
        const int Packet = 20;
        const int SlotsPerPage = 15;

        string _moduleChar, _faultChar, _userVarChar;
        HashSet<string> _engineChars = new HashSet<string>();

        // What the app may change, back to the file's values at each (re)load.
        List<List<ushort>> _pages;
        byte _currentPage, _startupPage, _applicationType;
        uint _shutdownDelay;
        bool _editingPage;
        Dictionary<ushort, byte[]> _written;
        HashSet<string> _cleared;
        Dictionary<int, int> _dfmSteps;

        void Roles()
        {
            List<string> Chars(string service) => _services.FirstOrDefault(s => s.Name == service).Chars ?? new List<string>();
            _moduleChar = Chars("Module Service").FirstOrDefault();
            _faultChar = Chars("Fault Service").FirstOrDefault();
            _userVarChar = Chars("Engine Data Service").LastOrDefault();
            _engineChars = new HashSet<string>(Chars("Engine Data Service"));
        }

        void ResetState()
        {
            var module = Find(_root, "module");
            _pages = (Find(module, "pages") as JsonArray ?? new JsonArray())
                .Select(p => (p as JsonArray ?? new JsonArray()).Select(id => (ushort)Num(id)).ToList()).ToList();
            _currentPage = (byte)Num(Find(module, "currentPage"));
            _startupPage = (byte)Num(Find(module, "startupPage"));
            _applicationType = (byte)Num(Find(module, "applicationType"));
            _shutdownDelay = (uint)Num(Find(module, "shutdownDelaySeconds"));
            _editingPage = false;
            _written = new Dictionary<ushort, byte[]>();
            _cleared = new HashSet<string>();
            _dfmSteps = new Dictionary<int, int>();
        }

        /// <summary>The app wrote to a characteristic (already acknowledged): answer it.</summary>
        internal void Received(SimulatedGatt gatt, BluetoothGattCharacteristic characteristic, byte[] data)
        {
            var uuid = characteristic.Uuid.ToString();
            lock (_sync)
            {
                if (uuid == _moduleChar && data.Length > 0)
                    Command(gatt, characteristic, data);
                else if (uuid == _userVarChar)
                    UserVar(gatt, characteristic, data);
                else if (_engineChars.Contains(uuid) && data.Length == 6)
                    ChannelConfig(gatt, uuid, data);
            }
        }

        /// <summary>A newly switched-on fault characteristic hears every active fault again.</summary>
        internal void Subscribed(SimulatedGatt gatt, string uuid)
        {
            if (uuid == _faultChar)
                gatt.ReportedFaults.Clear();
        }

        /// <summary>One round on a link: the configured channels (while broadcast is on) and the faults that came or went.</summary>
        internal void Tick(SimulatedGatt gatt, bool stream)
        {
            lock (_sync)
            {
                if (stream && gatt.Broadcast)
                {
                    foreach (var channel in gatt.Channels)
                    {
                        var characteristic = gatt.Find(channel.Key);
                        foreach (var config in channel.Value)
                        {
                            var packet = ChannelPacket(BitConverter.ToUInt16(config, 0));
                            if (packet != null && characteristic != null)
                                gatt.Notify(characteristic, packet);
                        }
                    }
                }

                var faultChar = _faultChar == null ? null : gatt.Find(_faultChar);
                if (faultChar == null)
                    return;
                for (var position = 1; position <= 4; position++)
                {
                    var faults = Find(Engine(position), "faults") as JsonArray ?? new JsonArray();
                    for (var i = 0; i < faults.Count; i++)
                    {
                        var key = position + ":" + i;
                        var active = Elapsed >= Num(Find(faults[i], "fromS")) && Elapsed < Num(Find(faults[i], "untilS"), double.MaxValue);
                        if (gatt.ReportedFaults.TryGetValue(key, out var reported) ? reported == active : !active)
                            continue;
                        gatt.ReportedFaults[key] = active;
                        var universal = Find(faults[i], "spn") != null;
                        var head = new byte[] { (byte)((universal ? 0x01 : 0x02) | Flag(position) << 4), (byte)(active ? 1 : 0) };
                        gatt.Notify(faultChar, Cat(head, universal ? Universal(faults[i]) : U16((int)Num(Find(faults[i], "faultId")))));
                    }
                }
            }
        }

        void Command(SimulatedGatt gatt, BluetoothGattCharacteristic characteristic, byte[] w)
        {
            var cmd = w[0];
            byte A(int i) => w.Length > i ? w[i] : (byte)0;
            void Reply(params byte[] rest) => gatt.Notify(characteristic, Cat(new byte[] { 0, cmd }, rest));
            void Paged(byte[] head, byte[] payload)
            {
                foreach (var packet in Pages(Cat(new byte[] { 0, cmd }, head), payload))
                    gatt.Notify(characteristic, packet);
            }
            var module = Find(_root, "module");
            string Text(string key) => Str(Find(module, key)) ?? "";

            switch (cmd)
            {
                case 0x00: Reply(Version(Find(module, "commandVersion") ?? Find(module, "mainAppVersion"))); break;
                case 0x01: Reply(Version(Find(module, "mainAppVersion"))); break;
                case 0x02: Reply(Version(Find(module, "bootloaderVersion"))); break;
                case 0x06: Reply(Version(Find(module, "radioVersion"))); break;
                case 0x15: Reply(Version(Find(module, "hardwareVersion"))); break;
                case 0x03:
                case 0x04:
                case 0x05:
                case 0x16:
                    var text = Encoding.UTF8.GetBytes(Text(cmd switch { 0x03 => "softwareId", 0x04 => "calibrationId", 0x05 => "radioModel", _ => "serialNumber" }));
                    Paged(U16(text.Length), text);
                    break;
                case 0x07: // reset fault / start log, trip A / B
                case 0x08:
                case 0x0E:
                case 0x0F:
                    for (var position = 1; position <= 4; position++)
                    {
                        if ((A(1) & Flag(position)) != 0)
                            _cleared.Add(cmd + ":" + position);
                    }
                    Reply(A(1), 1);
                    break;
                case 0x09: // download fault / start / RPM band log
                case 0x0A:
                case 0x26:
                    var log = Log(cmd, A(1));
                    Paged(Cat(new[] { A(1) }, U16(log.Length)), log);
                    break;
                case 0x0B: // fault / start log length
                case 0x0C:
                    Reply(Cat(new[] { A(1) }, U16(Log((byte)(cmd - 2), A(1)).Length)));
                    break;
                case 0x0D: gatt.Broadcast = A(1) != 0; Reply(1); break;
                case 0x10: // trip log A / B
                case 0x11:
                    var position1 = Position(A(1));
                    var trip = _cleared.Contains((cmd - 2) + ":" + position1) ? null : Find(Engine(position1), cmd == 0x10 ? "tripA" : "tripB");
                    Reply(Cat(new byte[] { A(1), 0, 0 }, U32(Num(Find(trip, "minutes"))), U16((int)Num(Find(trip, "meanFuelFlow"))), U32(Num(Find(trip, "fuelUsed")))));
                    break;
                case 0x13: Reply(U32(_shutdownDelay)); break;
                case 0x14: _shutdownDelay = w.Length >= 5 ? BitConverter.ToUInt32(w, w.Length - 4) : A(1); Reply(1); break;
                case 0x17: Reply(w.Length > 1 ? A(1) : (byte)0xFF, 1); break;
                case 0x1B: _currentPage = A(1); Reply(1); break;
                case 0x1C: Reply(_currentPage); break;
                case 0x1D: _startupPage = A(1); Reply(1); break;
                case 0x1E: Reply(_startupPage); break;
                case 0x1F: // save all / one config page(s)
                case 0x20: _editingPage = false; Reply(1); break;
                case 0x21: _pages.ForEach(p => p.Clear()); _editingPage = true; Reply(1); break;
                case 0x22: Page(A(1)).Clear(); _editingPage = true; Reply(1); break;
                case 0x23: // read channel config: page, channel 1-15
                    var ids = Page(A(1));
                    var id = A(2) >= 1 && A(2) <= ids.Count ? ids[A(2) - 1] : (ushort)0;
                    var config = gatt.Channels.Values.SelectMany(c => c).FirstOrDefault(c => BitConverter.ToUInt16(c, 0) == id)
                                 ?? Cat(U16(id), new byte[] { 0x0F, 0, 0, 0 });
                    Reply(Cat(new[] { A(1), A(2) }, config));
                    break;
                case 0x24: Reply((byte)EngineBits(e => true)); break;
                case 0x27: Reply(_applicationType); break;
                case 0x28: // read page channel ids: [0x28, page, 1] or [0x28, first, last, 1]
                    int first = A(1), last = w.Length >= 4 ? A(2) : A(1);
                    var table = new List<byte>();
                    for (var p = first; p <= last && p < _pages.Count; p++)
                    {
                        for (var k = 0; k < SlotsPerPage; k++)
                            table.AddRange(Cat(new[] { (byte)p, (byte)k }, U16(k < _pages[p].Count ? _pages[p][k] : 0)));
                    }
                    Paged(Cat(U16(table.Count + 2), new[] { (byte)first, (byte)last }), table.ToArray());
                    break;
                case 0x29: // DFM [engine, request, function, lsb, msb]: the function's next status from "dfm"
                    var steps = Find(Find(_root, "dfm"), A(3).ToString()) as JsonArray;
                    _dfmSteps.TryGetValue(A(3), out var step);
                    _dfmSteps[A(3)] = step + 1;
                    var status = steps == null || steps.Count == 0 ? null : steps[Math.Min(step, steps.Count - 1)] as JsonArray;
                    Reply(A(1), A(3), (byte)Num(status?[0]), status == null ? (byte)0x01 : (byte)Num(status[1]));
                    break;
                case 0x31: // reboot: the link drops, the module is back 2 s later
                    Reply(1);
                    Task.Delay(200).ContinueWith(_ =>
                    {
                        GoAway();
                        Task.Delay(2000).ContinueWith(__ => ComeBack());
                    });
                    break;
                default: Reply(0); break;
            }
        }

        /// <summary>A user var read [idLo, idHi, 0] or write [idLo, idHi, 1, value…]; anything shorter is ignored.</summary>
        void UserVar(SimulatedGatt gatt, BluetoothGattCharacteristic characteristic, byte[] w)
        {
            if (w.Length < 3)
                return;
            var id = BitConverter.ToUInt16(w, 0);
            Items.TryGetValue(id, out var item);
            var head = new byte[] { 0, w[0], w[1] };
            if (w[2] == 0 && item != null)
            {
                var payload = UserVarValue(item);
                foreach (var packet in Pages(Cat(head, new[] { IndicationType }, U16(payload.Length)), payload))
                    gatt.Notify(characteristic, packet);
                return;
            }
            if (w[2] == 1 && item != null)
                _written[id] = item.IsString ? w.Skip(3).ToArray() : Raw(item, ReadInt(w.Skip(3).ToArray(), item.Signed));
            gatt.Notify(characteristic, Cat(head, new[] { ResponseType, (byte)(w[2] == 1 && item != null ? 1 : 0) }));
        }

        /// <summary>
        /// A 6-byte channel config [idLo, idHi, engines | rate…]: the channel streams on this
        /// characteristic, or stops when no engine is set. After a page erase the current page
        /// takes the same change.
        /// </summary>
        void ChannelConfig(SimulatedGatt gatt, string uuid, byte[] config)
        {
            var id = BitConverter.ToUInt16(config, 0);
            var on = (config[2] & 0x0F) != 0;
            if (!gatt.Channels.TryGetValue(uuid, out var list))
                gatt.Channels[uuid] = list = new List<byte[]>();
            list.RemoveAll(c => BitConverter.ToUInt16(c, 0) == id);
            if (on)
                list.Add(config);
            if (_editingPage)
            {
                var page = Page(_currentPage);
                page.Remove(id);
                if (on)
                    page.Add(id);
            }
        }

        byte[] UserVarValue(DataItem item)
        {
            if (_written.TryGetValue(item.Id, out var written))
                return written;
            if (item.Id == 10000)
                return EngineFlags(item, "active");
            if (item.Id == 4042)
                return EngineFlags(item, "changed");

            // As the app sorts them: a name with an engine digit is that engine's, the rest are general.
            JsonNode source;
            string field = item.Name;
            var digit = Enumerable.Range(1, 4).FirstOrDefault(i => item.Name.Contains(i.ToString()));
            if (digit > 0)
            {
                source = Engine(digit);
                field = Norm(item.Name).Replace("engine" + digit, "").Replace(digit.ToString(), "");
                if (source == null)
                    return item.IsString ? new byte[1] : new byte[item.Size];
            }
            else
            {
                source = Find(_root, "general");
            }
            var node = Find(source, field) ?? Find(source, item.Id.ToString());
            return item.IsString ? Encoding.UTF8.GetBytes(Str(node) ?? "") : Encode(item, ValueAt(node));
        }

        byte[] ChannelPacket(ushort id)
        {
            if (!Items.TryGetValue(id, out var item))
                return null;
            if (id == 10000)
                return Cat(U16(id), EngineFlags(item, "active"));
            if (item.Size == 0 || 2 + 4 * item.Size > Packet)
                return null;
            var packet = new List<byte>(U16(id));
            for (var position = 1; position <= 4; position++)
            {
                var engine = Engine(position);
                packet.AddRange(engine != null && Bool(Find(engine, "active"), true) ? Encode(item, ChannelValue(engine, item)) : new byte[item.Size]);
            }
            return packet.ToArray();
        }

        double ChannelValue(JsonNode engine, DataItem item)
        {
            var values = Find(engine, "values");
            var node = Find(values, item.Id.ToString()) ?? Find(values, item.Name);
            if (node == null && item.Id == 150)
                return Num(Find(engine, "hours")) * 60;
            return ValueAt(node);
        }

        /// <summary>A number, or a list of numbers stepped through every "stepSeconds" of the module's clock.</summary>
        double ValueAt(JsonNode node) =>
            node is JsonArray list && list.Count > 0
                ? Num(list[(int)(Elapsed / Math.Max(Num(Find(_root, "stepSeconds"), 1), 0.001)) % list.Count])
                : Num(node);

        /// <summary>The payload of a fault (0x09), start (0x0A) or RPM band (0x26) log.</summary>
        byte[] Log(byte cmd, byte flag)
        {
            var position = Position(flag);
            var engine = Engine(position);
            var version = Version(Find(Find(_root, "module"), "logVersion") ?? JsonValue.Create("1.0")).Take(2).ToArray();
            var runtime = Item(150, "t_uint4");
            var log = new List<byte>(version);
            if (cmd == 0x26)
            {
                var bands = Find(engine, "runtimeBands") as JsonArray ?? new JsonArray();
                for (var i = 0; i < bands.Count; i++)
                {
                    log.Add((byte)Num(Find(bands[i], "index"), i));
                    log.AddRange(Encode(Item(311, "t_uint1"), Num(Find(bands[i], "low"))));
                    log.AddRange(Encode(Item(312, "t_uint1"), Num(Find(bands[i], "high"))));
                    log.AddRange(Encode(Item(310, "t_uint4"), Num(Find(bands[i], "hours")) * 60));
                }
                return log.ToArray();
            }

            log.AddRange(Fixed(Str(Find(engine, "softwareId")), 13));
            log.AddRange(Fixed(Str(Find(engine, "serialNumber")), 12));
            if (_cleared.Contains((cmd - 2) + ":" + position))
                return log.ToArray();
            foreach (var entry in Find(engine, cmd == 0x09 ? "faultLog" : "starts") as JsonArray ?? new JsonArray())
            {
                if (cmd == 0x0A)
                    log.AddRange(Encode(runtime, Num(entry) * 60));
                else if (Find(entry, "spn") != null)
                    log.AddRange(Cat(new byte[] { 0x01 }, Universal(entry), Encode(runtime, Num(Find(entry, "hours")) * 60)));
                else
                    log.AddRange(Cat(new byte[] { 0x02 }, U16((int)Num(Find(entry, "faultId"))), Encode(runtime, Num(Find(entry, "hours")) * 60)));
            }
            return log.ToArray();
        }

        /// <summary>The 7-byte packed universal fault: FMI 3, action 9, long 11, short 12, failure type 7, SPN 14 bits.</summary>
        static byte[] Universal(JsonNode fault)
        {
            ulong F(string name, int bits, int shift) => ((ulong)Num(Find(fault, name)) & ((1UL << bits) - 1)) << shift;
            var word = F("fmi", 3, 0) | F("actionId", 9, 3) | F("longId", 11, 12) | F("shortId", 12, 23) | F("failureTypeId", 7, 35) | F("spn", 14, 42);
            return BitConverter.GetBytes(word).Take(7).ToArray();
        }

        /// <summary>A per-engine flag item (active 10000, changed 4042): each engine's bit placed as the item's Bits say.</summary>
        byte[] EngineFlags(DataItem item, string state) => Raw(item, EngineBits(e => Bool(Find(e, state), state == "active"), item));

        long EngineBits(Func<JsonNode, bool> on, DataItem item = null)
        {
            long bits = 0;
            for (var position = 1; position <= 4; position++)
            {
                var engine = Engine(position);
                if (engine == null || !on(engine))
                    continue;
                var bit = item?.Bits.FirstOrDefault(b => b.Name.EndsWith(position.ToString()));
                bits |= 1L << (bit?.Name != null ? bit.Value.Start : position - 1);
            }
            return bits;
        }

        JsonNode Engine(int position)
        {
            var engines = Find(_root, "engines") as JsonArray ?? new JsonArray();
            for (var i = 0; i < engines.Count; i++)
            {
                if ((int)Num(Find(engines[i], "position"), i + 1) == position)
                    return engines[i];
            }
            return null;
        }

        List<ushort> Page(int page)
        {
            while (_pages.Count <= page)
                _pages.Add(new List<ushort>());
            return _pages[page];
        }

        DataItem Item(ushort id, string type) => Items.TryGetValue(id, out var item) ? item : new DataItem { Id = id, Name = "", Type = type, Gain = 1 };

        static int Flag(int position) => position >= 1 ? 1 << (position - 1) : 0;

        static int Position(byte flag) => Enumerable.Range(1, 4).FirstOrDefault(p => (flag & Flag(p)) != 0);

        /// <summary>"a.b.c-d" as the four bytes the app prints back as a.b.c-d.</summary>
        static byte[] Version(JsonNode node) =>
            (Str(node) ?? "").Split('.', '-').Select(n => byte.TryParse(n, out var b) ? b : (byte)0).Concat(new byte[4]).Take(4).ToArray();

        static byte[] Encode(DataItem item, double value) =>
            item.IsString ? Encoding.UTF8.GetBytes(value.ToString(System.Globalization.CultureInfo.InvariantCulture))
                          : Raw(item, (long)Math.Round(value / (item.Gain == 0 ? 1 : item.Gain)));

        static byte[] Raw(DataItem item, long raw) => BitConverter.GetBytes(raw).Take(item.Size).ToArray();

        static long ReadInt(byte[] bytes, bool signed)
        {
            var n = Math.Min(bytes.Length, 8);
            long value = 0;
            for (var i = n - 1; i >= 0; i--)
                value = (value << 8) | bytes[i];
            if (signed && n > 0 && n < 8 && (bytes[n - 1] & 0x80) != 0)
                value -= 1L << (8 * n);
            return value;
        }

        static byte[] Fixed(string text, int length) => Encoding.UTF8.GetBytes(text ?? "").Concat(new byte[length]).Take(length).ToArray();

        /// <summary>A reply in 20-byte packets: the head and as much payload as fits, then [n, next 19 bytes…].</summary>
        static IEnumerable<byte[]> Pages(byte[] head, byte[] payload)
        {
            var first = Math.Min(payload.Length, Packet - head.Length);
            yield return Cat(head, payload.Take(first).ToArray());
            for (int at = first, page = 1; at < payload.Length; at += Packet - 1, page++)
                yield return Cat(new[] { (byte)page }, payload.Skip(at).Take(Packet - 1).ToArray());
        }

        static byte[] U16(int value) => BitConverter.GetBytes((ushort)value);

        static byte[] U32(double value) => BitConverter.GetBytes((uint)value);

        static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
    }
}
