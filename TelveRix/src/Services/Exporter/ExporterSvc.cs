/*
 * Turns a Vx export into an MP4 in steps whose outputs feed each other. DownloadExport saves the
 * zip, UnzipFile extracts it to a new folder, SearchDirForFile finds a file there by extension,
 * and TranscodeFile reads that file's Matroska metadata through IMatroskaSvc and runs ffmpeg. Each
 * step logs its failure and answers an empty string, and download, unzip and transcode also delete
 * what they had started. A caller therefore checks for empty before going on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using NLog;
using SylaNix.Extensions;
using SylaNix.Serializable.Types;
using SylaNix.Types;
using TelveRix.Services.Matroska;
using TelveRix.Services.Matroska.Types;

namespace TelveRix.Services.Exporter
{
    /// <summary>
    /// Fetches a Vx export, unpacks it and turns its recording into an H.264 MP4 for ZalriRen. Every
    /// file or folder it makes is new and under the temp folder; the caller deletes it.
    /// </summary>
    internal class ExporterSvc : IExporterSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly IMatroskaSvc _matroska;

        public ExporterSvc(IMatroskaSvc matroska)
        {
            _matroska = matroska;
        }

        /// <summary>
        /// Gives a random name under the temp folder; an empty ext makes it serve as a folder name.
        /// </summary>
        private static string NewTempPath(string ext) => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ext);

        public async Task<string> DownloadExport(Uri uri, Credentials credentials)
        {
            string zip = NewTempPath(".zip");

            try
            {
                using (var client = new WebClient())
                {
                    // Credentials.Host is unused here; the server comes from uri.
                    client.Credentials = new NetworkCredential(credentials.Username, credentials.Password);
                    await client.DownloadFileTaskAsync(uri, zip);
                }

                return zip;
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DownloadExport");
                Utils.I.DeleteFileOrDir(zip);
            }

            return string.Empty;
        }

        public Task<string> UnzipFile(string zipFile)
        {
            string dir = NewTempPath(string.Empty);

            try
            {
                ZipFile.ExtractToDirectory(zipFile, dir);
                return Task.FromResult(dir);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while UnzipFile");
                Utils.I.DeleteFileOrDir(dir);
            }

            return Task.FromResult(string.Empty);
        }

        public Task<string> SearchDirForFile(string dir, string ext)
        {
            string found = string.Empty;

            try
            {
                // ext comes without the dot, so "mkv" becomes the pattern "*.mkv". All subfolders
                // are searched, and the first match in the file system's listing order is taken.
                found = Directory.EnumerateFiles(dir, "*." + ext, SearchOption.AllDirectories).FirstOrDefault() ?? string.Empty;
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while SearchDirForFile");
            }

            return Task.FromResult(found);
        }

        /// <summary>
        /// Writes the first video track to a new MP4 with ffmpeg: copied when it is H.264, re-encoded
        /// to H.264 otherwise, and stamped with the file's initial timestamp when it has one.
        /// </summary>
        public async Task<string> TranscodeFile(string mkvFile)
        {
            MkvMetadata metadata = await _matroska.Parse(mkvFile);
            // Parse answers null for an unreadable file, which then ends in the no-video branch
            // below.
            MkvTrack video = metadata?.Tracks.FirstOrDefault(t => t.TrackType == TrackType.Video);

            if (video == null)
            {
                Log.Error($"No video track found in '{mkvFile}'");
                return string.Empty;
            }

            string mp4 = NewTempPath(".mp4");
            // H.264 is copied unchanged; H.265 and Unknown are re-encoded with libx264.
            string codec = video.EncodingType == EncodingType.H264 ? "copy" : "libx264";
            string creationTime = metadata.InitialTimestamp.HasValue
                ? $" -metadata creation_time={metadata.InitialTimestamp.Value.ToRfc3339()}"
                : string.Empty;
            // -nostdin keeps ffmpeg from reading input and -y overwrites the output. -map 0:v:0
            // keeps only the first video stream, so any audio is dropped.
            var startInfo = new ProcessStartInfo("ffmpeg", $"-nostdin -y -i \"{mkvFile}\" -map 0:v:0 -c:v {codec}{creationTime} \"{mp4}\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            try
            {
                using (Process ffmpeg = Process.Start(startInfo))
                {
                    // Stderr is read to the end before WaitForExit, because waiting first could
                    // hang once ffmpeg fills the pipe.
                    string errors = await ffmpeg.StandardError.ReadToEndAsync();
                    ffmpeg.WaitForExit();

                    if (ffmpeg.ExitCode == 0)
                    {
                        return mp4;
                    }

                    Log.Error($"ffmpeg failed with {ffmpeg.ExitCode}: {errors}");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while TranscodeFile");
            }

            // Reached only on failure, and removes any partial MP4.
            Utils.I.DeleteFileOrDir(mp4);
            return string.Empty;
        }
    }
}
