using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Mercury.Licensing.Infrastructure.Models;
using MobileDiagnosticApp.Core.Contracts;
using MobileDiagnosticApp.Core.Extensions;
using MobileDiagnosticApp.Core.Models.BLE;
using MobileDiagnosticApp.Core.Models.Engine;
using MobileDiagnosticApp.Core.Models.Enums;
using MobileDiagnosticApp.Core.Models.Faults;
using MobileDiagnosticApp.Core.Services;
using MobileDiagnosticApp.Core.Services.Helpers;
using MobileDiagnosticApp.Core.Services.License;
using Xamarin.Forms;
using Xunit;
using CoreLicense = MobileDiagnosticApp.Core.Models.License.License;

// BluetoothHelper and ModuleDataHelper keep their reassembly state in statics, and their logging
// goes through DependencyService: one class, with the other users of the headless Forms.
[Collection("XamarinForms")]
public class CoreTests
{
    public CoreTests() => Forms.Init(new Android.App.Activity(), null);

    static BLECharacteristicData Packet(params byte[] data) => new BLECharacteristicData { Data = data };

    static byte[] Concat(byte[] head, string text, int from, int count) =>
        head.Concat(Encoding.UTF8.GetBytes(text).Skip(from).Take(count)).ToArray();

    [Fact]
    public void LegacyAndUniversalFaultsAreDecodedFromTheirBytes()
    {
        // Legacy: type 2 / engine flag 1, active, fault id 0x0257.
        var legacy = FaultFactory.GetFault(new byte[] { 0x12, 0x01, 0x57, 0x02 });
        Assert.IsType<LegacyFault>(legacy);
        Assert.Equal((FaultType.Legacy, Engine.Engine1, true, 599), (legacy.FaultType, legacy.Position, legacy.IsActive, legacy.FaultId));

        // Universal: type 1 / engine flag 2, active, then the 56-bit LE word
        // FMI 3 | action 5 << 3 | long 100 << 12 | short 200 << 23 | failure type 7 << 35 | SPN 1234 << 42.
        var universal = (UniversalFault)FaultFactory.GetFault(new byte[] { 0x21, 0x01, 0x2B, 0x40, 0x06, 0x64, 0x38, 0x48, 0x13 });
        Assert.Equal((FaultType.Universal, Engine.Engine2, true), (universal.FaultType, universal.Position, universal.IsActive));
        Assert.Equal((3, 5, 100, 200, 7, 1234), ((int)universal.FaultSeverity, (int)universal.ActionId, (int)universal.LongId, (int)universal.ShortId, (int)universal.FailureTypeId, universal.FaultId));

        // Inactive flag, and a length that is neither format.
        Assert.False(FaultFactory.GetFault(new byte[] { 0x42, 0x00, 0x57, 0x02 }).IsActive);
        Assert.Null(FaultFactory.GetFault(new byte[] { 0x12, 0x01, 0x57 }));
    }

    [Fact]
    public void UserVarRequestIsBuiltForTheLastCharacteristicAndRepliesAreParsed()
    {
        var service = new GATTService { Uuid = "svc", Characteristics = new[] { new GATTServiceCharacteristic { Uuid = "c0" }, new GATTServiceCharacteristic { Uuid = "uservar" } } };
        Assert.Equal("uservar", BluetoothHelper.BuildBCI(service).CharacteristicUUID);
        // Value bytes of a write: the entry divided by the gain, LE; one-byte types go as two bytes.
        var fuel = new SmartCraftDataItem { UniversalId = 5101, Type = DataItemType.t_uint2, Gain = 0.5 };
        Assert.Equal(new byte[] { 0x2C, 0x01 }, BluetoothHelper.ParseUserVarEntry(fuel, "150", DataType.Decimal));
        Assert.Equal(new byte[] { 0x07, 0x00 }, BluetoothHelper.ParseUserVarEntry(new SmartCraftDataItem { Type = DataItemType.t_uint1, Gain = 1 }, "7", DataType.Decimal));
        Assert.Equal("-2", BluetoothHelper.FormatUserVar(new byte[] { 0xFE, 0xFF, 0xFF }, new SmartCraftDataItem { Type = DataItemType.t_sint3, Gain = 1 }));

        var active = new SmartCraftDataItem
        {
            UniversalId = 10000, Type = DataItemType.t_Flag, Gain = 1,
            Bits = new List<DataItemBits> { new DataItemBits(0, 1, "1"), new DataItemBits(1, 1, "2"), new DataItemBits(2, 1, "3"), new DataItemBits(3, 1, "4") }
        };
        var softwareId = new SmartCraftDataItem { UniversalId = 5001, Type = DataItemType.t_string, Gain = 1 };
        var items = new List<SmartCraftDataItem> { active, softwareId, fuel };

        // Indication [page 0, id LE, type, length LE, value]: engines 1 and 3 active.
        Assert.Equal("1=1, 2=0, 3=1, 4=0", BluetoothHelper.ParseUserVar(new byte[] { 0x00, 0x10, 0x27, 0x00, 0x01, 0x00, 0x05 }, items));

        // 20 bytes of text: a full first packet (14 bytes) and a continuation [1, 6 bytes].
        const string text = "SW0123456789ABCDEFGH";
        Assert.Equal("more", BluetoothHelper.ParseUserVar(Concat(new byte[] { 0x00, 0x89, 0x13, 0x00, 0x14, 0x00 }, text, 0, 14), items));
        Assert.Equal(text, BluetoothHelper.ParseUserVar(Concat(new byte[] { 0x01 }, text, 14, 6), items));

        // A continuation out of order, a write refused, a length that does not match the packet.
        BluetoothHelper.ParseUserVar(Concat(new byte[] { 0x00, 0x89, 0x13, 0x00, 0x14, 0x00 }, text, 0, 14), items);
        Assert.Equal("OutofOrder", BluetoothHelper.ParseUserVar(Concat(new byte[] { 0x02 }, text, 14, 6), items));
        Assert.Equal("Failure", BluetoothHelper.ParseUserVar(new byte[] { 0x00, 0xED, 0x13, 0x01, 0x00 }, items));
        Assert.Equal("WrongSize", BluetoothHelper.ParseUserVar(new byte[] { 0x00, 0xED, 0x13, 0x00, 0x02, 0x00, 0x2C, 0x01, 0x00 }, items));
    }

