/*
 * Wraps one VX session held in a VXSystem: Login creates it and stores it with its VxInfo, Logout
 * disposes it, and the query methods return null, an empty list or nothing when no session exists.
 * Blocking SDK calls run through Task.Run. Cameras fetched by VX id get sequential ids through
 * IIdManagerSvc, and GetCamera(int) maps those back. Export creation and deletion queue on one
 * static lock, and SaveData and GetData keep JSON in per-user data objects keyed by client type.
 * SDK failures are logged and swallowed, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SylaNix.Extensions;
using SylaNix.Services.IdManager;
using SylaNix.Services.VxSdk.Types;
using CPPCli;
using Newtonsoft.Json;
using NLog;
using Export = CPPCli.Export;
using DataSource = CPPCli.DataSource;

namespace SylaNix.Services.VxSdk
{
    class VxSdkSvc : IVxSdkSvc
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so at most one ExportVideo or DeleteExport body runs at a time across all
        /// instances; CommonModule registers this service as transient, so each instance holds its
        /// own _system but all share this lock.
        /// </summary>
        private static readonly SemaphoreSlim ExportLock = new SemaphoreSlim(1, 1);

        private readonly IIdManagerSvc _idManager;

        private VXSystem _system;

        public VxInfo VxInfo { get; private set; }
        /// <summary>
        /// Login assigns _system and VxInfo together: both are set on success and both are null on
        /// failure, so if either is null there is no usable session.
        /// </summary>
        public bool IsLoggedIn => _system != null && VxInfo != null;

        public VxSdkSvc(IIdManagerSvc idManager)
        {
            _idManager = idManager;
        }

        /// <summary>
        /// Logs in with fixed test credentials on a throwaway VXSystem and returns the SDK result's
        /// text whatever it is, so a rejected login still counts as a reply; only an exception
        /// yields "Not found".
        /// </summary>
        public async Task<string> IsServerAvailable(string host, int port)
        {
            VXSystem system = null;

            try
            {
                system = new VXSystem(host, port, true, Const.VxSdkKey);
                var result = await Task.Run(() => system.Login(Const.TestConnectionUsername, Const.TestConnectionPassword));

                system.Dispose();
                // Cleared so the catch does not dispose it a second time if result.ToString()
                // throws.
                system = null;

                return result.ToString();
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while Login");
                system?.Dispose();
            }

            return "Not found";
        }

        /// <summary>
        /// A null info leaves any current session untouched. Otherwise the current session is
        /// closed first, so a failed login leaves the service logged out instead of keeping the old
        /// session.
        /// </summary>
        public async Task Login(VxInfo info)
        {
            if (info == null)
            {
                return;
            }

            if (IsLoggedIn)
            {
                await Logout();
            }

            VXSystem system = null;

            try
            {
                system = new VXSystem(info.Host, info.Port, true, Const.VxSdkKey);
                var result = Results.Value.ValSuccess;

                // A valid stored token takes precedence over username and password; one of the two
                // branches always overwrites the initial ValSuccess.
                if (info.AuthToken.IsValid())
                {
                    result = await Task.Run(() => system.Login(info.AuthToken));
                }
                else
                {
                    result =  await Task.Run(() => system.Login(info.Username, info.Password));
                }

                switch (result)
                {
                    //These results mean that we were successful
                    case Results.Value.ValSuccess:
                    case Results.Value.ValInvalidParameterValue:
                        Log.Debug($"{ result}: Successfully logged in to VX");
                        break;
                    // Any other result discards the connection and nulls info, so the assignments
                    // after the try leave IsLoggedIn false.
                    default:
                        Log.Error($"{ result}: Unable to login to VideoXpert");
                        system.Dispose();
                        system = null;
                        info = null;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while Login");
                system?.Dispose();
                system = null;
                info = null;
            }

            // Assigned after the try so that success and every failure path update state in one
            // place.
            VxInfo = info;
            _system = system;
        }

        /// <summary>
        /// Synchronous despite the Task signature; does nothing when no session exists.
        /// </summary>
        public Task Logout()
        {
            if (IsLoggedIn == true)
            {
                _system.Dispose();
                _system = null;
                VxInfo = null;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the Currentuser property off the calling thread and returns null when logged out,
        /// when the SDK gives no user, or when the read throws.
        /// </summary>
        public async Task<VxUser> GetUser()
        {
            VxUser user = null;

            if (IsLoggedIn == false)
            {
                return user;
            }
            
            try
            {
                var resultUser = await Task.Run(() => _system.Currentuser);

                if (resultUser != null)
                {
                    user = new VxUser(resultUser);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetUser");
            }

            return user;
        }

        /// <summary>
        /// Each camera's id is registered with the id manager, which returns the sequential id
        /// stored in the VxCamera, and the mapping is saved once after the loop. If anything throws
        /// midway, the cameras added so far are returned and Save is skipped.
        /// </summary>
        public async Task<List<VxCamera>> GetCameras()
        {
            var cameras = new List<VxCamera>();

            if (IsLoggedIn == false)
            {
                return cameras;
            }

            try
            {
                var resultCameras = await Task.Run(() => _system.GetDataSourcesByType(DataSource.Types.Camera));

                foreach (var vxCamera in resultCameras)
                {
                    var seqId = await _idManager.Add(vxCamera.Id);
                    cameras.Add(new VxCamera(vxCamera, seqId));
                }

                await _idManager.Save();
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetCameras");
            }

            return cameras;
        }

        /// <summary>
        /// Looks up one data source by VX id and registers its id as GetCameras does; Save runs
        /// even when no source was found.
        /// </summary>
        public async Task<VxCamera> GetCamera(string id)
        {
            VxCamera camera = null;

            if (IsLoggedIn == false)
            {
                return camera;
            }

            try
            {
                var vxCamera = await Task.Run(() => _system.GetDataSourceById(id));

                if (vxCamera != null)
                {
                    var seqId = await _idManager.Add(vxCamera.Id);
                    camera = new VxCamera(vxCamera, seqId);
                }

                await _idManager.Save();
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetCamera");
            }

            return camera;
        }

        /// <summary>
        /// Reverse lookup: the sequential id is turned back into a VX id, nothing is added or
        /// saved, and the given seqId is reused for the result.
        /// </summary>
        public async Task<VxCamera> GetCamera(int seqId)
        {
            VxCamera camera = null;

            if (IsLoggedIn == false)
            {
                return camera;
            }

            try
            {
                var id = await _idManager.Get(seqId);

                if (id.IsValid())
                {
                    var vxCamera = await Task.Run(() => _system.GetDataSourceById(id));

                    if (vxCamera != null)
                    {
                        camera = new VxCamera(vxCamera, seqId);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetCamera");
            }

            return camera;
        }

        /// <summary>
        /// Creates an MP4 export of one camera for the given range and polls it until it leaves
        /// Pending and Exporting, so the returned VxExport can hold any other state, Failed
        /// included; callers need to check it.
        /// </summary>
        public async Task<VxExport> ExportVideo(VxCamera camera, DateTime startTime, DateTime endTime)
        {
            VxExport export = null;

            if (IsLoggedIn == false)
            {
                return export;
            }

            if (camera == null)
            {
                return export;
            }

            try
            {
                // Taken inside the try so the finally releases it on every path that reaches here;
                // the two early returns above run before it and so never release.
                await ExportLock.WaitAsync();

                var clip = new NewExportClip
                {
                    StartTime = startTime,
                    EndTime = endTime,
                    DataSourceId = camera.Id
                };

                var newExport = new NewExport
                {
                    Format = Export.Formats.Mp4,
                    Name = $"ZalriRen {DateTime.Now}"
                };

                newExport.Clips.Add(clip);

                var vxExport = await Task.Run(() => _system.CreateExport(newExport));

                // Refreshes every 250 ms; for example, an export that becomes ready after two
                // seconds takes about eight refreshes before the loop ends.
                while (vxExport != null && (vxExport.Status == Export.States.Pending || vxExport.Status == Export.States.Exporting))
                {
                    await Task.Delay(250);

                    await Task.Run(() => vxExport.Refresh());
                }

                if (vxExport != null)
                {
                    await Task.Delay(250);

                    //Need to refresh one more time to ensure that the file information is populated
                    await Task.Run(() => vxExport.Refresh());

                    export = new VxExport(vxExport);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while ExportVideo");
            }
            finally
            {
                ExportLock.Release();
            }

            return export;
        }

        /// <summary>
        /// Finds the export by Id in the full export list and deletes it; a missing export is only
        /// logged as a warning. It holds the same lock as ExportVideo, so it cannot run while an
        /// export is being created or polled.
        /// </summary>
        public async Task DeleteExport(VxExport vxExport)
        {
            try
            {
                await ExportLock.WaitAsync();

                var exports = await Task.Run(() => _system.GetExports());

                var export = exports.FirstOrDefault(ex => ex.Id == vxExport.Id);

                if (export != null)
                {
                    var result = await Task.Run(() => _system.DeleteExport(export));

                    if (result != Results.Value.ValSuccess)
                    {
                        Log.Error($"{result}: Unable to delete the ZalriRen export from Vx");
                    }
                }
                else
                {
                    Log.Warn($"Unable to find '{vxExport.Name}' export to delete it from the system");
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteExport");
            }
            finally
            {
                ExportLock.Release();
            }
        }

        /// <summary>
        /// Serializes data to JSON and stores it in the current user's data object for this id: a
        /// new private object with ClientType set to id is added when none exists, otherwise the
        /// JSON is assigned to the found object's Data.
        /// </summary>
        public async Task SaveData<T>(string id, T data)
        {
            if (IsLoggedIn == false || data == null)
            {
                return;
            }

            var json = JsonConvert.SerializeObject(data);

            if (json.IsValid() == false)
            {
                return;
            }

            try
            {
                var result = await GetDataObject(id);

                if (result == null)
                {
                    var newDataObject = new NewDataObject
                    {
                        IsPrivate = true,
                        ClientType = id,
                        Data = json
                    };

                    await Task.Run(() => _system.AddDataObject(newDataObject));
                }
                else
                {
                    result.Data = json;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while SaveData");
            }
        }

        /// <summary>
        /// Returns default(T) when logged out, when no matching data object exists, or when
        /// deserializing its Data throws.
        /// </summary>
        public async Task<T> GetData<T>(string id)
        {
            var data = default(T);

            if (IsLoggedIn == false)
            {
                return data;
            }

            try
            {
                var result = await GetDataObject(id);

                if (result != null)
                {
                    data = JsonConvert.DeserializeObject<T>(result.Data);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetData");
            }

            return data;
        }

        /// <summary>
        /// Matches on ClientType equal to id and an owner name equal to the current user's name, so
        /// each user keeps a separate object per id. It does no login check of its own; SaveData
        /// and GetData check before calling.
        /// </summary>
        private async Task<DataObject> GetDataObject(string id)
        {
            DataObject dataObject = null;

            try
            {
                var user = await GetUser();
                var vxData = await Task.Run(() => _system.GetDataObjects());
                dataObject = vxData.FirstOrDefault(obj => obj.ClientType == id && obj.OwnerName.IsValid() && obj.OwnerName == user.Name);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetDataObject");
            }

            return dataObject;
        }

        /// <summary>
        /// Returns null when logged out or when the SDK call throws.
        /// </summary>
        public async Task<Situation> GetSituationByType(string typeName)
        {
            Situation situation = null;

            if (IsLoggedIn == false)
            {
                return situation;
            }

            try
            {
                situation = await Task.Run(() => _system.GetSituationByType(typeName));
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while GetSituationByType");
            }

            return situation;
        }

        /// <summary>
        /// A non-success result is logged but not reported to the caller; DeleteSituation and
        /// InjectEvent below behave the same way.
        /// </summary>
        public async Task AddSituation(NewSituation situation)
        {
            try
            {
                if (IsLoggedIn == false)
                {
                    Log.Error("Can't AddSituation.  Not logged in.");
                    return;
                }

                var result = await Task.Run(() => _system.AddSituation(situation));

                if (result != Results.Value.ValSuccess)
                {
                    Log.Error("AddSituation failed result = " + result.ToString());
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while AddSituation");
            }
        }

        /// <summary>
        /// Unlike AddSituation and InjectEvent, a call while logged out returns without logging.
        /// </summary>
        public async Task DeleteSituation(Situation situation)
        {
            try
            {
                if (IsLoggedIn == false)
                {
                    return;
                }

                var result = await Task.Run(() => _system.DeleteSituation(situation));

                if (result != Results.Value.ValSuccess)
                {
                    Log.Error("DeleteSituation failed result = " + result.ToString());
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while DeleteSituation");
            }
        }

        public async Task InjectEvent(NewEvent newEvent)
        {
            try
            {
                if (IsLoggedIn == false)
                {
                    Log.Error("Can't inject event.  Not logged in.");
                    return;
                }

                var result = await Task.Run(() => _system.InjectEvent(newEvent));

                if (result != Results.Value.ValSuccess)
                {
                    Log.Error("InjectEvent failed result = " + result.ToString());
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while InjectEvent");
            }
        }
    }
}
