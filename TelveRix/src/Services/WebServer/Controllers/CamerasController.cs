/*
 * Authorized Web API endpoints under "cameras", built on the VxSdk instance that the base
 * controller supplies. The list and single-camera endpoints convert SDK cameras into ZalriRen
 * types, and videofiles returns clip metadata filtered by query options. videofilesdownload runs a
 * server-side export, downloads its zip, unzips it, finds the export file and either transcodes or
 * renames it. It then streams the result to the client. livestreamendpoint returns the camera's
 * RTSP URI. The download path keeps every intermediate path in a local so that its finally block
 * can clean up after any outcome inside the try.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using SylaNix.Extensions;
using SylaNix.Types;
using static SylaNix.Services.VxSdk.Types.Primitives;
using TelveRix.Services.Exporter;
using TelveRix.Services.WebServer.Types;
using Const = TelveRix.Services.WebServer.Types.Const;
using NLog;
using StringExtensions = SylaNix.Extensions.StringExtensions;
using TelveRix.Extensions;
using TelveRix.Properties;

namespace TelveRix.Services.WebServer.Controllers
{
    [Authorize]
    [RoutePrefix("cameras")]
    public class CamerasController : BaseController
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 1048576 = 1024 × 1024, a 1 MiB buffer that StreamContent uses when copying the file into
        /// the response.
        /// </summary>
        private const int StreamBufferSize =  1048576;
        private IExporterSvc _exporter;

        public CamerasController(SylaNix.Services.Cache.ICacheSvc cache, IExporterSvc exporter) : base(cache)
        {
            _exporter = exporter;
        }

        // GET /cameras
        [HttpGet]
        public async Task<IHttpActionResult> GetCameras()
        {
            Log.Debug("::GetCameras Start");

            // GetVxSdk is itself asynchronous, so both the SDK lookup and the camera query are
            // awaited before conversion.
            var bcCameras = (await (await GetVxSdk()).GetCameras()).ToZalriRenCameras();

            Log.Debug("::GetCameras Done");

            return Ok(bcCameras);
        }

        // GET /cameras/{id}
        [HttpGet]
        [Route("{id:int}")]
        public async Task<IHttpActionResult> GetCamera(Int32 id)
        {
            Log.Debug("::GetCamera Start");

            var vxCamera = await (await GetVxSdk()).GetCamera(id);

            if (vxCamera == null)
            {
                return NotFound();
            }

            // The single camera is wrapped in an array to reuse the collection converter, so the
            // result is a one-element collection and not a bare object.
            var result = new [] {vxCamera}.ToZalriRenCameras();

            Log.Debug("::GetCamera Done");

            return Ok(result);
        }

        // GET /cameras/{id}/videofiles?start=x&stop=y
        [HttpGet]
        [Route("{id:int}/videofiles")]
        public async Task<IHttpActionResult> GetVideoFiles(Int32 id)
        {
            Log.Debug("::GetVideoFiles Start");

            var vxCamera = await (await GetVxSdk()).GetCamera(id);

            if (vxCamera == null)
            {
                return NotFound();
            }

            var start = GetQueryParameter(Const.QueryStart);
            var stop = GetQueryParameter(Const.QueryStop);
            var limit = GetQueryParameter(Const.QueryLimit);
            // ClipOptions is built from the raw query strings, and its IsValid alone decides
            // whether the request gets a 400.
            var options = new ClipOptions(start, stop, limit, false);

            if (!options.IsValid)
            {
                Log.Debug("::GetVideoFiles Invalid video file options");

                return BadRequest("Invalid video file options");
            }

            var vxClips = await vxCamera.GetClips(options);

            // An empty clip list is reported as 404 rather than returned as an empty array.
            if (vxClips.Any() == false)
            {
                Log.Debug("::GetVideoFiles Clips were not found at the specified time");

                return NotFound();
            }

            var result = vxClips.ToZalriRenVideoFiles();

            Log.Debug("::GetVideoFiles Done");

            return Ok(result);
        }

        // GET /cameras/{id}/videofilesdownload?start=x&stop=y
        [HttpGet]
        [Route("{id:int}/videofilesdownload")]
        public async Task<HttpResponseMessage> DownloadVideoFiles(Int32 id)
        {
            Log.Debug("::DownloadVideoFiles Start");

            // A raw HttpResponseMessage is used so the body can be a file stream. Its status
            // starts as 200 OK, and the finally block relies on that default to detect success.
            var response = new HttpResponseMessage();
            var vxSdk = await GetVxSdk();
            var vxCamera = await vxSdk.GetCamera(id);

            if (vxCamera == null)
            {
                Log.Debug("::DownloadVideoFiles Unable to find camera from id");
                response.StatusCode = HttpStatusCode.NotFound;

                return response;
            }

            var start = GetQueryParameter(Const.QueryStart);
            var stop = GetQueryParameter(Const.QueryStop);

            if (StringExtensions.IsValid(start) == false || StringExtensions.IsValid(stop) == false)
            {
                Log.Debug("::DownloadVideoFiles Start or stop time was invalid");
                response.StatusCode = HttpStatusCode.BadRequest;
                response.Content = new StringContent("Start or stop time was invalid");

                return response;
            }

            // turn them into proper DateTimes
            var startTime = start.FromRfc3339();
            // Only the presence of start and stop is checked above; parsing happens here, outside
            // the try block.
            var stopTime = stop.FromRfc3339();

            // do the export
            var vxExport = await vxSdk.ExportVideo(vxCamera, startTime, stopTime);

            if (vxExport == null)
            {
                Log.Debug("::DownloadVideoFiles Failed to export for some reason");
                response.StatusCode = HttpStatusCode.InternalServerError;
                response.Content = new StringContent("Failed to export for some reason");

                return response;
            }

            if (vxExport.Status != ExportStates.Successful)
            {
                Log.Debug($"::DownloadVideoFiles Export was not successful: {vxExport.Status}");

                response.StatusCode = HttpStatusCode.InternalServerError;
                response.Content = new StringContent($"Export was not successful: {vxExport.Status}");

                return response;
            }

            // These start empty so the finally block can refer to all four on any path through the
            // try, whichever step was reached.
            var zalriRenFile = string.Empty;
            var exportFile = string.Empty;
            var unzipDir = string.Empty;
            var exportZip = string.Empty;

            try
            {
                // grab zip from vx
                exportZip = await _exporter.DownloadExport(new Uri(vxExport.DownloadUri), vxSdk.VxInfo.ToCredentials());

                if (StringExtensions.IsValid(exportZip) == false)
                {
                    Log.Debug("::DownloadVideoFiles Unable to download the video export");
                    response.StatusCode = HttpStatusCode.InternalServerError;
                    response.Content = new StringContent("Unable to download the video export");

                    return response;
                }

                // unzip it
                unzipDir = await _exporter.UnzipFile(exportZip);

                if (StringExtensions.IsValid(unzipDir) == false)
                {
                    Log.Debug("::DownloadVideoFiles Unable to unzip the video export");
                    response.StatusCode = HttpStatusCode.InternalServerError;
                    response.Content = new StringContent("Unable to unzip the video export");

                    return response;
                }

                // find the export file in the content
                exportFile = await _exporter.SearchDirForFile(unzipDir, Const.ExportExt);

                if (StringExtensions.IsValid(exportFile) == false)
                {
                    Log.Debug("::DownloadVideoFiles Unable to locate the video export in the unzipped directory");
                    response.StatusCode = HttpStatusCode.InternalServerError;
                    response.Content = new StringContent("Unable to locate the video export in the unzipped directory");

                    return response;
                }

                // The application setting chooses between transcoding the export and passing the
                // raw file through.
                if (Settings.Default.Transcode)
                {
                    // transcode to zalriren format
                    zalriRenFile = await _exporter.TranscodeFile(exportFile);

                    if (StringExtensions.IsValid(zalriRenFile) == false)
                    {
                        Log.Debug("::DownloadVideoFiles Unable to transcode the file to ZalriRen format");
                        response.StatusCode = HttpStatusCode.InternalServerError;
                        response.Content = new StringContent("Unable to transcode the mkv file to ZalriRen format");

                        return response;
                    }
                }
                else
                {
                    // Without transcoding, the export is moved to a random temp name ending in
                    // ".mkv"; after the move nothing remains at exportFile for the finally block
                    // to delete.
                    zalriRenFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".mkv");
                    System.IO.File.Move(exportFile, zalriRenFile);
                }

                Log.Debug("::DownloadVideoFiles Done");

                // point the download location to the ZalriRen version of the file
                response.Content = new StreamContent(
                    new DeletingFileStream(zalriRenFile, System.IO.FileMode.Open),
                    StreamBufferSize);
                // A 200 status with an octet-stream body; the file is read from the stream after
                // this method returns.
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(Const.HeaderValueOctetStream);

                return response;
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while attempting to download a VX export");
                response.StatusCode = HttpStatusCode.InternalServerError;
                response.Content = new StringContent("Unable to process the export for download");
                return response;
            }
            finally
            {
                // the zalriren file gets cleaned up by the DeletingFileStream
                // clean up
                Utils.I.DeleteFileOrDir(exportZip);
                Utils.I.DeleteFileOrDir(unzipDir);
                Utils.I.DeleteFileOrDir(exportFile);

                // ZalriRen file needs to get deleted on failure
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    Utils.I.DeleteFileOrDir(zalriRenFile);
                }

                // The export on the VX side is deleted after every outcome inside the try,
                // including the exception path.
                await vxSdk.DeleteExport(vxExport);
            }
        }

        // GET /cameras/{id}/livestreamendpoint
        [HttpGet]
        [Route("{id:int}/livestreamendpoint")]
        public async Task<IHttpActionResult> GetLiveEndpoint(Int32 id)
        {
            Log.Debug("::GetLiveEndpoint Start");

            var vxCamera = await (await GetVxSdk()).GetCamera(id);

            if (vxCamera == null)
            {
                return NotFound();
            }

            // AbsoluteUri below turns the returned URI into the string sent to the client.
            var endpoint = await vxCamera.RtspEndpoint();

            if (endpoint == null)
            {
                Log.Debug("Unable to find primary RTSP endpoint");

                return BadRequest("Unable to find primary RTSP endpoint");
            }

            var result = new TelveRix.Types.ZalriRen.BCLiveEndpoint()
            {
                endpoint = endpoint.AbsoluteUri
            };

            Log.Debug("::GetLiveEndpoint Done");

            return Ok(result);
        }
    }
}
