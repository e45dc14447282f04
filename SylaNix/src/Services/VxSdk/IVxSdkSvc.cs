/*
 * Asynchronous contract for a session with a video system, covering a server availability check,
 * login with a VxInfo and logout, and reading the current user and the cameras. A camera can be
 * fetched either by string ID or by integer sequence ID. The contract also exports video for a
 * camera over a start and end time and deletes exports. It stores and reads typed data by ID,
 * looks up situations by type name, adds and deletes situations, and injects new events.
 */
using SylaNix.Services.VxSdk.Types;
using CPPCli;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SylaNix.Services.VxSdk {
    public interface IVxSdkSvc {
        bool IsLoggedIn { get; }
        VxInfo VxInfo { get; }

        Task<string> IsServerAvailable(string host, int port);
        Task Login(VxInfo info);
        Task Logout();

        Task<VxUser> GetUser();
        
        Task<List<VxCamera>> GetCameras();
        Task<VxCamera> GetCamera(string id);
        Task<VxCamera> GetCamera(int seqId);

        Task<VxExport> ExportVideo(VxCamera camera, DateTime startTime, DateTime endTime);

        Task SaveData<T>(string id, T data);
        Task<T> GetData<T>(string id);
        Task DeleteExport(VxExport vxExport);

        Task<Situation> GetSituationByType(string typeName);
        Task AddSituation(NewSituation situation);
        Task DeleteSituation(Situation situation);

        Task InjectEvent(NewEvent newEvent);
    }
}
