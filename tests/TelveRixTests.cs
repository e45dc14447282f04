/*
 * Integration tests that build the service's container and start its manager on a free loopback
 * port before each test, then stop it and restore the saved settings afterwards. Requests go over
 * HTTP with a client_id query value. Login obtains that value by caching a session under the
 * VxInfo hash key and sending matching Basic credentials, which the server answers with a
 * redirect. Recordings are made and checked by running ffmpeg and ffprobe. The settings test calls
 * the pipe server's private OnMessage and raises its OnSet event through reflection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CommonServiceLocator;
using CPPCli;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SylaNix.Services.Cache;
using SylaNix.Services.VxSdk;
using SylaNix.Services.VxSdk.Types;
using SylaNix.Types;
using SylaNix.Types.Messages.Requests;
using TelveRix;
using TelveRix.Services.Exporter;
using TelveRix.Services.Manager;
using TelveRix.Services.Matroska;
using TelveRix.Services.Matroska.Types;
using TelveRix.Services.PipeServer;
using TelveRix.Services.PipeServer.Types;
using Xunit;
using Const = SylaNix.Services.VxSdk.Types.Const;

/// <summary>
/// The service as OnStart builds it: the Bootstrapper's container and ManagerSvc serving on a free
/// loopback port, stopped again after each test.
/// </summary>
public class TelveRixTests : IDisposable
{
    /// <summary>
    /// Written into each recording as the VX_INITIAL_TIMESTAMP tag, in milliseconds since the Unix
    /// epoch; the Matroska test expects Parse to return it as a UTC DateTime.
    /// </summary>
    private const string InitialTimestampMs = "1764583200000";

    /// <summary>
    /// Read before the constructor overwrites the settings, so Dispose can put the machine's own
    /// settings back.
    /// </summary>
    private readonly SettingsInfo _settings = Utils.I.GetSettingsInfo();
    private readonly IManagerSvc _manager;
    /// <summary>
    /// Redirects are not followed, so Login sees the 302 Found and its Location header rather than
    /// the page it points at.
    /// </summary>
    private readonly HttpClient _http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
    private readonly VXSystem _system = VxSession.NewSystem();
    /// <summary>
    /// Field initialisers run before the constructor body, so the port is chosen before it goes
    /// into the settings.
    /// </summary>
    private readonly int _port = FreePort();

    public TelveRixTests()
    {
        // The settings must be in place before Bootstrapper.Run, because the manager started below
        // serves on WebPort.
        Utils.I.SetSettingsInfo(new SettingsInfo { VxHost = "vx.example.test", VxPort = 443, WebPort = (ushort)_port });
        var bootstrapper = new Bootstrapper();
        // Builds the container behind ServiceLocator.Current; every Get<T> in these tests depends
        // on this having run.
        bootstrapper.Run();
        _manager = ServiceLocator.Current.GetInstance<IManagerSvc>();
        // Blocks until the manager has started, so a test can send requests at once.
        _manager.Start().Wait();
    }

    public void Dispose()
    {
        // The assembly disables test parallelization, so only one instance holds the web port and
        // the shared settings at a time; stopping here frees both for the next test.
        _manager.Stop().Wait();
        Utils.I.SetSettingsInfo(_settings);
    }

    private static int FreePort()
    {
        // Port 0 lets the OS pick an unused port. The listener stops at once so the server can
        // bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static T Get<T>() => ServiceLocator.Current.GetInstance<T>();

    /// <summary>
    /// Runs at once what an async void handler posts and keeps what it throws, which in the service
    /// would be unhandled; completes when the handler does.
    /// </summary>
    private class HandlerContext : SynchronizationContext
    {
        /// <summary>
        /// Only the last exception thrown by a posted callback is kept; null means none threw.
        /// </summary>
        private Exception _thrown;

        public readonly TaskCompletionSource<Exception> Done = new TaskCompletionSource<Exception>();

        /// <summary>
        /// Runs the callback inline on the calling thread instead of queuing it, so a throw from
        /// the handler's continuation lands in _thrown rather than going unobserved elsewhere.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                d(state);
            }
            catch (Exception e)
            {
                _thrown = e;
            }
        }

        /// <summary>
        /// An async void method signals OperationCompleted on the context it captured when it
        /// finishes, so Done completes with the caught exception or null.
        /// </summary>
        public override void OperationCompleted() => Done.TrySetResult(_thrown);
    }

    private Task<HttpResponseMessage> Send(string pathAndQuery, string basicAuth = null, HttpContent body = null, int? port = null)
    {
        // A null body makes a GET and any body makes a POST; port overrides the test's own port
        // once the server has been moved.
        var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, $"http://127.0.0.1:{port ?? _port}/{pathAndQuery}") { Content = body };
        if (basicAuth != null)
        {
            // Basic credentials are the base64 of the UTF-8 "user:password" text, sent unchanged
            // even when there is no colon.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(basicAuth)));
        }

        return _http.SendAsync(request);
    }

    /// <summary>
    /// Puts a session behind the licence check where the program looks it up for these Basic
    /// credentials, and logs in through the web API; answers the client_id it redirects with.
    /// </summary>
    private async Task<string> Login()
    {
        // Read back so the session's host and port match what the constructor set.
        SettingsInfo settings = Utils.I.GetSettingsInfo();
        var info = new VxInfo { Host = settings.VxHost, Port = settings.VxPort, Username = "ada", Password = "secret" };
        IVxSdkSvc vx = VxSession.LoggedIn(Get<IVxSdkSvc>(), _system, info);
        // The cache key is VxInfo's hash code as text, so host, port, user name and password must
        // all match the credentials sent next.
        await Get<ICacheSvc>().AddOrUpdate(info.GetHashCode().ToString(), vx);

        HttpResponseMessage response = await Send("cameras", "ada:secret");
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        // Takes client_id from the redirect's query up to the next &; if the parameter is absent,
        // the unmatched group gives an empty string.
        return Regex.Match(response.Headers.Location.Query, "client_id=([^&]+)").Groups[1].Value;
    }

    private async Task<JToken> Json(string pathAndQuery)
    {
        HttpResponseMessage response = await Send(pathAndQuery);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // DateParseHandling.None keeps date strings as sent, so assertions compare the exact
        // "...Z" text rather than a reformatted DateTime.
        return JToken.ReadFrom(new JsonTextReader(new StringReader(await response.Content.ReadAsStringAsync())) { DateParseHandling = DateParseHandling.None });
    }

    private static string MakeRecording(string codec)
    {
        string mkv = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mkv");
        // lavfi testsrc produces one second of 160x120 video at 10 fps in the given codec; the
        // 16:9 aspect, track title and global tag are what the Matroska test reads back.
        Ffmpeg($"-v error -y -f lavfi -i testsrc=size=160x120:rate=10 -t 1 -c:v {codec} -aspect 16:9 -metadata:s:v:0 title=Front -metadata VX_INITIAL_TIMESTAMP={InitialTimestampMs} \"{mkv}\"");
        return mkv;
    }

    /// <summary>
    /// Prints only the first video stream's codec name with no key, e.g. "h264".
    /// </summary>
    private static string VideoCodec(string file) => Ffmpeg($"-v error -select_streams v:0 -show_entries stream=codec_name -of csv=p=0 \"{file}\"", "ffprobe");

    private static string Ffmpeg(string args, string program = "ffmpeg")
    {
        // Standard output is read fully before WaitForExit, so a filled pipe cannot hold up the
        // child; a nonzero exit fails the test.
        using (Process process = Process.Start(new ProcessStartInfo(program, args) { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output.Trim();
        }
    }

    [Fact]
    public async Task StartServesTheWebPortAndStopClosesItAndSavesTheIdMap()
    {
        // Without credentials or a client_id, the running server answers 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send("cameras")).StatusCode);
        string camera = Guid.NewGuid().ToString();
        await Get<SylaNix.Services.IdManager.IIdManagerSvc>().Add(camera);

        await _manager.Stop();

        // After Stop nothing listens on the port, so the connection itself fails instead of
        // returning a status.
        await Assert.ThrowsAsync<HttpRequestException>(() => Send("cameras"));
        // Stop is expected to have written the id map, including the camera added above, to its
        // file.
        Assert.Contains(camera, File.ReadAllText(VxSession.IdFile));
    }

    [Fact]
    public async Task LoginRedirectsWithAClientIdOrChallenges()
    {
        // Credentials with no cached session behind them still get 401, with the Basic challenge
        // header.
        HttpResponseMessage refused = await Send("cameras", "ada:secret");
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        Assert.Equal("Basic realm=\"TelveRix\"", refused.Headers.WwwAuthenticate.Single().ToString());
        // Credentials without a colon are refused the same way.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send("cameras", "no-colon")).StatusCode);

        string clientId = await Login();

        Assert.Equal(HttpStatusCode.OK, (await Send("cameras?client_id=" + clientId)).StatusCode);
        // Login is expected to leave a situation of the respond type, carrying its configured
        // name, in the system.
        Assert.Equal(Const.RespondSituationName, _system.GetSituationByType(Const.RespondSituationType).Name);
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send("cameras")).StatusCode);
        // Every request needs a client_id, and an unknown one is refused.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Send("cameras?client_id=" + Guid.NewGuid())).StatusCode);
    }

    [Fact]
    public async Task CamerasAreListedAndFoundById()
    {
        DataSource source = VxSession.AddCamera(_system, Guid.NewGuid().ToString());
        source.HostDevice.IsCommissioned = true;
        string clientId = await Login();

        JToken cameras = (await Json("cameras?client_id=" + clientId))["cameras"];
        JToken camera = cameras.Single();
        // The name is "Camera " plus the source id, as AddCamera builds it; the source is online
        // with both live and recorded permissions.
        Assert.Equal(("Camera " + source.Id, "online", true, true), ((string)camera["name"], (string)camera["state"], (bool)camera["permissions"]["live"], (bool)camera["permissions"]["recorded"]));
        // The offset is a sign, two-digit hours, a colon and minutes, e.g. "+00:00".
        Assert.Matches(@"^[+-]\d\d:\d\d$", (string)camera["utcOffset"]);

        JToken byId = await Json($"cameras/{camera["id"]}?client_id={clientId}");
        Assert.Equal((string)camera["name"], (string)byId["cameras"].Single()["name"]);
        // No camera has id int.MaxValue, so the answer is 404.
        Assert.Equal(HttpStatusCode.NotFound, (await Send($"cameras/{int.MaxValue}?client_id={clientId}")).StatusCode);
    }

    [Fact]
    public async Task VideoFilesAreListedForTheirOptions()
    {
        DataSource source = VxSession.AddCamera(_system, Guid.NewGuid().ToString());
        // Three clips on one day: a timed one from 10:00 to 11:00, a motion one from 10:05 to
        // 10:06 and an alarm one from 10:50 to 11:10.
        source.Clips.Add(new Clip { StartTime = VxSession.At(10), EndTime = VxSession.At(11), EventType = Clip.RecordingTypes.TimeDriven });
        source.Clips.Add(new Clip { StartTime = VxSession.At(10, 5), EndTime = VxSession.At(10, 6), EventType = Clip.RecordingTypes.Motion });
        source.Clips.Add(new Clip { StartTime = VxSession.At(10, 50), EndTime = VxSession.At(11, 10), EventType = Clip.RecordingTypes.Alarm });
        string clientId = await Login();
        string camera = $"cameras/{(await Json("cameras?client_id=" + clientId))["cameras"][0]["id"]}/videofiles?client_id={clientId}";

        JToken files = (await Json(camera + "&start=2026-12-01T10:00:00Z&stop=2026-12-01T12:00:00Z"))["video_files"];

        // Only the timed and alarm clips are expected, numbered 1 and 2 in start order; the motion
        // clip is left out of the listing.
        Assert.Equal(new[] { "1 2026-12-01T10:00:00Z 2026-12-01T11:00:00Z timed", "2 2026-12-01T10:50:00Z 2026-12-01T11:10:00Z alarm" },
            files.Select(f => $"{f["id"]} {f["fileStart"]} {f["fileEnd"]} {f["type"]}").ToArray());
        // limit=1 caps the list at one file.
        Assert.Single((await Json(camera + "&start=2026-12-01T10:00:00Z&stop=2026-12-01T12:00:00Z&limit=1"))["video_files"]);
        // A start without a stop is a bad request.
        Assert.Equal(HttpStatusCode.BadRequest, (await Send(camera + "&start=2026-12-01T10:00:00Z")).StatusCode);
        // A window with no clips gives 404 rather than an empty list.
        Assert.Equal(HttpStatusCode.NotFound, (await Send(camera + "&start=2026-12-02T10:00:00Z&stop=2026-12-02T12:00:00Z")).StatusCode);
    }

    [Fact]
    public async Task VideoFilesDownloadAsH264Mp4AndLeaveNoTempFiles()
    {
        // The source is MJPEG, so the download can only pass the h264 check if it was transcoded.
        string recording = MakeRecording("mjpeg");
        VxSession.AddCamera(_system, Guid.NewGuid().ToString(), recording);
        string clientId = await Login();
        string camera = $"cameras/{(await Json("cameras?client_id=" + clientId))["cameras"][0]["id"]}/videofilesdownload?client_id={clientId}";
        // Temp entries taken before the request, so leftovers from the download can be told apart
        // afterwards.
        string[] before = Directory.GetFileSystemEntries(Path.GetTempPath());

        HttpResponseMessage response = await Send(camera + "&start=2026-12-01T10:00:00Z&stop=2026-12-01T10:01:00Z");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        string mp4 = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mp4");
        File.WriteAllBytes(mp4, await response.Content.ReadAsByteArrayAsync());
        Assert.Equal("h264", VideoCodec(mp4));
        // The MP4's creation_time tag is checked for the recording's start.
        Assert.Contains("2025-12-01T10:00:00", Ffmpeg($"-v error -show_entries format_tags=creation_time -of csv=p=0 \"{mp4}\"", "ffprobe"));
        File.Delete(mp4);
        File.Delete(recording);
        // No export is left registered in the system once the download is done.
        Assert.Empty(_system.Exports);
        // A new temp entry counts as a leftover when its name starts with eight word characters, a
        // dot and three more; GUID names fail at the hyphen after the first eight hex digits.
        Assert.DoesNotContain(Directory.GetFileSystemEntries(Path.GetTempPath()).Except(before), p => Regex.IsMatch(Path.GetFileName(p), @"^\w{8}\.\w{3}"));

        Assert.Equal(HttpStatusCode.BadRequest, (await Send(camera + "&start=2026-12-01T10:00:00Z")).StatusCode);
    }

    [Fact]
    public async Task ExporterStepsAnswerEmptyOnFailure()
    {
        var exporter = Get<IExporterSvc>();
        string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        // Each exporter step answers an empty string, rather than throwing, when its input does
        // not exist; here the download gets a local path as its URI and empty credentials.
        Assert.Equal(string.Empty, await exporter.DownloadExport(new Uri(missing + ".zip"), new SylaNix.Serializable.Types.Credentials()));
        Assert.Equal(string.Empty, await exporter.UnzipFile(missing + ".zip"));
        // The "N" format gives a hyphen-free name that no file has.
        Assert.Equal(string.Empty, await exporter.SearchDirForFile(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        Assert.Equal(string.Empty, await exporter.TranscodeFile(missing + ".mkv"));

        string recording = MakeRecording("libx264");
        // A recording already in H.264 still comes back as the path of an H.264 file.
        string copied = await exporter.TranscodeFile(recording);
        Assert.Equal("h264", VideoCodec(copied));
        File.Delete(copied);
        File.Delete(recording);
    }

    [Fact]
    public async Task LiveStreamEndpointFollowsTheRtspRedirect()
    {
        // The responder answers the first connection with a 301 to /stream1 on its own port and
        // the second with 200, then stops listening.
        int port = VxSession.RtspResponder(p => new[] { $"RTSP/1.0 301 Moved\r\nLocation: rtsp://127.0.0.1:{p}/stream1\r\n\r\n", "RTSP/1.0 200 OK\r\n\r\n" }, out Task responder);
        DataSource live = VxSession.AddCamera(_system, "a-" + Guid.NewGuid());
        // The primary-encoding interface points at the responder's /live, which the service is
        // expected to follow to /stream1.
        live.DataInterfaces.Add(new DataInterface { DataEncodingId = Const.PrimaryDataEncodingId, DataEndpoint = $"rtsp://127.0.0.1:{port}/live" });
        // This camera offers only a multicast address; the test takes cameras[1] to be this one
        // and expects 400 for it.
        VxSession.AddCamera(_system, "b-" + Guid.NewGuid()).DataInterfaces.Add(new DataInterface { DataEncodingId = Const.PrimaryDataEncodingId, SupportsMulticast = true, DataEndpoint = "rtsp://239.0.0.1/x" });
        string clientId = await Login();
        JToken cameras = (await Json("cameras?client_id=" + clientId))["cameras"];

        JToken endpoint = await Json($"cameras/{cameras[0]["id"]}/livestreamendpoint?client_id={clientId}");

        Assert.Equal($"rtsp://127.0.0.1:{port}/stream1", (string)endpoint["endpoint"]);
        Assert.Equal(HttpStatusCode.BadRequest, (await Send($"cameras/{cameras[1]["id"]}/livestreamendpoint?client_id={clientId}")).StatusCode);
        // Completes only after both answers were sent, showing the service connected twice.
        await responder;
    }

    [Fact]
    public async Task RespondAlertsBecomeVxEvents()
    {
        string clientId = await Login();
        // The extra "Other" field checks that only known fields reach the event.
        var alert = new StringContent("{\"CameraName\":\"Gate\",\"RuleName\":\"Loiter\",\"VideoUrl\":\"http://v/1\",\"Other\":\"x\"}", Encoding.UTF8, "application/json");

        Assert.Equal(HttpStatusCode.OK, (await Send("respondalerts?client_id=" + clientId, body: alert)).StatusCode);

        NewEvent injected = _system.Events.Single();
        // Exactly one event of the respond type is expected, with its source device set to "camera
        // - rule".
        Assert.Equal((Const.RespondSituationType, "Gate - Loiter"), (injected.SituationType, injected.SourceDeviceId));
        Assert.Equal("_data", injected.Properties.Single().Key);
        // The single "_data" property holds JSON with CameraName, RuleName and VideoUrl only;
        // Other is dropped.
        Assert.Equal(JObject.Parse("{\"CameraName\":\"Gate\",\"RuleName\":\"Loiter\",\"VideoUrl\":\"http://v/1\"}"), JObject.Parse(injected.Properties.Single().Value));
    }

    [Fact]
    public async Task SwaggerDocumentsAndListsTheApi()
    {
        string clientId = await Login();

        JToken docs = await Json("swagger/docs/v1?client_id=" + clientId);
        // The docs report version v1, the service title and a Basic security scheme.
        Assert.Equal(("v1", "Dranetia middleware for ZalriRen", "basic"), ((string)docs["info"]["version"], (string)docs["info"]["title"], (string)docs["securityDefinitions"]["Basic"]["type"]));
        Assert.NotNull(docs["paths"]["/cameras/{id}/videofilesdownload"]["get"]);
        Assert.NotNull(docs["paths"]["/RespondAlerts"]["post"]);

        HttpResponseMessage ui = await Send("swagger/ui/index?client_id=" + clientId);
        // The UI index page is expected to list the live stream endpoint as a GET.
        Assert.Contains("<b>GET</b> /cameras/{id}/livestreamendpoint", await ui.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SettingsChangeMovesTheWebServerAndClearsTheCache()
    {
        int newPort = FreePort();
        // A cache entry that the settings change must clear.
        await Get<ICacheSvc>().AddOrUpdate("cached", "value");
        var pipe = Get<IPipeServerSvc>();
        var request = new SetSettingsInfoRequest { SettingsInfo = new SettingsInfo { VxHost = "vx.example.test", VxPort = 443, WebPort = (ushort)newPort } };
        // Calls the private OnMessage by reflection, as if a pipe client had sent the request, and
        // returns its Task.
        Task Change() => (Task)pipe.GetType().GetMethod("OnMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pipe, new object[] { request });

        async Task<HttpStatusCode?> Answer(int port)
        {
            // The restart may lag, so this polls up to 100 times at 50 ms, about five seconds, and
            // gives null if nothing ever answered.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    return (await Send("cameras", port: port)).StatusCode;
                }
                catch (HttpRequestException)
                {
                    await Task.Delay(50);
                }
            }

            return null;
        }

        await Change();

        Assert.Equal(HttpStatusCode.Unauthorized, await Answer(newPort));
        Assert.Equal(newPort, Utils.I.GetSettingsInfo().WebPort);
        // The old port no longer accepts connections.
        await Assert.ThrowsAsync<HttpRequestException>(() => Send("cameras"));
        Assert.Null(await Get<ICacheSvc>().Get<string>("cached"));

        // A port in use fails the restart; the handler must not let that escape, which would end
        // the service. The next change starts the server.
        var busy = new TcpListener(IPAddress.Any, FreePort());
        busy.Start();
        // The listener is bound on any address, so the server's bind to this port must fail.
        request.SettingsInfo.WebPort = (ushort)((IPEndPoint)busy.LocalEndpoint).Port;
        // Set directly because the OnSet handler is raised without OnMessage and reads the stored
        // settings.
        Utils.I.SetSettingsInfo(request.SettingsInfo);
        var handler = new HandlerContext();
        SynchronizationContext outer = SynchronizationContext.Current;
        // Installed only around the raw event call, so the async void handler captures
        // HandlerContext; the outer context is restored right after.
        SynchronizationContext.SetSynchronizationContext(handler);
        ((EventHandler<EventArgs>)pipe.GetType().GetField("OnSet", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pipe))(pipe, new SetSettingsEventArgs());
        SynchronizationContext.SetSynchronizationContext(outer);
        // Null means the handler finished without throwing.
        Assert.Null(await handler.Done.Task);
        busy.Stop();
        // With the port freed, the next change starts the server on it.
        await Change();
        Assert.Equal(HttpStatusCode.Unauthorized, await Answer(request.SettingsInfo.WebPort));
    }

    [Fact]
    public async Task MatroskaReadsTracksAndTheInitialTimestamp()
    {
        string recording = MakeRecording("libx264");

        MkvMetadata metadata = await Get<IMatroskaSvc>().Parse(recording);

        MkvTrack video = metadata.Tracks.Single();
        // A single video track is expected: H264, titled Front, with width and height reading back
        // as the 16 by 9 aspect rather than the pixel size.
        Assert.Equal((TrackType.Video, EncodingType.H264, "Front", 16, 9), (video.TrackType, video.EncodingType, video.Name, video.Width, video.Height));
        Assert.Equal(DateTimeOffset.FromUnixTimeMilliseconds(long.Parse(InitialTimestampMs)).UtcDateTime, metadata.InitialTimestamp);
        // A missing file makes Parse answer null rather than throw.
        Assert.Null(await Get<IMatroskaSvc>().Parse(recording + ".missing"));
        // chattr +i makes the file immutable, so this Parse has to succeed without write access.
        Ffmpeg($"+i \"{recording}\"", "chattr");
        MkvMetadata readOnly = await Get<IMatroskaSvc>().Parse(recording);
        // The flag is cleared before asserting, so a failed assertion cannot leave an undeletable
        // file behind.
        Ffmpeg($"-i \"{recording}\"", "chattr");
        Assert.NotNull(readOnly);
        File.Delete(recording);
    }
}
