/*
 * Stores a boat profile with its session, engines, runtime bands and faults through the Realm data
 * layer. It then reads them back after the files are copied to a fresh HOME, removes them, and
 * checks they are gone. Every HOME is a numbered folder under one temp root: the constructor makes
 * the first, each Reopen copies the current files into the next and points HOME at it, and Dispose
 * restores the old HOME and deletes the root. The helper and factory are built once per test and
 * used across all reopens.
 */
using System;
using System.IO;
using System.Linq;
using GenericDataAccess;
using GenericDataAccess.Faults;
using GenericDataAccess.Profile;
using RealmDAL;
using Xunit;

// The database files lie under HOME, which these tests point at temp folders: run them alone.
[CollectionDefinition("RealmDal", DisableParallelization = true)]
public class RealmDalCollection
{
}

[Collection("RealmDal")]
public class RealmDalTests : IDisposable
{
    /// <summary>
    /// Read before any HOME is set, so Dispose can put back the process-wide value.
    /// </summary>
    readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
    readonly string _root = Path.Combine(Path.GetTempPath(), "realmdal-" + Guid.NewGuid().ToString("N"));
    readonly IRepositoryHelper _helper = new RealmRepositoryHelper();
    readonly IDataObjectFactory _factory = new RealmObjectFactory();
    /// <summary>
    /// Counts the HOME folders made so far; it names them 0, 1, 2 in turn under the root.
    /// </summary>
    int _homes;

    public RealmDalTests() => NewHome(null);

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _oldHome);
        // Removes every numbered HOME at once, since all of them lie under this root.
        Directory.Delete(_root, true);
    }

    // A fresh HOME holding a copy of the files written so far: the database is opened again from them.
    void NewHome(string copyFrom)
    {
        // The post-increment gives the first call folder 0, and each later call the next number.
        var home = Path.Combine(_root, (_homes++).ToString());
        Directory.CreateDirectory(home);
        if (copyFrom != null)
            foreach (var file in Directory.GetFiles(copyFrom, "*", SearchOption.AllDirectories))
            {
                // Keeps each file at the same relative path, including subfolders, so the copy has
                // the layout the database expects.
                var target = Path.Combine(home, Path.GetRelativePath(copyFrom, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        Environment.SetEnvironmentVariable("HOME", home);
    }

    /// <summary>
    /// The earlier folder is left as it was, so each reopen reads a snapshot of the files as they
    /// stood at that moment.
    /// </summary>
    void Reopen() => NewHome(Environment.GetEnvironmentVariable("HOME"));

    /// <summary>
    /// The two kinds of fault differ in the value passed before "Failure" (1 or 2); the lookups
    /// below pass that value back to GetFault.
    /// </summary>
    IStoredFault Fault(string sessionId, string key, double? runtime = null) => runtime == null
        ? _factory.CreateStoredFault("{}", sessionId, key, 7, false, "SW1", 1, 2, 3, 4, 1, "Failure", "Type", "Stop", "Low oil", "Long", 5, true, new DateTimeOffset(2024, 5, 1, 10, 0, 0, TimeSpan.FromHours(2)), 100, "")
        : _factory.CreateStoredFault("{}", sessionId, key, 7, false, "SW1", 1, 2, 3, 4, 2, "Failure", "Type", "Stop", "Low oil", "Long", 5, true, DateTimeOffset.UtcNow, runtime.Value, 100, "");

    [Fact]
    public void ProfileWithSessionEnginesBandsAndFaultsIsStoredReadBackFromTheFileAndRemoved()
    {
        var profile = _factory.CreateBoatProfile("AA:BB:CC", "Sea Breeze", "user", 1);
        profile.Save();
        var session = _factory.CreateProfileSession(profile.Id);
        session.Save();
        session.SetSessionName("Morning run");
        session.SetEnginesSeen(true, true, false, false);
        for (int i = 1; i <= 4; i++)
            _factory.CreateEngineInfo(session.Id, i, "user", 1).Save();
        var engine = session.GetEngineInfo(1);
        engine.SetSerialNumber("SN-1", true);
        engine.SetRuntime(12.5);
        foreach (var band in new[] { _factory.CreateRuntimeBand(0, 0, 999, 30), _factory.CreateRuntimeBand(1, 1000, 1999, 5), _factory.CreateRuntimeBand(1, 1000, 1999, 45) })
        {
            band.Save();
            // Band indexes 0, 1, 1: the read-back list has two bands, (0, 999, 30) and (1000,
            // 1999, 45).
            engine.AddRuntimeBand(band); // the second band of index 1 replaces the first
        }
        var live = Fault(session.Id, "P0100");
        live.Save();
        live.IncreaseCount(DateTimeOffset.UtcNow);
        Fault(session.Id, "P0200", 33.5).Save();

        Reopen();
        var read = _helper.GetByKey<IBoatProfile>(profile.Id);
        // A different instance shows that the profile came from the copied files, not from the
        // objects still held in memory.
        Assert.NotSame(profile, read);
        Assert.Equal(("AA:BB:CC", "Sea Breeze"), (read.ModuleId, read.ModuleName));
        var readSession = Assert.Single(_helper.GetSessionsForProfile(profile.Id));
        Assert.Equal(("Morning run", true, true, false), (readSession.SessionName, readSession.Engine1Seen, readSession.Engine2Seen, readSession.Engine3Seen));
        var readEngine = readSession.GetEngineInfo(1);
        Assert.Equal(("SN-1", true, 12.5), (readEngine.SerialNumber, readEngine.IsVerifiedSerialNumber, readEngine.Runtime));
        Assert.NotNull(readSession.GetEngineInfo(4));
        Assert.Equal(new[] { (0, 999, 30), (1000, 1999, 45) }, readEngine.GetRuntimeBands().OrderBy(b => b.Index).Select(b => (b.RpmLow, b.RpmHigh, b.TimeInMinutes)));
        var readLive = _helper.GetFault(session.Id, "P0100", 1);
        // Saved with one occurrence and increased once, so the count reads back as 2.
        Assert.Equal((2, "Low oil"), (readLive.FaultCount, readLive.ShortText));
        Assert.True(_helper.GetFault(session.Id, "P0200", 2, 33.5).RetrievedFromLog);
        Assert.Equal(2, readSession.Faults.Count);

        // Only the profile and the faults are removed here; the asserts below expect the session
        // and its engines to go with the profile.
        read.Remove();
        foreach (var fault in readSession.Faults)
            fault.Remove();
        Reopen();
        Assert.Null(_helper.GetByKey<IBoatProfile>(profile.Id));
        Assert.Null(_helper.GetByKey<IProfileSession>(session.Id));
        Assert.Null(readSession.GetEngineInfo(1));
        Assert.Null(_helper.GetFault(session.Id, "P0100", 1));
        Assert.Empty(_helper.GetAllFromRepository<IStoredFault>());
    }
}