    [Fact]
    public void ChannelConfigBytesCarryIdEngineMaskRateSamplesAndLimits()
    {
        // Id 232 = E8 00; rate 37 = 0x25: low nibble 5 over mask 0xF, 0x02 under samples 1 << 6.
        var channel = new ChannelConfigInfo { UniversalId = 232, Rate = 37, Samples = 1, Min = 2, Max = 3 };
        Assert.Equal(new byte[] { 0xE8, 0x00, 0x5F, 0x42, 0x02, 0x03 }, ChannelConfigBuilder.BuildConfigBytes(channel, 4));
        Assert.Equal(new byte[] { 0xE8, 0x00, 0x57, 0x42, 0x02, 0x03 }, ChannelConfigBuilder.BuildConfigBytes(channel, 3));
        Assert.Equal(new byte[] { 0xE8, 0x00, 0x50, 0x42, 0x02, 0x03 }, ChannelConfigBuilder.BuildZeroConfigBytes(channel, 4));
        Assert.Equal("E8-00-5F-42-02-03", ChannelConfigBuilder.BuildConfigHexString(channel, 4));
    }

    [Fact]
    public async Task EngineDataReachesEachChannelWithADataItemAndTheFuelEventFollowsTheThreeFuelChannels()
    {
        SmartCraftDataItem Item(uint id, string name) => new SmartCraftDataItem { UniversalId = id, Name = name, Type = DataItemType.t_uint2, Gain = 1, Units = "NA" };
        var items = new List<SmartCraftDataItem> { Item(1, "RPM"), Item(20, "Fuel Burned Trip A"), Item(10, "Fuel Flow Total"), Item(21, "Fuel Remaining") };
        // Channel 999 has no data item.
        var helper = new EngineDataHelper(new uint[] { 999, 1, 20, 10, 21 }.Select(id => new BLECharacteristicInfo { ID = id }).ToList(), items);
        var seen = new List<EngineChannelType>();
        helper.NewEngineData += (sender, e) => seen.Add(e.Channel);
        // [channel id LE, a value for each of the four engines]
        foreach (ushort id in new ushort[] { 1, 20, 10, 21 })
            await helper.UpdateEngineData(Packet(BitConverter.GetBytes(id).Concat(new byte[8]).ToArray()));
        helper.UnsubscribeFromMessages();
        Assert.Equal(new[] { EngineChannelType.RPM, EngineChannelType.FuelFlowTotal, EngineChannelType.FuelRemaining, EngineChannelType.Fuel }, seen);
    }

