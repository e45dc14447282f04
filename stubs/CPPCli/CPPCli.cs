// Stand-in for the Vx SDK (namespace CPPCli), the maker's own library, which is not served.
// It holds only the members that SylaNix and TelveRix call. Both Login calls always refuse the SDK
// licence key; everything else works on the in-memory content of the system (data sources, clips,
// recordings, exports, data objects, situations, events, the current user) that a test or a try fills.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace CPPCli
{
    public class Results
    {
        public enum Value
        {
            ValSuccess,
            ValInvalidParameterValue,
            ValSdkLicenseKeyInvalid,
            ValNotFound
        }
    }

    public class VXSystem : IDisposable
    {
        public string Host { get; }
        public long Port { get; }
        public bool UseSsl { get; }
        public User Currentuser { get; set; }
        public List<DataSource> DataSources { get; } = new List<DataSource>();
        public List<Export> Exports { get; } = new List<Export>();
        public List<DataObject> DataObjects { get; } = new List<DataObject>();
        public List<Situation> Situations { get; } = new List<Situation>();
        public List<NewEvent> Events { get; } = new List<NewEvent>();

        public VXSystem(string host, long port, bool useSsl, string sdkKey)
        {
            Host = host;
            Port = port;
            UseSsl = useSsl;
        }

        // The licence check stays in force: no key is accepted by this stand-in.
        public Results.Value Login(string username, string password) => Results.Value.ValSdkLicenseKeyInvalid;

        public Results.Value Login(string authToken) => Results.Value.ValSdkLicenseKeyInvalid;

        public List<DataSource> GetDataSourcesByType(DataSource.Types type) => DataSources.Where(ds => ds.Type == type).ToList();

        public DataSource GetDataSourceById(string id) => DataSources.FirstOrDefault(ds => ds.Id == id);

        public Export CreateExport(NewExport newExport)
        {
            NewExportClip clip = newExport.Clips.FirstOrDefault();
            if (clip == null || clip.EndTime <= clip.StartTime)
            {
                return null;
            }

            var export = new Export(newExport, GetDataSourceById(clip.DataSourceId)?.Recording);
            Exports.Add(export);
            return export;
        }

        public List<Export> GetExports() => Exports.ToList();

        public Results.Value DeleteExport(Export export)
        {
            if (!Exports.Remove(export))
            {
                return Results.Value.ValNotFound;
            }

            if (export.DataUri != null)
            {
                File.Delete(new Uri(export.DataUri).LocalPath);
            }

            return Results.Value.ValSuccess;
        }

        public List<DataObject> GetDataObjects() => DataObjects.ToList();

        public Results.Value AddDataObject(NewDataObject newDataObject)
        {
            DataObjects.Add(new DataObject
            {
                ClientType = newDataObject.ClientType,
                Data = newDataObject.Data,
                IsPrivate = newDataObject.IsPrivate,
                OwnerName = Currentuser?.Name
            });
            return Results.Value.ValSuccess;
        }

        public Situation GetSituationByType(string type) => Situations.FirstOrDefault(s => s.Type == type);

        public Results.Value AddSituation(NewSituation newSituation)
        {
            if (GetSituationByType(newSituation.Type) != null)
            {
                return Results.Value.ValInvalidParameterValue;
            }

            Situations.Add(new Situation { Name = newSituation.Name, Type = newSituation.Type, Severity = newSituation.Severity });
            return Results.Value.ValSuccess;
        }

        public Results.Value DeleteSituation(Situation situation) =>
            Situations.Remove(situation) ? Results.Value.ValSuccess : Results.Value.ValNotFound;

        public Results.Value InjectEvent(NewEvent newEvent)
        {
            if (GetSituationByType(newEvent.SituationType) == null)
            {
                return Results.Value.ValNotFound;
            }

            Events.Add(newEvent);
            return Results.Value.ValSuccess;
        }

        public void Dispose()
        {
        }
    }

    public class Device
    {
        public bool IsCommissioned { get; set; }
    }

    public class DataSource
    {
        public enum Types
        {
            Unknown,
            Camera
        }

        public enum States
        {
            Unknown,
            Offline,
            Online
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public Types Type { get; set; } = Types.Camera;
        public States State { get; set; }
        public Device HostDevice { get; set; } = new Device();
        public List<DataInterface> DataInterfaces { get; set; } = new List<DataInterface>();
        public List<Clip> Clips { get; set; } = new List<Clip>();

        /// <summary>
        /// Path of the .mkv file that holds this source's recording; exports are made from it.
        /// </summary>
        public string Recording { get; set; }

        /// <summary>
        /// The clips that overlap the range given in RFC 3339.
        /// </summary>
        public List<Clip> GetClipsByTimeRange(string startTime, string endTime)
        {
            DateTime start = XmlConvert.ToDateTime(startTime, XmlDateTimeSerializationMode.Utc);
            DateTime end = XmlConvert.ToDateTime(endTime, XmlDateTimeSerializationMode.Utc);
            return Clips.Where(c => c.StartTime < end && c.EndTime > start).ToList();
        }
    }

    public class DataInterface
    {
        public string DataEncodingId { get; set; }
        public bool SupportsMulticast { get; set; }
        public string DataEndpoint { get; set; }
    }

    public class Clip
    {
        public enum RecordingTypes
        {
            Unknown,
            Alarm,
            Analytic,
            Event,
            Manual,
            Motion,
            TimeDriven
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public RecordingTypes EventType { get; set; }
        public List<DataInterface> DataInterfaces { get; set; } = new List<DataInterface>();
    }

    public class NewExportClip
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string DataSourceId { get; set; }
    }

    public class NewExport
    {
        public Export.Formats Format { get; set; }
        public string Name { get; set; }
        public List<NewExportClip> Clips { get; } = new List<NewExportClip>();
    }

    public class Export
    {
        public enum States
        {
            Unknown,
            Exporting,
            Failed,
            Pending,
            Successful
        }

        public enum Formats
        {
            Unknown,
            Mkv,
            Mp4
        }

        private readonly string _recording;

        public string Id { get; } = Guid.NewGuid().ToString();
        public string Name { get; }
        public Formats Format { get; }
        public States Status { get; private set; } = States.Pending;
        public DateTime Completed { get; private set; }
        public string DataUri { get; private set; }
        public int FileSizeKb { get; private set; }

        internal Export(NewExport newExport, string recording)
        {
            Name = newExport.Name;
            Format = newExport.Format;
            _recording = recording;
        }

        /// <summary>
        /// Moves the export on one step: Pending, Exporting, then Successful once the recording is
        /// zipped, or Failed when there is no recording.
        /// </summary>
        public void Refresh()
        {
            if (Status == States.Pending)
            {
                Status = States.Exporting;
            }
            else if (Status == States.Exporting)
            {
                if (_recording == null || !File.Exists(_recording))
                {
                    Status = States.Failed;
                    return;
                }

                string zip = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    archive.CreateEntryFromFile(_recording, Path.GetFileName(_recording));
                }

                DataUri = new Uri(zip).AbsoluteUri;
                FileSizeKb = (int)(new FileInfo(zip).Length / 1024);
                Completed = DateTime.UtcNow;
                Status = States.Successful;
            }
        }
    }

    public class User
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }

    public class DataObject
    {
        public string ClientType { get; set; }
        public string OwnerName { get; set; }
        public string Data { get; set; }
        public bool IsPrivate { get; set; }
    }

    public class NewDataObject
    {
        public bool IsPrivate { get; set; }
        public string ClientType { get; set; }
        public string Data { get; set; }
    }

    public class Situation
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Severity { get; set; }
    }

    public class NewSituation
    {
        public bool IsAckNeeded { get; set; }
        public int AudibleLoopDelay { get; set; }
        public bool ShouldAudiblyNotify { get; set; }
        public int AudiblePlayCount { get; set; }
        public int AutoAcknowledge { get; set; }
        public bool ShouldExpandBanner { get; set; }
        public bool ShouldLog { get; set; }
        public string Name { get; set; }
        public bool ShouldNotify { get; set; }
        public int Severity { get; set; }
        public string Type { get; set; }
        public List<int> SnoozeIntervals { get; set; }
    }

    public class NewEvent
    {
        public string SituationType { get; set; }
        public string SourceDeviceId { get; set; }
        public List<KeyValuePair<string, string>> Properties { get; set; }
        public DateTime Time { get; set; }
    }
}
