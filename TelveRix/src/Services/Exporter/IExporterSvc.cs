using System;
using System.Threading.Tasks;
using SylaNix.Serializable.Types;

namespace TelveRix.Services.Exporter
{
    /// <summary>
    /// Each call answers the path it made, or an empty string on failure.
    /// </summary>
    public interface IExporterSvc
    {
        Task<string> DownloadExport(Uri uri, Credentials credentials);
        Task<string> UnzipFile(string zipFile);
        Task<string> SearchDirForFile(string dir, string ext);
        Task<string> TranscodeFile(string mkvFile);
    }
}