    [Fact]
    public void ModuleRepliesGiveVersionsAndPagedStrings()
    {
        Assert.Equal("1.4.0-12", ModuleDataHelper.ProcessCommand(Packet(0x00, 0x01, 1, 4, 0, 12)));
        Assert.Equal("commanderror", ModuleDataHelper.ProcessCommand(Packet(0x00, 0x02, 1, 4, 0)));

        // [0, cmd, length LE, text]: 8 bytes fit one packet.
        Assert.Equal("CAL-0001", ModuleDataHelper.ProcessCommand(Packet(Concat(new byte[] { 0x00, 0x04, 0x08, 0x00 }, "CAL-0001", 0, 8))));

        // 17 bytes: a full first packet of 16 and a continuation [1, 1 byte].
        const string serial = "SIM00000000000042";
        Assert.Equal("more", ModuleDataHelper.ProcessCommand(Packet(Concat(new byte[] { 0x00, 0x16, 0x11, 0x00 }, serial, 0, 16))));
        Assert.Equal(serial, ModuleDataHelper.ProcessCommand(Packet(Concat(new byte[] { 0x01 }, serial, 16, 1))));

        // Pages out of order, and a single packet whose length disagrees with its size.
        ModuleDataHelper.ProcessCommand(Packet(Concat(new byte[] { 0x00, 0x16, 0x11, 0x00 }, serial, 0, 16)));
        Assert.Equal("commanderror", ModuleDataHelper.ProcessCommand(Packet(Concat(new byte[] { 0x02 }, serial, 16, 1))));
        Assert.Equal("commanderror", ModuleDataHelper.ProcessCommand(Packet(Concat(new byte[] { 0x00, 0x04, 0x09, 0x00 }, "CAL-0001", 0, 8))));
    }

    [Fact]
    public void TheLastCharacterIsTrimmedAndEverySensorHasAName()
    {
        Assert.Equal(("abb", "a"), ("abbb".TrimLastCharacter(), "aa".TrimLastCharacter()));
        Assert.All(Enum.GetValues<OptionalSensors>(), s => Assert.NotEmpty(OptionalSensor.GetOptionalSensorName(s)));
    }
}

// The settings and the licence are kept in the Realm files under HOME, which these tests point at
// a temp folder: run them alone.
[CollectionDefinition("CoreStorage", DisableParallelization = true)]
public class CoreStorageCollection
{
}

[Collection("CoreStorage")]
public class CoreStorageTests : IDisposable
{
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _home = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"));

    public CoreStorageTests()
    {
        Forms.Init(new Android.App.Activity(), null);
        Directory.CreateDirectory(_home);
        Environment.SetEnvironmentVariable("HOME", _home);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        Directory.Delete(_home, true);
    }

    [Fact]
    public void FuelIsShownInTheGallonsOfTheChosenUnits()
    {
        var settings = DependencyService.Get<IUserSettings>();
        bool? sentMetric = null;
        MessagingCenter.Subscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated, (s, isMetric) => sentMetric = isMetric);

        // Never set: imperial (US gallons). 10 L * 0.264172 = 2.64 -> 2.6; 2.6 gal * 3.78541178 = 9.842 L.
        Assert.Equal(2.6, FuelUnitConverters.ConvertLitersToDisplayDouble(10));
        Assert.Equal(9.842, FuelUnitConverters.ConvertDisplayDoubleToLiters(2.6), 3);

        // UK gallons: 10 L * 0.219969 = 2.2; 2.2 gal * 4.54609 = 10.001 L.
        settings.UnitsOfMeasureSelection = UnitsOfMeasure.ImperialUK;
        Assert.Equal(2.2, FuelUnitConverters.ConvertLitersToDisplayDouble(10));
        Assert.Equal(10.001, FuelUnitConverters.ConvertDisplayDoubleToLiters(2.2), 3);
        Assert.False(sentMetric);

        // Metric, also as a fresh settings object reads it back from the store.
        settings.UnitsOfMeasureSelection = UnitsOfMeasure.Metric;
        Assert.True(sentMetric);
        Assert.True(new UserSettings().IsMetric);
        Assert.Equal(10.3, FuelUnitConverters.ConvertLitersToDisplayDouble(10.26));
        MessagingCenter.Unsubscribe<UserSettings, bool>(this, UserSettings.Messages.UnitsOfMeasureUpdated);
    }

    [Fact]
    public void LicenceDatesSavedUnderOneCultureLoadUnderAnother()
    {
        var storage = new LicenseStorageService();
        var saved = new CoreLicense { DealerNumber = "12345", ExpirationDate = new DateTime(2027, 3, 4), LastValidationDate = new DateTime(2026, 12, 1), Status = LicenseStatus.CheckInRequired };
        var culture = CultureInfo.CurrentCulture;
        try
        {
            // Thai uses the Buddhist calendar, German "." between date parts.
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            storage.Save(saved);
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var loaded = storage.Load();
            Assert.Equal((saved.ExpirationDate, saved.LastValidationDate, default(DateTime)), (loaded.ExpirationDate, loaded.LastValidationDate, loaded.ExtensionStartDate));
            Assert.Equal(("12345", LicenseStatus.CheckInRequired), (loaded.DealerNumber, loaded.Status));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
