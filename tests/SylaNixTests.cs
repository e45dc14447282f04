/*
 * Runs xUnit tests against services taken from the common service locator, after the constructor
 * has run the bootstrapper for each test. The settings, utility, crypto, cache and id-map tests
 * call those services directly and check round trips and what they give back on bad input. The
 * remaining tests build a VXSystem through VxSession and fill it with cameras, clips, users,
 * situations or exports. Each hands that system to the service through Session, then asserts on
 * what the service returns and on what it leaves in that same system object. Settings and the id
 * file on disk outlive a run, so the tests that change them write a usable state back at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using CPPCli;
using SylaNix.Services.Cache;
using SylaNix.Services.Crypto;
using SylaNix.Services.IdManager;
using SylaNix.Services.Rtsp;
using SylaNix.Services.VxSdk;
using SylaNix.Services.VxSdk.Types;
using SylaNix.Types;
using Const = SylaNix.Services.VxSdk.Types.Const;
using Xunit;
using static SylaNix.Services.VxSdk.Types.Primitives;

public class SylaNixTests
{
    private static readonly VxInfo Info = new VxInfo { Host = "localhost", Port = 443, Username = "ada", Password = "secret" };

    /// <summary>
    /// xUnit builds a new instance for each test, so the bootstrapper runs again before every test
    /// method.
    /// </summary>
    public SylaNixTests()
    {
        new TelveRix.Bootstrapper().Run();
    }

    private static T Get<T>() => ServiceLocator.Current.GetInstance<T>();

    /// <summary>
    /// Every test that uses this shares the static Info, and the returned service reads the given
    /// system, so later changes to that system show up in its answers.
    /// </summary>
    private static IVxSdkSvc Session(VXSystem system) => VxSession.LoggedIn(Get<IVxSdkSvc>(), system, Info);

    [Fact]
    public void SettingsRoundTripThroughUtils()
    {
        SettingsInfo original = Utils.I.GetSettingsInfo();
        // The settings are saved to storage, so the original values are written back in finally
        // even when an assertion fails.
        try
        {
            Utils.I.SetSettingsInfo(new SettingsInfo { VxHost = "vx.example.test", VxPort = 8443, WebPort = 9123 });
            // Reload drops the settings class's in-memory values and rereads the persisted ones,
            // so the next read shows what SetSettingsInfo actually stored.
            SylaNix.Properties.Settings.Default.Reload();

            SettingsInfo read = Utils.I.GetSettingsInfo();
            Assert.Equal(("vx.example.test", (ushort)8443, (ushort)9123), (read.VxHost, read.VxPort, read.WebPort));
        }
        finally
        {
            Utils.I.SetSettingsInfo(original);
        }
    }

    [Fact]
    public void UtilsBase64AndSerializeRules()
    {
        Assert.Equal("user:pw", Utils.I.FromBase64(Utils.I.ToBase64("user:pw")));
        // Input that is not valid base64 yields an empty string instead of an exception.
        Assert.Equal(string.Empty, Utils.I.FromBase64("not base64!"));
        Assert.Equal("online", Utils.I.Serialize(States.Online));
    }

    [Fact]
    public void CryptoEncryptsDecryptsAndAnswersEmptyOnFailure()
    {
        var crypto = Get<ICryptoSvc>();

        string encrypted = crypto.EncryptString(crypto.ToSecureString("p@ssw0rd"));

        Assert.NotEqual("p@ssw0rd", encrypted);
        Assert.Equal("p@ssw0rd", crypto.ToInsecureString(crypto.DecryptString(encrypted)));
        // Text that was never encrypted decrypts to an empty SecureString rather than throwing.
        Assert.Equal(0, crypto.DecryptString("garbage").Length);
    }

    [Fact]
    public async Task CacheAddsGetsClearsAndRefuses()
    {
        var cache = Get<ICacheSvc>();
        // The locator gives back one shared cache instance, so entries added through one reference
        // are seen by any later caller.
        Assert.Same(cache, Get<ICacheSvc>());

        await cache.AddOrUpdate("k1", "v1");
        await cache.AddOrUpdateNoExpiration("k2", "v2");
        Assert.Equal(("v1", "v2"), (await cache.Get<string>("k1"), await cache.Get<string>("k2")));

        // Clear removes entries with and without expiration alike.
        await cache.Clear();
        Assert.Null(await cache.Get<string>("k1"));
        Assert.Null(await cache.Get<string>("k2"));

        // A whitespace or empty key, a null value and a zero value are all refused with
        // ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => cache.AddOrUpdate(" ", "v"));
        await Assert.ThrowsAsync<ArgumentException>(() => cache.AddOrUpdate<string>("k", null));
        await Assert.ThrowsAsync<ArgumentException>(() => cache.AddOrUpdateNoExpiration("k", 0));
        await Assert.ThrowsAsync<ArgumentException>(() => cache.Get<string>(""));
    }

    [Fact]
    public async Task IdMapGoesBothWaysAndSurvivesSaveAndLoad()
    {
        var ids = Get<IIdManagerSvc>();
        string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();

        int a = await ids.Add(first);
        int b = await ids.Add(second);

        // Ids are handed out one after another, and adding a known string again returns its
        // existing id.
        Assert.Equal(a + 1, b);
        Assert.Equal(a, await ids.Add(first));
        Assert.Equal((b, second), (await ids.Get(second), await ids.Get(b)));
        // An unknown string maps to 0 and an unknown or negative id to an empty string.
        Assert.Equal((0, string.Empty), (await ids.Get("unknown"), await ids.Get(-5)));

        await ids.Save();
        await ids.Add(Guid.NewGuid().ToString());
        // Load goes back to the saved map, dropping the id added after Save; with a = 5 and b = 6,
        // that id was 7, and the next new string gets 7 again.
        await ids.Load();

        Assert.Equal((a, first), (await ids.Get(first), await ids.Get(a)));
        Assert.Equal(b + 1, await ids.Add(Guid.NewGuid().ToString()));

        // Writing truncated JSON to the file Load reads makes Load throw, and the map in memory
        // stays as it was, so the next id is b + 2.
        File.WriteAllText(VxSession.IdFile, "{\"" + first + "\":" + a + ",");
        await Assert.ThrowsAnyAsync<Newtonsoft.Json.JsonException>(() => ids.Load());
        Assert.Equal(b + 2, await ids.Add(Guid.NewGuid().ToString()));
        // Saving again leaves a readable id file for later runs.
        await ids.Save();
    }

    [Fact]
    public async Task LoginIsRefusedByTheLicence()
    {
        var vx = Get<IVxSdkSvc>();

        // Login goes through the plain service, not Session, and the licence check refuses it.
        await vx.Login(Info);

        Assert.False(vx.IsLoggedIn);
        Assert.Null(vx.VxInfo);
        Assert.Equal(nameof(Results.Value.ValSdkLicenseKeyInvalid), await vx.IsServerAvailable("localhost", 443));
        // While logged out, cameras come back empty and the user null.
        Assert.Empty(await vx.GetCameras());
        Assert.Null(await vx.GetUser());
    }

    [Fact]
    public void VxInfoWithEqualValuesHashesEqual()
    {
        var same = new VxInfo { Host = "localhost", Port = 443, Username = "ada", Password = "secret" };

        // VxInfo compares by value, and the password takes part in the hash.
        Assert.Equal(Info.GetHashCode(), same.GetHashCode());
        Assert.Equal(Info, same);
        same.Password = "other";
        Assert.NotEqual(Info.GetHashCode(), same.GetHashCode());
    }

    [Fact]
    public async Task CamerasGetStableSequenceIds()
    {
        VXSystem system = VxSession.NewSystem();
        DataSource cam = VxSession.AddCamera(system, Guid.NewGuid().ToString());
        cam.HostDevice.IsCommissioned = true;
        // The second camera is set offline; the first keeps its default state and shows up online.
        VxSession.AddCamera(system, Guid.NewGuid().ToString()).State = DataSource.States.Offline;
        IVxSdkSvc vx = Session(system);

        var cameras = await vx.GetCameras();
        var again = await vx.GetCameras();

        Assert.Equal(cameras.Select(c => c.SeqId), again.Select(c => c.SeqId));
        // Cameras come back in the order they were added, with consecutive sequence ids that stay
        // the same from one call to the next.
        Assert.Equal(cameras[0].SeqId + 1, cameras[1].SeqId);
        Assert.Equal((States.Online, States.Offline), (cameras[0].State, cameras[1].State));
        Assert.True(cameras[0].IsCommissioned);

        VxCamera bySeq = await vx.GetCamera(cameras[0].SeqId);
        VxCamera byId = await vx.GetCamera(cam.Id);
        Assert.Equal((cam.Id, cam.Name, cameras[0].SeqId), (bySeq.Id, bySeq.Name, byId.SeqId));
        // An unknown sequence id or camera id gives null.
        Assert.Null(await vx.GetCamera(int.MaxValue));
        Assert.Null(await vx.GetCamera("missing"));
    }

    [Fact]
    public async Task ClipsFollowTheirOptionsAndTheDuplicateRule()
    {
        VXSystem system = VxSession.NewSystem();
        DataSource source = VxSession.AddCamera(system, Guid.NewGuid().ToString());
        var primary = new DataInterface { DataEncodingId = Const.PrimaryDataEncodingId };
        source.Clips.Add(new Clip { StartTime = VxSession.At(10), EndTime = VxSession.At(11), EventType = Clip.RecordingTypes.TimeDriven, DataInterfaces = { primary } });
        source.Clips.Add(new Clip { StartTime = VxSession.At(10, 10), EndTime = VxSession.At(10, 20), EventType = Clip.RecordingTypes.Motion, DataInterfaces = { primary } });
        source.Clips.Add(new Clip { StartTime = VxSession.At(10, 50), EndTime = VxSession.At(11, 30), EventType = Clip.RecordingTypes.Alarm, DataInterfaces = { primary } });
        // This Manual clip is the only one with no primary data interface, and it never shows up
        // in any result below.
        source.Clips.Add(new Clip { StartTime = VxSession.At(10), EndTime = VxSession.At(12), EventType = Clip.RecordingTypes.Manual });
        source.Clips.Add(new Clip { StartTime = VxSession.At(14), EndTime = VxSession.At(15), EventType = Clip.RecordingTypes.TimeDriven, DataInterfaces = { primary } });
        VxCamera camera = (await Session(system).GetCameras()).Single();

        var all = await camera.GetClips(new ClipOptions("2026-12-01T10:00:00Z", "2026-12-01T12:00:00Z", null));
        // The 14:00 clip lies outside the 10:00 to 12:00 window.
        Assert.Equal(new[] { RecordingTypes.Timed, RecordingTypes.Motion, RecordingTypes.Alarm }, all.Select(c => c.Event).ToArray());

        var noDuplicates = await camera.GetClips(new ClipOptions("2026-12-01T10:00:00Z", "2026-12-01T12:00:00Z", "", false));
        // With duplicates off, Motion (10:10 to 10:20, wholly inside the timed 10:00 to 11:00
        // clip) drops out, while Alarm, which runs on to 11:30, stays.
        Assert.Equal(new[] { RecordingTypes.Timed, RecordingTypes.Alarm }, noDuplicates.Select(c => c.Event).ToArray());

        var limited = await camera.GetClips(new ClipOptions("2026-12-01T10:00:00Z", "2026-12-01T12:00:00Z", "1"));
        Assert.Single(limited);

        var inside = (await camera.GetClips(new ClipOptions("2026-12-01T10:30:00Z", "2026-12-01T10:40:00Z", null))).Single();
        // A window inside one clip returns that clip trimmed to the window's start and end.
        Assert.Equal((VxSession.At(10, 30), VxSession.At(10, 40)), (inside.StartTime, inside.EndTime));

        // A window whose end comes before its start, and null options, both give no clips.
        Assert.Empty(await camera.GetClips(new ClipOptions("2026-12-01T12:00:00Z", "2026-12-01T10:00:00Z", null)));
        Assert.Empty(await camera.GetClips(null));
    }

    [Fact]
    public void ClipOptionsParseAndValidate()
    {
        // A limit above the cap or one that is not a number falls back to 500.
        Assert.Equal(500, new ClipOptions("", "", "9999").Limit);
        Assert.Equal(500, new ClipOptions("", "", "many").Limit);
        Assert.Equal(7, new ClipOptions("", "", "7").Limit);
        Assert.False(new ClipOptions("2026-12-01T10:00:00Z", null, null).IsValid);
        Assert.False(new ClipOptions("2026-12-01T10:00:00Z", "2026-12-01T10:00:00Z", null).IsValid);
        // 10:00+01:00 is 09:00Z, one hour before the end, so the range is valid; an end equal to
        // the start is not.
        Assert.True(new ClipOptions("2026-12-01T10:00:00+01:00", "2026-12-01T10:00:00Z", null).IsValid);
    }

    [Fact]
    public async Task ExportsZipTheRecordingAndAreDeleted()
    {
        string recording = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mkv");
        // The first camera gets this 4096-byte recording, and the second gets none.
        File.WriteAllBytes(recording, new byte[4096]);
        VXSystem system = VxSession.NewSystem();
        VxSession.AddCamera(system, Guid.NewGuid().ToString(), recording);
        VxSession.AddCamera(system, Guid.NewGuid().ToString());
        IVxSdkSvc vx = Session(system);
        var cameras = await vx.GetCameras();

        VxExport export = await vx.ExportVideo(cameras[0], VxSession.At(10), VxSession.At(11));

        Assert.Equal(ExportStates.Successful, export.Status);
        // DownloadUri is a file URI whose local path is the zip on disk.
        string zip = new Uri(export.DownloadUri).LocalPath;
        Assert.True(File.Exists(zip));
        Assert.StartsWith("ZalriRen ", export.Name);

        // Deleting removes the export from the system and deletes its zip file.
        await vx.DeleteExport(export);
        Assert.Empty(system.Exports);
        Assert.False(File.Exists(zip));
        File.Delete(recording);

        // A camera with no recording yields a failed export, and a null camera yields null.
        Assert.Equal(ExportStates.Failed, (await vx.ExportVideo(cameras[1], VxSession.At(10), VxSession.At(11))).Status);
        Assert.Null(await vx.ExportVideo(null, VxSession.At(10), VxSession.At(11)));
    }

    [Fact]
    public async Task DataIsSavedAndReadPerUser()
    {
        VXSystem system = VxSession.NewSystem();
        IVxSdkSvc vx = Session(system);

        await vx.SaveData("layout", new[] { 1, 2 });
        // Saving under the same key replaces the value instead of adding a second data object.
        await vx.SaveData("layout", new[] { 3 });

        Assert.Equal(new[] { 3 }, await vx.GetData<int[]>("layout"));
        Assert.Single(system.DataObjects);
        Assert.Null(await vx.GetData<int[]>("missing"));

        system.Currentuser = new User { Id = "user-2", Name = "bob" };
        // Data is stored per user, so after the current user changes, the saved key is no longer
        // found.
        Assert.Null(await vx.GetData<int[]>("layout"));
    }

    [Fact]
    public async Task SituationsAndEventsFollowTheSituationType()
    {
        VXSystem system = VxSession.NewSystem();
        IVxSdkSvc vx = Session(system);
        var newEvent = new NewEvent { SituationType = Const.RespondSituationType, SourceDeviceId = "cam - rule" };

        // An event whose situation type has no situation yet is not recorded.
        await vx.InjectEvent(newEvent);
        Assert.Empty(system.Events);
        Assert.Null(await vx.GetSituationByType(Const.RespondSituationType));

        await vx.AddSituation(new NewSituation { Name = Const.RespondSituationName, Type = Const.RespondSituationType });
        Situation situation = await vx.GetSituationByType(Const.RespondSituationType);
        Assert.Equal(Const.RespondSituationName, situation.Name);

        await vx.InjectEvent(newEvent);
        // Once the situation exists, the very same event object is recorded.
        Assert.Same(newEvent, system.Events.Single());

        await vx.DeleteSituation(situation);
        Assert.Null(await vx.GetSituationByType(Const.RespondSituationType));
    }

    [Fact]
    public async Task UserHasAFullNameOrFallsBackToName()
    {
        VXSystem system = VxSession.NewSystem();
        IVxSdkSvc vx = Session(system);

        VxUser user = await vx.GetUser();
        Assert.Equal(("user-1", "Ada Lovelace", "ada@example.test"), (user.Id, user.FullName, user.Email));

        system.Currentuser = new User { Id = "user-2", Name = "bob" };
        // A user without a full name gets its Name as FullName.
        Assert.Equal("bob", (await vx.GetUser()).FullName);
    }

    [Fact]
    public async Task RtspEndpointFollowsRedirectsOnLoopback()
    {
        int port = VxSession.RtspResponder(p => new[] { $"RTSP/1.0 302 Moved\r\nCSeq: 1\r\nLocation: rtsp://127.0.0.1:{p}/real\r\n\r\n", "RTSP/1.0 200 OK\r\nCSeq: 1\r\n\r\n", "RTSP/1.0 404 Not Found\r\nCSeq: 1\r\n\r\n" }, out Task responder);
        var rtsp = Get<IRtspSvc>();
        var given = new Uri($"rtsp://127.0.0.1:{port}/live");

        // A redirect gives its Location. A later call that is not redirected, and one made after
        // the responder task has finished, both return the given URI unchanged.
        Assert.Equal($"rtsp://127.0.0.1:{port}/real", (await rtsp.GetRealRtspEndpoint(given)).AbsoluteUri);
        Assert.Equal(given, await rtsp.GetRealRtspEndpoint(given));
        await responder;
        Assert.Equal(given, await rtsp.GetRealRtspEndpoint(given));
    }
}
